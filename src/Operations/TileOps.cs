/*
 * Builds the product tiles shown to the user from the catalog in Global.ProductXml, comparing each
 * Product element with the installed entries that RegistryOperations.GetGCInstalls finds. A
 * product whose installer link fails a HEAD request is skipped, and one whose prerequisites fail
 * gets a MissingPrerequisites tile. The rest get a TileType by comparing the installed
 * DisplayVersion with the catalog version: older gives Upgrade, newer gives NewerVersion, equal
 * gives Installed or DTIUpgrade depending on install type, and no match gives DTIUpgrade. Upgrade
 * and DTIUpgrade become DTIUpgradeDownloaded when Misc.CheckIfDownloaded is true. A
 * ControlPanelEntry holding several ';'-separated names goes through GetControlFromSplits.
 */
using GrapeCity.Installers.Ultimate.Check;
using GrapeCity.Installers.Ultimate.Containers;
using GrapeCity.Installers.Ultimate.Variables;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace GrapeCity.Installers.Ultimate.Operations
{
    /// <summary>
    /// Class which includes all methods related to tiles.
    /// </summary>
    internal static class TileOps
    {

        /// <summary>
        /// Gets a list of DTI tiles from their products xml
        /// </summary>
        /// <returns>List of DTI Tiles</returns>
        internal static List<DTITileControl> GetTilesFromXml()
        {
            var tiles = new List<DTITileControl>();
            var gcInstalls = RegistryOperations.GetGCInstalls();
            int i = 0;
            if (Global.ProductXml.Root.Descendants("Product").Any())
            {
                // The installer version is the root version attribute with two fixed substrings
                // removed, cut at the first dot, so "5.2.1" gives "5". The same value goes to
                // every tile.
                string installerversion = Global.ProductXml.Root.Attribute("version").Value.Replace("VelteNor", "").Replace("GrapeCity", "").Split('.')[0];
                foreach (XElement prd in Global.ProductXml.Root.Descendants("Product"))
                {
                    bool alreadyDownloaded = Misc.CheckIfDownloaded(prd);
                    string version = prd.Attribute("version").Value;
                    string installerexe = prd.Attribute("installerexe").Value;
                    // checkkey is optional and passed as null when absent. The other attributes
                    // read here and below (version, installerexe, name, ThemeColor, bckgrnd,
                    // ControlPanelEntry) have no null check and must be present.
                    string checkkey = prd.Attribute("checkkey") == null ? null : prd.Attribute("checkkey").Value;
                    // Sends one HEAD request per product, each taking up to 15 seconds. A dead
                    // link produces no tile at all, only two log lines.
                    if (!WebOperations.CheckIfLinkLive(installerexe))
                    {
                        CommonOps.AddToLog(string.Format("{0}:{1}", CommonOps.GetResourceString("Cnntinstall"), prd.Attribute("name").Value), "");
                        CommonOps.AddToLog(string.Format("{0}:{1}", CommonOps.GetResourceString("LinkDead"), installerexe), "");
                        continue;
                    }
                    // ThemeColor must be a string that BrushConverter turns into a solid brush,
                    // such as "#FF336699" or a named color; an invalid value throws here.
                    var control = new DTITileControl(i.ToString(), 0, prd.Attribute("name").Value, (SolidColorBrush)new BrushConverter().ConvertFromString(prd.Attribute("ThemeColor").Value), new BitmapImage(CommonOps.GetBackGround(prd.Attribute("bckgrnd").Value)), prd.Attribute("installerexe").Value, "", checkkey, installerversion, prd.Attribute("HelpLink")?.Value);
                    // Takes the first Blurb element among all descendants; a product without one
                    // throws on .Value.
                    control.Blurb = prd.Descendants("Blurb").FirstOrDefault().Value;
                    // Prerequisite failures take priority over the version checks. The tile shows
                    // the failure text and is unchecked, and its main grid and eval border are
                    // hidden so the preview text shows instead.
                    if (!Misc.CanInstall(prd))
                    {
                        control.MissingPrerequisitesString = Misc.GetFailureMessage(prd);
                        control.TileType = DTITileControl.TileTypeEnum.MissingPrerequisites;
                        control.brdrEval.Visibility = Visibility.Hidden;
                        control.cbSelect.IsChecked = false;
                        control.MainGrid.Visibility = Visibility.Hidden;
                        control.PreviewTxt.Visibility = Visibility.Visible;
                        tiles.Add(control);
                        continue;
                    }
                    // ControlPanelEntry lists Uninstall display names separated by ';'. A single
                    // name is handled inline, and two or more go to GetControlFromSplits.
                    var allrefs = prd.Attribute("ControlPanelEntry").Value.Split(';');
                    if (allrefs.Length == 1)
                    {
                        // Matching on DisplayName is exact and case-sensitive; when there are
                        // duplicates, the first entry in GetGCInstalls order is used.
                        if (gcInstalls.Any(g => g.ProductName == prd.Attribute("ControlPanelEntry").Value))
                        {
                            // A matching entry without a readable DisplayVersion counts as older.
                            Version ver = ParseInstalledVersion(gcInstalls.Where(g => g.ProductName == prd.Attribute("ControlPanelEntry").Value).FirstOrDefault().Version);
                            // Version needs at least major.minor, so a catalog value like "5"
                            // throws. Missing components compare lower than zero, so installed
                            // 5.1.0 against catalog 5.1 counts as newer.
                            Version catalogVersion = new Version(prd.Attribute("version").Value);
                            // For example, an installed "5" parses as 5.0, which is below catalog
                            // 5.1 and gives an Upgrade tile.
                            if (ver < catalogVersion)
                            {
                                control.TileType = (alreadyDownloaded ? DTITileControl.TileTypeEnum.DTIUpgradeDownloaded : DTITileControl.TileTypeEnum.Upgrade);
                                tiles.Add(control);
                            }
                            else if (ver > catalogVersion)
                            {
                                control.TileType = DTITileControl.TileTypeEnum.NewerVersion;
                                tiles.Add(control);
                            }
                            else if (ver == catalogVersion)
                            {
                                // Only products with CheckInstallationType="true" look at the
                                // install type; others at the same version are simply Installed.
                                if (prd.Attribute("CheckInstallationType") != null && prd.Attribute("CheckInstallationType").Value == "true")
                                {
                                    bool fullInst = RegistryOperations.IsFullInstalled(prd.Attribute("ControlPanelEntry").Value);
                                    bool ultInst = Misc.CheckIfUltimateInstalled();
                                    // The major part of the catalog version, such as "5" from 5.1,
                                    // is what Misc.CheckIfEnterpriseKey and Misc.CheckIfWijmoKey
                                    // receive.
                                    bool wceInst = Misc.CheckIfEnterpriseKey(catalogVersion.ToString().Split('.')[0]);
                                    bool wijmoInst = Misc.CheckIfWijmoKey(catalogVersion.ToString().Split('.')[0]);
                                    if (fullInst)
                                        control.TileType = DTITileControl.TileTypeEnum.Installed;
                                    // A same-version install that isn't full (evaluation, or a
                                    // missing entry or type) is offered as DTIUpgrade only when
                                    // CheckIfUltimateInstalled, CheckIfEnterpriseKey or
                                    // CheckIfWijmoKey reports true; otherwise it stays Installed.
                                    if (!fullInst)
                                    {
                                        if (ultInst || wijmoInst || wceInst)
                                        {
                                            control.TileType = (alreadyDownloaded ? DTITileControl.TileTypeEnum.DTIUpgradeDownloaded : DTITileControl.TileTypeEnum.DTIUpgrade);
                                        }
                                        else
                                        {
                                            control.TileType = DTITileControl.TileTypeEnum.Installed;
                                        }
                                    }

                                    tiles.Add(control);
                                }
                                else
                                {
                                    control.TileType = DTITileControl.TileTypeEnum.Installed;
                                    tiles.Add(control);
                                }
                            }

                        }
                        else
                        {
                            // A product that isn't installed at all is offered as DTIUpgrade;
                            // Upgrade is used only for older installed versions.
                            control.TileType = (alreadyDownloaded ? DTITileControl.TileTypeEnum.DTIUpgradeDownloaded : DTITileControl.TileTypeEnum.DTIUpgrade);
                            tiles.Add(control);
                        }
                    }
                    else
                    {
                        var res = GetControlFromSplits(allrefs, gcInstalls, prd, control, alreadyDownloaded);
                        if (res != null)
                            tiles.Add(res);
                    }
                }

            }
            return tiles;
        }

        /// <summary>
        /// Walks the names in order and returns as soon as one matches an installed DisplayName, so
        /// an earlier name wins over a later one. The given tile is changed in place and returned.
        /// When no name matches, it becomes DTIUpgrade, or DTIUpgradeDownloaded if the installer is
        /// already downloaded.
        /// </summary>
        private static DTITileControl GetControlFromSplits(string[] splits, List<GrapeCityContainer> gcInstalls, XElement prd, DTITileControl prdtile, bool alreadyDownloaded)
        {
            foreach (var split in splits)
            {
                if (gcInstalls.Any(g => g.ProductName == split))
                {
                    var gcInstall = gcInstalls.Where(g => g.ProductName == split).FirstOrDefault();
                    // For msiexec uninstall strings, the product argument is kept in
                    // MSIUninstallString. For example, "MsiExec.exe /I{ABC}" lowercases to
                    // "msiexec.exe /i{abc}" and becomes "msiexec.exe /x{abc}", and the second
                    // whitespace-separated token "/x{abc}" is stored.
                    if (!string.IsNullOrEmpty(gcInstall.UninstallString) && gcInstall.UninstallString.ToLower().Trim().StartsWith("msiexec"))
                    {
                        prdtile.MSIUninstallString = gcInstall.UninstallString.ToLower().Replace("/i", "/x").Split()[1];
                    }
                    // Follows the same version rules as the single-name path, including
                    // ParseInstalledVersion's 0.0 for an unreadable DisplayVersion.
                    Version ver = ParseInstalledVersion(gcInstall.Version);
                    Version catalogVersion = new Version(prd.Attribute("version").Value);
                    if (ver < catalogVersion)
                    {
                        prdtile.TileType = (alreadyDownloaded ? DTITileControl.TileTypeEnum.DTIUpgradeDownloaded : DTITileControl.TileTypeEnum.Upgrade);
                        return prdtile;
                    }
                    else if (ver > catalogVersion)
                    {
                        prdtile.TileType = DTITileControl.TileTypeEnum.NewerVersion;
                        return prdtile;
                    }
                    else if (ver == catalogVersion)
                    {
                        // Unlike the single-name path, a non-full install is offered as DTIUpgrade
                        // here without the other license checks. The install type is read from the
                        // matched name's entry.
                        if (prd.Attribute("CheckInstallationType") != null && prd.Attribute("CheckInstallationType").Value == "true")
                        {
                            bool fullinst = RegistryOperations.IsFullInstalled(split);
                            prdtile.TileType = fullinst ? DTITileControl.TileTypeEnum.Installed : (alreadyDownloaded ? DTITileControl.TileTypeEnum.DTIUpgradeDownloaded : DTITileControl.TileTypeEnum.DTIUpgrade);
                            return prdtile;
                        }
                        prdtile.TileType = DTITileControl.TileTypeEnum.Installed;
                        return prdtile;
                    }
                }
            }
            prdtile.TileType = (alreadyDownloaded ? DTITileControl.TileTypeEnum.DTIUpgradeDownloaded : DTITileControl.TileTypeEnum.DTIUpgrade);
            return prdtile;
        }

        /// <summary>
        /// An installed product's DisplayVersion: a bare major number such as "5" reads as 5.0, and
        /// a missing or unreadable one as 0.0, so the product counts as an older install.
        /// </summary>
        private static Version ParseInstalledVersion(string displayVersion)
        {
            Version ver;
            // A value with two to four numeric parts parses on the first try, and the appended
            // ".0" only helps a bare major number. A null value becomes ".0", which fails both
            // tries and gives 0.0.
            if (Version.TryParse(displayVersion, out ver) || Version.TryParse(displayVersion + ".0", out ver))
                return ver;
            return new Version(0, 0);
        }
    }
}
