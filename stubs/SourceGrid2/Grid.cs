// Stand-in for the SourceGrid2 grid library (not served by any registry): the grid engine, written
// from the project's callers. One panel shows every cell; fixed rows and columns stay in place while
// the rest scrolls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Real;
using SourceGrid2.Cells.Virtual;
using SourceGrid2.BehaviorModels;

namespace SourceGrid2
{
    public abstract class GridVirtual : UserControl
    {
        readonly RowInfoCollection rows;
        readonly ColumnInfoCollection columns = new ColumnInfoCollection();
        readonly GridSubPanel panel = new GridSubPanel();
        readonly VScrollBar vScroll = new VScrollBar();
        readonly HScrollBar hScroll = new HScrollBar();
        readonly ToolTip toolTip = new ToolTip();
        readonly LinkedControlsList linkedControls = new LinkedControlsList();
        readonly Selection.SelectionBase selection;
        Position focusPosition = Position.Empty;
        bool redraw = true;
        int resizingColumn = -1, resizeStartX, resizeStartWidth;
        string shownToolTip;

        protected GridVirtual()
        {
            rows = new RowInfoCollection(this);
            selection = new Selection.SelectionBase(this);
            ContextMenu = new ContextMenu();
            Controls.Add(panel);
            Controls.Add(vScroll);
            Controls.Add(hScroll);
            vScroll.Visible = hScroll.Visible = false;
            vScroll.Scroll += delegate { RefreshLinkedControlsBounds(); panel.Invalidate(); };
            hScroll.Scroll += delegate { RefreshLinkedControlsBounds(); panel.Invalidate(); };
            panel.Paint += Panel_Paint;
            panel.MouseDown += Panel_MouseDown;
            panel.MouseUp += Panel_MouseUp;
            panel.MouseMove += Panel_MouseMove;
            panel.MouseDoubleClick += Panel_MouseDoubleClick;
            panel.MouseWheel += delegate (object s, MouseEventArgs e) { ScrollBy(vScroll, -e.Delta / 2); };
            panel.KeyDown += delegate (object s, KeyEventArgs e) { OnKeyDown(e); ProcessGridKey(e); };
            panel.KeyPress += delegate (object s, KeyPressEventArgs e) { OnKeyPress(e); ProcessGridChar(e); };
            panel.DragOver += delegate (object s, DragEventArgs e) { OnDragOver(e); };
            panel.DragDrop += delegate (object s, DragEventArgs e) { OnDragDrop(e); };
            panel.DragEnter += delegate (object s, DragEventArgs e) { OnDragEnter(e); };
            panel.DragLeave += delegate (object s, EventArgs e) { OnDragLeave(e); };
            GridToolTipActive = true;
            SpecialKeys = GridSpecialKeys.Arrows | GridSpecialKeys.Tab | GridSpecialKeys.Enter | GridSpecialKeys.Escape | GridSpecialKeys.PageDownUp;
        }

        #region rows, columns, cells
        public int RowsCount { get { return rows.list.Count; } }
        public int ColumnsCount { get { return columns.Count; } set { Redim(RowsCount, value); } }
        public RowInfoCollection Rows { get { return rows; } }
        public ColumnInfoCollection Columns { get { return columns; } }
        public int FixedRows { get; set; }
        public int FixedColumns { get; set; }

        /// <summary>Resizes the grid; the cells inside the new bounds stay.</summary>
        public virtual void Redim(int rowsCount, int colsCount)
        {
            if (RowsCount > rowsCount) rows.RemoveRange(rowsCount, RowsCount - rowsCount);
            while (columns.Count > colsCount) columns.list.RemoveAt(columns.Count - 1);
            while (columns.Count < colsCount) columns.list.Add(new ColumnInfo { grid = this });
            OnColumnsChanged();
            while (RowsCount < rowsCount) rows.Insert(RowsCount);
            OnLayoutChanged();
        }

        public abstract ICellVirtual GetCell(int row, int col);
        public ICellVirtual GetCell(Position p) { return p.IsEmpty() ? null : GetCell(p.Row, p.Column); }
        protected internal virtual void OnRowsInserted(int index, int count) { OnLayoutChanged(); }
        protected internal virtual void OnRowsRemoved(int index, int count)
        {
            if (!focusPosition.IsEmpty() && focusPosition.Row >= index)
                focusPosition = focusPosition.Row >= index + count ? new Position(focusPosition.Row - count, focusPosition.Column) : Position.Empty;
            MouseDownPosition = MouseCellPosition = Position.Empty;
            OnLayoutChanged();
        }
        protected virtual void OnColumnsChanged() { }

