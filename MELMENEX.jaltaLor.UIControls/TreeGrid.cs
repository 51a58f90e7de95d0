using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;
using System.Reflection;

using MELMENEX.jaltaLor.GeneralLogic;
using MELMENEX.jaltaLor.PDBEnums;

using SourceGrid2;
using SourceGrid2.BehaviorModels;
using SourceGrid2.Cells.Real;
using SourceGrid2.Cells.Virtual;
using SourceGrid2.DataModels;
using SourceGrid2.VisualModels;

namespace MELMENEX.jaltaLor.UIControls {
  public class TreeGrid : SourceGrid2.Grid {
    /// <summary>
    /// Refers the project, related to the item being shown in TreeGrid.
    /// </summary>
    protected Project project;
    // number of true indentation columns
    private ushort maxIndent;
	private bool searchMode;
    private Nodes nodes;
	private int lostFocusRow = -1;


    public virtual Project Project {
      get { return project; }
      set { project = value; }
    }

    public int LostFocusRow {
      get {
        return lostFocusRow;
      }
      set {
        lostFocusRow = value;
      }
    }

    protected void TreeGrid_CellLostFocus(object sender, PositionCancelEventArgs e) {
      LostFocusRow = ((Cell) ((PositionEventArgs) e).Cell).Row;
    }

    // NOTE: 
    // Scenario: user makes selection, from treeview right-clicks on item, make that item active, triggering object activated event again
    // if user was in propertyGrid, we lose focus
    // Solution: Since we used CustomEvents to fire events there make a MouseDown event and fire SelectionChanged here
    public void Activate() {
      // When nothing is selected there is no item to report, so the method returns.
      Range r = base.Selection.GetRange(); 
      if (r.IsEmpty() || r.RowsCount == 0) return; 

      //If a multi selection is done, then consider the first selected item as the Active item
      // get the row index for the current selected row
      int row = base.Selection.GetRange().Start.Row;
      // extract the item from the current selected row
      TreeItem treeItem = GetTreeItem(row);
      // fire selection changedEvent
      project.OnSelectionChanged(treeItem.Item, new SelectionChangedEventArgs(this));
    }

    // This event is fired when ever a cell gets the focus. This event gets consumed by OnCellGotFocus
    // Here I wanted to fire the ItemSelection Event.
    protected void TreeGrid_CellGotFocus(object sender, PositionCancelEventArgs e) {
      Cell focusCell = (Cell)e.Cell;
      // if current cell has a focus 
      if (focusCell.Row != LostFocusRow) {				// Do not let close event fire twice
        TreeItem treeItem = GetTreeItem(focusCell.Row);	// get the treeItem from the row associated with this cell
        SelectionChangedEventArgs eventArgs = new SelectionChangedEventArgs(this);
        // log 
        Logging.WriteLineStartTime("{C5A75FDC-A14F-4a06-A67A-2EA9E9784FE1}Firing SelectionChangedEvent.");
        // fire ItemSelectionChanged event.
        project.OnSelectionChanged(treeItem.Item, eventArgs);
        // see if the Event changedEvent was canceled
        if (eventArgs.Cancel) {
          e.Cancel = true;
          Logging.WriteLine("{DDCAB931-557A-4357-BE97-EDF5E39D09CF}SelectionChangedEvent canceled.", 500);
        }
        else {
          Logging.WriteLine("{577F3B2E-34AB-49bd-9D5D-1910C1B89CD9}SelectionChangedEvent processed.", 500);
        }

        // Adjust the mouse down position, coz when a new cell becomes theCurrentCell and user enters 
        // the edit mode the editor appears at the position where last mouse event occurred
        Position pos = new Position(focusCell.Row, focusCell.Column);
        // specify Mouse Down cell
        ChangeMouseDownCell(pos, pos);
        ActivateContextMenu(focusCell.Row);
      }
    }

    // used to handle WantToChange events that are possible within the underlying grid. 
    protected virtual bool WantToChange(SourceGrid2.Cells.Real.Cell cell) {
      return true;
    }


    public override void AutoSizeColumnRange(int p_Col, int p_MinWidth, int p_StartRow, int p_EndRow) {
      if ((Columns[p_Col].AutoSizeMode & SourceGrid2.AutoSizeMode.Width) == SourceGrid2.AutoSizeMode.Width) {
        int iWidth = p_MinWidth;

        using (Graphics g = CreateGraphics()) {
          for (int r = p_StartRow; r <= p_EndRow; r++) {
            if (GetCell(r, p_Col) != null) {
              Size s = GetCell(r, p_Col).CalculateRequiredSize(new Position(r, p_Col), g);
              if (s.Width > iWidth)
                iWidth = s.Width;
            }
          }
        }
        // The width is applied only if the column still fits inside the display. A too-wide result
        // keeps the old width, and the minimum is still enforced below.
        if (Columns[p_Col].Left + iWidth < DisplayRectangle.Width)
          Columns[p_Col].Width = iWidth;
        }

        if (Columns[p_Col].Width < p_MinWidth)
          Columns[p_Col].Width = p_MinWidth;

    }

    /// <summary>
    /// The grid never shows a horizontal scroll bar. Columns are stretched to fit instead.
    /// </summary>
    protected override void InsertHScrollBar() {
      StretchColumnsToFitWidth();
    }

