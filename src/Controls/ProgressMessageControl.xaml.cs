/*
 * Shows a single message, passed in at construction, on the control's label.
 */
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Installers.Ultimate.Controls
{
    /// <summary>
    /// Interaction logic for ProgressMessageControl.xaml
    /// </summary>
    public partial class ProgressMessageControl : UserControl
    {
        public ProgressMessageControl(string message)
        {
            InitializeComponent();
            // InitializeComponent has to run first, so that the XAML-defined InstallLabel exists
            // before its content is set.
            InstallLabel.Content = message;
        }
    }
}