        /// <summary>The number of columns the cell at a position covers.</summary>
        protected virtual int GetColumnSpan(int row, int col) { return 1; }

        /// <summary>The position of the cell that covers a position (itself or a spanning cell to its left).</summary>
        Position Owner(int row, int col)
        {
            for (int c = col; c >= 0; c--)
                if (GetCell(row, c) != null)
                    return c + GetColumnSpan(row, c) > col ? new Position(row, c) : new Position(row, col);
            return new Position(row, col);
        }
        #endregion

        #region panels and layout
        /// <summary>
        /// Every position gives the same single panel here, unlike SourceGrid2, which returns the
        /// top-left, top, left or scrollable panel according to whether the position's row and
        /// column are fixed.
        /// </summary>
        public GridSubPanel PanelAtPosition(Position p) { return panel; }
        public GridSubPanel ScrollablePanel { get { return panel; } }
        public GridSubPanel LeftPanel { get { return panel; } }
        public GridSubPanel TopPanel { get { return panel; } }
        public GridSubPanel TopLeftPanel { get { return panel; } }
        public LinkedControlsList LinkedControls { get { return linkedControls; } }

        /// <summary>The visible cell area: the client area less the scroll bars.</summary>
        public override Rectangle DisplayRectangle { get { return panel.Bounds; } }

        public bool Redraw
        {
            get { return redraw; }
            set { redraw = value; if (value) OnLayoutChanged(); }
        }

        internal void OnLayoutChanged()
        {
            // column widths set while laying out (stretching) are taken by the layout running
            if (!redraw || layingOut) return;
            layingOut = true;
            try { Layout(); }
            finally { layingOut = false; }
        }

        private bool layingOut;

        private void Layout()
        {
            Rectangle client = ClientRectangle;
            int contentWidth = columns.Right, contentHeight = rows.Bottom;
            bool needV = contentHeight > client.Height;
            bool needH = contentWidth > client.Width - (needV ? vScroll.Width : 0);
            if (needH)
            {
                // the grid asks its owner first; a tree grid stretches its columns instead
                InsertHScrollBar();
                contentWidth = columns.Right;
                needH = contentWidth > client.Width - (needV ? vScroll.Width : 0);
            }
            needV = contentHeight > client.Height - (needH ? hScroll.Height : 0);
            int width = client.Width - (needV ? vScroll.Width : 0), height = client.Height - (needH ? hScroll.Height : 0);
            panel.SetBounds(0, 0, Math.Max(0, width), Math.Max(0, height));
            SetScrollBar(vScroll, needV, contentHeight, height);
            SetScrollBar(hScroll, needH, contentWidth, width);
            vScroll.SetBounds(width, 0, vScroll.Width, height);
            hScroll.SetBounds(0, height, width, hScroll.Height);
            RefreshLinkedControlsBounds();
            panel.Invalidate();
        }

        static void SetScrollBar(ScrollBar bar, bool needed, int content, int visible)
        {
            bar.Visible = needed;
            if (!needed) { bar.Value = 0; return; }
            bar.Maximum = content;
            bar.LargeChange = Math.Max(1, visible);
            bar.SmallChange = 20;
            bar.Value = Math.Min(bar.Value, Math.Max(0, content - visible + 1));
        }

        void ScrollBy(ScrollBar bar, int delta)
        {
            if (!bar.Visible) return;
            bar.Value = Math.Max(bar.Minimum, Math.Min(bar.Maximum - bar.LargeChange + 1, bar.Value + delta));
            RefreshLinkedControlsBounds();
            panel.Invalidate();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            OnLayoutChanged();
        }

        public Point CustomScrollPosition
        {
            get { return new Point(-hScroll.Value, -vScroll.Value); }
            set
            {
                OnLayoutChanged();
                if (hScroll.Visible) hScroll.Value = Math.Max(hScroll.Minimum, Math.Min(hScroll.Maximum, -value.X));
                if (vScroll.Visible) vScroll.Value = Math.Max(vScroll.Minimum, Math.Min(vScroll.Maximum, -value.Y));
                RefreshLinkedControlsBounds();
                panel.Invalidate();
            }
        }

