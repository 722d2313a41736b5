/*
 * Places tile controls into mainGrid from left to right and wraps to a new row after Columns
 * tiles. Setting Tiles clears the grid, rebuilds the Rows base rows and passes each tile to
 * AddTile. AddTile tracks the next free cell in currentRow and currentColumn and appends a
 * 142-high row whenever placement runs past the base rows. Rows and Columns only rebuild the row
 * or column definitions and do not move tiles already placed, so the column count must be set
 * before tiles are assigned.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace GrapeCity.Installers.Ultimate
{
    /// <summary>
    /// Interaction logic for DTITileContainerControl.xaml
    /// </summary>
    public partial class DTITileContainerControl : UserControl
    {
        #region ctors & members

        #region members
        
        /// <summary>
        /// Holds the list last assigned through Tiles; the grid children are built from it, but
        /// later changes to the list are not mirrored in the grid.
        /// </summary>
        private List<DTITileControl> _dtiTileControls;
        /// <summary>
        /// Cell that the next tile goes into; the Tiles setter resets it to row 0, column 0.
        /// </summary>
        private int currentRow;
        private int currentColumn;
        /// <summary>
        /// Backing fields for Rows and Columns.
        /// </summary>
        private int maxRows;
        private int maxColumns;
        private int tileCount;
        #endregion

        #region ctors

        public DTITileContainerControl()
        {
            InitializeComponent();
            tileCount = maxColumns = maxRows = currentColumn = currentRow = 0;
        }

        /// <summary>
        /// No columns are set yet, so maxColumns is 0 and AddTile wraps after every tile: each tile
        /// lands in column 0 of its own new 142-high row.
        /// </summary>
        public DTITileContainerControl(List<DTITileControl> tiles)
        {
            InitializeComponent();
            tileCount = 0;
            Tiles = tiles;
            maxColumns = maxRows = currentColumn = currentRow = 0;
        }

        public DTITileContainerControl(int maxRows, int maxColumns)
        {
            InitializeComponent();
            tileCount = 0;
            Rows = maxRows;
            Columns = maxColumns;
            // Here maxRows and maxColumns are the constructor parameters, not the fields, so Rows
            // and Columns keep the values just set and only the placement cursor is zeroed.
            this.currentRow = maxRows = maxColumns = this.currentColumn = 0;
        }

        public DTITileContainerControl(int maxRows, int maxColumns, List<DTITileControl> tiles)
        {
            InitializeComponent();
            tileCount = 0;
            Rows = maxRows;
            Columns = maxColumns;
            // Tiles is assigned after Rows and Columns so that AddTile wraps at the intended
            // column count.
            Tiles = tiles;
            this.currentRow = maxRows = maxColumns = this.currentColumn = 0;
        }

        #endregion ctors

        #endregion ctors & members


        #region Properties

        public List<DTITileControl> Tiles
        {
            get
            {
                return _dtiTileControls;
            }
            set
            {
                _dtiTileControls = value;
                // Setting Tiles replaces the whole grid content and restarts placement at row 0,
                // column 0 on a fresh set of Rows rows; a null list throws here.
                mainGrid.Children.Clear();
                currentRow = currentColumn = 0;
                // SetGridRows also drops the extra 142-high rows that earlier AddTile calls
                // appended.
                SetGridRows();
                foreach (var tile in _dtiTileControls)
                {
                    AddTile(tile);
                }
            }
        }

        public int Rows
        {
            get
            {
                return maxRows;
            }
            set
            {
                // Rebuilds only the row definitions; tiles keep their Grid.Row values, and rows
                // that AddTile appended are removed.
                maxRows = value;
                SetGridRows();
            }
        }

        public int Columns
        {
            get
            {
                return maxColumns;
            }
            set
            {
                // Rebuilds the column definitions on every set, even when the value is unchanged;
                // tiles keep their Grid.Column values.
                maxColumns = value;
                SetGridColumns();
            }
        }

        /// <summary>
        /// With Rows 0 and Columns 3, five tiles go to (0,0), (0,1), (0,2), (1,0) and (1,1). A
        /// 142-high row is added before (0,0) and again before (1,0), because each time currentRow
        /// is at or past Rows and currentColumn is 0.
        /// </summary>
        private void AddTile(DTITileControl newTile)
        {
            // add a new row if last added tile was in last row
            if (currentRow >= Rows && currentColumn == 0)
            {
                var r = new RowDefinition();
                r.Height = new System.Windows.GridLength(142);
                this.mainGrid.RowDefinitions.Add(r);
            }
            Grid.SetRow(newTile, currentRow);
            Grid.SetColumn(newTile, currentColumn);
            mainGrid.Children.Add(newTile);
            // When the tile fills the last column, the cursor wraps to column 0 of the next row;
            // with maxColumns 0 or 1 this happens after every tile.
            if (currentColumn >= maxColumns - 1)
            {
                currentColumn = 0;
                currentRow++;
            }
            else
            {
                currentColumn++;
            }
        }

        private void SetGridColumns()
        {
            this.mainGrid.ColumnDefinitions.Clear();
            for (int i = 0; i < Columns; i++)
            {
                // Columns with the default width share the grid width equally.
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition());
            }
        }

        private void SetGridRows()
        {
            mainGrid.RowDefinitions.Clear();
            for (int i = 0; i < Rows; i++)
            {
                // Base rows use the default star height, unlike the fixed 142-high rows that
                // AddTile appends.
                RowDefinition r = new RowDefinition();
                mainGrid.RowDefinitions.Add(r);
            }
        }
        #endregion Properties
    }


}
