/*
 * Reads and writes the registry for the installer. It covers the current user's proxy settings and
 * a per-user key named by the WebInstallerReg resource, which holds a generated user GUID as its
 * default value, the LastDownloadLocation folder and the SentSystemInfo flag. It also scans the
 * Uninstall entries under the current user and the local machine to tell which products are
 * present and whether they are evaluation installs. CheckInitInfoSent, SetInitInfoSent and
 * GetUserPrdctXmlPath open the per-user key without creating it, so they rely on Getguid having
 * created it first. GetGCInstalls caches its scan in Global.GCContainers, and many methods log
 * their failures through CommonOps and return false or an empty string.
 */
using GrapeCity.Installers.Ultimate.Check;
using GrapeCity.Installers.Ultimate.Containers;
using GrapeCity.Installers.Ultimate.Variables;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace GrapeCity.Installers.Ultimate.Operations
{
    /// <summary>
    /// Holds methods which work with the registry
    /// </summary>
    internal static class RegistryOperations
    {
        /// <summary>
        /// Relative to HKEY_CURRENT_USER, and opened read-only by CheckIfProxy.
        /// </summary>
        const string INTERNETSETTINGSREG = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings";

        /// <summary>
        /// Checks to see if user has proxy enabled
        /// </summary>
        /// <param name="proxyUrl">Proxy Server Name</param>
        /// <param name="proxyPort">Proxy Server Port</param>
        /// <returns>True if proxy is there, false otherwise</returns>
        internal static bool CheckIfProxy(out string proxyUrl, out int proxyPort)
        {
            // Both outs get their defaults first, so every return leaves them set, including the
            // early false: an empty host and port 0.
            proxyUrl = "";
            proxyPort = 0;
            RegistryKey Internet_Settings = Registry.CurrentUser.OpenSubKey(INTERNETSETTINGSREG, false);
            // A missing Internet Settings key means there is no proxy to report.
            if (Internet_Settings == null)
                return false;

            try
            {
                // Convert.ToBoolean gives false for 0 or for a missing value (null), so the server
                // is read only when ProxyEnable is nonzero.
                if (Convert.ToBoolean(Internet_Settings.GetValue("ProxyEnable")))
                {
                    // ProxyServer is split on ':' as host:port, so "host:8080" gives "host" and
                    // 8080. A value without a colon fails on the index, a non-numeric port fails
                    // in int.Parse and a missing value fails on ToString; each of these lands in
                    // the catch and returns false.
                    string[] ProxyDetails = Internet_Settings.GetValue("ProxyServer").ToString().Split(':');

                    proxyUrl = ProxyDetails[0];
                    proxyPort = int.Parse(ProxyDetails[1]);
                    return true;
                }
            }
            catch (Exception e)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 42.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), e.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), e.TargetSite.ToString());
                return false;
            }
            finally
            {
                // Runs on every path once the key is open, including both returns inside the try.
                Internet_Settings.Close();
            }
            // Reached when the proxy is disabled.
            return false;
        }

        /// <summary>
        /// Fills up the download location
        /// </summary>
        internal static void PopulateDownloadLocation()
        {
            // Does nothing once Global.DownloadLocation holds a value, so later calls keep the
            // first result.
            if (string.IsNullOrEmpty(Global.DownloadLocation))
            {
                try
                {
                    // The key is opened writable because the fallback below writes
                    // LastDownloadLocation. If the key does not exist, this is null and the first
                    // GetValue throws.
                    RegistryKey HKCUReg = Registry.CurrentUser.OpenSubKey("Software\\" + Application.Current.Resources["WebInstallerReg"].ToString(), true);
                    try
                    {
                        // A missing value makes ToString throw, which sends control to the
                        // fallback.
                        Global.DownloadLocation = HKCUReg.GetValue("LastDownloadLocation").ToString();
                    }
                    catch (Exception e)
                    {
                        CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 67.ToString());
                        CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), e.Message);
                        CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), e.TargetSite.ToString());
                        // The fallback stores the Downloads folder under the Personal (Documents)
                        // folder and reads it back. When the key itself is missing, HKCUReg is
                        // null, so SetValue throws here as well and the exception moves to the
                        // outer catch.
                        string pathName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Downloads");
                        HKCUReg.SetValue("LastDownloadLocation", pathName);
                        Global.DownloadLocation = HKCUReg.GetValue("LastDownloadLocation").ToString();
                    }
                    try
                    {
                        // Whichever path was chosen must exist on disk; if it can't be created,
                        // the app is shut down through CommonOps.
                        if (!Directory.Exists(Global.DownloadLocation))
                        { Directory.CreateDirectory(Global.DownloadLocation); }
                    }
                    catch (Exception e)
                    {
                        CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 83.ToString());
                        CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), e.Message);
                        CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), e.TargetSite.ToString());
                        CommonOps.ShutdownApp();
                    }
                }
                catch (Exception e)
                {
                    CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 91.ToString());
                    CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), e.Message);
                    CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), e.TargetSite.ToString());
                    // Creates the per-user key and calls the method again. Global.DownloadLocation
                    // is still empty at this point, so the second pass runs fully: the key now
                    // opens, and the inner fallback writes the default location.
                    Registry.CurrentUser.CreateSubKey("Software\\" + Application.Current.Resources["WebInstallerReg"].ToString());
                    PopulateDownloadLocation();
                }
            }
        }

        /// <summary>
        /// Returns true when the fixed Uninstall entry below exists and its InstallationType is not
        /// exactly "eval". When ver is non-empty, DisplayVersion must also equal ver exactly; the
        /// default empty ver skips the version test.
        /// </summary>
        internal static bool IsWijmoFullInstalled(string ver = "")
        {
            string x64 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
            string x = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            // Uses the Wow6432Node view of Uninstall when Misc.CheckIf64 returns true, and the
            // plain path otherwise.
            RegistryKey wijmoKey = Registry.LocalMachine.OpenSubKey((Misc.CheckIf64() ? x64 : x) + @"\ComponentOne Wijmo");
            if (wijmoKey == null) return false;
            // The match is case-sensitive, so "Eval" counts as a full install here, while
            // IsFullInstalled lowercases first.
            if ((wijmoKey.GetValue("InstallationType") as string) == "eval") return false;
            var currVer = wijmoKey.GetValue("DisplayVersion") as string;
            if (!string.IsNullOrEmpty(ver))
            {
                return ver == currVer;
            }
            return true;
        }

        /// <summary>
        /// Looks up the Uninstall entry named key and returns true unless its InstallationType
        /// lowercases to "eval". A missing entry or a missing InstallationType throws a
        /// NullReferenceException, which is logged and returns false, so "not found" and
        /// "evaluation" both read as false.
        /// </summary>
        internal static bool IsFullInstalled(string key)
        {
            string x64 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
            string x = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            RegistryKey productKey = Registry.LocalMachine.OpenSubKey(System.IO.Path.Combine(Misc.CheckIf64() ? x64 : x, key));
            try
            {
                return (productKey.GetValue("InstallationType") as string).ToLower() != "eval";
            }
            catch (Exception e)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 154.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), e.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), e.TargetSite.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the same fixed entry that IsWijmoFullInstalled reads exists, its
        /// InstallationType is exactly "eval" and its DisplayVersion equals version exactly.
        /// </summary>
        internal static bool IsWijmoEvalInstalled(string version)
        {
            string x64 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
            string x = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            RegistryKey wijmoKey = Registry.LocalMachine.OpenSubKey((Misc.CheckIf64() ? x64 : x) + @"\ComponentOne Wijmo");
            if (wijmoKey == null) return false;
            if ((wijmoKey.GetValue("InstallationType") as string) == "eval")
            {
                if ((wijmoKey.GetValue("DisplayVersion") as string) == version)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Gets installed list of controls in registry
        /// </summary>
        /// <returns>A list of container objects, which contains display name, version and uninstall string</returns>
        internal static List<GrapeCityContainer> GetGCInstalls()
        {
            // The result is cached in Global.GCContainers for the whole process. Later calls rescan
            // nothing, but they still log the list every time.
            if (Global.GCContainers == null)
            {
                // The list is assigned before scanning, so a scan that throws still leaves a
                // cached list, possibly partial, and later calls don't scan again.
                Global.GCContainers = new List<GrapeCityContainer>();
                RegistryKey uninstallKey;
                string x64 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                string x = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                try
                {
                    // The current user's Uninstall key is read with the plain path, with no
                    // 32/64-bit choice. A missing key is null and throws on GetSubKeyNames, which
                    // the catch logs.
                    uninstallKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
                    foreach (string k in uninstallKey.GetSubKeyNames())
                    {
                        RegistryKey entryKey = uninstallKey.OpenSubKey(k);
                        // Only entries whose Publisher is a string containing the filter text are
                        // kept, and the match is case-sensitive. DisplayName and DisplayVersion
                        // become null when absent or not strings.
                        if (entryKey.GetValue("Publisher") is string publisher && publisher.Contains("GrapeCity"))
                        {
                            Global.GCContainers.Add(new GrapeCityContainer
                            {
                                ProductName = entryKey.GetValue("DisplayName") as string,
                                Version = entryKey.GetValue("DisplayVersion") as string,
                                UninstallString = entryKey.GetValue("UninstallString")?.ToString()
                            });
                        }
                        // Closed for every subkey, matched or not.
                        entryKey.Close();
                    }
                    uninstallKey.Close();
                }
                catch (Exception e)
                {
                    // A failure here is logged, and the machine-wide scan below still runs;
                    // entries added before the failure stay in the list.
                    CommonOps.AddToLog(System.Windows.Application.Current.Resources["RegError"].ToString(), "Current User");
                    CommonOps.AddToLog(System.Windows.Application.Current.Resources["Message"].ToString(), e.Message);
                    CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 227.ToString());
                    CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), e.Message);
                    CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), e.TargetSite.ToString());
                }
                try
                {
                    // The same scan under the local machine, with the Uninstall view chosen by
                    // Misc.CheckIf64. A product registered in both hives appears twice, and
                    // TileOps takes the first match by name, which is the current-user entry.
                    uninstallKey = Registry.LocalMachine.OpenSubKey(Misc.CheckIf64() ? x64 : x);
                    foreach (string k in uninstallKey.GetSubKeyNames())
                    {
                        RegistryKey entryKey = uninstallKey.OpenSubKey(k);
                        if (entryKey.GetValue("Publisher") is string publisher && publisher.Contains("GrapeCity"))
                        {
                            Global.GCContainers.Add(new GrapeCityContainer
                            {
                                ProductName = entryKey.GetValue("DisplayName") as string,
                                Version = entryKey.GetValue("DisplayVersion") as string,
                                UninstallString = entryKey.GetValue("UninstallString")?.ToString()
                            });
                        }
                        entryKey.Close();
                    }
                    uninstallKey.Close();
                }
                catch (Exception e)
                {
                    CommonOps.AddToLog(System.Windows.Application.Current.Resources["RegError"].ToString(), "Local Machine");
                    CommonOps.AddToLog(System.Windows.Application.Current.Resources["Message"].ToString(), e.Message);
                    CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 258.ToString());
                    CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), e.Message);
                    CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), e.TargetSite.ToString());
                }

            }
            // Logged on every call, cached or not: a header line, then one name/version pair per
            // entry.
            CommonOps.AddToLog(CommonOps.GetResourceString("GCInstLog"), string.Empty);
            foreach (var GCproduct in Global.GCContainers)
            {
                CommonOps.AddToLog(GCproduct.ProductName, GCproduct.Version);
            }

            return Global.GCContainers;
        }


        /// <summary>
        /// Returns the GUID stored as the per-user key's default value and copies it into
        /// Global.UserGuid. On first run the key is created with a new GUID and defaults. Any
        /// failure is logged and returns an empty string, leaving Global.UserGuid unchanged.
        /// </summary>
        internal static string Getguid()
        {
            try
            {
                Global.UserGuid = CheckWebInstlReg();

                return Global.UserGuid;
            }
            catch (Exception e)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 286.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), e.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), e.TargetSite.ToString());
                return "";
            }

        }

        /// <summary>
        /// Opens two handles on the same key. The read-only one reads the GUID, and the writable
        /// one fills in LastDownloadLocation when an existing key lacks it, creating the Downloads
        /// folder under Documents on disk first.
        /// </summary>
        private static string CheckWebInstlReg()
        {
            string subKeyName = @"Software\" + Application.Current.Resources["WebInstallerReg"];
            RegistryKey WebInstallerReg = Registry.CurrentUser.OpenSubKey(subKeyName, false);
            if (WebInstallerReg != null)
            {
                RegistryKey RWebInstallerReg = Registry.CurrentUser.OpenSubKey("Software\\" + Application.Current.Resources["WebInstallerReg"], true);
                if (RWebInstallerReg.GetValue("LastDownloadLocation") == null)
                {
                    string pathName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Downloads");
                    if (!Directory.Exists(pathName))
                    {
                        Directory.CreateDirectory(pathName);
                    }
                    RWebInstallerReg.SetValue("LastDownloadLocation", pathName);
                }
                // GetValue("") reads the key's default value. If the key exists without one,
                // ToString throws and Getguid returns an empty string.
                return WebInstallerReg.GetValue("").ToString();
            }
            else
            {
                // On first run there is no key yet, so it is created with a fresh GUID.
                return CreateUserC1Reg(Application.Current.Resources["WebInstallerReg"].ToString());
            }
        }

        /// <summary>
        /// Builds the local path of the product catalog by joining the stored LastDownloadLocation
        /// with the file-name part of the ProductsXmlLink resource; a value ending in /products.xml
        /// gives &lt;LastDownloadLocation&gt;\products.xml. A missing key or value is logged and
        /// returns an empty string.
        /// </summary>
        internal static string GetUserPrdctXmlPath()
        {
            try
            {
                return Path.Combine(Registry.CurrentUser.OpenSubKey("Software\\" + Application.Current.Resources["WebInstallerReg"], true).GetValue("LastDownloadLocation").ToString(), Path.GetFileName(Application.Current.Resources["ProductsXmlLink"].ToString()));
            }
            catch (Exception e)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 334.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), e.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), e.TargetSite.ToString());
                return "";
            }
        }

        /// <summary>
        /// Creates Software\keyval under the current user, seeds it and returns the GUID. The
        /// default value gets a new GUID, LastDownloadLocation gets the Downloads folder under
        /// Documents (created on disk if absent), and SentSystemInfo starts at "0", so
        /// CheckInitInfoSent reads false.
        /// </summary>
        private static string CreateUserC1Reg(string keyval)
        {

            RegistryKey RSoftware = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey RBaseC1 = RSoftware.CreateSubKey(keyval);
            // The key is opened again by its full path for writing; the handle from CreateSubKey
            // is only closed at the end.
            RegistryKey RC1Install = Registry.CurrentUser.OpenSubKey(@"Software\" + keyval, true);
            string user_guid = System.Guid.NewGuid().ToString();
            RC1Install.SetValue("", user_guid);
            string pathName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Downloads");
            if (!Directory.Exists(pathName))
            { Directory.CreateDirectory(pathName); }
            RC1Install.SetValue("LastDownloadLocation", pathName);
            RC1Install.SetValue("SentSystemInfo", "0");
            RC1Install.Close();
            RBaseC1.Close();
            RSoftware.Close();


            return user_guid;
        }

        /// <summary>
        /// Returns true when SentSystemInfo converts to a nonzero number. "0" or a missing value
        /// gives false, since Convert.ToInt16 of null is 0, and a non-numeric string throws. The
        /// key must already exist, as Getguid ensures; otherwise the call throws.
        /// </summary>
        internal static bool CheckInitInfoSent()
        {
            string subKeyName = @"Software\" + Application.Current.Resources["WebInstallerReg"];
            RegistryKey WebInstallerReg = Registry.CurrentUser.OpenSubKey(subKeyName, false);
            if (Convert.ToInt16(WebInstallerReg.GetValue("SentSystemInfo")) != 0)
                return true;
            return false;
        }
        /// <summary>
        /// Stores "1" as a string, matching the "0" written at creation, so CheckInitInfoSent reads
        /// true afterwards.
        /// </summary>
        internal static void SetInitInfoSent()
        {
            string subKeyName = @"Software\" + Application.Current.Resources["WebInstallerReg"];
            RegistryKey WebInstallerReg = Registry.CurrentUser.OpenSubKey(subKeyName, true);
            WebInstallerReg.SetValue("SentSystemInfo", "1");
        }
    }
}