        /// <summary>The rectangle of a cell in grid-client coordinates, spans included.</summary>
        public Rectangle PositionToDisplayRect(Position p)
        {
            if (p.IsEmpty() || p.Row >= RowsCount || p.Column >= ColumnsCount) return Rectangle.Empty;
            int span = Math.Max(1, GetColumnSpan(p.Row, p.Column));
            int width = 0;
            for (int c = p.Column; c < Math.Min(ColumnsCount, p.Column + span); c++) width += columns[c].Width;
            int x = columns[p.Column].Left - (p.Column < FixedColumns ? 0 : hScroll.Value);
            int y = rows[p.Row].Top - (p.Row < FixedRows ? 0 : vScroll.Value);
            return new Rectangle(x, y, width, rows[p.Row].Height);
        }

        /// <summary>The cell position at a point in grid-client coordinates, or Position.Empty.</summary>
        public Position PositionAtPoint(Point p)
        {
            int row = -1, col = -1;
            for (int r = 0; r < RowsCount && row < 0; r++)
            {
                int top = rows[r].Top - (r < FixedRows ? 0 : vScroll.Value);
                if (p.Y >= top && p.Y < top + rows[r].Height && (r < FixedRows || p.Y >= FixedHeight)) row = r;
            }
            for (int c = 0; c < ColumnsCount && col < 0; c++)
            {
                int left = columns[c].Left - (c < FixedColumns ? 0 : hScroll.Value);
                if (p.X >= left && p.X < left + columns[c].Width && (c < FixedColumns || p.X >= FixedWidth)) col = c;
            }
            return row < 0 || col < 0 ? Position.Empty : Owner(row, col);
        }

        int FixedHeight { get { int h = 0; for (int r = 0; r < Math.Min(FixedRows, RowsCount); r++) h += rows[r].Height; return h; } }
        int FixedWidth { get { int w = 0; for (int c = 0; c < Math.Min(FixedColumns, ColumnsCount); c++) w += columns[c].Width; return w; } }

        public Rectangle RectangleRelativeToAbsolute(Rectangle r)
        {
            return new Rectangle(r.X + hScroll.Value, r.Y + vScroll.Value, r.Width, r.Height);
        }

        public void RefreshLinkedControlsBounds()
        {
            foreach (DictionaryEntry entry in linkedControls)
            {
                Rectangle rect = PositionToDisplayRect((Position)entry.Value);
                ((Control)entry.Key).Bounds = rect;
            }
        }

        public bool IsCellVisible(Position p)
        {
            Rectangle rect = PositionToDisplayRect(p);
            return !rect.IsEmpty && panel.ClientRectangle.Contains(rect.Location) && rect.Bottom <= panel.Height;
        }

        public void ShowCell(Position p)
        {
            if (p.IsEmpty() || p.Row >= RowsCount) return;
            int top = rows[p.Row].Top, bottom = rows[p.Row].Bottom;
            if (p.Row >= FixedRows && vScroll.Visible)
            {
                if (top - FixedHeight < vScroll.Value) ScrollBy(vScroll, top - FixedHeight - vScroll.Value);
                else if (bottom > vScroll.Value + panel.Height) ScrollBy(vScroll, bottom - vScroll.Value - panel.Height);
            }
            if (p.Column >= FixedColumns && hScroll.Visible && p.Column < ColumnsCount)
            {
                int left = columns[p.Column].Left;
                if (left - FixedWidth < hScroll.Value) ScrollBy(hScroll, left - FixedWidth - hScroll.Value);
                else if (columns[p.Column].Right > hScroll.Value + panel.Width) ScrollBy(hScroll, columns[p.Column].Right - hScroll.Value - panel.Width);
            }
        }
        #endregion

        #region auto size
        public bool CustomSort { get; set; }
        public bool GridToolTipActive { get; set; }
        public int AutoSizeMinHeight { get; set; } = 20;
        public int AutoSizeMinWidth { get; set; } = 20;
        public bool AutoStretchColumnsToFitWidth { get; set; }
        public bool AutoStretchRowsToFitHeight { get; set; }
        public GridSpecialKeys SpecialKeys { get; set; }
        public ContextMenuStyle ContextMenuStyle { get; set; }
        public FocusStyle FocusStyle { get; set; }