    protected override void OnCellGotFocus(PositionCancelEventArgs e) {
      // check if the control key has been pressed. */
      bool ctrlKeyDown = (ModifierKeys & Keys.Control) == Keys.Control;
      // if control key is not down and the derived class wants to hanle the changes.
      if (!ctrlKeyDown && WantToChange((SourceGrid2.Cells.Real.Cell) ((PositionEventArgs) e).Cell)) {
        // call the base method to do some UI changes.
        base.OnCellGotFocus(e);
      }
      else {
        // If multi selection if on then select the cell that just gained the focus.
        if (ctrlKeyDown && this.Selection.EnableMultiSelection) {
          // Get a reference to the cell obj.
          SourceGrid2.Cells.Real.Cell cell = ((PositionEventArgs) e).Cell as SourceGrid2.Cells.Real.Cell;
          // Toggle the state of the selection.
          cell.Select = !cell.Select;
        }
      }
    }

    protected void ActivateContextMenu(int row) {
      TreeItem treeItem = GetTreeItem(row);
      // Menu items are rebuilt on every focus change. Each entry is enabled per item by its index
      // in the collection.
      ContextMenu.MenuItems.Clear();
      MenuCollection collection = GetGridContextMenus();
      if (collection == null) return;
      for (int i = 0; i < collection.Count; i++) {
        bool enabled = treeItem.Item.ContextMenuItemEnabled(i);
        collection[i].Enabled = enabled;
        ContextMenu.MenuItems.Add(collection[i]);
      }
    }

    // parent form, which owns the TreeGrid
    private TreeForm ParentForm {
      get { return (TreeForm) Parent; }
    }

    // cell that contains the node
    private Cell GetNodeCell(int row) {
      return (Cell) this[row, GetTreeItem(row).IndentLevel];
    }

    // if any MenuItem contains Tag = true, that MenuItem is executed if double-clicked on
    private void MenuItemDoubleClick(object sender, PositionEventArgs e) {
      Cell cell = (Cell) e.Cell;
      if (cell.ContextMenuItems != null)
        StartDefaultAction(cell.ContextMenuItems);
    }

    // run the first enabled default MenuItem
    protected void StartDefaultAction(MenuCollection menu) {
      // Only the first menu item that is both default and enabled is run.
      foreach (MenuItem mi in menu) {
        if (mi.DefaultItem && mi.Enabled) {
          mi.PerformClick();
          break;
        }
      }
    }

    protected virtual DataModelBase GetEditor(Item item) {
      // ComboBox editor if item has options
      string[] options = item.GetOptionList();
      if (options != null) {
        return new EditorEnum(typeof(string), options, true);
      } else {
        return null;
      }
    }

    #region Icons/visual models


    #region VisualModel setUp

    private ImageList imageList;
    private ImageList ImageList {
      get {
        // The images are loaded once. Index 0 is the collapsed image and index 1 the expanded one,
        // matching the Images enum, and magenta is drawn as transparent.
        if (imageList == null) {
          imageList = new ImageList();
          Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
          imageList.Images.Add(Image.FromStream(thisExe.GetManifestResourceStream("MELMENEX.jaltaLor.UIControls.bmp.Collapsed.bmp")), Color.Magenta);
          imageList.Images.Add(Image.FromStream(thisExe.GetManifestResourceStream("MELMENEX.jaltaLor.UIControls.bmp.Expanded.bmp")), Color.Magenta);
        }
        return imageList;
      }
    }

    private static readonly RectangleBorder topBorder = new RectangleBorder(
       new Border(Color.Black, 1),
       new Border(Color.Transparent, 0),
       new Border(Color.Transparent, 0),
       new Border(Color.Transparent, 0));

    private RectangleBorder TopBorder {
      get { return topBorder; }
    }

    private void InitVisualModel(Item item, SourceGrid2.VisualModels.Common visualModel) {
      visualModel.Border = RectangleBorder.NoBorder;
      visualModel.BackColor = BackColor;

      // change this properties in order to use only the mouse border and to change the focus, selection appearance
      visualModel.SelectionBorder = RectangleBorder.NoBorder;
      visualModel.FocusBorder = RectangleBorder.NoBorder;

      // change focus properties changing this two simple properties
      visualModel.FocusBackColor = Color.DarkGray;
      visualModel.FocusForeColor = Color.White;

      // change selection properties changing this two simple properties
      visualModel.SelectionBackColor = Color.DarkGray;
      visualModel.SelectionForeColor = Color.White;
      if (item.BackColor != Color.Empty) {
        visualModel.BackColor = item.BackColor;
      }
      if (item.TopBorder) {
        visualModel.Border = TopBorder;
        visualModel.SelectionBorder = TopBorder;
      }
    }

    #endregion

    public enum VisualModelType { neutral, collapsed, expanded, editor, name };
    public enum Images { collapsed, expanded };

