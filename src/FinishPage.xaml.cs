/*
 * Final wizard page that shows a result message and the display version. It labels the license
 * button as renew or activate depending on whether the ultimate product is installed. A click on
 * finish/download decides whether to exit the process, and exiting sets
 * Global.OperationsCompleted, the flag that Starter's log writer loops check, before shutting
 * down.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Installers.Ultimate.Check;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;

namespace GrapeCity.Installers.Ultimate
{
    /// <summary>
    /// Interaction logic for FinishPage.xaml
    /// </summary>
    public partial class FinishPage : Page
    {
        #region ctors & members

        #region members

        private bool _downloadonly;

        #endregion members

        #region ctors

        public FinishPage(string msg)
        {
            InitializeComponent();
            GraphicOps.AnimateSize(530, 800, AnimationMode.Fast);
            MsgTxt.Text = msg;


            vrsntxtblk.Text = CommonOps.GetDisplayVersion();

            // When installed, the button gets the "RenLicx" label, a tooltip and width 190;
            // otherwise it gets "ActLicx", no tooltip and width 150.
            bool ultimateInstalled = Misc.CheckIfUltimateInstalled();
            ActivateBtn.Content = ultimateInstalled ? CommonOps.GetResourceString("RenLicx") : CommonOps.GetResourceString("ActLicx");
            ActivateBtn.ToolTip = ultimateInstalled ? CommonOps.GetResourceString("LicenseBtnToolTip") : null;
            ActivateBtn.Width = ultimateInstalled ? 190 : 150;
        }

        #endregion
        #endregion ctors & members

        private void btnFinishDownload_Click(object sender, RoutedEventArgs e)
        {
            // Set on every click, before any exit branch.
            Global.LicxNavFromFinish = true;

            // When there are products to process, the app exits at once if any license key is
            // installed.
            if (Global.Products.Count() > 0  && _downloadonly == false)
            {
                ((App)Application.Current).ActivationProcess = new C1LicenseActivationProcess();
                string[] keys = ((App)Application.Current).ActivationProcess.GetInstalledKeyList();
                if (keys != null && keys.Length > 0)
                {
                    ExitApp();
                }
                else
                {
                    // With no keys, the app exits only when no product is named "C1Studios" or
                    // "WebApi"; if either is present, the handler returns and the page stays open.
                    if(!Global.Products.Any(p=>p.ProductName == "C1Studios"))
                        if (!Global.Products.Any(p => p.ProductName == "WebApi")) { ExitApp(); }
                }
            }
            else
            {
                ExitApp();
            }
        }
        private void ExitApp()
        {
            // Set before Shutdown so Starter's log writers can see it; Environment.Exit then ends
            // the process with code 0 even while foreground threads, such as the start-data
            // sender, are still running.
            Global.OperationsCompleted = true;
            Application.Current.Shutdown();
            Environment.Exit(0);
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ExitPage xp = new ExitPage();
            NavigationService.Navigate(xp);
        }

        private void FinishBtn_Click(object sender, RoutedEventArgs e)
        {
            CommonOps.ShutdownApp();
        }

        private void ActivateBtn_Click(object sender, RoutedEventArgs e)
        {
            LicenseWindow lw = new LicenseWindow();
            // The dialog result is ignored, so the button label is not refreshed here.
            lw.ShowDialog();
        }
    }
}