        public virtual void AutoSizeAll()
        {
            bool old = redraw;
            redraw = false;
            for (int c = 0; c < ColumnsCount; c++) AutoSizeColumnRange(c, AutoSizeMinWidth, 0, RowsCount - 1);
            using (Graphics g = CreateGraphics())
                for (int r = 0; r < RowsCount; r++)
                {
                    if ((rows[r].AutoSizeMode & (SourceGrid2.AutoSizeMode.Height | SourceGrid2.AutoSizeMode.EnableAutoSize)) == 0) continue;
                    int height = AutoSizeMinHeight;
                    for (int c = 0; c < ColumnsCount; c++)
                    {
                        ICellVirtual cell = GetCell(r, c);
                        if (cell != null) height = Math.Max(height, cell.CalculateRequiredSize(new Position(r, c), g).Height);
                    }
                    rows[r].Height = height;
                }
            redraw = old;
            if (AutoStretchColumnsToFitWidth) StretchColumnsToFitWidth();
            if (AutoStretchRowsToFitHeight) StretchRowsToFitHeight();
            OnLayoutChanged();
        }

        public void AutoSizeColumn(int col, int minWidth)
        {
            AutoSizeColumnRange(col, minWidth, 0, RowsCount - 1);
        }

        public virtual void AutoSizeColumnRange(int col, int minWidth, int startRow, int endRow)
        {
            if ((columns[col].AutoSizeMode & (SourceGrid2.AutoSizeMode.Width | SourceGrid2.AutoSizeMode.EnableAutoSize)) == 0) return;
            int width = minWidth;
            using (Graphics g = CreateGraphics())
                for (int r = startRow; r <= endRow; r++)
                {
                    ICellVirtual cell = GetCell(r, col);
                    if (cell != null && GetColumnSpan(r, col) <= 1) width = Math.Max(width, cell.CalculateRequiredSize(new Position(r, col), g).Width);
                }
            columns[col].Width = width;
        }

        public virtual void StretchColumnsToFitWidth()
        {
            List<ColumnInfo> stretch = new List<ColumnInfo>();
            foreach (ColumnInfo c in columns.list) if ((c.AutoSizeMode & SourceGrid2.AutoSizeMode.EnableStretch) != 0) stretch.Add(c);
            int spare = DisplayRectangle.Width - columns.Right;
            if (stretch.Count == 0 || spare <= 0) return;
            foreach (ColumnInfo c in stretch) c.Width += spare / stretch.Count;
        }

        public virtual void StretchRowsToFitHeight()
        {
            List<RowInfo> stretch = new List<RowInfo>();
            foreach (RowInfo r in rows.list) if ((r.AutoSizeMode & SourceGrid2.AutoSizeMode.EnableStretch) != 0) stretch.Add(r);
            int spare = DisplayRectangle.Height - rows.Bottom;
            if (stretch.Count == 0 || spare <= 0) return;
            foreach (RowInfo r in stretch) r.Height += spare / stretch.Count;
        }

        /// <summary>Called when the content is wider than the display; the scroll bar is shown by default.</summary>
        protected virtual void InsertHScrollBar() { }
        #endregion

        #region focus and selection
        public event PositionCancelEventHandler CellGotFocus;
        public event PositionCancelEventHandler CellLostFocus;
        public Selection.SelectionBase Selection { get { return selection; } }
        public Position FocusCellPosition { get { return focusPosition; } }
        public Position MouseCellPosition { get; set; } = Position.Empty;
        public Position MouseDownPosition { get; set; } = Position.Empty;

        public void ChangeMouseDownCell(Position mouseDown, Position mouse)
        {
            MouseDownPosition = mouseDown;
            MouseCellPosition = mouse;
        }

        public void SetFocusOnCells()
        {
            panel.Focus();
        }

