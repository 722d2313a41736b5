/*
 * Lets the user pick a product version and the products to install. Once loaded, the page fills
 * the version box from the "Version" elements of Global.MainProductXml. A text change copies that
 * version's Products element into Global.ProductXml and rebuilds the tiles. PopulateTiles also
 * refreshes the license button and seeds a count of checked tiles, which the TileAdded and
 * TileRemoved handlers adjust and display together with the download size; Start passes the
 * selected tiles to the EULA page.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using GrapeCity.Installers.Ultimate.Check;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Pages;
using GrapeCity.Installers.Ultimate.Variables;

namespace GrapeCity.Installers.Ultimate
{
    /// <summary>
    /// Interaction logic for PreProductSelectionPage.xaml
    /// </summary>
    public partial class PreProductSelectionPage : Page
    {
        #region members
        /// <summary>
        /// Running count of checked tiles: PopulateTiles sets it, and then each tile event moves it
        /// by one.
        /// </summary>
        private int totalProducts;
        #endregion
        #region ctors
        public PreProductSelectionPage()
        {
            InitializeComponent();
            GraphicOps.AnimateSize(650, 900, AnimationMode.Medium);

            // Set before any tiles are assigned so that they wrap after three per row.
            ProductTileContainer.Columns = 3;
            vrsntxtblk.Text = CommonOps.GetDisplayVersion();

            ProductTileContainer.IsEnabled = StartBtn.IsEnabled = true;
            this.Loaded += PreProductSelectionPage_Loaded;
        }

        private void PreProductSelectionPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once: Back from the agreement page loads this same page again.
            this.Loaded -= PreProductSelectionPage_Loaded;
            //productVersions
            var productversions = Global.MainProductXml?.Root?.Descendants("Version");
            // Without a main document or root element, the box stays empty and no tiles are
            // loaded.
            if (productversions == null) return;
            foreach (var v in productversions)
            {
                // Each item is the version's id string; a Version element without an id attribute
                // throws here.
                cmbSelectVer.Items.Add(v.Attribute("id").Value);
            }

            // The first version in document order becomes the default.
            cmbSelectVer.SelectedIndex = 0;
            
        }

        private void PART_EditableTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Items are the id strings added on load, so this value is compared with the id
            // attributes below.
            string selected = cmbSelectVer.SelectedItem.ToString();
            
            latestTxt.Visibility = selected == Global.LatestVersion ? Visibility.Visible : Visibility.Hidden;
            // Finds the first Version whose id equals the selection and takes its Products
            // descendants; xe is the first of those, and when there is none, nothing changes.
            var products = Global.MainProductXml.Root.Descendants("Version").Where(v=>v.Attribute("id").Value==selected)?.FirstOrDefault().Descendants("Products");
            XElement xe = products?.FirstOrDefault();

            if (xe != null)
            {
                // Parsing the element's text produces a separate document whose root is this
                // Products element.
                Global.ProductXml = XDocument.Parse(xe.ToString());
                LoadGrid.Visibility = Visibility.Visible;

                // The worker only marshals back to the UI thread; Background priority runs below
                // Render, so the loading overlay shown above is drawn before the tile build
                // occupies the dispatcher.
                Thread thread = new Thread(() => {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        PopulateTiles();
                        LoadGrid.Visibility = Visibility.Hidden;
                        vrsntxtblk.Text = CommonOps.GetDisplayVersion();
                    }));
                });

                thread.Start();

            }
            
        }

        #endregion ctors

        #region events

        //control productTileContainer behavior on selection of window size
        private void Page_LayoutUpdated(object sender, EventArgs e)
        {
            // Every layout pass rebuilds the three column definitions; tiles already placed keep
            // their columns.
            ProductTileContainer.Columns = 3;
        }

        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            DTIHomePage hp = new DTIHomePage();
            NavigationService.Navigate(hp);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CommonOps.ShowExitConfirmation();
        }

        private void StartClicked(object sender, RoutedEventArgs e)
        {
            EulaPage ep = new EulaPage
            {
                InstallableProducts = ProductTileContainer.Tiles.Where(t => t.Selected).ToList()
            };

            NavigationService.Navigate(ep);
        }

        private void ActvBtn_Click(object sender, RoutedEventArgs e)
        {
            LicenseWindow licenseWindow = new LicenseWindow();
            // Tiles are rebuilt only when the dialog returns true, which picks up license changes.
            if (licenseWindow.ShowDialog() == true)
            {
                PopulateTiles();
            }
        }

        private void PopulateTiles()
        {
            bool ultimateInstalled = Misc.CheckIfUltimateInstalled();
            Global.UltimateLicenseFound = ultimateInstalled;
            CommonOps.AddToLog(CommonOps.GetResourceString("UltInstLog"), ultimateInstalled.ToString());

            // Both the column and the button are 200 wide when installed and 150 otherwise.
            userIntgrid.ColumnDefinitions[1].Width = ultimateInstalled ? new GridLength(200) : new GridLength(150);
            ActvBtn.Content = ultimateInstalled ? CommonOps.GetResourceString("RenLicx") : CommonOps.GetResourceString("ActLicx");
            ActvBtnToolTipBody.Text = ultimateInstalled ? CommonOps.GetResourceString("LicenseBtnToolTip") : CommonOps.GetResourceString("ActLicxToolTip");
            ActvBtn.Width = ultimateInstalled ? 200 : 150;

            // Empties the previous tile list before the setter replaces the grid content.
            ProductTileContainer.Tiles?.Clear();
            ProductTileContainer.Tiles = TileOps.GetTilesFromXml();

            // The method keeps running after this navigation, so the count and size below are
            // still computed for the empty list.
            if (ProductTileContainer.Tiles.Count() == 0)
            {
                FinishPage fp = new FinishPage(CommonOps.GetResourceString("NoProductFoundString"));
                NavigationService.Navigate(fp);
            }

            // Counts checkbox state, not Selected; for example, 2 checked out of 5 tiles gives 2
            // and enables Start.
            totalProducts = ProductTileContainer.Tiles.Where(t => t.cbSelect.IsChecked == true)?.Count() ?? 0;
            StartBtn.ToolTip = totalProducts > 0 ? null : CommonOps.GetResourceString("NoProds");
            StartBtn.IsEnabled = totalProducts > 0;
            StartBtn.Style = totalProducts > 0 ?
                Application.Current.Resources["GenerateBtnStyle"] as Style :
                Application.Current.Resources["GenerateBtnDisabledStyle"] as Style;


            foreach (var tile in ProductTileContainer.Tiles)
            {
                tile.TileAdded += Tl_TileAdded;
                tile.TileRemoved += Tl_TileRemoved;
            }
            var gigabytes = CommonOps.GetTotalSizeToBeDownloaded(
                ProductTileContainer.Tiles.Where(t=>t.cbSelect.IsChecked==true).ToList());
            // For example, 2 tiles and 1.5 GB give "2 Items Selected, 1.5000 GB"; N4 also inserts
            // the culture's group separators.
            totalTxt.Text = $"{totalProducts} Items Selected, {gigabytes.ToString("N4")} GB";
        }

        private void Tl_TileRemoved(object sender, EventArgs e)
        {
            // Adjusts the count by one instead of recounting, while the size below is recomputed
            // from all checked tiles; Start is disabled once the count reaches 0.
            totalProducts--;
            StartBtn.ToolTip = totalProducts > 0 ? null : CommonOps.GetResourceString("NoProds");
            StartBtn.IsEnabled = totalProducts>0;
            StartBtn.Style = totalProducts > 0 ? 
                Application.Current.Resources["GenerateBtnStyle"] as Style :
                Application.Current.Resources["GenerateBtnDisabledStyle"] as Style; 

            var gigabytes = CommonOps.GetTotalSizeToBeDownloaded(
                ProductTileContainer.Tiles.Where(t => t.cbSelect.IsChecked == true).ToList());

            totalTxt.Text = $"{totalProducts} Items Selected, {gigabytes.ToString("N4")} GB";
        }


        private void Tl_TileAdded(object sender, EventArgs e)
        {
            // Mirror of Tl_TileRemoved, with the count going up by one.
            totalProducts++;
            StartBtn.ToolTip = totalProducts > 0 ? null : CommonOps.GetResourceString("NoProds");
            StartBtn.IsEnabled = totalProducts>0;
            StartBtn.Style = totalProducts > 0 ?
                Application.Current.Resources["GenerateBtnStyle"] as Style :
                Application.Current.Resources["GenerateBtnDisabledStyle"] as Style;

            var gigabytes = CommonOps.GetTotalSizeToBeDownloaded(
                ProductTileContainer.Tiles.Where(t => t.cbSelect.IsChecked == true).ToList());

            totalTxt.Text = $"{totalProducts} Items Selected, {gigabytes.ToString("N4")} GB";
        }
        #endregion events


    }
}