    private Dictionary<Type, SourceGrid2.VisualModels.Common> visualModelNeutral = new Dictionary<Type, SourceGrid2.VisualModels.Common>();
    private Dictionary<Type, SourceGrid2.VisualModels.Common> visualModelCollapsed = new Dictionary<Type, SourceGrid2.VisualModels.Common>();
    private Dictionary<Type, SourceGrid2.VisualModels.Common> visualModelExpanded = new Dictionary<Type, SourceGrid2.VisualModels.Common>();
    private Dictionary<Type, SourceGrid2.VisualModels.Common> visualModelEditor = new Dictionary<Type, SourceGrid2.VisualModels.Common>();
    private Dictionary<Type, List<SourceGrid2.VisualModels.Common>> visualModelName = new Dictionary<Type, List<SourceGrid2.VisualModels.Common>>();
    private Dictionary<Type, SourceGrid2.VisualModels.Common> visualModelColorNeutral = new Dictionary<Type, SourceGrid2.VisualModels.Common>();
    private Dictionary<Type, SourceGrid2.VisualModels.Common> visualModelColorCollapsed = new Dictionary<Type, SourceGrid2.VisualModels.Common>();
    private Dictionary<Type, SourceGrid2.VisualModels.Common> visualModelColorExpanded = new Dictionary<Type, SourceGrid2.VisualModels.Common>();
    private Dictionary<Type, SourceGrid2.VisualModels.Common> visualModelColorEditor = new Dictionary<Type, SourceGrid2.VisualModels.Common>();
    private Dictionary<Type, List<SourceGrid2.VisualModels.Common>> visualModelColorName = new Dictionary<Type, List<SourceGrid2.VisualModels.Common>>();

    protected SourceGrid2.VisualModels.Common GetVisualModel(Item item, VisualModelType visualModelType) {
      Dictionary<Type, SourceGrid2.VisualModels.Common> dictionary = null;
      Type key = item.GetType();
      SourceGrid2.VisualModels.Common visualModel = null;

      switch (visualModelType) {
      case VisualModelType.neutral:
        // Items with a BackColor use a separate cache. The model keeps the colour of the first
        // item cached for that type, so different colours on the same type share one model.
        dictionary = (item.BackColor == Color.Empty) ? visualModelNeutral : visualModelColorNeutral;
        break;
      case VisualModelType.collapsed:
        dictionary = (item.BackColor == Color.Empty) ? visualModelCollapsed : visualModelColorCollapsed;
        break;
      case VisualModelType.expanded:
        dictionary = (item.BackColor == Color.Empty) ? visualModelExpanded : visualModelColorExpanded;
        break;
      case VisualModelType.editor:
        dictionary = (item.BackColor == Color.Empty) ? visualModelEditor : visualModelColorEditor;
        break;

      case VisualModelType.name:
        Dictionary<Type, List<SourceGrid2.VisualModels.Common>> iconModelDictionary = (item.BackColor == Color.Empty) ? visualModelName : visualModelColorName;
        List<SourceGrid2.VisualModels.Common> list;
        if (iconModelDictionary.ContainsKey(key)) {
          list = iconModelDictionary[key];
        } else {
          list = new List<SourceGrid2.VisualModels.Common>((int)item.ImageCount);
          // The list is pre-filled with nulls so that any ImageIndex below ImageCount can be
          // stored by index. An ImageIndex at or above ImageCount throws.
          for (ushort i = 0; i < item.ImageCount; i++) list.Add(null);
          iconModelDictionary.Add(key, list);
        }
        // Name models are cached per item type and image index. Settings like Bold and the image
        // are fixed by the first item that creates the entry.
        visualModel = list[(int)item.ImageIndex];

        if (visualModel == null) {
          visualModel = new SourceGrid2.VisualModels.Common(false);
          list[(int)item.ImageIndex] = visualModel;

          InitVisualModel(item, visualModel);

          visualModel.Image = item.Image;

          if (item.Bold) {
            visualModel.Font = new Font(visualModel.GetCellFont().FontFamily, 10f, FontStyle.Bold);
          }
        }
        break;
      default:
        throw new System.InvalidOperationException("{21DB0433-9CA8-412f-A320-CAAEE1918AF2}Unexpected visual model type.");
      }
      // In the name case visualModel is always set by now, so the shared dictionary lookup only
      // runs for the other four types.
      if (visualModel == null) {
        if (dictionary.ContainsKey(key)) {
          visualModel = dictionary[key];
        }
        else {
          visualModel = new SourceGrid2.VisualModels.Common(false);
          dictionary.Add(key, visualModel);

          InitVisualModel(item, visualModel);

          switch (visualModelType) {
          case VisualModelType.neutral:
            // It means neutral visualModel. Maybe some changes are needed.
            break;
          case VisualModelType.collapsed:
            visualModel.Image = ImageList.Images[0];
            break;
          case VisualModelType.expanded:
            visualModel.Image = ImageList.Images[1];
            break;
          case VisualModelType.editor:
            visualModel.BackColor = Color.White;
            visualModel.ForeColor = Color.Black;
            visualModel.FocusBackColor = Color.White;
            visualModel.FocusForeColor = Color.Black;
            visualModel.SelectionBackColor = Color.White;
            visualModel.SelectionForeColor = Color.Black;
            if (this is ParameterTree) {
              visualModel.SelectionBorder = RectangleBorder.FormatBorder(CommonBorderStyle.FlatStraightBorder, 1, Color.LightGray, Color.LightGray);
              visualModel.FocusBorder = RectangleBorder.FormatBorder(CommonBorderStyle.FlatStraightBorder, 1, Color.LightGray, Color.LightGray);
              visualModel.Border = RectangleBorder.FormatBorder(CommonBorderStyle.FlatStraightBorder, 1, Color.LightGray, Color.LightGray);
            }
            break;
          default:
            throw new System.InvalidOperationException("{AB6800F2-1D7B-4aa2-AC74-D45CF679E34D}Unexpected visual model type.");
          }
        }
      }
      return visualModel;
    }