        /// <summary>
        /// Moves the focus: the old cell ends its edit and may refuse; CellLostFocus and then the
        /// virtual OnCellGotFocus run, and either may cancel.
        /// </summary>
        public virtual bool SetFocusCell(Position p)
        {
            ICellVirtual cell = GetCell(p);
            if (p == focusPosition) return true;
            if (cell != null && IsUnselectable(cell)) return false;
            ICellVirtual old = GetCell(focusPosition);
            if (old != null)
            {
                CellVirtual oldCell = old as CellVirtual;
                if (oldCell != null && !oldCell.EndEditInternal(false)) return false;
                PositionCancelEventArgs lost = new PositionCancelEventArgs(focusPosition, old);
                if (CellLostFocus != null) CellLostFocus(this, lost);
                if (lost.Cancel) return false;
            }
            if (cell == null)
            {
                focusPosition = Position.Empty;
                panel.Invalidate();
                return true;
            }
            Position previous = focusPosition;
            focusPosition = p;
            PositionCancelEventArgs got = new PositionCancelEventArgs(p, cell);
            OnCellGotFocus(got);
            if (got.Cancel)
            {
                focusPosition = previous;
                return false;
            }
            panel.Invalidate();
            return true;
        }

        /// <summary>Raises CellGotFocus; unless cancelled, selects the cell and starts an edit on focus.</summary>
        protected virtual void OnCellGotFocus(PositionCancelEventArgs e)
        {
            if (CellGotFocus != null) CellGotFocus(this, e);
            if (e.Cancel) return;
            if (!selection.EnableMultiSelection || (ModifierKeys & Keys.Control) == 0) selection.Clear();
            selection.Select(e.Position, true);
            ShowCell(e.Position);
            CellVirtual cell = e.Cell as CellVirtual;
            if (cell != null && (cell.ActualEditableMode & EditableMode.Focus) != 0)
                cell.StartEditInternal(e.Position, null);
        }

        internal static bool IsUnselectable(ICellVirtual cell)
        {
            CellVirtual c = cell as CellVirtual;
            if (c == null) return false;
            foreach (IBehaviorModel b in c.Behaviors) if (b is Unselectable) return true;
            return false;
        }

        internal void InvalidateCells()
        {
            panel.Invalidate();
        }
        #endregion

        #region painting
        void Panel_Paint(object sender, PaintEventArgs e)
        {
            if (!redraw) return;
            e.Graphics.Clear(BackColor);
            // scrolling cells first, then fixed rows and columns over them
            PaintCells(e, false, false);
            PaintCells(e, true, false);
            PaintCells(e, false, true);
            PaintCells(e, true, true);
        }

        void PaintCells(PaintEventArgs e, bool fixedRow, bool fixedCol)
        {
            for (int r = 0; r < RowsCount; r++)
            {
                if ((r < FixedRows) != fixedRow) continue;
                for (int c = 0; c < ColumnsCount; c++)
                {
                    if ((c < FixedColumns) != fixedCol) continue;
                    ICellVirtual cell = GetCell(r, c);
                    Position p = new Position(r, c);
                    if (cell == null || Owner(r, c) != p) continue;
                    Rectangle rect = PositionToDisplayRect(p);
                    if (!rect.IntersectsWith(e.ClipRectangle)) continue;
                    DrawCellStatus status = p == focusPosition ? DrawCellStatus.Focus
                        : selection.IsSelected(p) ? DrawCellStatus.Selected : DrawCellStatus.Normal;
                    VisualModels.Common model = cell.VisualModel as VisualModels.Common;
                    if (model != null) model.DrawCell(cell, p, e, rect, status);
                }
            }
        }
        #endregion

        #region mouse
        public virtual MenuCollection GetGridContextMenus()
        {
            CellVirtual cell = GetCell(MouseDownPosition.IsEmpty() ? focusPosition : MouseDownPosition) as CellVirtual;
            return cell == null ? new MenuCollection() : cell.GetContextMenuItems();
        }

        void Panel_MouseDown(object sender, MouseEventArgs e)
        {
            panel.Focus();
            Position p = PositionAtPoint(e.Location);
            ICellVirtual cell = GetCell(p);
            if (cell is Cells.Real.ColumnHeader && e.Button == MouseButtons.Left)
            {
                Rectangle rect = PositionToDisplayRect(p);
                if (e.X >= rect.Right - 4)
                {
                    resizingColumn = p.Column + Math.Max(1, GetColumnSpan(p.Row, p.Column)) - 1;
                    resizeStartX = e.X;
                    resizeStartWidth = columns[resizingColumn].Width;
                }
            }
            if (resizingColumn < 0 && cell != null && !IsUnselectable(cell))
            {
                bool wasFocused = p == focusPosition;
                MouseDownPosition = MouseCellPosition = p;
                if (SetFocusCell(p) && wasFocused && e.Button == MouseButtons.Left && MouseDownPosition == p)
                {
                    CellVirtual c = cell as CellVirtual;
                    if (c != null && (c.ActualEditableMode & EditableMode.SingleClick) != 0) c.StartEditInternal(p, null);
                }
            }
            else if (cell != null)
            {
                MouseDownPosition = MouseCellPosition = p;
            }
            OnMouseDown(e);
        }

