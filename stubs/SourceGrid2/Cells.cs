// Stand-in for the SourceGrid2 grid library (not served by any registry): cells, visual models and
// behavior models, written from the project's callers.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using SourceGrid2.BehaviorModels;

namespace SourceGrid2.Cells
{
    public interface ICellVirtual
    {
        GridVirtual Grid { get; }
        VisualModels.IVisualModel VisualModel { get; set; }
        object GetValue(Position p);
        Size CalculateRequiredSize(Position p, Graphics g);
    }

    public interface ICell : ICellVirtual
    {
        int Row { get; }
        int Column { get; }
    }
}

namespace SourceGrid2.Cells.Virtual
{
    public abstract class CellVirtual : ICellVirtual
    {
        static readonly VisualModels.Common defaultModel = new VisualModels.Common(true);
        VisualModels.IVisualModel visualModel = defaultModel;
        EditableMode? editableMode;
        readonly BehaviorModelCollection behaviors = new BehaviorModelCollection();
        protected GridVirtual grid;

        public GridVirtual Grid { get { return grid; } }
        public VisualModels.IVisualModel VisualModel
        {
            get { return visualModel; }
            set { visualModel = value; Invalidate(); }
        }
        public DataModels.IDataModel DataModel { get; set; }

        /// <summary>The cell's own mode, or the data model's when the cell never set one.</summary>
        public EditableMode EditableMode
        {
            get { return ActualEditableMode; }
            set { editableMode = value; }
        }
        internal EditableMode ActualEditableMode
        {
            get
            {
                if (editableMode.HasValue) return editableMode.Value;
                DataModels.DataModelBase model = DataModel as DataModels.DataModelBase;
                return model != null ? model.EditableMode : EditableMode.None;
            }
        }
        public BehaviorModelCollection Behaviors { get { return behaviors; } }
        public abstract object GetValue(Position p);
        public abstract void SetValue(Position p, object value);

        public virtual Size CalculateRequiredSize(Position p, Graphics g)
        {
            VisualModels.Common model = VisualModel as VisualModels.Common;
            return model == null ? new Size(20, 20) : model.GetRequiredSize(this, p, g);
        }

        internal virtual MenuCollection GetContextMenuItems() { return new MenuCollection(); }
        internal virtual void StartEditInternal(Position p, object startValue) { }
        internal virtual bool EndEditInternal(bool cancel) { return true; }
        internal virtual Color? OwnBackColor { get { return null; } }
        protected void Invalidate() { if (grid != null) grid.InvalidateCells(); }
    }

    public class CellBackColorBorder : CellVirtual
    {
        public override object GetValue(Position p) { return null; }
        public override void SetValue(Position p, object value) { }
    }
}

namespace SourceGrid2.Cells.Real
{
    public class Cell : Virtual.CellVirtual, ICell
    {
        object value;
        int row = -1, column = -1;
        Color? backColor;
        readonly MenuCollection contextMenuItems = new MenuCollection();

        public Cell() { }
        public Cell(object value) { this.value = value; }
        public Cell(object value, DataModels.IDataModel dataModel) { this.value = value; DataModel = dataModel; }

        internal void Attach(Grid owner, int row, int column) { grid = owner; this.row = row; this.column = column; }
        internal void Detach() { grid = null; row = column = -1; }

        public new Grid Grid { get { return (Grid)grid; } }
        public int Row { get { return row; } }
        public int Column { get { return column; } }
        public object Value { get { return value; } set { this.value = value; Invalidate(); } }
        public object Tag { get; set; }
        public int ColumnSpan { get; set; } = 1;
        public string ToolTipText { get; set; }
        public Color BackColor { get { return backColor ?? Color.Empty; } set { backColor = value; Invalidate(); } }
        internal override Color? OwnBackColor { get { return backColor; } }
        public MenuCollection ContextMenuItems { get { return contextMenuItems; } }
        internal override MenuCollection GetContextMenuItems() { return contextMenuItems; }

        /// <summary>Selects or deselects the cell (its row or column, as the grid's selection mode says).</summary>
        public bool Select
        {
            get { return grid != null && grid.Selection.IsSelected(new Position(row, column)); }
            set { if (grid != null) grid.Selection.Select(new Position(row, column), value); }
        }

