using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;

namespace GrapeCity.Installers.Ultimate
{
    /// <summary>
    /// Interaction logic for DTITileControl.xaml: one product of the catalog, with its installed
    /// state and a check box that selects it for install.
    /// </summary>
    public partial class DTITileControl : UserControl
    {
        #region enums

        public enum TileTypeEnum
        {
            DTIUpgrade,
            DTIUpgradeDownloaded,
            Upgrade,
            NewerVersion,
            Installed,
            MissingPrerequisites
        }

        public enum TileInstallMode
        {
            Interactive,
            Silent,
            DownloadOnly
        }

        #endregion

        #region members

        private TileTypeEnum _tileType;

        private readonly string _helpLink;

        #endregion

        #region ctors

        /// <summary>
        /// size is the installer's size in bytes, 0 while not known; link is the installer's URL
        /// and switches its command-line switches.
        /// </summary>
        public DTITileControl(string id, long size, string name, SolidColorBrush themeColor, BitmapImage background, string link, string switches, string checkKey, string installerVersion, string helpLink)
        {
            InitializeComponent();
            Size = size;
            ProductName = name;
            Link = link;
            Switches = switches;
            _helpLink = helpLink;
            NameTxt.Text = name;
            ThemeBorder.BorderBrush = themeColor;
            BackgroundImage.Source = background;
            HelpTxt.Visibility = string.IsNullOrEmpty(helpLink) ? Visibility.Collapsed : Visibility.Visible;
            // A product with a check key is a trial until a licence is found.
            brdrEval.Visibility = !string.IsNullOrEmpty(checkKey) && !Global.UltimateLicenseFound ? Visibility.Visible : Visibility.Hidden;
        }

        #endregion

        #region events

        public event EventHandler TileAdded;

        public event EventHandler TileRemoved;

        private void cbSelect_Checked(object sender, RoutedEventArgs e)
        {
            TileAdded?.Invoke(this, EventArgs.Empty);
        }

        private void cbSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            TileRemoved?.Invoke(this, EventArgs.Empty);
        }

        private void HelpLink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(_helpLink);
        }

        #endregion

        #region Properties

        public long Size { get; set; }

        public string ProductName { get; }

        public string Link { get; }

        public string Switches { get; }

        public string Blurb
        {
            get { return ToolTip as string; }
            set { ToolTip = value; }
        }

        public string MissingPrerequisitesString
        {
            get { return PreviewTxt.Text; }
            set { PreviewTxt.Text = value; }
        }

        /// <summary>
        /// The msiexec switch and product code that remove an older MSI version before install.
        /// </summary>
        public string MSIUninstallString { get; set; }

        public bool Selected
        {
            get { return cbSelect.IsChecked == true; }
        }

        /// <summary>
        /// Sets the status line and the check box: products not installed, older or already
        /// downloaded are checked and can be changed; the others can't be checked.
        /// </summary>
        public TileTypeEnum TileType
        {
            get
            {
                return _tileType;
            }
            set
            {
                _tileType = value;
                bool selectable = value == TileTypeEnum.DTIUpgrade || value == TileTypeEnum.Upgrade || value == TileTypeEnum.DTIUpgradeDownloaded;
                StatusTxt.Text = CommonOps.GetResourceString("Tile" + value);
                cbSelect.IsChecked = selectable;
                cbSelect.IsEnabled = selectable;
            }
        }

        #endregion
    }
}
