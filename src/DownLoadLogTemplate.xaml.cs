/*
 * WPF user control whose constructor does nothing but load its markup-defined content.
 */
namespace GrapeCity.Installers.Ultimate
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DownLoadLogTemplate.xaml
    /// </summary>
    public partial class DownLoadLogTemplate : UserControl
    {
        public DownLoadLogTemplate()
        {
            // Builds the child elements from the markup; without this call the control shows
            // nothing.
            InitializeComponent();
        }
    }
}