        void Panel_MouseMove(object sender, MouseEventArgs e)
        {
            if (resizingColumn >= 0)
            {
                columns[resizingColumn].Width = Math.Max(4, resizeStartWidth + e.X - resizeStartX);
                return;
            }
            Position p = PositionAtPoint(e.Location);
            Cell cell = GetCell(p) as Cell;
            panel.Cursor = cell is Cells.Real.ColumnHeader && e.X >= PositionToDisplayRect(p).Right - 4 ? Cursors.VSplit : Cursors.Default;
            string text = GridToolTipActive && cell != null ? cell.ToolTipText : null;
            if (text != shownToolTip)
            {
                shownToolTip = text;
                toolTip.SetToolTip(panel, text);
            }
            OnMouseMove(e);
        }

        void Panel_MouseUp(object sender, MouseEventArgs e)
        {
            Position p = PositionAtPoint(e.Location);
            if (resizingColumn >= 0)
            {
                p = Owner(MouseDownPosition.IsEmpty() ? 0 : MouseDownPosition.Row, resizingColumn);
                resizingColumn = -1;
            }
            CellVirtual cell = GetCell(p) as CellVirtual;
            if (cell != null)
            {
                foreach (IBehaviorModel b in cell.Behaviors)
                {
                    CustomEvents events = b as CustomEvents;
                    if (events == null) continue;
                    events.RaiseMouseUp(this, new PositionMouseEventArgs(p, cell, e));
                    if (e.Button == MouseButtons.Left && p == MouseDownPosition) events.RaiseClick(this, new PositionEventArgs(p, cell));
                }
                if (e.Button == MouseButtons.Right) ShowContextMenu(p, cell, e.Location);
            }
            OnMouseUp(e);
        }

        /// <summary>
        /// The cells' own menus; the grid's ContextMenu is shown by WinForms, as for any control.
        /// </summary>
        void ShowContextMenu(Position p, CellVirtual cell, Point location)
        {
            if ((ContextMenuStyle & ContextMenuStyle.CellContextMenu) != 0)
            {
                MenuCollection menu = new MenuCollection();
                foreach (IBehaviorModel b in cell.Behaviors)
                    if (b is CustomEvents) ((CustomEvents)b).RaiseContextMenuPopUp(this, new PositionContextMenuEventArgs(p, cell, menu));
                if (menu.Count == 0) return;
                ContextMenu popup = new ContextMenu();
                foreach (MenuItem item in menu) popup.MenuItems.Add(item);
                popup.Show(panel, location);
            }
        }

        void Panel_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Position p = PositionAtPoint(e.Location);
            CellVirtual cell = GetCell(p) as CellVirtual;
            if (cell == null) return;
            foreach (IBehaviorModel b in cell.Behaviors)
                if (b is CustomEvents) ((CustomEvents)b).RaiseDoubleClick(this, new PositionEventArgs(p, cell));
            if (p == focusPosition && (cell.ActualEditableMode & EditableMode.DoubleClick) != 0) cell.StartEditInternal(p, null);
            OnDoubleClick(e);
        }
        #endregion

        #region keyboard
        void ProcessGridKey(KeyEventArgs e)
        {
            GridSpecialKeys key = GridSpecialKeys.None;
            switch (e.KeyCode)
            {
                case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right: key = GridSpecialKeys.Arrows; break;
                case Keys.Tab: key = e.Shift ? GridSpecialKeys.ShiftTab | GridSpecialKeys.Tab : GridSpecialKeys.Tab; break;
                case Keys.PageDown: key = GridSpecialKeys.PageDown | GridSpecialKeys.PageDownUp; break;
                case Keys.PageUp: key = GridSpecialKeys.PageUp | GridSpecialKeys.PageDownUp; break;
                case Keys.Enter: key = GridSpecialKeys.Enter; break;
                case Keys.Escape: key = GridSpecialKeys.Escape; break;
                case Keys.F2:
                    CellVirtual cell = GetCell(focusPosition) as CellVirtual;
                    if (cell != null && (cell.ActualEditableMode & EditableMode.F2Key) != 0) cell.StartEditInternal(focusPosition, null);
                    return;
                case Keys.C: case Keys.V: case Keys.X:
                    if (e.Control) key = e.KeyCode == Keys.C ? GridSpecialKeys.Ctrl_C : e.KeyCode == Keys.V ? GridSpecialKeys.Ctrl_V : GridSpecialKeys.Ctrl_X;
                    break;
            }
            if (key != GridSpecialKeys.None && (SpecialKeys & key) != 0) ProcessSpecialGridKey(e);
        }

