/*
 * Shows the licence agreement and, once it is accepted, downloads and installs the selected tiles'
 * products one at a time. btnInstall_Click turns InstallableProducts into ProductContainer entries
 * in Global.Products and starts a background thread. InstallProducts walks that list, and
 * InstallProduct downloads, removes an older MSI if needed and installs each product. ShowProgress
 * passes each step to the list on the UI thread. When every product is done, the page goes to
 * FinishPage with the installed and failed names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Installers.Ultimate.Check;
using GrapeCity.Installers.Ultimate.Containers;
using GrapeCity.Installers.Ultimate.Controls;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;

namespace GrapeCity.Installers.Ultimate.Pages
{
    /// <summary>
    /// Interaction logic for EulaPage.xaml: shows the licence agreement, then downloads and
    /// installs the selected products one after another.
    /// </summary>
    public partial class EulaPage : Page
    {
        /// <summary>
        /// Must be set before Install is clicked; each tile becomes one product entry.
        /// </summary>
        public List<DTITileControl> InstallableProducts { get; set; }

        public EulaPage()
        {
            InitializeComponent();
            EulaTxt.Text = CommonOps.GetResourceString("Eula");
        }

        private void cbAccept_Changed(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so only a checked box, not an unchecked or
            // indeterminate one, enables Install.
            btnInstall.IsEnabled = cbAccept.IsChecked == true;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CommonOps.ShowExitConfirmation();
        }

        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            // Locks Install, Back and the agreement box so that a second run can't start while the
            // thread works.
            btnInstall.IsEnabled = btnBack.IsEnabled = cbAccept.IsEnabled = false;
            // Tiles of type DTIUpgradeDownloaded already have their installer in the download
            // folder, so they are marked InstallOnly and skip the download. DownloadLoc is the
            // link's file name in Global.DownloadLocation; for example, a link ending in
            // /setup.exe maps to setup.exe there.
            Global.Products = InstallableProducts.Select(t => new ProductContainer
            {
                ProductName = t.ProductName,
                ProductLink = t.Link,
                ProductSwitches = t.Switches,
                DownloadLoc = Misc.GetDownloadPath(t.Link),
                Install = true,
                InstallOnly = t.TileType == DTITileControl.TileTypeEnum.DTIUpgradeDownloaded,
                UninstallString = t.MSIUninstallString
            }).ToList();
            // Downloads and installs run off the UI thread so the window keeps responding; every
            // UI change goes back through Dispatcher.Invoke.
            new Thread(InstallProducts).Start();
        }

        /// <summary>
        /// Runs off the UI thread; a product that fails is reported and the next one goes on.
        /// </summary>
        private void InstallProducts()
        {
            List<string> installed = new List<string>();
            List<string> failed = new List<string>();
            // Products run strictly one after another, and a failure only puts its name in the
            // failed list.
            foreach (ProductContainer product in Global.Products)
            {
                (InstallProduct(product) ? installed : failed).Add(product.ProductName);
            }
            // The two lists are joined with commas into the summary's placeholders; an empty list
            // gives an empty string.
            string message = string.Format(CommonOps.GetResourceString("InstallSummary"), string.Join(", ", installed), string.Join(", ", failed));
            // Navigation has to happen on the UI thread, so the call goes through the dispatcher.
            Dispatcher.Invoke(() => NavigationService.Navigate(new FinishPage(message)));
        }

        private bool InstallProduct(ProductContainer product)
        {
            try
            {
                if (!product.InstallOnly)
                {
                    ShowProgress("Downloading", product);
                    product.Downloading = true;
                    try
                    {
                        using (WebClient client = WebOperations.CreateWebClient())
                        {
                            client.DownloadFile(product.ProductLink, product.DownloadLoc);
                        }
                        product.ErrorDownloaded(true);
                    }
                    catch
                    {
                        // Passes false to ErrorDownloaded, then rethrows so that the outer catch
                        // logs the error and reports the failure.
                        product.ErrorDownloaded(false);
                        throw;
                    }
                }
                // An older MSI version is removed first through msiexec with the stored switch and
                // product code, and the new installer waits until that removal exits.
                if (!string.IsNullOrEmpty(product.UninstallString))
                {
                    ShowProgress("Uninstalling", product);
                    using (Process uninstaller = Process.Start("msiexec", product.UninstallString))
                    {
                        uninstaller.WaitForExit();
                    }
                }
                ShowProgress("Installing", product);
                // UseShellExecute starts the downloaded file as the shell would open it; the call
                // blocks until the installer exits, and any exit code other than zero counts as a
                // failure.
                using (Process installer = Process.Start(new ProcessStartInfo(product.DownloadLoc, product.ProductSwitches) { UseShellExecute = true }))
                {
                    installer.WaitForExit();
                    if (installer.ExitCode != 0)
                    {
                        ShowProgress("InstallFailed", product);
                        return false;
                    }
                }
                ShowProgress("Installed", product);
                return true;
            }
            catch (Exception exc)
            {
                // An exception from the download, the removal or the install lands here: it is
                // logged, the product is shown as failed, and the loop goes on to the next
                // product.
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 124.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), exc.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), exc.TargetSite.ToString());
                ShowProgress("InstallFailed", product);
                return false;
            }
        }

        /// <summary>
        /// Adds a progress line to the list and to the log.
        /// </summary>
        private void ShowProgress(string key, ProductContainer product)
        {
            // Formats the product name into the step's resource string; the log line pairs that
            // message with the download path.
            string message = string.Format(CommonOps.GetResourceString(key), product.ProductName);
            CommonOps.AddToLog(message, product.DownloadLoc);
            // Runs on the worker thread, so the item is added through the dispatcher; Invoke waits
            // until the item has been added.
            Dispatcher.Invoke(() => ProgressList.Items.Add(new ProgressMessageControl(message)));
        }
    }
}
