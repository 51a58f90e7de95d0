/*
 * Shows a matrix parameter (scenes or time switches) as a grid, with one column per visible
 * sub-parameter and one row per visible cell parameter. Assigning Parameters or MatrixParameter
 * rebuilds the whole grid. The rebuild runs MatrixParameter, then InsertMatrix, then InsertColumn
 * for each column, then InsertCell recursively for each cell. Row 0 holds the header line, row 1
 * the column headers (their Tags are the column parameters) and data starts at row 2. Context menu
 * commands change a column's parameters and then RefreshColumn rewrites that column's cell values
 * without rebuilding. A ParametersSynchronized device change rebuilds from the stored parameters
 * array, and column widths dragged by the user are kept in a per-matrix-type file.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using SourceGrid2;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Virtual;
using SourceGrid2.Cells.Real;
using SourceGrid2.VisualModels;
using SourceGrid2.BehaviorModels;
using MELMENEX.jaltaLor.GeneralLogic;
using MELMENEX.jaltaLor.PDBEnums;
using MELMENEX.jaltaLor.ProductData;
using Common = SourceGrid2.VisualModels.Common;
using Cursor = System.Windows.Forms.Cursor;
using Parameter = MELMENEX.jaltaLor.GeneralLogic.Parameter;

namespace MELMENEX.jaltaLor.UIControls
{
	/// <summary>
	/// a grid to display data parameters which have sub-elements, such as scenes or time switches.
	/// </summary>
	public class ParameterMatrix : Grid
    {
        #region Variables
        /// <summary>
        /// Shared cell border in which only the bottom edge is drawn (dark gray, one pixel); the
        /// other three edges are transparent with width 0.
        /// </summary>
        private static readonly RectangleBorder border = new RectangleBorder(new Border(Color.Transparent, 0),
            new Border(Color.Transparent, 0),
            new Border(Color.Transparent, 0),
            new Border(Color.DarkGray, 1));

        #region Designer
        private ContextMenu contextMenuTimeSwitch;
        private MenuItem menuItemCopyTimeSwitch;
        private MenuItem menuItemInsertTimeSwitch;
        private ContextMenu contextMenuSceneView;
        private MenuItem menuItemCopyScene;
        private MenuItem menuItemInsertScene;
        private MenuItem menuItemInvertSceneObjects;
        private MenuItem menuItemResetScene;
        private MenuItem menuItemResetTimeSwitch;
        #endregion

        private Parameter numericEditCell; // parameter to be entered into an editable numeric cell after the grid has been created
        private GridColWidths colWidths;

        private Project project;
        private string functionViewName;
        private bool isAttached;
        private Parameter[] parameters;
        private Parameter matrixParameter;
        /// <summary>
        /// Copy source for the scene context menu. It is null until "copy" is chosen, and while it
        /// is null the insert item is disabled; InsertMatrix resets it on every rebuild.
        /// </summary>
        private Parameter sceneToCopy;
        /// <summary>
        /// Copy source for the time switch context menu, with the same rules as sceneToCopy.
        /// </summary>
        private Parameter timeSwitchToCopy;
        /// <summary>
        /// Column index of the header cell whose context menu was opened last; the menu click
        /// handlers read the target column parameter from row columHeaderRow at this column.
        /// </summary>
        private int activeHeaderCell;
        /// <summary>
        /// Row of the cell that last lost focus, or -1 for none; TreeGrid_CellGotFocus compares
        /// against it so that moving within one row raises no selection change.
        /// </summary>
        private int lostFocusRow = -1;

        private SourceGrid2.VisualModels.Common visualModelNeutral;
        private DotBorder visualModelEditor;

        /// <summary>
        /// Row that holds the column header cells, whose Tag is the column parameter; RefreshColumn
        /// starts one row below it.
        /// </summary>
        private int columHeaderRow = 1;
        private int pendingColumn = -1;
        #endregion

        #region Constructors
        public ParameterMatrix()
            : base()
        {
            InitializeComponent();

            // The designer texts set in InitializeComponent are replaced here with localized
            // strings, so this has to run after InitializeComponent.
            menuItemCopyScene.Text = StringResources.LoadString("{265CD29B-8402-4c2c-BDF5-58533D3480AE}" /*Szene kopieren*/);
            menuItemInsertScene.Text = StringResources.LoadString("{853E91B5-0339-4f83-8E58-6F9E6AF4C970}" /*Szene einfuegen*/);
            menuItemInvertSceneObjects.Text = StringResources.LoadString("{C998B2AB-8B97-4e7d-96E2-A36602242C3B}" /*Szene invertieren*/);
            menuItemResetScene.Text = StringResources.LoadString("{F21508EC-BE48-4c82-B0A2-9938CD5E3688}" /*Szene zuruecksetzen*/);

            menuItemCopyTimeSwitch.Text = StringResources.LoadString("{A91EF144-BE1D-46f1-B4AF-6179FF6FED9E}" /*Zeitprogramm kopieren*/);
            menuItemInsertTimeSwitch.Text = StringResources.LoadString("{89405854-E648-4d2b-8CE6-3B325494B454}" /*Zeitprogramm einfuegen*/);
            menuItemResetTimeSwitch.Text = StringResources.LoadString("{716604F2-18C9-476f-A544-33A2F432C1BF}" /*Zeitprogramm zuruecksetzen*/);

            // Clicking selects a whole column, cells may bring their own context menus, and the
            // listed keys are handled by the grid itself.
            Selection.SelectionMode = GridSelectionMode.Col;
            ContextMenuStyle = ContextMenuStyle | ContextMenuStyle.CellContextMenu;
            SpecialKeys = GridSpecialKeys.Ctrl_C | GridSpecialKeys.Ctrl_V | GridSpecialKeys.Ctrl_X
                | GridSpecialKeys.Arrows | GridSpecialKeys.Tab | GridSpecialKeys.PageDownUp
                | GridSpecialKeys.Enter | GridSpecialKeys.Escape;
        }

        /// <summary>
        /// Created on first use from the file name of the current matrix type, and then reused for
        /// the lifetime of the control. The first access must come after MatrixParameter is set,
        /// because GetInitFileName reads its application type.
        /// </summary>
        private GridColWidths ColWidths
        {
            get
            {
                if (colWidths == null)
                {
                    colWidths = new GridColWidths(GetInitFileName(), this);
                }
                return colWidths;
            }
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Unhooks the events from the old project before replacing it, then hooks the new one;
        /// assigning null only detaches.
        /// </summary>
        public Project Project
        {
            set
            {
                if (project != null)
                {
                    Detach();
                }
                project = value;
                if (project != null)
                {
                    Attach();
                }
            }
        }

        public Parameter NumericEditCell
        {
            get
            {
                return numericEditCell;
            }
            set
            {
                numericEditCell = value;
            }
        }

        public string FunctionViewName
        {
            get
            {
                return functionViewName;
            }
            set
            {
                functionViewName = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Guarded by isAttached, so calling it twice does not add the handlers twice.
        /// </summary>
        public void Attach()
        {
            if (!isAttached)
            {
                project.OnDeviceChanged += new DeviceChanged(project_OnDeviceChanged);
                CellLostFocus += new PositionCancelEventHandler(TreeGrid_CellLostFocus);
                CellGotFocus += new PositionCancelEventHandler(TreeGrid_CellGotFocus); 
                isAttached = true;
            }
        }

        /// <summary>
        /// Clears the grid first, through Parameters = null, while the project is still hooked, and
        /// then removes the same handlers that Attach added.
        /// </summary>
        public void Detach()
        {
            if (isAttached)
            {
                Parameters = null;
                LostFocusRow = -1;
                project.OnDeviceChanged -= new DeviceChanged(project_OnDeviceChanged);
                CellLostFocus -= new PositionCancelEventHandler(TreeGrid_CellLostFocus);
                CellGotFocus -= new PositionCancelEventHandler(TreeGrid_CellGotFocus);
                isAttached = false;
            }
        }

        protected int LostFocusRow
        {
            get
            {
                return lostFocusRow;
            }
            set
            {
                lostFocusRow = value;
            }
        }

        /// <summary>
        /// Only records the row; TreeGrid_CellGotFocus decides whether the move counts as a new
        /// selection.
        /// </summary>
        protected void TreeGrid_CellLostFocus(object sender, PositionCancelEventArgs e)
        {
            LostFocusRow = ((Cell)e.Cell).Row;
        }

        /// <summary>
        /// Focus moving to a different row tells the project which parameter (the cell Tag) is now
        /// selected. If any listener cancels, the focus change is cancelled as well.
        /// </summary>
        protected void TreeGrid_CellGotFocus(object sender, PositionCancelEventArgs e)
        {
            Cell cell = (Cell)e.Cell;
            if (cell.Row != LostFocusRow)
            {
                SelectionChangedEventArgs newArgs = new SelectionChangedEventArgs(this);
                project.OnSelectionChanged(cell.Tag, newArgs);
                if (newArgs.Cancel == true)
                {
                    e.Cancel = true;
                }
                // set mouse down cell so that the editor won't open after the selection
                Position position = new SourceGrid2.Position(cell.Row, cell.Column);
                ChangeMouseDownCell(position, position);
            }
        }

        /// <summary>
        /// Sets the parameters that are currently edited with the grid.
        /// </summary>
        public Parameter[] Parameters
        {
            // Uses the first parameter of type Matrix. If the array is null or has none,
            // MatrixParameter is set to null, which empties the grid.
            set
            {
                parameters = value;
                if (parameters != null)
                {
		            foreach (Parameter parameter in value)
		            {
	    	            if (parameter.ParameterType == PDBEnums.ParameterType.Matrix)
		                {
                            // The MatrixParameter setter rebuilds every row and column, so the
                            // scroll position is saved before and restored after, which keeps the
                            // view in place across a resynchronization.
                            Point oldViewportLocation = CustomScrollPosition;
                            MatrixParameter = parameter;
		                    CustomScrollPosition = oldViewportLocation; // restore UI after rebuilding data from resynch
                            return;
		                }
		            }
                }
                MatrixParameter = null;
            }
        }

        /// <summary>
        /// Computes a point in the grid's current UI image
        /// </summary>
        public Point PointAtPosition(int row, int column)
        {
            // Returns the center of the cell's display rectangle; for example a rectangle at (10,
            // 20) with size 40 x 16 gives (30, 28).
            Rectangle rect = PositionToDisplayRect(new Position(row, column));
            Point point = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
            return point;
        }

        public Parameter MatrixParameter
        {
            get
            {
                return matrixParameter;
            }
            set
            {
	            // Old linked controls belong to the cells being discarded, so they are cleared
	            // before Redim drops all rows.
	            if (LinkedControls != null)
		            LinkedControls.Clear();
	            // Zero rows, and just enough columns for the new matrix (0 when value is null);
	            // InsertMatrix adds rows and grows columns as needed.
	            Redim(0, value == null ? 0 : GetColumnsCount(value));
	            matrixParameter = value;

	            if (matrixParameter != null)
	            {
	                int row = 0;
                    ParameterBase.InsertHeaderLine(ref row, FunctionViewName, matrixParameter, this);
		            // Passes 0 rather than the updated row, because InsertMatrix itself skips row
		            // 0.
		            InsertMatrix(0); // header row is part of matrixParameter.
	            }
              }
        }

        /// <summary>
        /// counts the number of colums (not cells) that need to be inserted.
        /// </summary>
        private int GetColumnsCount(Parameter matrixParameter)
        {
            // The first column (parameter names) takes GetColOffset of its first cell's type: 1
            // for Macro, otherwise 2 (name plus value). Each later visible column adds 1. Example:
            // a name column whose first cell is NumericEdit plus three visible scene columns gives
            // 2 + 3 = 5.
            int result = 0;
            Parameter[] columnParameters = matrixParameter.Parameters;
            for (int index = 0; index < columnParameters.Length; index++)
            {
                Parameter parameter = columnParameters[index];
				if (parameter.Visible && parameter.Exists)
					if ((index == 0) && (parameter.Parameters.Length > 0))
						result += GetColOffset(parameter.Parameters[0].ParameterType);
					else
                        result++;
            }
            return result;
        }

		#region parameter synchronization

		/// <summary>
		/// updates the matrix after parameters have been synchronized
		/// </summary>
		private void project_OnDeviceChanged(Device device, ChangeEventArgs eventArgs)
		{
			ChangeEventSpecifier specifier = eventArgs.ChangeEventDescription.Specifier;
            // Only ParametersSynchronized matters; other device changes leave the grid as it is.
            if (specifier != ChangeEventSpecifier.ParametersSynchronized)
                return;
     
			// Reassigning the same array runs the full rebuild, which reads the freshly
			// synchronized values.
			if (parameters != null)
				// current matrix is based on obsolete data
				Parameters = parameters;
		}

		#endregion

        private string GetInitFileName()
        {
            // Separate width files for scene and time switch matrices in the temp folder; any
            // other application type throws.
            switch (MatrixParameter.InternalApplicationType)
            {
                case AppType.SceneMatrix:
                    return Path.GetTempPath() + "\\SceneMatrixColWidths.bin";
                case AppType.TimeSwitchMatrix:
                    return Path.GetTempPath() + "\\TimeSwitchMatrixColWidths.bin";
                default:
                    throw new InvalidOperationException("{EF29367F-DED4-4278-9907-3DC6927AC5B8}Unexpected application type for parameter of type matrix - must be scene or time switch.");
            }
        }
        #endregion

        #region Designer methods
        private void InitializeComponent()
        {
            this.contextMenuTimeSwitch = new ContextMenu();
            this.menuItemCopyTimeSwitch = new MenuItem();
            this.menuItemInsertTimeSwitch = new MenuItem();
            this.menuItemResetTimeSwitch = new MenuItem();
            this.contextMenuSceneView = new ContextMenu();
            this.menuItemCopyScene = new MenuItem();
            this.menuItemInsertScene = new MenuItem();
            this.menuItemInvertSceneObjects = new MenuItem();
            this.menuItemResetScene = new MenuItem();
            // 
            // contextMenuTimeSwitch
            // 
            this.contextMenuTimeSwitch.MenuItems.AddRange(new MenuItem[] {
            this.menuItemCopyTimeSwitch,
            this.menuItemInsertTimeSwitch,
            this.menuItemResetTimeSwitch});
            // 
            // menuItemCopyTimeSwitch
            // 
            this.menuItemCopyTimeSwitch.Index = 0;
            this.menuItemCopyTimeSwitch.Text = "Zeitprogramm kopieren";
            this.menuItemCopyTimeSwitch.Click += new System.EventHandler(this.menuItemCopyTimeSwitch_Click);
            // 
            // menuItemInsertTimeSwitch
            // 
            this.menuItemInsertTimeSwitch.Index = 1;
            this.menuItemInsertTimeSwitch.Text = "Zeitprogramm einfügen";
            this.menuItemInsertTimeSwitch.Click += new System.EventHandler(this.menuItemInsertTimeSwitch_Click);
            // 
            // menuItemResetTimeSwitch
            // 
            this.menuItemResetTimeSwitch.Index = 2;
            this.menuItemResetTimeSwitch.Text = "Zeitprogramm zurücksetzen";
            this.menuItemResetTimeSwitch.Click += new System.EventHandler(this.menuItemResetTimeSwitch_Click);
            // 
            // contextMenuSceneView
            // 
            this.contextMenuSceneView.MenuItems.AddRange(new MenuItem[] {
            this.menuItemCopyScene,
            this.menuItemInsertScene,
            this.menuItemInvertSceneObjects,
            this.menuItemResetScene});
            // 
            // menuItemCopyScene
            // 
            this.menuItemCopyScene.Index = 0;
            this.menuItemCopyScene.Text = "Szene kopieren";
            this.menuItemCopyScene.Click += new System.EventHandler(this.menuItemCopyScene_Click);
            // 
            // menuItemInsertScene
            // 
            this.menuItemInsertScene.Index = 1;
            this.menuItemInsertScene.Text = "Szene einfügen";
            this.menuItemInsertScene.Click += new System.EventHandler(this.menuItemInsertScene_Click);
            // 
            // menuItemInvertSceneObjects
            // 
            this.menuItemInvertSceneObjects.Index = 2;
            this.menuItemInvertSceneObjects.Text = "Szene invertieren";
            this.menuItemInvertSceneObjects.Click += new System.EventHandler(this.menuItemInvertSceneObjects_Click);
            // 
            // menuItemResetScene
            // 
            this.menuItemResetScene.Index = 3;
            this.menuItemResetScene.Text = "Szene zurücksetzen";
            this.menuItemResetScene.Click += new System.EventHandler(this.menuItemResetScene_Click);
            // 
            // GridMatrix
            // 
            this.Name = "GridMatrix";
        }
        #endregion

        #region Matrix editing
        private int ColSpan
        {
            get
            {
                return 3;
            }
        }

        private int CellColumnSpan
        {
            get
            {
                return 2;
            }
        }

        private Parameter SceneToCopy
        {
            get
            {
                return sceneToCopy;
            }
            set
            {
                sceneToCopy = value;
            }
        }

        private Parameter TimeSwitchToCopy
        {
            get
            {
                return timeSwitchToCopy;
            }
            set
            {
                timeSwitchToCopy = value;
            }
        }

        /// <summary>
        /// Fills the grid from MatrixParameter.Parameters, one visible column parameter at a time;
        /// the level counter makes the first visible column level 0, the name column.
        /// </summary>
        protected void InsertMatrix(int row)
        {
			row++; // header line already consists of parameter names (=> row is already occupied); start filling matrix from row 1
			// Copy sources refer to columns of the previous matrix, so they are dropped on each
			// rebuild.
			SceneToCopy = null;
			TimeSwitchToCopy = null;
			int col = 0;
			int level = -1;
			// Row 0 stays in view while scrolling vertically.
			FixedRows = 1; // make header line fixed for scrolling
			foreach (Parameter matrixColumn in MatrixParameter.Parameters)
			{
                if (matrixColumn.Exists && matrixColumn.Visible)
				{
					// Redim keeps RowsCount, so the grid only gains the column needed for col.
					if (ColumnsCount < col + 1)
						Redim(RowsCount, col + 1);
					System.Diagnostics.Trace.WriteLine(String.Format("Spalte{0}", col));
	                InsertColumn(row, ref col, matrixColumn, ++level);
				}
			}
		}

        private int MinHeight
        {
            get
            {
                return 30;
            }
        }

        /// <summary>
        /// inserts a column for one matrix column parameter
        /// </summary>
		private void InsertColumn(int row, ref int col, Parameter columnParameter, int level)
        {
			// col is passed by reference: the caller's counter moves past the columns this column
			// parameter used. After level 0 it jumps to an absolute position, after any other
			// level it grows by one.
			ColumnHeader colHeader = null;
			if (columnParameter.ParameterType == PDBEnums.ParameterType.HeaderLine)
				colHeader = new ColumnHeader(columnParameter.Name, true, BackColor);
			CustomEvents colHeaderEventHandler = new CustomEvents();
			colHeaderEventHandler.MouseUp += new PositionMouseEventHandler(colHeader_Resized);
			colHeader.Tag = columnParameter;
			// The name column (level 0) gets no scene or time switch menu; other columns get the
			// menu for the matrix type, and any other type throws.
			if (level > 0) // column with level 0 contains the parameter names; other columns are edit cells
				switch (MatrixParameter.InternalApplicationType)
				{
					case AppType.SceneMatrix:
						colHeaderEventHandler.ContextMenuPopUp += new PositionContextMenuEventHandler(cell_ContextMenuMatrixCol_Scene_PopUp);
						break;
					case AppType.TimeSwitchMatrix:
						colHeaderEventHandler.ContextMenuPopUp += new PositionContextMenuEventHandler(cell_ContextMenuMatrixCol_TimeSwitch_PopUp);
						break;
					default:
						throw new InvalidOperationException("{57A4CF87-EC9D-46b7-B9FE-13D7F9CF14C7}Unexpected application type.");
				}
			colHeader.Behaviors.Add(colHeaderEventHandler);

			// Only the first column needs to add row 1; later columns reuse it.
			if (row >= RowsCount)
				Rows.Insert(row);
			this[row, col] = colHeader;

			int lastCol = 0;
			// row is local to this call, so every column starts again at row 1 and fills the same
			// rows. This lines up only while every column has the same visible cell structure.
			foreach (Parameter cellParameter in columnParameter.Parameters)
                if (cellParameter.Exists && cellParameter.Visible)
				{
		            row++; // first row of matrix was used for header line
					InsertCell(ref row, col, cellParameter, level, "");
					// The last visible name cell decides where the next column begins. For
					// example, if it is a Macro the next column is 1, otherwise 2, past the value
					// column.
					if (level == 0)
						lastCol = GetColOffset(cellParameter.ParameterType);
				}
			SetColumnWidth(col);
            if (level == 0)
				col = lastCol;
            else
                col++;
        }

        protected int PendingColumn
        {
	        get
	        {
	        	return pendingColumn;
	        }
	        set
	        {
	        	pendingColumn = value;
	        }
        }

        /// <summary>
        /// At level 0 this inserts a new grid row with the indented name and, if the parameter has
        /// an editor, an editor cell one column to the right. At other levels the row already
        /// exists, so it only places the editor cell. It then recurses into visible children,
        /// moving row further down.
        /// </summary>
        private void InsertCell(ref int row, int col, Parameter cellParameter, int level, string indent)
        {
            if (level == 0)
            {
	            Cell cell = new Cell(indent + cellParameter.Name);
	            cell.VisualModel = VisualModelNeutral;
	            cell.Tag = cellParameter;
	            // Rows are created only by the name column; other columns write into the rows it
	            // made.
	            Rows.Insert(row);
				if (cellParameter.Name.IndexOf("\n") > -1)
	                Rows[row].Height = MinHeight;
	            this[row, col] = cell;

				Cell editorCell = ParameterBase.CreateEditorCell(cellParameter, VisualModelEditor, ParameterBase.GetEditor(cellParameter));
				if (editorCell != null)
				{
		            // Makes sure there are at least col + 3 columns before the value cell is
		            // written to the right of the name.
		            if (ColumnsCount < col + ColSpan)
						Redim(RowsCount, col + ColSpan);
		            // col is a value parameter, so this shift to the value column stays inside
		            // this call and is also the column that StartEditor and the child recursion
		            // use.
		            col++;
		            PendingColumn = col;
                    PendingColumn = -1;
		            this[row, col] = editorCell;
					// Row 2 is the first data row, so the "value" column header and the fixed
					// columns are set once, when that row is filled.
					if (row == 2) // header row and first element row have been inserted => column now has a width => col headers appear
					{
						bool disableViewEditor = true; // this parameter should not be editable
	                    ColumnHeader columnHeader = new ColumnHeader(StringResources.LoadString("{378133F0-8AE2-41ac-808E-712EA96816A5}" /*Wert*/), disableViewEditor, BackColor);
						CustomEvents headerEventHandler = new CustomEvents();
	                    headerEventHandler.MouseUp += new PositionMouseEventHandler(colHeader_Resized);
						columnHeader.Behaviors.Add(headerEventHandler);
	                    this[1, col] = columnHeader;
						SetColumnWidth(col);
						FixedColumns = 2; // make parameter name and value headers fixed for scrolling
					}
				}
				else
					if (row == 2) // header row and first element row have been inserted => column now has a width => col headers appear
						FixedColumns = 1; // make parameter name header fixed for scrolling
            }
            else
            {
				System.Diagnostics.Trace.WriteLine(String.Format("InsertCell, Parameter: {0}", cellParameter.Name));
                Cell cell = ParameterBase.CreateEditorCell(cellParameter, VisualModelEditor, ParameterBase.GetEditor(cellParameter));
                // Editor cells in scene or time switch columns go at the row the name column
                // already inserted.
                this[row, col] = cell;
            }
			// Opens the numeric editor when this parameter is the one requested through
			// NumericEditCell.
			StartEditor(ref row, cellParameter, col);
            // Children follow their parent on the next rows, each level indented by one more
            // non-breaking space in the name column.
            foreach (Parameter childParameter in cellParameter.Parameters)
                if (childParameter.Exists && childParameter.Visible)
                {
                    row++;
                    InsertCell(ref row, col, childParameter, level, indent + "\u00A0");
                }
        }

        /// <summary>
        /// Compares the item with NumericEditCell and, on a match, starts editing the cell at that
        /// position as a NumericCell; rowNumber is only read.
        /// </summary>
        private void StartEditor(ref int rowNumber, Item item, int column)
        {
            int row = rowNumber;
			if ((NumericEditCell != null) && item.Equals(NumericEditCell))
			{
				Cell editorCell = (Cell)this[row, column];
				NumericCell numCell = editorCell as NumericCell;
                numCell.StartEdit(new Position(row, column));
			}
        }

        /// <summary>
        /// A stored width greater than 0 wins; otherwise the column is switched to auto size.
        /// </summary>
        private void SetColumnWidth(int col)
        {
            int colWidth = ColWidths[col];
            if (colWidth > 0)
            {
                Columns[col].Width = colWidth;
            }
            else
            {
                Columns[col].AutoSizeMode = SourceGrid2.AutoSizeMode.EnableAutoSize;
                this.AutoSizeColumn(col, 20);
            }
        }

        /// <summary>
        /// Number of columns a name cell of this type takes: a Macro has no value column (1), every
        /// other type, Matrix included, takes name plus value (2).
        /// </summary>
        private int GetColOffset(PDBEnums.ParameterType parameterType)
        {
            switch (parameterType)
            {
                case PDBEnums.ParameterType.Macro:
                    return 1;
                case PDBEnums.ParameterType.Matrix:
                    return 2;
                default:
                    return 2;
            }
        }
        #endregion

        #region Context menu of scene view
        /// <summary>
        /// Remembers which column was right-clicked and enables insert only when a scene has been
        /// copied. Enabled is set on the template before cloning, so the clones carry that state.
        /// </summary>
        private void cell_ContextMenuMatrixCol_Scene_PopUp(object sender, PositionContextMenuEventArgs args)
        {
            activeHeaderCell = ((Cell)args.Cell).Column;
            if (SceneToCopy == null)
            {
                menuItemInsertScene.Enabled = false;
            }
            else
            {
                menuItemInsertScene.Enabled = true;
            }
			foreach (MenuItem menuItem in contextMenuSceneView.MenuItems)
				args.ContextMenu.Add(menuItem.CloneMenu());
		}

        /// <summary>
        /// Same as the scene popup, but uses the time switch template menu and copy source.
        /// </summary>
        private void cell_ContextMenuMatrixCol_TimeSwitch_PopUp(object sender, PositionContextMenuEventArgs args)
        {
            activeHeaderCell = ((Cell)args.Cell).Column;
            if (TimeSwitchToCopy == null)
            {
                menuItemInsertTimeSwitch.Enabled = false;
            }
            else
            {
                menuItemInsertTimeSwitch.Enabled = true;
            }
			foreach (MenuItem menuItem in contextMenuTimeSwitch.MenuItems)
				args.ContextMenu.Add(menuItem.CloneMenu());
        }

		#region Handlers for scene context menu
        private void menuItemCopyScene_Click(object sender, EventArgs e)
        {
            // The copy source is the column parameter itself, taken from the header Tag, so an
            // insert later copies that parameter's values as they are then.
            SceneToCopy = (Parameter)this[columHeaderRow, activeHeaderCell].Tag;
        }

        private void menuItemInsertScene_Click(object sender, EventArgs e)
        {
            // The wait cursor is put back in finally, so an exception during the copy does not
            // leave it showing.
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                int column = activeHeaderCell;
                Parameter activeColumnParameter = this[columHeaderRow, column].Tag as Parameter;
                Logging.WriteLineStartTime(string.Format("{0}Copying Scene {1} to Scene {2}.",
                    "{84F56DEB-E948-4ca3-B3CB-D9CC8E2A7FD1}", SceneToCopy.Name, activeColumnParameter.Name));
                // Copies values from the remembered scene into the target column parameter;
                // RefreshColumn then shows them without rebuilding the grid.
                activeColumnParameter.CopyParameterValues(SceneToCopy); // bulk update of many parameters
                RefreshColumn(column, activeColumnParameter);
                Logging.WriteLine("", 3000L);
            }
            finally
            {
                if (oldCursor != null)
                    Cursor.Current = oldCursor;
            }
        }

        private void menuItemInvertSceneObjects_Click(object sender, EventArgs e)
        {
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                int column = activeHeaderCell;
                Parameter activeColumnParameter = this[columHeaderRow, column].Tag as Parameter;
                Logging.WriteLineStartTime(string.Format("{0}Inverting scene object {1}.",
                    "{8307CD25-3C84-4b0e-AB3B-AE845E828A41}", activeColumnParameter.Name));
				// Only visible, existing enum parameters with exactly three options are changed:
				// value 0 becomes 1 and 1 becomes 0. Any other value is left unchanged, and so are
				// all other parameters.
				foreach (Parameter parameter in activeColumnParameter.Parameters)
                    if (parameter.Exists && parameter.Visible)
					{
						EnumParameter enumParameter = parameter as EnumParameter;
						if (enumParameter != null)
						{
							Options options = enumParameter.Options;
							if (options.Count == 3)
							{
		                        if (enumParameter.Value == 0) // off => on
		                            enumParameter.Value = 1;
		                        else if (enumParameter.Value == 1) // on => off
		                            parameter.Value = 0;
							}
						}
					}
                RefreshColumn(column, activeColumnParameter);
                Logging.WriteLine("{8D479083-1B7F-477b-8800-F4DA0BEF9235}Scene object inverted.");
            }
            finally
            {
                if (oldCursor != null)
                    Cursor.Current = oldCursor;
            }
        }

        private void menuItemResetScene_Click(object sender, EventArgs e)
        {
            // Takes the target column from the last opened header menu. There is no wait cursor
            // and no try/finally here, unlike copy and invert.
            int column = activeHeaderCell;
            Parameter activeColumnParameter = this[columHeaderRow, column].Tag as Parameter;
            Logging.WriteLineStartTime(string.Format("{0}Resetting scene {1}.",
                "{9DC03A12-36D1-46eb-A1F3-9DDBEA2B9405}", activeColumnParameter.Name));
            activeColumnParameter.ResetParameters(); // bulk update of many parameters
			RefreshColumn(column, activeColumnParameter);
			Logging.WriteLine("{26C099B4-749C-401b-8049-EA8B8DFAC138}Scene resetted.");
		}
		#endregion

		#region Handlers for time switch context menu
        private void menuItemCopyTimeSwitch_Click(object sender, EventArgs e)
        {
            // Stores the column parameter of the right-clicked header as the source for a later
            // insert.
            TimeSwitchToCopy = this[columHeaderRow, activeHeaderCell].Tag as Parameter;
        }

        /// <summary>
        /// True when there is no focus cell or the focus cell is not being edited.
        /// </summary>
        public bool CanChangeSelection
        {
            get
            {
                if (FocusCell == null)
                    return true; // default
                Cell focusCell = FocusCell as Cell;
                return !focusCell.IsEditing();
            }
        }

        /// <summary>
        /// Ends editing on the focus cell, if there is one; the false argument is passed to
        /// Cell.EndEdit unchanged.
        /// </summary>
        public void EndEdit()
        {
            if (FocusCell == null)
                return;
            Cell focusCell = FocusCell as Cell;
            focusCell.EndEdit(false);
        }

        /// <summary>
        /// Copies the remembered time switch into the right-clicked column and refreshes that
        /// column, with the same wait cursor handling as the scene insert.
        /// </summary>
        private void menuItemInsertTimeSwitch_Click(object sender, EventArgs e)
        {
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                int column = activeHeaderCell;
                Parameter activeColumnParameter = (Parameter)this[columHeaderRow, column].Tag;
                Logging.WriteLineStartTime(string.Format("{0}Copying time switch {1} to time switch {2}.",
                    "{610912B0-91D0-49b9-BB2A-5D566FFA5FCB}", TimeSwitchToCopy.Name, activeColumnParameter.Name));
                activeColumnParameter.CopyParameterValues(TimeSwitchToCopy); // bulk update of many parameters
                RefreshColumn(column, activeColumnParameter);
                Logging.WriteLine("", 3000L);
            }
            finally
            {
                if (oldCursor != null)
                    Cursor.Current = oldCursor;
            }
        }

        private void menuItemResetTimeSwitch_Click(object sender, EventArgs e)
        {
            // Resets the right-clicked time switch column and rewrites its cells from the model.
            int column = activeHeaderCell;
            Parameter activeColumnParameter = (Parameter)this[columHeaderRow, column].Tag;
            Logging.WriteLineStartTime(string.Format("{0}Resetting time switch {1}.",
                "{510B3E13-737C-4684-BEEF-A2BA4A304D0B}", activeColumnParameter.Name));
            activeColumnParameter.ResetParameters(); // bulk update of many parameters
			RefreshColumn(column, activeColumnParameter);
			Logging.WriteLine("{4C22803E-1F56-465d-913D-539E2C9BF483}Time switch resetted.");
		}
		#endregion

        /// <summary>
        /// Runs on mouse up over a header cell. A right click only moves the focus so that the grid
        /// then shows the header's context menu. Any other button stores the header column's
        /// current width, so a width set by dragging is used again by SetColumnWidth in later
        /// rebuilds.
        /// </summary>
        private void colHeader_Resized(object sender, PositionMouseEventArgs args)
        {
            if (args.MouseEventArgs.Button == MouseButtons.Right)
            {
                 SetFocusCell((ICell)args.Cell);
                 // context menu is shown automatically
                 return;
            }
            ColumnHeader colHeader = (ColumnHeader)args.Cell;
            int colWidth = Columns[colHeader.Column].Width;
            ColWidths[colHeader.Column] = colWidth;
        }
        #endregion

		#region Parameter synchronization and update
	    /// <summary>
	    /// Rewrites the values of one column from its parameter, starting at the first data row
	    /// below the column headers.
	    /// </summary>
	    private void RefreshColumn(int col, Parameter colParameter)
	    {
	        Parameter[] parameters = colParameter.Parameters;
	        int row = columHeaderRow+1;
	        RefreshCells(ref row, col, parameters);
	    }

	    /// <summary>
	    /// Walks the parameters depth first with the same Exists and Visible filter and order as
	    /// InsertCell, so each parameter meets the row that was built for it. row is passed by
	    /// reference so children continue below their parent.
	    /// </summary>
	    private void RefreshCells(ref int row, int col, Parameter[] parameters)
	    {
	        foreach (Parameter parameter in parameters)
                if (parameter.Exists && parameter.Visible)
	        {
	            Cell cell = (Cell)this[row, col];
	            SetValue(cell, parameter);
	            ++row;
	            if (parameter.Parameters.Length > 0)
	            {
	                RefreshCells(ref row, col, parameter.Parameters);
	            }
	        }
	    }

	    /// <summary>
	    /// Picks which parameter property becomes the cell value: a string for text-like types,
	    /// FloatValue for numeric edits and Value for anything else.
	    /// </summary>
	    private void SetValue(Cell cell, Parameter parameter)
	    {
	        switch (parameter.ParameterType)
	        {
	            case PDBEnums.ParameterType.Option:
	            case PDBEnums.ParameterType.TextEdit:
	            case PDBEnums.ParameterType.Password:
	            case PDBEnums.ParameterType.Color:
	            case PDBEnums.ParameterType.Time:
	            case PDBEnums.ParameterType.GroupAddress:
	                cell.Value = parameter.StringValue;
	                break;
	            case PDBEnums.ParameterType.NumericEdit:
	                cell.Value = parameter.FloatValue;
	                break;
	            // Containers have no value of their own; their children get their own rows in
	            // RefreshCells.
	            case PDBEnums.ParameterType.Macro:
	            case PDBEnums.ParameterType.Matrix:
	            case PDBEnums.ParameterType.HeaderLine:
	                break; // subordinate items
	            default:
	                cell.Value = parameter.Value;
	                break;
	        }
	    }
		#endregion

		protected RectangleBorder Border
		{
			get
			{
				return border;
			}
		}

        /// <summary>
        /// Shared look for cells: the bottom-only border, the control's back color, no selection
        /// border and white text on dark gray when focused or selected.
        /// </summary>
        public void InitVisualModel(Common visualModel)
        {
            visualModel.Border = Border;
            visualModel.BackColor = BackColor;
            visualModel.SelectionBorder = RectangleBorder.NoBorder;
            visualModel.FocusBackColor = Color.DarkGray;
			visualModel.FocusForeColor = Color.White;
			visualModel.SelectionBackColor = Color.DarkGray;
            visualModel.SelectionForeColor = Color.White;
        }

        /// <summary>
        /// Created once on first use and shared by every name cell.
        /// </summary>
        protected Common VisualModelNeutral
        {
            get
            {
                if (visualModelNeutral == null)
                {
                    // The false argument is passed to the constructor to turn off inheritance of
                    // settings.
                    visualModelNeutral = new SourceGrid2.VisualModels.Common(false); // do not inherit
                    InitVisualModel(visualModelNeutral);
                }
                return visualModelNeutral;
            }
        }

        /// <summary>
        /// Created once on first use and shared by every editor cell; after InitVisualModel, focus
        /// and selection colors are changed to black on white so values stay readable while
        /// selected.
        /// </summary>
        protected Common VisualModelEditor
        {
            get
            {
                if (visualModelEditor == null)
                {
					visualModelEditor = new DotBorder(); // one pixel wide border remains visible
                    InitVisualModel(visualModelEditor);
                    visualModelEditor.FocusBackColor = System.Drawing.Color.White;
                    visualModelEditor.FocusForeColor = System.Drawing.Color.Black;
                    visualModelEditor.SelectionBackColor = System.Drawing.Color.White;
                    visualModelEditor.SelectionForeColor = System.Drawing.Color.Black;
                }
                return visualModelEditor;
            }
        }
	}
}