        /// <summary>Moves the focus with the arrows, Tab and page keys; Enter and Escape end the edit; Ctrl+C/V/X use the clipboard.</summary>
        protected virtual void ProcessSpecialGridKey(KeyEventArgs e)
        {
            Position p = focusPosition.IsEmpty() ? new Position(FixedRows, FixedColumns) : focusPosition;
            CellVirtual cell = GetCell(focusPosition) as CellVirtual;
            int page = Math.Max(1, panel.Height / 20);
            switch (e.KeyCode)
            {
                case Keys.Up: MoveFocus(p, -1, 0); break;
                case Keys.Down: MoveFocus(p, 1, 0); break;
                case Keys.Left: MoveFocus(p, 0, -1); break;
                case Keys.Right: MoveFocus(p, 0, Math.Max(1, GetColumnSpan(p.Row, p.Column))); break;
                case Keys.Tab: MoveFocus(p, 0, e.Shift ? -1 : Math.Max(1, GetColumnSpan(p.Row, p.Column))); break;
                case Keys.PageDown: MoveFocus(p, page, 0); break;
                case Keys.PageUp: MoveFocus(p, -page, 0); break;
                case Keys.Enter: if (cell != null) cell.EndEditInternal(false); break;
                case Keys.Escape: if (cell != null) cell.EndEditInternal(true); break;
                case Keys.C:
                case Keys.X:
                    if (cell != null && cell.GetValue(focusPosition) != null)
                    {
                        Clipboard.SetText(Convert.ToString(cell.GetValue(focusPosition)));
                        if (e.KeyCode == Keys.X && cell.DataModel is DataModels.DataModelBase) ((DataModels.DataModelBase)cell.DataModel).SetCellValue(cell, focusPosition, null);
                    }
                    break;
                case Keys.V:
                    if (cell != null && cell.DataModel is DataModels.DataModelBase && Clipboard.ContainsText()) ((DataModels.DataModelBase)cell.DataModel).SetCellValue(cell, focusPosition, Clipboard.GetText());
                    break;
            }
            e.Handled = true;
        }

        void MoveFocus(Position from, int dRow, int dCol)
        {
            int row = Math.Max(0, Math.Min(RowsCount - 1, from.Row + dRow));
            int col = Math.Max(0, Math.Min(ColumnsCount - 1, from.Column + dCol));
            while (row >= 0 && row < RowsCount && col >= 0 && col < ColumnsCount)
            {
                Position p = Owner(row, col);
                ICellVirtual cell = GetCell(p);
                if (cell != null && !IsUnselectable(cell) && p != from) { SetFocusCell(p); return; }
                if (dRow != 0) row += Math.Sign(dRow); else col += Math.Sign(dCol);
            }
        }