    #endregion

    public TreeGrid(ushort maxIndent, ushort gridColumns, ushort nameColumnWidth, ushort gridColumnsWidth) {
      this.SpecialKeys = 
        GridSpecialKeys.Ctrl_C           |
        GridSpecialKeys.Ctrl_V           |
        GridSpecialKeys.Ctrl_X           |
        GridSpecialKeys.Arrows           |
        GridSpecialKeys.Tab              |
        GridSpecialKeys.PageDownUp       |
        GridSpecialKeys.Enter            |
      GridSpecialKeys.Escape;

      this.CellLostFocus += new PositionCancelEventHandler(TreeGrid_CellLostFocus);

      this.CellGotFocus += new PositionCancelEventHandler(TreeGrid_CellGotFocus);

      this.ClientSizeChanged += new EventHandler(TreeGrid_ClientSizeChanged);

      this.Selection.SelectionMode = SourceGrid2.GridSelectionMode.Row;
      if (this is ParameterTree) {
        this.Selection.EnableMultiSelection = false;
      }
      else {
        this.Selection.EnableMultiSelection = true;
      }

      this.ScrollablePanel.AllowDrop = true;
      this.LeftPanel.AllowDrop = true;
      this.TopPanel.AllowDrop = true;
      this.TopLeftPanel.AllowDrop = true;

      this.maxIndent = maxIndent;

      // columns: indentLevels in front
      // columns: indentLevels behind
      // columns: stuff
      this.ColumnsCount = (ushort )(this.maxIndent + 
        1 +                    // column for icons
        1 +                    // column for names
        this.maxIndent +
        gridColumns);

			// default minimum autosize width
			this.AutoSizeMinWidth = 15;

      int standardWidth = 15;
      // column width for indentation and icons
      for (int i = 0; i <= this.maxIndent; i++) {
        this.Columns[i].Width = standardWidth;
				this.Columns[i].AutoSizeMode = SourceGrid2.AutoSizeMode.None;
      }
			this.Columns[maxIndent + 1].Width = nameColumnWidth;
      // column width for indentation behind the names
      for (int i = this.maxIndent + 2; i <= 2 * this.maxIndent + 1; i++) {
        this.Columns[i].Width = standardWidth;
        // Columns to the right up to indentation cannot be resized
        this.Columns[i].AutoSizeMode = SourceGrid2.AutoSizeMode.None;
      }

			// name column may be resized automatically
			this.Columns[maxIndent + 1].AutoSizeMode = this.Columns[maxIndent + 1].AutoSizeMode | SourceGrid2.AutoSizeMode.Width | SourceGrid2.AutoSizeMode.EnableStretch;

			for (int i = 2 * this.maxIndent + 2; i < this.ColumnsCount; i++) {
        this.Columns[i].Width = gridColumnsWidth;
        // LOGIC: last columns should stretch when size of grid changes, where should they stretch is defined with
        // stretchpriority
        this.Columns[i].AutoSizeMode = this.Columns[i].AutoSizeMode | SourceGrid2.AutoSizeMode.Width | SourceGrid2.AutoSizeMode.EnableStretch;
			}
    }

		private void TreeGrid_ClientSizeChanged(object sender, EventArgs e) {
			StretchColumnsToFitWidth();
		}

		/// <summary>
		/// Automatically makes cells wider, if enough space is available
		/// </summary>
		public override void StretchColumnsToFitWidth() {
			if(ColumnsCount>0) {
				int fixedWidth = Columns.Right;
				Rectangle r = DisplayRectangle;
				// This runs when there is spare width, or when the last column overflows. In the
				// overflow case perColumn is negative and the stretchable columns shrink.
				if (r.Width > fixedWidth || Columns[Columns.Count-1].Right > DisplayRectangle.Width)
				{
					int numAutoSize=0;
					for (int i=0;i<ColumnsCount;i++) {
						if((Columns[i].AutoSizeMode & SourceGrid2.AutoSizeMode.EnableStretch)==SourceGrid2.AutoSizeMode.EnableStretch)
							numAutoSize++;
					}
					if (numAutoSize >0) {
						// Spare width is split evenly by integer division. Example: 100 px spare
						// over 3 columns gives 33 each, and 1 px is left over.
						int perColumn=(DisplayRectangle.Width - fixedWidth) /numAutoSize;
						for (int i=0;i<ColumnsCount;i++) {
							if ((Columns[i].AutoSizeMode & SourceGrid2.AutoSizeMode.EnableStretch)==SourceGrid2.AutoSizeMode.EnableStretch
								&& Columns[i].Width+perColumn > AutoSizeMinWidth) {
								Columns[i].Width=Columns[i].Width+perColumn;
							}
						}
					}
				}
			}
		}

		// Workaround of SourceGrid2.Grid.Redim
		internal void Redim() {
			// Keeps the current column count and clears all rows.
			base.Redim(0, this.ColumnsCount); 
		}

    public int TagColumn {
      get { return 0; }
    }
    public ushort MaxIndent {
      get { return maxIndent; }
    }

    public bool SearchMode {
      get { return searchMode; }
      set { searchMode = value; }
    }

