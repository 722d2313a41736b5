/*
 * Modal window for license activation and deactivation. It takes its style from its own
 * "WindowStyle" resource, opens on an ActDeactPage that receives this window, and can be dragged
 * by its body.
 */
using System.Windows;
using System.Windows.Input;
using GrapeCity.Installers.Ultimate.Pages.License;
using System.Windows.Navigation;

namespace GrapeCity.Installers.Ultimate
{
    /// <summary>
    /// Interaction logic for LicenseWindow.xaml
    /// </summary>
    public partial class LicenseWindow : NavigationWindow
    {
        #region ctors

        public LicenseWindow()
        {
            InitializeComponent();
            // The as cast yields null if the resource is missing or is not a Style, which leaves
            // the default look.
            Style = Resources["WindowStyle"] as Style;
            ActDeactPage atp = new ActDeactPage(this);
            NavigationService.Navigate(atp);
        }

        #endregion ctors
        #region Dragging
        /// <summary>
        /// Drag window with left mouse click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so other buttons are ignored.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                this.DragMove();
            }
        }
        #endregion
    }
}
