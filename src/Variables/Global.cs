using System.Collections.Generic;
using System.Windows;
using System.Xml.Linq;
using GrapeCity.Installers.Ultimate.Containers;

namespace GrapeCity.Installers.Ultimate.Variables
{
    /// <summary>
    /// State shared by the windows, pages and operations for the whole run.
    /// </summary>
    internal static class Global
    {
        /// <summary>
        /// Catalog file given with -l; empty when the catalog comes from ProductsXmlLink.
        /// </summary>
        internal static string AlternateProductXml { get; set; }

        internal static SplashScreen Splash { get; set; }

        internal static bool NoInternet { get; set; }

        /// <summary>
        /// Ends the WriteLog loops in Starter.
        /// </summary>
        internal static bool OperationsCompleted { get; set; }

        /// <summary>
        /// The log text that Starter.WriteLog writes to disk.
        /// </summary>
        internal static string InstallLog { get; set; } = "";

        internal static string AuthCode { get; set; }

        internal static bool LicxNavFromFinish { get; set; }

        internal static List<ProductContainer> Products { get; set; }

        internal static string DownloadLocation { get; set; }

        internal static List<GrapeCityContainer> GCContainers { get; set; }

        internal static string UserGuid { get; set; }

        internal static string ProxyUrl { get; set; }

        internal static string ProxyUser { get; set; }

        internal static string ProxyPassWord { get; set; }

        /// <summary>
        /// The Products element of the catalog version chosen on the selection page.
        /// </summary>
        internal static XDocument ProductXml { get; set; }

        /// <summary>
        /// The whole catalog, loaded by HomeWindow.
        /// </summary>
        internal static XDocument MainProductXml { get; set; }

        internal static string LatestVersion { get; set; }

        internal static bool UltimateLicenseFound { get; set; }
    }
}