    public virtual void ConnectMenu(ContextMenu menu, Cell nameCell) {
      if (menu != null) {
        // add double clic behavior, if contextMenues items has anyone contextMenu Item marked as default
        CustomEvents dblClick = new CustomEvents();
        dblClick.DoubleClick += new PositionEventHandler(MenuItemDoubleClick);
        nameCell.Behaviors.Add(dblClick);
      }
    }

    public virtual void InsertLine(ref int rowNumber, Item item, ushort indentLevel) {
      if (!item.Exists) return;
      if (!item.Visible) return;
      // Subsystems whose area type is set but differs from the project's are not shown, and
      // neither are their children.
      if (!IsAreaType(item)) return;

      bool oldRedraw = Redraw;
      try {
        base.Redraw = false;  // for improved performance

        // insert row into tree grid
	      try {
		      // An exception from Rows.Insert is ignored and the row is then overwritten.
		      Rows.Insert(rowNumber);
	      } catch(Exception) {} // it occurred, that the row was already in grid
					
	      // manage tree view cells
        this[rowNumber, TagColumn] = new Cell();
		    TreeItem treeItem = new TreeItem(this, item.Parent, item, indentLevel);
        // The TreeItem lives in the Tag of column 0. GetTreeItem reads it back from there, so
        // every row needs this cell before any lookup.
        this[rowNumber, TagColumn].Tag = treeItem;    // item may become parent in next, recursive expansion cycle
        if (indentLevel > 0) {
          this[rowNumber, TagColumn].VisualModel = GetVisualModel(treeItem.Item, VisualModelType.neutral);
          // The tag cell spans all indentation columns before the node cell, so the expander sits
          // at column indentLevel.
          this[rowNumber, TagColumn].ColumnSpan = indentLevel;    // make indentLevels elements in one unit.
          // If cell has some value, then put an unselectable behaviour to the cell
          if (item is Parameter)
            this[rowNumber, TagColumn].Behaviors.Add(SourceGrid2.BehaviorModels.Unselectable.Default);
          // make last column an expander column
          this[rowNumber, indentLevel] = new Cell();
        }

        Cell nodeCell = GetNodeCell(rowNumber);
        int parentRow = -1;
        if (item.HasChildren) {
          // A node opens when Nodes remembers it as Open or when an expand-all is running. Its
          // children are inserted recursively, so rowNumber is moved past the whole subtree.
          if (Nodes[item.ID] == TreeItem.TreeItemState.Open || ExpandAllNodes) {
            parentRow = rowNumber;
            ExpandNode(ref parentRow, treeItem); // calls insertLine(..) and resets rowNumber
          }
          else SetState(rowNumber, TreeItem.TreeItemState.Closed);
        }
        else {
          // Remove the was previously set wrong NodeStates (e.g. after switching of a design configuration or setting a item exclusive)
		      if (treeItem.State != TreeItem.TreeItemState.None) {
            CustomEvents ce = GetCustomEvents(nodeCell);
            ce.Click -= new PositionEventHandler(Node_Click);
		      }
          treeItem.State = TreeItem.TreeItemState.None;
          this[rowNumber, indentLevel].VisualModel = GetVisualModel(treeItem.Item, VisualModelType.neutral);
        }

						
        // addet an empty cell...
        Cell nameCell = new Cell();
        this[rowNumber, indentLevel+1] = nameCell;
        if (item is Parameter) {
          this[rowNumber, indentLevel].Behaviors.Add(SourceGrid2.BehaviorModels.Unselectable.Default);
          // Parameter rows stretch the name across every column to the right, leaving no editor
          // column.
          nameCell.ColumnSpan = this.ColumnsCount - indentLevel - 1;
          nameCell.Behaviors.Add(SourceGrid2.BehaviorModels.Unselectable.Default);
        }
        else {
          nameCell.ColumnSpan = ColSpan(indentLevel+1);
        }
        // add name of node
        if (item is Association) {
          nameCell.Value = ((Association) item).Name;
        }
        else {
          nameCell.Value = item.Name;
        }
        nameCell.VisualModel = GetVisualModel(treeItem.Item, VisualModelType.name);
			
        ConnectMenu(item.GetContextMenu(), nameCell);

        // add an editor column after indentAndIconColumns, if item has options.
        InsertEditor(ref rowNumber, treeItem);

        // After an expansion, parentRow holds the row following the last inserted child. Otherwise
        // the next line goes right below this one.
        if (parentRow > -1) {
          rowNumber = parentRow;
        }
        else {
          rowNumber = rowNumber + 1;
        }
      } finally {
        base.Redraw = oldRedraw;			
      }
    }
			
		private bool IsAreaType(Item item) {
			SubSystem subSystem = item as SubSystem;
			// NoneAreaType counts as matching every project.
			if (subSystem != null && subSystem.PDSubSystem.AreaType != AreaType.NoneAreaType && subSystem.PDSubSystem.AreaType != Project.AreaType) {
				return false;
			}
			return true;
		}
			
