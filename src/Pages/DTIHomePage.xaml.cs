/*
 * The first page the main window shows: it shows the version, Start moves on to product selection
 * and Cancel asks before quitting.
 */
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Installers.Ultimate.Operations;

namespace GrapeCity.Installers.Ultimate.Pages
{
    /// <summary>
    /// Interaction logic for DTIHomePage.xaml
    /// </summary>
    public partial class DTIHomePage : Page
    {
        public DTIHomePage()
        {
            InitializeComponent();
            // This is "v" and the program version, plus " / " and the catalog version once
            // ProductXml holds one.
            vrsntxtblk.Text = CommonOps.GetDisplayVersion();
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new PreProductSelectionPage());
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CommonOps.ShowExitConfirmation();
        }
    }
}
