// Stand-in for the SourceGrid2 grid library (not served by any registry): the value, event and
// enum types the project uses, written from its callers.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace SourceGrid2
{
    public struct Position
    {
        int row, column;
        public Position(int row, int column) { this.row = row; this.column = column; }
        public int Row { get { return row; } }
        public int Column { get { return column; } }
        public static readonly Position Empty = new Position(-1, -1);
        public bool IsEmpty() { return row < 0 || column < 0; }
        public static bool operator ==(Position a, Position b) { return a.row == b.row && a.column == b.column; }
        public static bool operator !=(Position a, Position b) { return !(a == b); }
        public override bool Equals(object o) { return o is Position && (Position)o == this; }
        public override int GetHashCode() { return row * 397 ^ column; }
        public override string ToString() { return row + ";" + column; }
    }

    public struct Range
    {
        Position start;
        int rowsCount;
        public Range(Position start, int rowsCount) { this.start = start; this.rowsCount = rowsCount; }
        public Position Start { get { return start; } }
        public int RowsCount { get { return rowsCount; } }
        public bool IsEmpty() { return start.IsEmpty(); }
    }

    [Flags] public enum AutoSizeMode { None = 0, Width = 1, Height = 2, EnableAutoSize = 4, EnableStretch = 8 }
    [Flags] public enum EditableMode { None = 0, Focus = 1, SingleClick = 2, DoubleClick = 4, AnyKey = 8, F2Key = 16 }
    [Flags] public enum GridSpecialKeys { None = 0, Ctrl_C = 1, Ctrl_V = 2, Ctrl_X = 4, Delete = 8, Arrows = 16, Tab = 32, PageDownUp = 64, Enter = 128, Escape = 256, Control = 512, Shift = 1024, ShiftTab = 2048, PageDown = 4096, PageUp = 8192 }
    public enum GridSelectionMode { Cell, Row, Col }
    [Flags] public enum ContextMenuStyle { None = 0, ColumnResize = 1, RowResize = 2, AutoSize = 4, ClearSelection = 8, CopyPasteSelection = 16, CellContextMenu = 32 }
    public enum FocusStyle { None, RemoveFocusCellOnLeave }
    public enum CommonBorderStyle { FlatStraightBorder, Raised, Inset }
    public enum DrawCellStatus { Normal, Focus, Selected }

    public struct Border
    {
        Color color;
        int width;
        public Border(Color color, int width) { this.color = color; this.width = width; }
        public Color Color { get { return color; } }
        public int Width { get { return width; } }
    }

    public struct RectangleBorder
    {
        Border top, bottom, left, right;
        public RectangleBorder(Border top, Border bottom, Border left, Border right)
        {
            this.top = top; this.bottom = bottom; this.left = left; this.right = right;
        }
        public Border Top { get { return top; } }
        public Border Bottom { get { return bottom; } }
        public Border Left { get { return left; } }
        public Border Right { get { return right; } }
        public static readonly RectangleBorder NoBorder = new RectangleBorder();
        public static RectangleBorder FormatBorder(CommonBorderStyle style, int width, Color shadow, Color light)
        {
            Border b = new Border(shadow, width);
            return style == CommonBorderStyle.FlatStraightBorder ? new RectangleBorder(b, b, b, b)
                : new RectangleBorder(new Border(light, width), b, new Border(light, width), b);
        }
    }

    public class SourceGridException : Exception
    {
        public SourceGridException(string message) : base(message) { }
    }

    public class ValidatingEventArgs : System.ComponentModel.CancelEventArgs
    {
        public object NewValue { get; set; }
    }

    public class ValidatingCellEventArgs : ValidatingEventArgs
    {
        public ValidatingCellEventArgs(Cells.ICellVirtual cell, object newValue) { Cell = cell; NewValue = newValue; }
        public Cells.ICellVirtual Cell { get; private set; }
    }
    public delegate void ValidatingCellEventHandler(object sender, ValidatingCellEventArgs e);

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position, Cells.ICellVirtual cell) { Position = position; Cell = cell; }
        public Position Position { get; private set; }
        public Cells.ICellVirtual Cell { get; private set; }
    }
    public class PositionCancelEventArgs : PositionEventArgs
    {
        public PositionCancelEventArgs(Position position, Cells.ICellVirtual cell) : base(position, cell) { }
        public bool Cancel { get; set; }
    }
    public class PositionMouseEventArgs : PositionEventArgs
    {
        public PositionMouseEventArgs(Position position, Cells.ICellVirtual cell, MouseEventArgs e) : base(position, cell) { MouseEventArgs = e; }
        public MouseEventArgs MouseEventArgs { get; private set; }
    }
    public class PositionContextMenuEventArgs : PositionEventArgs
    {
        public PositionContextMenuEventArgs(Position position, Cells.ICellVirtual cell, MenuCollection menu) : base(position, cell) { ContextMenu = menu; }
        public MenuCollection ContextMenu { get; private set; }
    }
    public delegate void PositionEventHandler(object sender, PositionEventArgs e);
    public delegate void PositionCancelEventHandler(object sender, PositionCancelEventArgs e);
    public delegate void PositionMouseEventHandler(object sender, PositionMouseEventArgs e);
    public delegate void PositionContextMenuEventHandler(object sender, PositionContextMenuEventArgs e);

    public class MenuCollection : CollectionBase
    {
        public int Add(MenuItem item) { return List.Add(item); }
        public MenuItem this[int index] { get { return (MenuItem)List[index]; } }
    }

    public class ColumnInfo
    {
        internal GridVirtual grid;
        int width = 60;
        public int Width { get { return width; } set { width = Math.Max(0, value); grid.OnLayoutChanged(); } }
        public int Left
        {
            get
            {
                int left = 0;
                for (int i = 0; i < grid.Columns.Count && grid.Columns[i] != this; i++) left += grid.Columns[i].Width;
                return left;
            }
        }
        public int Right { get { return Left + Width; } }
        public AutoSizeMode AutoSizeMode { get; set; } = AutoSizeMode.EnableAutoSize | AutoSizeMode.EnableStretch;
    }

    public class RowInfo
    {
        internal GridVirtual grid;
        int height = 20;
        public int Index { get { return grid.Rows.IndexOf(this); } }
        public int Height { get { return height; } set { height = Math.Max(0, value); grid.OnLayoutChanged(); } }
        public int Top
        {
            get
            {
                int top = 0;
                for (int i = 0; i < grid.RowsCount && grid.Rows[i] != this; i++) top += grid.Rows[i].Height;
                return top;
            }
        }
        public int Bottom { get { return Top + Height; } }
        public AutoSizeMode AutoSizeMode { get; set; } = AutoSizeMode.EnableAutoSize | AutoSizeMode.EnableStretch;
    }

    public class ColumnInfoCollection
    {
        internal readonly ArrayList list = new ArrayList();
        public ColumnInfo this[int index] { get { return (ColumnInfo)list[index]; } }
        public int Count { get { return list.Count; } }
        public int Right { get { int w = 0; foreach (ColumnInfo c in list) w += c.Width; return w; } }
    }

    public class RowInfoCollection
    {
        readonly GridVirtual grid;
        internal readonly ArrayList list = new ArrayList();
        internal RowInfoCollection(GridVirtual grid) { this.grid = grid; }
        public RowInfo this[int index] { get { return (RowInfo)list[index]; } }
        public int Bottom { get { int h = 0; foreach (RowInfo r in list) h += r.Height; return h; } }
        internal int IndexOf(RowInfo row) { return list.IndexOf(row); }

        /// <summary>Inserts an empty row before index; the rows below move down.</summary>
        public void Insert(int index)
        {
            if (index < 0 || index > list.Count) throw new ArgumentOutOfRangeException("index");
            list.Insert(index, new RowInfo { grid = grid });
            grid.OnRowsInserted(index, 1);
        }
        public void Remove(int index) { RemoveRange(index, 1); }
        public void RemoveRange(int start, int count)
        {
            list.RemoveRange(start, count);
            grid.OnRowsRemoved(start, count);
        }
    }

    /// <summary>Control to Position: the editors placed over their cells.</summary>
    public class LinkedControlsList : Hashtable { }

    /// <summary>The surface the cells are drawn on and the editors are placed on.</summary>
    public class GridSubPanel : Panel
    {
        public GridSubPanel()
        {
            SetStyle(ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            TabStop = true;
        }
        protected override bool IsInputKey(Keys keyData)
        {
            return true;
        }
    }
}
