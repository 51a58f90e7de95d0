/*
 * Shows a project's parameters as rows in a tree grid, with an editor row under each item that has
 * an editor. Setting Project moves the OnDeviceChanged subscription to the new project, and a
 * change with the Other specifier rebuilds the grid through ShowParameters. Setting Parameters
 * also rebuilds it. Each rebuild adds a header line, then one line per valid parameter, and
 * InsertEditor adds the editor rows. Expand, collapse and state changes that land on an editor row
 * are moved onto the item row it belongs to.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SourceGrid2;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Real;
using SourceGrid2.Cells.Virtual;
using SourceGrid2.DataModels;
using MELMENEX.jaltaLor.GeneralLogic;
using MELMENEX.jaltaLor.PDBEnums;

namespace MELMENEX.jaltaLor.UIControls
{
  public class ParameterTree : TreeGrid
  {
    /// <summary>
    /// These static values go to the base constructor in this order, so every instance is built
    /// with the same indent, column count and widths.
    /// </summary>
    protected static ushort maxIndent = 6;
    protected static ushort gridColumns = 1;
    protected static ushort treeWidth = 20;
    protected static ushort gridColumnsWidth = 60;

    /// <summary>
    /// The parameters currently shown; assigning them through Parameters always triggers a full
    /// rebuild.
    /// </summary>
    private MELMENEX.jaltaLor.GeneralLogic.Parameter[] parameters;

    /// <summary>
    /// During a rebuild, the line whose item Equals this parameter has its numeric editor put into
    /// edit mode straight away.
    /// </summary>
    private MELMENEX.jaltaLor.GeneralLogic.Parameter numericEditCell;

    private string functionViewName;

    /// <summary>
    /// Keeps Attach and Detach from adding or removing the handler twice.
    /// </summary>
    private bool attached;

    // Used to insert parameters
    private int parameterIndex;

    private bool secondEditor;

    public ParameterTree()
      : base(maxIndent, gridColumns, treeWidth, gridColumnsWidth)
    {
    }

    public override MELMENEX.jaltaLor.GeneralLogic.Project Project
    {
      set
      {
        // Detaching first unhooks the old project and clears its rows before the new project is
        // stored.
        if (project != null)
          Detach();
        project = value;
        if (project != null)
          Attach();
      }
    }

    protected override void ProcessSpecialGridKey(KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Tab && FocusCell != null)
        base.ProcessSpecialGridKey(e);
      else
        base.ProcessSpecialGridKey(e);
    }

    public MELMENEX.jaltaLor.GeneralLogic.Parameter NumericEditCell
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

    public void Attach()
    {
      if (attached == false)
      {
        project.OnDeviceChanged += new MELMENEX.jaltaLor.GeneralLogic.DeviceChanged(project_OnDeviceChanged);
        attached = true;
      }
    }

    public void Detach()
    {
      if (attached == true)
      {
        // Assigning null rebuilds the grid, which leaves it with no rows.
        Parameters = null;
        // A freshly built delegate unsubscribes the handler because delegate equality compares
        // target and method.
        project.OnDeviceChanged -= new MELMENEX.jaltaLor.GeneralLogic.DeviceChanged(project_OnDeviceChanged);
        attached = false;
      }
    }

    private void project_OnDeviceChanged(Device device, ChangeEventArgs eventArgs)
    {
      ChangeEventSpecifier what = eventArgs.ChangeEventDescription.Specifier;

      switch (what)
      {
        // Only the Other specifier rebuilds the grid; all other specifiers are ignored.
        case ChangeEventSpecifier.Other :
          ShowParameters();
          break;
      }
    }

    public bool CanChangeSelection
    {
      get
      {
        // With no focus cell the selection may change; otherwise it is blocked while that cell is
        // editing.
        if (FocusCell == null)
          return true;

        Cell cell = FocusCell as Cell;
        return !cell.IsEditing();
      }
    }

    public void EndEdit()
    {
      if (FocusCell == null)
        return;
      Cell cell = FocusCell as Cell;
      cell.EndEdit(false);
    }

    private void ShowParameters()
    {
      // Scroll position and redraw flag are saved, and the finally block restores the flag even on
      // the early return.
      Point p = CustomScrollPosition;
      bool redraw = this.Redraw;

      try
      {
        this.Redraw = false;
        if (RowsCount > 0)
          Redim(0, ColumnsCount);

        // With null or no parameters the grid stays empty after the Redim to zero rows.
        if (parameters == null || parameters.Length == 0)
          return;

        int rowNumber = 0;
        UInt16 indentLevel = 0;
        // The header is built from the first parameter and advances rowNumber past its row.
        ParameterBase.InsertHeaderLine(ref rowNumber, FunctionViewName, parameters[0], this);
        secondEditor = false;
        // The loop uses the parameterIndex field, so other members can read the current position
        // during a rebuild.
        for (parameterIndex = 0; parameterIndex < parameters.Length; parameterIndex++)
        {
          MELMENEX.jaltaLor.GeneralLogic.Parameter p2 = parameters[parameterIndex];

          // Invalid parameters get no line; every other parameter is inserted at indent 0.
          if (p2.ParameterType != ParameterType.Invalid)
            InsertLine(ref rowNumber, p2, indentLevel);
        }

        AutoSizeAll();
        CustomScrollPosition = p;
      }
      finally
      {
        this.Redraw = redraw;
      }
    }

    public override void InsertLine(ref int rowNumber, Item item, UInt16 indentLevel)
    {
      // The row number is taken before the base call, and the editor row is expected one row
      // lower: an item inserted at row 4 has its editor at row 5.
      int rowNumberLine = rowNumber;
      base.InsertLine(ref rowNumber, item, indentLevel);

      if (NumericEditCell != null && item.Equals(NumericEditCell))
      {
        rowNumberLine += 1;

        TreeItem treeItem = GetTreeItem(rowNumberLine);
        Cell cell = (Cell)this[rowNumberLine, treeItem.EditorColumn];
        ((NumericCell)cell).StartEdit(new Position(rowNumberLine, treeItem.EditorColumn));
      }
    }

    public MELMENEX.jaltaLor.GeneralLogic.Parameter[] Parameters
    {
      set
      {
        parameters = value;
        ShowParameters();
      }
    }

    protected override bool InsertEditor(ref int rowNumber, TreeItem treeItem)
    {
      // Returns false without adding a row when the item has no editor cell.
      Cell cell = CreateEditorCell(treeItem.Item);
      if (cell == null)
        return false;

      Rows.Insert(++rowNumber);

      // Create tagging cell
      this[rowNumber, TagColumn] = new Cell();
      // The tag cell spans indent + 2 columns; at indent 1 it covers three columns and the editor
      // starts at column 3.
      this[rowNumber, TagColumn].ColumnSpan = (ushort)(treeItem.IndentLevel + 2);
      this[rowNumber, TagColumn].VisualModel = GetVisualModel(treeItem.Item, VisualModelType.neutral);
      TreeItem treeItem2 = new TreeItem(treeItem);
      treeItem2.State = TreeItem.TreeItemState.EditorRow;
      treeItem2.IndentLevel += 2;
      // The copied tree item is marked EditorRow, so the expand, collapse and state overrides can
      // recognise this row.
      treeItem2.EditorColumn = treeItem2.IndentLevel;
      this[rowNumber, TagColumn].Tag = treeItem2;

      this[rowNumber, (int)treeItem2.IndentLevel] = cell;
      // The editor cell fills every column from its indent to the last one.
      this[rowNumber, (int)treeItem2.IndentLevel].ColumnSpan = (ushort)(ColumnsCount - treeItem2.IndentLevel);
      if (treeItem2.Item is SymbolParameter)
      {
        // Set the height of the row to the image height
        Rows[rowNumber].Height = ((EnumBitmapCell)cell).Height;
      }

      return true;
    }

    private bool ExistsSecondEditor()
    {
      // Checks the parameters after the current loop position for one that exists, is visible and
      // has one of the listed types.
      for (int i = parameterIndex + 1; i < parameters.Length; i++)
      {
        MELMENEX.jaltaLor.GeneralLogic.Parameter parameter = parameters[i];

        if (parameter.Exists && parameter.Visible)
        {
          switch (parameter.ParameterType)
          {
            case ParameterType.ushortvalue:
            case ParameterType.longvalue:
            case ParameterType.REALValue:
            case ParameterType.StringValue:
            case ParameterType.Hyperlink:
            case ParameterType.PointX:
            case ParameterType.PointY:
            case ParameterType.BuiltInFunction:
            case ParameterType.SymbolSegment:
              return true;
            default:
              break;
          }
        }
      }

      return false;
    }

    private Cell CreateEditorCell(Item item)
    {
      MELMENEX.jaltaLor.GeneralLogic.Parameter parameter = item as MELMENEX.jaltaLor.GeneralLogic.Parameter;

      return ParameterBase.CreateEditorCell(parameter, GetVisualModel(item, VisualModelType.editor), GetEditor(parameter));
    }

    protected override DataModelBase GetEditor(Item item)
    {
      MELMENEX.jaltaLor.GeneralLogic.Parameter parameter = item as MELMENEX.jaltaLor.GeneralLogic.Parameter;

      return ParameterBase.GetEditor(parameter);
    }

    protected override void ExpandNode(ref int row, TreeItem treeItem)
    {
      // The original row is kept so that focus returns to the item's name cell afterwards; if an
      // editor row follows, the base expands below that row instead.
      int rowResult = row;
      if (row + 1 < RowsCount &&
          GetTreeItem(row + 1).State == TreeItem.TreeItemState.EditorRow)
        row++;

      bool redraw = this.Redraw;
      try
      {
        this.Redraw = false;

        base.ExpandNode(ref row, treeItem);
      }
      finally
      {
        // Need to work around unexpexted editor closing
        if (redraw)
          SetFocusCell(this[rowResult, treeItem.NameColumn]);
        this.Redraw = redraw;
      }
    }

    protected override void CollapseNode(int row, TreeItem treeItem)
    {
      // Same as in ExpandNode: if an editor row follows the item, the base collapses from that
      // row, and focus returns to the item's name cell.
      int rowResult = row;
      if (row + 1 < RowsCount &&
          GetTreeItem(row + 1).State == TreeItem.TreeItemState.EditorRow)
        row++;

      bool redraw = this.Redraw;
      try
      {
        this.Redraw = false;

        base.CollapseNode(row, treeItem);
      }
      finally
      {
        // Need to work around unexpexted editor closing
        if (redraw)
          SetFocusCell(this[rowResult, treeItem.NameColumn]);
        this.Redraw = redraw;
      }
    }

    protected override void SetState(int row, TreeItem.TreeItemState newState)
    {
      // A state change aimed at an editor row is applied to the item row directly above it.
      if (GetTreeItem(row).State == TreeItem.TreeItemState.EditorRow)
        row -= 1;

      base.SetState(row, newState);
    }
  }
}