    /// <summary>
    /// Inserts a ComboBox control into cell given by row and Project.ColumnsCount - 1
    /// </summary>
    /// <param name="treeItem"> tree item, whose item might have options </param>
    protected virtual bool InsertEditor(ref int rowNumber, TreeItem treeItem) {
      Item item = treeItem.Item;
      DataModelBase dataModel = GetEditor(item);
      if (dataModel == null) { return false; }
      // The editor sits in the trailing band, shifted right by the indent level. Example:
      // maxIndent 3, gridColumns 2 gives 10 columns; at indent 1 the editor column is 10 - 1 - 3 +
      // 1 = 7 and spans 3 columns to the end.
      int editorColumn = this.ColumnsCount - 1 - maxIndent + treeItem.IndentLevel;
      treeItem.EditorColumn = editorColumn;

      Cell editor = new EnumCell(
        item,
        dataModel,
        GetVisualModel(item, VisualModelType.editor) 
      );

      editor.Tag = item; // EditingControlValueChanged passes Tag

      this[rowNumber, editorColumn] = editor;
      this[rowNumber, editorColumn].ColumnSpan = ColumnsCount - editorColumn;
      return true;
    }

		/// <summary>
		/// Shows the item's selected option in the editor cell of the row
		/// </summary>
		/// <param name="row">row of the item</param>
		public void SetOption(int row) {
			TreeItem treeItem = GetTreeItem(row);
			ushort selectedIndex = treeItem.Item.OptionIndex;
			string[] options = treeItem.Item.GetOptionList();
			string currentOption = (string) this[row, treeItem.EditorColumn].Value;
			// This throws if the row has no editor cell, or if OptionIndex is outside the option
			// list.
			if (currentOption.Equals(options[selectedIndex])) return;
			this[row, treeItem.EditorColumn].Value = options[selectedIndex];
		}

    public Nodes Nodes {
      get {
        if (nodes == null) {
          nodes = new Nodes();
        }
        return nodes;
      }
    }

    protected virtual void SetState(int row, TreeItem.TreeItemState newState) {
      TreeItem treeItem = GetTreeItem(row);
      // The call returns early when the state is unchanged, so the handler is not attached twice
      // and the visual model is not reset.
      if (newState == treeItem.State) { return; }  // no state change
      Cell cell = (Cell) this[row, treeItem.IndentLevel];
      VisualModelType visualModelType;
      switch (newState) {
      case TreeItem.TreeItemState.None:
        visualModelType = VisualModelType.neutral;
        break;
      case TreeItem.TreeItemState.Closed:
        visualModelType = VisualModelType.collapsed;
        break;
      case TreeItem.TreeItemState.Open:
        visualModelType = VisualModelType.expanded;
        break;
      default:
        throw new System.InvalidOperationException("{44747456-D7EB-4cdf-9850-A6B4105CF98A}Unexpexcted state.");
      }

      // The click handler is attached only when leaving None, so a node never gets two Node_Click
      // subscriptions. It is detached again when returning to None.
      switch (treeItem.State) {
      case TreeItem.TreeItemState.None:
        cell.VisualModel = GetVisualModel(treeItem.Item, visualModelType);
        CustomEvents myClick = GetCustomEvents(cell);
        myClick.Click += new PositionEventHandler(Node_Click);
        break;
      case TreeItem.TreeItemState.Closed:
      case TreeItem.TreeItemState.Open:
        if (newState == TreeItem.TreeItemState.None) {
            CustomEvents ce = GetCustomEvents(cell);
            ce.Click -= new PositionEventHandler(Node_Click);
        }
        cell.VisualModel = GetVisualModel(treeItem.Item, visualModelType);
        break;
      default:
        throw new System.InvalidOperationException("{5A0C8F23-B612-46db-AD36-AE14419FDE97}Unexpexcted state.");
      }
      treeItem.State = newState;
    }

    /// <summary>
    /// Returns the cell's existing CustomEvents behaviour, or adds a new one, so handlers always
    /// attach to a single instance.
    /// </summary>
    private SourceGrid2.BehaviorModels.CustomEvents GetCustomEvents(Cell cell) {
      BehaviorModelCollection behaviours = cell.Behaviors;
      int l = behaviours.Count;
      for (int i = 0; i < l; i++) {
        if (behaviours[i] is CustomEvents) {
          return (CustomEvents) behaviours[i];
        }
      }
      CustomEvents ce = new CustomEvents();
      cell.Behaviors.Add(ce);
      return ce;
    }

    protected virtual void ExpandNode(ref int row, TreeItem treeItem) {
      if (!treeItem.Item.HasChildren) {
        return;
      }
      Item[] children = treeItem.Item.Children();
      ushort indentLevel = (ushort) (treeItem.IndentLevel + 1);
      int childRow = row + 1;
      int newRow = row;
      bool oldRedraw = Redraw;

      try {
        base.Redraw = false; // avoid flickering
        for (ushort i = 0; i < children.Length; i++) {
          Item child = children[i];
          InsertLine(ref childRow, child, indentLevel);
        }

        SetState(row, TreeItem.TreeItemState.Open);
        // The caller's row is moved to the first row after the inserted children.
        row = childRow;
      }
      finally {
        if (oldRedraw) {
          // Resetting the focus cell, while redraw is on, stops the grid from scrolling to an
          // unexpected place.
          SetFocusCell(this[newRow, treeItem.NameColumn]); // seems to be silly, but without doing this, grid scrolls around nonsense
        }
        base.Redraw = oldRedraw;     
      }
    }

    private bool expandAllNodes;

    private bool ExpandAllNodes {
      get { return expandAllNodes; }
      set { expandAllNodes = value; }
    }

    protected void BaseFunctionExpandAll(int row) {
      ExpandAllNodes = true;
      TreeItem treeItem = GetTreeItem(row);
      // don't need to change node's state which is open or it can be removed,
      // save state to remember, after everything special states are to be removed
      InternalCollapseNode(row, treeItem, false);
      ExpandNode(ref row, treeItem);
      ExpandAllNodes = false;
    }

