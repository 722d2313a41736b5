/*
 * Asks whether to leave: Yes ends the whole program, and No returns to the page shown before this
 * one.
 */
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Installers.Ultimate.Operations;

namespace GrapeCity.Installers.Ultimate
{
    /// <summary>
    /// Interaction logic for ExitPage.xaml: asks whether to leave.
    /// </summary>
    public partial class ExitPage : Page
    {
        public ExitPage()
        {
            InitializeComponent();
        }

        private void YesBtn_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole process, not just this page.
            CommonOps.ShutdownApp();
        }

        private void NoBtn_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
