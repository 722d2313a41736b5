using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace GrapeCity.Installers.Ultimate.Check
{
    /// <summary>
    /// Checks of the machine, the catalog's products and the installed licence keys.
    /// </summary>
    internal static class Misc
    {
        internal static bool CheckIfCanGoToWeb()
        {
            return WebOperations.CheckIfLinkLive(Application.Current.Resources["ProductsXmlLink"].ToString());
        }

        internal static bool CheckIf64()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Writes the embedded resource whose name ends with resourceEnding to the temp folder as
        /// fileName, or to fallbackPath when that fails. Returns the path written, or "" when the
        /// resource is missing or nothing could be written.
        /// </summary>
        internal static string ExtractResourceToTemp(string resourceEnding, string fileName, string fallbackPath)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourceName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(resourceEnding));
            if (resourceName == null)
            {
                return "";
            }
            foreach (string path in new[] { Path.Combine(Path.GetTempPath(), fileName), fallbackPath })
            {
                if (string.IsNullOrEmpty(path))
                {
                    continue;
                }
                try
                {
                    using (Stream resource = assembly.GetManifestResourceStream(resourceName))
                    using (FileStream file = File.Create(path))
                    {
                        resource.CopyTo(file);
                    }
                    return path;
                }
                catch (Exception ex)
                {
                    CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 57.ToString());
                    CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                    CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
                }
            }
            return "";
        }

        /// <summary>
        /// The product's installer, named by the file name of its installerexe URL, already lies
        /// in the download folder.
        /// </summary>
        internal static bool CheckIfDownloaded(XElement product)
        {
            return File.Exists(GetDownloadPath(product.Attribute("installerexe").Value));
        }

        /// <summary>
        /// Where the installer at link lies once downloaded: its file name in the download folder.
        /// </summary>
        internal static string GetDownloadPath(string link)
        {
            return Path.Combine(Global.DownloadLocation, Path.GetFileName(new Uri(link).LocalPath));
        }

        /// <summary>
        /// Installable when the product names no OSVersion or this Windows is at least that
        /// version.
        /// </summary>
        internal static bool CanInstall(XElement product)
        {
            XAttribute osVersion = product.Attribute("OSVersion");
            return osVersion == null || Environment.OSVersion.Version >= new Version(osVersion.Value);
        }

        internal static string GetFailureMessage(XElement product)
        {
            string osName = product.Attribute("OSVersionName")?.Value ?? product.Attribute("OSVersion")?.Value;
            return string.Format(CommonOps.GetResourceString("MissingPrerequisites"), product.Attribute("name")?.Value, osName);
        }

        internal static bool CheckIfUltimateInstalled()
        {
            string[] keys = GetInstalledKeys();
            return keys != null && keys.Length > 0;
        }

        internal static bool CheckIfEnterpriseKey(string major)
        {
            return CheckIfKey("Enterprise", major);
        }

        internal static bool CheckIfWijmoKey(string major)
        {
            return CheckIfKey("Wijmo", major);
        }

        /// <summary>
        /// An installed key ("product|valid till|serial key") whose product part names the edition
        /// and the major version.
        /// </summary>
        private static bool CheckIfKey(string edition, string major)
        {
            string[] keys = GetInstalledKeys();
            return keys != null && keys.Select(k => k.Split('|')[0]).Any(p => p.IndexOf(edition, StringComparison.OrdinalIgnoreCase) >= 0 && p.Contains(major));
        }

        private static string[] GetInstalledKeys()
        {
            C1LicenseActivationProcess activationProcess = new C1LicenseActivationProcess();
            activationProcess.GetLicenseActivationExePath();
            return activationProcess.GetInstalledKeyList();
        }
    }
}
