using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Navigation;
using System.Xml.Linq;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Pages;
using GrapeCity.Installers.Ultimate.Variables;

namespace GrapeCity.Installers.Ultimate
{
    /// <summary>
    /// Interaction logic for HomeWindow.xaml: the program's main window. It loads the product
    /// catalog, closes the splash and shows the home page.
    /// </summary>
    public partial class HomeWindow : NavigationWindow
    {
        public HomeWindow()
        {
            InitializeComponent();
        }

        private void HomeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            RegistryOperations.PopulateDownloadLocation();
            string proxyUrl;
            int proxyPort;
            if (RegistryOperations.CheckIfProxy(out proxyUrl, out proxyPort))
            {
                Global.ProxyUrl = proxyUrl + ":" + proxyPort;
            }
            LoadCatalog();
            Global.Splash.Close(TimeSpan.Zero);
            NavigationService.Navigate(new DTIHomePage());
        }

        /// <summary>
        /// Loads the catalog from the -l file, or downloads it over the copy saved by an earlier
        /// start and loads that copy, which so serves when offline. A catalog that can't be had
        /// leaves MainProductXml null.
        /// </summary>
        private static void LoadCatalog()
        {
            string path = Global.AlternateProductXml;
            if (string.IsNullOrEmpty(path))
            {
                path = RegistryOperations.GetUserPrdctXmlPath();
                if (!Global.NoInternet)
                {
                    try
                    {
                        using (WebClient client = WebOperations.CreateWebClient())
                        {
                            File.WriteAllBytes(path, client.DownloadData(Application.Current.Resources["ProductsXmlLink"].ToString()));
                        }
                    }
                    catch (Exception exc)
                    {
                        CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 58.ToString());
                        CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), exc.Message);
                        CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), exc.TargetSite.ToString());
                    }
                }
            }
            try
            {
                Global.MainProductXml = XDocument.Load(path);
                Global.LatestVersion = Global.MainProductXml.Root.Elements("Version").First().Attribute("id").Value;
            }
            catch (Exception exc)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 71.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), exc.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), exc.TargetSite.ToString());
            }
        }
    }
}