        public bool IsEditing()
        {
            DataModels.DataModelBase model = DataModel as DataModels.DataModelBase;
            return model != null && model.IsEditing && model.EditCell == this;
        }

        public void StartEdit(Position p) { StartEdit(p, null); }

        public virtual void StartEdit(Position p, object newStartEditValue)
        {
            DataModels.DataModelBase model = DataModel as DataModels.DataModelBase;
            if (model != null && model.EnableEdit && grid != null) model.InternalStartEdit(this, p, newStartEditValue);
        }

        public virtual bool EndEdit(bool cancel)
        {
            if (DataModel == null || !IsEditing()) return true;
            return ((DataModels.DataModelBase)DataModel).InternalEndEdit(cancel);
        }

        internal override void StartEditInternal(Position p, object startValue) { StartEdit(p, startValue); }
        internal override bool EndEditInternal(bool cancel) { return EndEdit(cancel); }

        public override object GetValue(Position p) { return value; }
        public override void SetValue(Position p, object value) { Value = value; }
    }

    /// <summary>A header cell: not editable, its right edge drags the column width.</summary>
    public class ColumnHeader : Cell
    {
        public ColumnHeader() { }
        /// <summary>
        /// This stub only stores the flag and sorts nothing, unlike SourceGrid2, where a column
        /// header with sorting enabled sorts its column when clicked.
        /// </summary>
        public bool EnableSort { get; set; }
    }

    public class ComboBox : Cell
    {
        /// <summary>
        /// Here this is a plain Cell with no list of choices and no drop-down editor, unlike
        /// SourceGrid2, whose ComboBox cell edits its value through a combo box.
        /// </summary>
        public ComboBox() { }
    }
}

namespace SourceGrid2.Cells.Controllers { internal class NamespaceAnchor { } }

namespace SourceGrid2.VisualModels
{
    public interface IVisualModel
    {
        Color BackColor { get; set; }
        object Clone(bool readOnly);
    }

    /// <summary>Draws a cell: background, image, text and borders, by its status.</summary>
    public class Common : IVisualModel
    {
        public Common() : this(false) { }
        /// <summary>
        /// The readOnly argument is ignored here, so every property stays settable, including on
        /// the shared default model that each CellVirtual starts with; in SourceGrid2 a read-only
        /// visual model refuses changes to its properties.
        /// </summary>
        public Common(bool readOnly)
        {
            BackColor = SystemColors.Window;
            ForeColor = SystemColors.WindowText;
            SelectionBackColor = Color.FromArgb(200, 220, 245);
            SelectionForeColor = SystemColors.WindowText;
            FocusBackColor = SystemColors.Highlight;
            FocusForeColor = SystemColors.HighlightText;
            Border b = new Border(Color.LightGray, 1);
            Border none = new Border(Color.White, 0);
            Border = SelectionBorder = FocusBorder = new RectangleBorder(none, b, none, b);
        }

        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Color SelectionBackColor { get; set; }
        public Color SelectionForeColor { get; set; }
        public Color FocusBackColor { get; set; }
        public Color FocusForeColor { get; set; }
        public RectangleBorder Border { get; set; }
        public RectangleBorder SelectionBorder { get; set; }
        public RectangleBorder FocusBorder { get; set; }
        public Image Image { get; set; }
        public Font Font { get; set; }

        public Font GetCellFont() { return Font ?? Control.DefaultFont; }

        /// <summary>
        /// The readOnly argument is ignored and the copy is shallow, so the clone shares its Border
        /// objects, Image and Font with the original; SourceGrid2 makes the clone read-only or
        /// writable as the argument asks.
        /// </summary>
        public virtual object Clone(bool readOnly) { return MemberwiseClone(); }

        internal Size GetRequiredSize(Cells.ICellVirtual cell, Position p, Graphics g)
        {
            string text = Convert.ToString(cell.GetValue(p));
            Size size = Size.Ceiling(g.MeasureString(text, GetCellFont()));
            if (Image != null) size = new Size(size.Width + Image.Width + 2, Math.Max(size.Height, Image.Height));
            RectangleBorder border = Border;
            return new Size(size.Width + border.Left.Width + border.Right.Width + 6, size.Height + border.Top.Width + border.Bottom.Width + 4);
        }