	  /// <summary>
	  /// Does not expand one extra node if first node is openState
	  /// </summary>
	  public void ExpandAll() {
		  Logging.WriteLineStartTime("{932FDED0-FF81-4cd8-B29F-4A0DDE92DF39}Starting expanding all nodes.");
		  this.InternalExpandAll(false); // SLOW
		  Logging.WriteLine("{7CAB344F-0340-4161-8536-015251FBF86E}Expand all nodes ended.");
	  }
		
	  /// <summary>
	  /// Does not expand one extra node if first node is openState
	  /// </summary>
	  /// <param name="expandWithOpenStateOnly">Expand only with node state open</param>
    public void InternalExpandAll(bool expandWithOpenStateOnly) {
      Cursor currentCursor = Cursor.Current;
      Cursor.Current = Cursors.WaitCursor;
      try {
        if (!expandWithOpenStateOnly) {
          // could also be done by normal expansion, but is way slower, which is why it's done seperately 
          CollapseAll(); // will clear all states
          ExpandAllNodes = true;
        }
        int row = 0;
        bool oldRedraw = Redraw;
        try {
          base.Redraw = false;
          while (GetNextNode(ref row, 0)) {
            TreeItem treeItem = GetTreeItem(row);
            // When only open nodes are restored, closed top-level nodes are stepped over and stay
            // closed.
            if (expandWithOpenStateOnly && treeItem.State == TreeItem.TreeItemState.Closed) {
              row++; // skip
            } else {
              ExpandNode(ref row, GetTreeItem(row));
            }
          }
        }
        finally {
			    base.Redraw = oldRedraw;
				  ExpandAllNodes = false;
          int firstRow = this.FirstTreeItemRow;
          if (firstRow > -1 && !expandWithOpenStateOnly) {
            SetFocusCell(this[firstRow, GetTreeItem(firstRow).NameColumn]); // expand to force reset of grids
          }
        }
      }
      finally {
        // change Cursor back to normal
        if (currentCursor != null) { Cursor.Current = currentCursor; }
      }
    }

    internal bool GetNextItem(ref int row, int indentLevel) {
      for (int i = row; i < RowsCount; i++) {
        TreeItem treeItem = GetTreeItem(i);
        if (treeItem.IndentLevel > indentLevel) {
          row = i;
          return true;
        }
      }
      return false;
    }

    /**
     * @param row [in out] input: first row to be checked, output: next row in column 0 starting from row (param) with indentLevel indentLevel.
     */
    internal bool GetNextNode(ref int row, int indentLevel) {
      // Only rows at exactly this indent level that are expandable count. Leaf rows are skipped.
      for (int i = row; i < RowsCount; i++) {
        TreeItem treeItem = GetTreeItem(i);
        if (treeItem.IndentLevel == indentLevel) {
          if (treeItem.State == TreeItem.TreeItemState.Closed || treeItem.State == TreeItem.TreeItemState.Open) {
            row = i;
            return true;
          }
        }
      }
      return false;
    }

    public void CollapseAll() {
      Logging.WriteLineStartTime("{BC13629C-3F32-4d98-87A6-58028FD69DD0}Starting collapse all nodes.");
      this.InternalCollapseAll(true);
      Logging.WriteLine("{A87E8FAA-88EF-4f04-93E9-8B8BA874DD12}Collapse all nodes ended.");
    }

    public void InternalCollapseAll(bool changeNodeStates) {
      Cursor currentCursor = Cursor.Current;
      Cursor.Current = Cursors.WaitCursor;

      int row = 0;
      bool oldRedraw = Redraw;
      try {
        try {
          base.Redraw = false;
          while (GetNextNode(ref row, 0)) {
            InternalCollapseNode(row, GetTreeItem(row), changeNodeStates);
            // row is advanced past the collapsed node, because its children are now removed.
            row++;
          }
        } finally {
          base.Redraw = oldRedraw;
          if(changeNodeStates) {
            this.Nodes.CollapseAll();
          }

          //The root node should be focused
          int firstRow = this.FirstTreeItemRow;
          if (firstRow > -1) {
            if (changeNodeStates) {
              SetFocusCell(this[firstRow, GetTreeItem(firstRow).NameColumn]); // expand to force reset of grids
            }
          }
        }
      }
      finally {
        // change Cursor back to normal
        if (currentCursor != null) { Cursor.Current = currentCursor; }
      }
    }

    public System.Drawing.Point PointAtPosition(int row, int column) {
      Rectangle rect = PositionToDisplayRect(new Position(row, column));
			Point p = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
			return p;
    }

    protected void InternalCollapseNode(int row, TreeItem treeItem, bool changeNodeState) {
      // Nodes that are closed or have no children have nothing to remove.
      if (treeItem.State == TreeItem.TreeItemState.Closed || treeItem.State == TreeItem.TreeItemState.None) { return; }
      Remove(row, treeItem.Item, treeItem.IndentLevel);
      if (changeNodeState) {
        SetState(row, TreeItem.TreeItemState.Closed); // Arrow must be changed
      }

			if (Redraw) SetFocusCell(this[row, treeItem.NameColumn]); // expand to force reset of grids
    }

