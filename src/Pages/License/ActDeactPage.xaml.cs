using System.Windows;
using System.Windows.Controls;
using GrapeCity.Installers.Ultimate.Controls;
using GrapeCity.Installers.Ultimate.Enums;
using GrapeCity.Installers.Ultimate.Operations;

namespace GrapeCity.Installers.Ultimate.Pages.License
{
    /// <summary>
    /// Interaction logic for ActDeactPage.xaml: shows the authorization number and the installed
    /// keys, and activates or deactivates a serial key through the activation tool.
    /// </summary>
    public partial class ActDeactPage : Page
    {
        private readonly LicenseWindow _window;

        private readonly C1LicenseActivationProcess _activationProcess;

        public ActDeactPage(LicenseWindow window)
        {
            InitializeComponent();
            _window = window;
            App app = (App)Application.Current;
            if (app.ActivationProcess == null)
            {
                app.ActivationProcess = new C1LicenseActivationProcess();
            }
            _activationProcess = app.ActivationProcess;
            _activationProcess.GetLicenseActivationExePath();
            _activationProcess.CreateAuthorizationNumber();
            AuthNumberTxt.Text = _activationProcess.AuthorizationNumber;
            // Each key reads "product|valid till|serial key".
            foreach (string key in _activationProcess.GetInstalledKeyList() ?? new string[0])
            {
                string[] parts = key.Split('|');
                KeysPanel.Children.Add(new SerialKeysInfoCtrl(parts[0], parts[1], parts[2]));
            }
        }

        private void ActivateBtn_Click(object sender, RoutedEventArgs e)
        {
            RunActivation(ActivationAction.Activate);
        }

        private void DeactivateBtn_Click(object sender, RoutedEventArgs e)
        {
            RunActivation(ActivationAction.Deactivate);
        }

        /// <summary>
        /// It worked only when the tool ran and exited with Success; the window then closes with
        /// a true result, so the selection page rebuilds its tiles.
        /// </summary>
        private void RunActivation(ActivationAction action)
        {
            _activationProcess.Action = action;
            _activationProcess.ActivationCode = SerialTxt.Text.Trim();
            bool succeeded = _activationProcess.StartProcess(action.ToString().ToLower() + " " + _activationProcess.ActivationCode)
                && _activationProcess.AppExitCode == ApplicationExitCode.Success;
            ResultTxt.Text = string.Format(CommonOps.GetResourceString(succeeded ? "ActionSucceeded" : "ActionFailed"), action);
            if (succeeded)
            {
                _window.DialogResult = true;
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            _window.Close();
        }
    }
}