        internal void DrawCell(Cells.ICellVirtual cell, Position p, PaintEventArgs e, Rectangle rect, DrawCellStatus status)
        {
            Color back = status == DrawCellStatus.Focus ? FocusBackColor : status == DrawCellStatus.Selected ? SelectionBackColor : BackColor;
            Color? own = cell is Cells.Virtual.CellVirtual ? ((Cells.Virtual.CellVirtual)cell).OwnBackColor : null;
            if (own.HasValue && status == DrawCellStatus.Normal) back = own.Value;
            using (Brush brush = new SolidBrush(back)) e.Graphics.FillRectangle(brush, rect);
            int x = rect.X + 3;
            if (Image != null)
            {
                e.Graphics.DrawImage(Image, x, rect.Y + (rect.Height - Image.Height) / 2, Image.Width, Image.Height);
                x += Image.Width + 2;
            }
            string text = Convert.ToString(cell.GetValue(p));
            if (!string.IsNullOrEmpty(text))
            {
                Color fore = status == DrawCellStatus.Focus ? FocusForeColor : status == DrawCellStatus.Selected ? SelectionForeColor : ForeColor;
                TextRenderer.DrawText(e.Graphics, text, GetCellFont(), new Rectangle(x, rect.Y, rect.Right - x, rect.Height), fore,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }
            DrawCell_Border(cell, p, e, rect, status);
        }

        protected virtual void DrawCell_Border(Cells.ICellVirtual p_Cell, Position p_CellPosition, PaintEventArgs e, Rectangle p_ClientRectangle, DrawCellStatus p_Status)
        {
            RectangleBorder b = p_Status == DrawCellStatus.Focus ? FocusBorder : p_Status == DrawCellStatus.Selected ? SelectionBorder : Border;
            Rectangle r = p_ClientRectangle;
            DrawLine(e.Graphics, b.Top, r.Left, r.Top, r.Right - 1, r.Top);
            DrawLine(e.Graphics, b.Bottom, r.Left, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
            DrawLine(e.Graphics, b.Left, r.Left, r.Top, r.Left, r.Bottom - 1);
            DrawLine(e.Graphics, b.Right, r.Right - 1, r.Top, r.Right - 1, r.Bottom - 1);
        }

        static void DrawLine(Graphics g, Border border, int x1, int y1, int x2, int y2)
        {
            if (border.Width <= 0) return;
            using (Pen pen = new Pen(border.Color, border.Width)) g.DrawLine(pen, x1, y1, x2, y2);
        }
    }
}

namespace SourceGrid2.VisualModels.Interface { internal class NamespaceAnchor { } }

namespace SourceGrid2.BehaviorModels
{
    public interface IBehaviorModel { }

    public class BehaviorModelCollection : CollectionBase
    {
        public int Add(IBehaviorModel b) { return List.Add(b); }
        public IBehaviorModel this[int i] { get { return (IBehaviorModel)List[i]; } }
    }

    /// <summary>Events the grid raises for the cell that carries this behavior.</summary>
    public class CustomEvents : IBehaviorModel
    {
        public event PositionEventHandler Click;
        public event PositionEventHandler DoubleClick;
        public event PositionMouseEventHandler MouseUp;
        public event PositionContextMenuEventHandler ContextMenuPopUp;
        internal void RaiseClick(object sender, PositionEventArgs e) { if (Click != null) Click(sender, e); }
        internal void RaiseDoubleClick(object sender, PositionEventArgs e) { if (DoubleClick != null) DoubleClick(sender, e); }
        internal void RaiseMouseUp(object sender, PositionMouseEventArgs e) { if (MouseUp != null) MouseUp(sender, e); }
        internal void RaiseContextMenuPopUp(object sender, PositionContextMenuEventArgs e) { if (ContextMenuPopUp != null) ContextMenuPopUp(sender, e); }
    }

    /// <summary>Cells with this behavior are never focused or selected.</summary>
    public class Unselectable : IBehaviorModel
    {
        /// <summary>
        /// In this stub the class has no members, so it carries no focus or selection handling of
        /// its own.
        /// </summary>
        public static readonly Unselectable Default = new Unselectable();
    }
}