    protected virtual void CollapseNode(int row, TreeItem treeItem) {
      Logging.WriteLineStartTime(
        "{9E2D3FC9-41D3-4a0f-B325-C013A9432DE8}Starting collapse node for "+treeItem.Item.Name+".");
      InternalCollapseNode(row, treeItem, true);
		Logging.WriteLine("{DF2426F2-8FE7-48f2-99E3-D2DB8A00054B}Collapse node ended.", 500);
    }

    private int FirstTreeItemRow {
      get {
        for (int i = 0; i < RowsCount; i++) {
          // Rows without a TreeItem tag are skipped. The result is -1 when the grid has no tree
          // rows.
          if (GetTreeItem(i) != null) {
            return i;
          }
        }
      return -1;
      }
    }


    // can only be called if indentLevel already insetted (e.g. first insert name, then call ColSpan)
    protected int ColSpan(int col) {
      // The name cell stops maxIndent columns before the end so the editor columns keep room.
      // Example: 10 columns, maxIndent 3, name at column 2 gives a span of 10 - 2 - 3 = 5.
      return ColumnsCount - col - maxIndent;
    }

    private void Node_Click(object sender, PositionEventArgs e) {
      Cursor currentCursor = Cursor.Current;
      // change Cursor to wait Cursor
      Cursor.Current = Cursors.WaitCursor;
      try {
        Cell cell = (Cell) e.Cell;
        int row = cell.Row;
        TreeItem treeItem = GetTreeItem(cell.Row);
        // Only expandable rows get this handler, so a None state is treated as an error.
        switch (treeItem.State) {
        case TreeItem.TreeItemState.Closed:  //open the lines, which belongs to this entry
          ExpandNode(ref row, treeItem);
          AutoSizeAll();
          break;
        case TreeItem.TreeItemState.Open:   // close the lines, which belongs to this entry and remove them from gui
          CollapseNode(row, treeItem);
          AutoSizeAll();
          break;
        default:
          throw new System.InvalidOperationException("{40370550-BDEB-4c11-8DF2-B998C2FF3FD3}Unexpected Node State.");
        }
      }
      finally {
        // change Cursor back to normal
        if (currentCursor != null) { Cursor.Current = currentCursor; }
      }
    }

    private void ceName_ContextMenuPopUp(object sender, PositionContextMenuEventArgs e) {
      Cell cell = (Cell) e.Cell;
      TreeItem treeItem = GetTreeItem(cell.Row);
      this.ContextMenu = treeItem.Item.GetContextMenu();
    }

    /// <summary>
    /// Check all rows for item
    /// </summary>
    /// <returns>first row with item, -1 if not found</returns>
    internal int GetRow(Item item) {
      return GetRow(0, item);
    }
    /// <summary>
    /// Check all rows for item in intervall [startRow, this.RowsCount - 1]
    /// </summary>
    /// <param name="item">Compares with <c>Equals</c>, because you might pass <c>Parameters</c> and <c>Associations</c></param>
    /// <returns>first row with item, -1 if not found</returns>
    internal int GetRow(int startRow, Item item) {
      return GetRow(startRow, this.RowsCount, item);
    }
    /// <summary>
    /// Check all rows for item
    /// </summary>
    /// <param name="endRow">first row not to be checked</param>
    /// <param name="item">Compares with <c>Equals</c>, because you might pass <c>Parameters</c> and <c>Associations</c></param>
    /// <returns>first row with item inside intervall <c>[startRow, endRow)</c>, -1 if not found</returns>
    internal int GetRow(int startRow, int endRow, Item item) {
      // Rows in the range must carry a TreeItem. A row without one throws.
      for (int i = startRow; i < endRow; i += 1) {
        TreeItem curRow = GetTreeItem(i);
        if (curRow.Item.Equals(item)) {
          return i;
        }
      }
      return -1; // not found
    }

	  public void RemoveLine(int row) {
		  this.Rows.Remove(row);
	  }
		
    public void Remove(int startRow, Item parentItem, ushort indentLevel) {
      // The range starts one past startRow, so the node row itself is never removed, even when
      // startRow is 0.
      int indexOfFirstRowExcl = startRow + 1;
      int countOfItemsToBeRemoved = 0;

	    for (int i = indexOfFirstRowExcl; i < RowsCount; i++) {
		    TreeItem treeItem = GetTreeItem(i);
		    // Scanning stops at the first row that is at or above indentLevel, unless it is a
		    // sibling at the same level with the same parent. Such siblings are removed with the
		    // children.
		    if (treeItem.IndentLevel <= indentLevel && !(treeItem.IndentLevel == indentLevel && treeItem.ParentItem.Equals(parentItem))) {
				    // break not continue, since break should always work, when indentLevel and particular affiliation has changed. condition therefore always true.
				    break; 
		    }
		    countOfItemsToBeRemoved++;
	    }
      
      // just to make it clear not only suppress subsequent removal with countOfRows = 0
      if (countOfItemsToBeRemoved > 0) {
        // this range starts after specified specified startRow
        // this range should never remove startRow, e.g. if startRow = 0 indeed use Rows.RemoveRange(startRow+1, countOfRows) to avoid erasing startRow
        Rows.RemoveRange(indexOfFirstRowExcl, countOfItemsToBeRemoved);
      }
    }

    public TreeItem GetTreeItem(int row) {
		  TreeItem treeItem = this[row, TagColumn].Tag as TreeItem;
		  return treeItem;
    }
  }
}