        void ProcessGridChar(KeyPressEventArgs e)
        {
            if (char.IsControl(e.KeyChar)) return;
            CellVirtual cell = GetCell(focusPosition) as CellVirtual;
            if (cell != null && (cell.ActualEditableMode & EditableMode.AnyKey) != 0)
            {
                cell.StartEditInternal(focusPosition, e.KeyChar.ToString());
                e.Handled = true;
            }
        }
        #endregion
    }

    /// <summary>A grid that stores its cells by row and column.</summary>
    public class Grid : GridVirtual
    {
        readonly List<Cell[]> cells = new List<Cell[]>();

        public Grid() { }

        public Cell this[int row, int col]
        {
            get { return row >= 0 && row < cells.Count && col >= 0 && col < ColumnsCount ? cells[row][col] : null; }
            set
            {
                Cell old = cells[row][col];
                if (old != null) old.Detach();
                cells[row][col] = value;
                if (value != null) value.Attach(this, row, col);
                InvalidateCells();
            }
        }

        public override ICellVirtual GetCell(int row, int col) { return this[row, col]; }

        protected override int GetColumnSpan(int row, int col)
        {
            Cell cell = this[row, col];
            return cell == null ? 1 : Math.Max(1, cell.ColumnSpan);
        }

        protected internal override void OnRowsInserted(int index, int count)
        {
            for (int i = 0; i < count; i++) cells.Insert(index, new Cell[ColumnsCount]);
            Renumber(index);
            base.OnRowsInserted(index, count);
        }

        protected internal override void OnRowsRemoved(int index, int count)
        {
            for (int r = index; r < index + count; r++)
                foreach (Cell c in cells[r])
                    if (c != null)
                    {
                        if (c.IsEditing() && c.DataModel is DataModels.EditorControlBase) ((DataModels.EditorControlBase)c.DataModel).AbortEdit();
                        c.Detach();
                    }
            cells.RemoveRange(index, count);
            Selection.Clear();
            Renumber(index);
            base.OnRowsRemoved(index, count);
        }

        protected override void OnColumnsChanged()
        {
            for (int r = 0; r < cells.Count; r++)
            {
                if (cells[r].Length == ColumnsCount) continue;
                Cell[] row = new Cell[ColumnsCount];
                for (int c = 0; c < cells[r].Length; c++)
                    if (c < row.Length) row[c] = cells[r][c];
                    else if (cells[r][c] != null) cells[r][c].Detach();
                cells[r] = row;
            }
        }

        void Renumber(int fromRow)
        {
            for (int r = fromRow; r < cells.Count; r++)
                for (int c = 0; c < cells[r].Length; c++)
                    if (cells[r][c] != null) cells[r][c].Attach(this, r, c);
        }

        public ICell FocusCell { get { return GetCell(FocusCellPosition) as ICell; } }
        public bool SetFocusCell(ICell cell) { return SetFocusCell(cell == null ? Position.Empty : new Position(cell.Row, cell.Column)); }
        public bool IsCellVisible(ICell cell) { return cell != null && IsCellVisible(new Position(cell.Row, cell.Column)); }
        public bool ShowCell(ICell cell)
        {
            if (cell == null) return false;
            ShowCell(new Position(cell.Row, cell.Column));
            return true;
        }
    }
}

namespace SourceGrid2.Selection
{
    /// <summary>The selected cells; in row (column) mode a selection covers the whole row (column).</summary>
    public class SelectionBase
    {
        readonly GridVirtual grid;
        readonly List<Position> selected = new List<Position>();
        internal SelectionBase(GridVirtual grid) { this.grid = grid; }
        public GridSelectionMode SelectionMode { get; set; }
        public bool EnableMultiSelection { get; set; } = true;

        internal bool IsSelected(Position p)
        {
            foreach (Position s in selected)
                if ((SelectionMode == GridSelectionMode.Row && s.Row == p.Row)
                    || (SelectionMode == GridSelectionMode.Col && s.Column == p.Column)
                    || s == p) return true;
            return false;
        }

        internal void Select(Position p, bool select)
        {
            selected.RemoveAll(s => s == p || (SelectionMode == GridSelectionMode.Row && s.Row == p.Row) || (SelectionMode == GridSelectionMode.Col && s.Column == p.Column));
            if (select) selected.Add(p);
            grid.InvalidateCells();
        }

        public Range GetRange()
        {
            if (selected.Count == 0) return new Range(Position.Empty, 0);
            int top = int.MaxValue, bottom = -1, left = int.MaxValue;
            foreach (Position p in selected) { top = Math.Min(top, p.Row); bottom = Math.Max(bottom, p.Row); left = Math.Min(left, p.Column); }
            return new Range(new Position(top, left), bottom - top + 1);
        }

        public void Clear()
        {
            selected.Clear();
            grid.InvalidateCells();
        }

        public RowInfo[] SelectedRows
        {
            get
            {
                List<RowInfo> rows = new List<RowInfo>();
                foreach (Position p in selected)
                    if (p.Row < grid.RowsCount && !rows.Contains(grid.Rows[p.Row])) rows.Add(grid.Rows[p.Row]);
                rows.Sort((a, b) => a.Index.CompareTo(b.Index));
                return rows.ToArray();
            }
        }
    }
}
