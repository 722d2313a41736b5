using GrapeCity.Installers.Ultimate.Check;
using GrapeCity.Installers.Ultimate.Variables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace GrapeCity.Installers.Ultimate.Operations
{
    /// <summary>
    /// Holds the methods that the windows and pages share: strings, the log, leaving and sizes.
    /// </summary>
    internal static class CommonOps
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// The entry of the string table; names no WPF type, so it works where WPF doesn't.
        /// </summary>
        internal static string GetResourceString(string key)
        {
            return Resources.ResourceManager.GetString(key);
        }

        /// <summary>
        /// Appends one "label: value" line to Global.InstallLog; several threads call it.
        /// </summary>
        internal static void AddToLog(string label, string value)
        {
            lock (logLock)
            {
                Global.InstallLog += string.Format("{0}: {1}{2}", label, value, Environment.NewLine);
            }
        }

        internal static void ShutdownApp()
        {
            // Set first so the background log loop in Starter ends before the process exits.
            Global.OperationsCompleted = true;
            Application.Current.Shutdown();
            Environment.Exit(0);
        }

        /// <summary>
        /// The install data sent once per machine. Getguid also creates the per-user key that
        /// CheckInitInfoSent reads right after.
        /// </summary>
        internal static string CreateBaseServerTag()
        {
            return new XElement("installdata",
                new XAttribute("guid", RegistryOperations.Getguid()),
                new XAttribute("os", Environment.OSVersion.VersionString),
                new XAttribute("x64", Misc.CheckIf64()),
                new XAttribute("version", Assembly.GetExecutingAssembly().GetName().Version)).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The program's version, followed by the loaded catalog version's "version" attribute.
        /// </summary>
        internal static string GetDisplayVersion()
        {
            string version = "v" + Assembly.GetExecutingAssembly().GetName().Version;
            string catalogVersion = Global.ProductXml?.Root?.Attribute("version")?.Value;
            return string.IsNullOrEmpty(catalogVersion) ? version : version + " / " + catalogVersion;
        }

        internal static void ShowExitConfirmation()
        {
            DTIMessageBox messageBox = new DTIMessageBox(GetResourceString("ExitTitle"), GetResourceString("ExitConfirmation"), MessageBoxButton.YesNo);
            if (messageBox.ShowDialog() == true)
            {
                ShutdownApp();
            }
        }

        /// <summary>
        /// GB still to download for the tiles; installers already downloaded are left out. A size
        /// not yet known is asked of the server and kept on the tile.
        /// </summary>
        internal static double GetTotalSizeToBeDownloaded(List<DTITileControl> tiles)
        {
            long total = 0;
            foreach (DTITileControl tile in tiles.Where(t => t.TileType != DTITileControl.TileTypeEnum.DTIUpgradeDownloaded))
            {
                if (tile.Size == 0)
                {
                    tile.Size = WebOperations.GetFileSize(tile.Link);
                }
                total += tile.Size;
            }
            return total / (1024.0 * 1024 * 1024);
        }

        /// <summary>
        /// The catalog's bckgrnd value resolved against the ProductsXmlLink address.
        /// </summary>
        internal static Uri GetBackGround(string name)
        {
            return new Uri(new Uri(Application.Current.Resources["ProductsXmlLink"].ToString()), name);
        }
    }
}
