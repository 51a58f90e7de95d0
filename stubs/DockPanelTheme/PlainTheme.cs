// Stand-in for a DockPanelSuite theme: DockPanelSuite 3.1.1 ships none and its theme packages are
// not served. The plainest ThemeBase that lets a DockPanel show docked, tabbed and floating
// content: captions, tab strips and splitters drawn in system colours, docking indicators for
// dragging a pane to another side.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace DockPanelTheme
{
    /// <summary>
    /// Builds a theme by handing one Factories object to every extender slot, so each DockPanel
    /// part the library asks for comes from the nested classes. These are captions and tab strips
    /// painted in system colours with a close box at the right, 4-pixel splitters, an auto-hide
    /// strip that is always hidden, no drag outline, and indicators drawn as plain
    /// highlight-coloured boxes. Tab widths shrink in proportion when the tabs' natural widths
    /// exceed the strip.
    /// </summary>
    public class PlainTheme : ThemeBase
    {
        public PlainTheme()
        {
            Skin = new DockPanelSkin();
            ColorPalette = new DockPanelColorPalette(new Palette());
            PaintingService = new Painting();
            Factories factories = new Factories();
            Extender.DockPaneCaptionFactory = factories;
            Extender.DockPaneStripFactory = factories;
            Extender.AutoHideStripFactory = factories;
            Extender.AutoHideWindowFactory = factories;
            Extender.DockWindowFactory = factories;
            Extender.DockPaneSplitterControlFactory = factories;
            Extender.WindowSplitterControlFactory = factories;
            Extender.DockOutlineFactory = factories;
            Extender.DockIndicatorFactory = factories;
            Extender.PaneIndicatorFactory = factories;
            Extender.PanelIndicatorFactory = factories;
        }

        private class Palette : IPaletteFactory
        {
            public void Initialize(DockPanelColorPalette palette)
            {
                palette.MainWindowActive.Background = SystemColors.AppWorkspace;
                palette.ToolWindowCaptionActive.Background = SystemColors.ActiveCaption;
                palette.ToolWindowCaptionActive.Text = SystemColors.ActiveCaptionText;
                palette.ToolWindowCaptionInactive.Background = SystemColors.InactiveCaption;
                palette.ToolWindowCaptionInactive.Text = SystemColors.InactiveCaptionText;
                palette.ToolWindowBorder = SystemColors.ControlDark;
            }
        }

        private class Painting : IPaintingService
        {
            public Pen GetPen(Color color, int thickness) { return new Pen(color, thickness); }
            public SolidBrush GetBrush(Color color) { return new SolidBrush(color); }
            /// <summary>
            /// GetPen and GetBrush build a new object on every call and CleanUp does nothing,
            /// unlike DockPanelSuite's PaintingService, which keeps them by colour and disposes
            /// them in CleanUp.
            /// </summary>
            public void CleanUp() { }
        }

        private class Factories : DockPanelExtender.IDockPaneCaptionFactory, DockPanelExtender.IDockPaneStripFactory,
            DockPanelExtender.IAutoHideStripFactory, DockPanelExtender.IAutoHideWindowFactory, DockPanelExtender.IDockWindowFactory,
            DockPanelExtender.IDockPaneSplitterControlFactory, DockPanelExtender.IWindowSplitterControlFactory,
            DockPanelExtender.IDockOutlineFactory, DockPanelExtender.IDockIndicatorFactory,
            DockPanelExtender.IPaneIndicatorFactory, DockPanelExtender.IPanelIndicatorFactory
        {
            public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane) { return new Caption(pane); }
            public DockPaneStripBase CreateDockPaneStrip(DockPane pane) { return new Strip(pane); }
            public AutoHideStripBase CreateAutoHideStrip(DockPanel panel) { return new AutoHideStrip(panel); }
            public DockPanel.AutoHideWindowControl CreateAutoHideWindow(DockPanel panel) { return new DockPanel.AutoHideWindowControl(panel); }
            public DockWindow CreateDockWindow(DockPanel panel, DockState state) { return new Window(panel, state); }
            public DockPane.SplitterControlBase CreateSplitterControl(DockPane pane) { return new DockPane.SplitterControlBase(pane); }
            public SplitterBase CreateSplitterControl(ISplitterHost host) { return new Splitter(); }
            public DockOutlineBase CreateDockOutline() { return new Outline(); }
            public DockPanel.DockDragHandler.DockIndicator CreateDockIndicator(DockPanel.DockDragHandler handler) { return new DockPanel.DockDragHandler.DockIndicator(handler); }
            public DockPanel.IPaneIndicator CreatePaneIndicator(ThemeBase theme) { return new PaneIndicator(); }
            public DockPanel.IPanelIndicator CreatePanelIndicator(DockStyle style, ThemeBase theme) { return new PanelIndicator(style); }
        }

        /// <summary>A close box at the right of a caption or tab.</summary>
        private static Rectangle CloseBox(Rectangle bounds)
        {
            int size = bounds.Height - 6;
            return new Rectangle(bounds.Right - size - 3, bounds.Top + 3, size, size);
        }

        private static void DrawCloseBox(Graphics graphics, Rectangle box, Color color)
        {
            using (Pen pen = new Pen(color, 2))
            {
                graphics.DrawLine(pen, box.Left + 2, box.Top + 2, box.Right - 2, box.Bottom - 2);
                graphics.DrawLine(pen, box.Left + 2, box.Bottom - 2, box.Right - 2, box.Top + 2);
            }
        }

        /// <summary>A pane's caption: its text on the caption colour, and a close box that closes (hides) the view.</summary>
        private class Caption : DockPaneCaptionBase
        {
            public Caption(DockPane pane) : base(pane) { }

            protected override int MeasureHeight() { return Font.Height + 6; }
            protected override void OnRefreshChanges() { Invalidate(); }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                bool active = DockPane.IsActivated;
                Color text = active ? SystemColors.ActiveCaptionText : SystemColors.InactiveCaptionText;
                Rectangle box = CloseBox(ClientRectangle);
                e.Graphics.FillRectangle(active ? SystemBrushes.ActiveCaption : SystemBrushes.InactiveCaption, ClientRectangle);
                TextRenderer.DrawText(e.Graphics, DockPane.CaptionText, Font, new Rectangle(0, 0, box.Left, Height), text, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                DrawCloseBox(e.Graphics, box, text);
            }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                if (!CloseBox(ClientRectangle).Contains(e.Location))
                    base.OnMouseDown(e);
            }

            protected override void OnMouseUp(MouseEventArgs e)
            {
                if (e.Button == MouseButtons.Left && CloseBox(ClientRectangle).Contains(e.Location))
                    DockPane.CloseActiveContent();
                else
                    base.OnMouseUp(e);
            }
        }

        /// <summary>
        /// A pane's tabs, side by side and narrowed to fit it, so that every tab shows; the active
        /// one white and underlined, with a close box on a document's; none for a single tool window.
        /// </summary>
        private class Strip : DockPaneStripBase
        {
            public Strip(DockPane pane) : base(pane) { SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true); }

            private bool Shown { get { return Tabs.Count > 1 || DockPane.DockState == DockState.Document; } }
            private bool IsDocument { get { return DockPane.DockState == DockState.Document; } }

            protected override int MeasureHeight() { return Shown ? Font.Height + 8 : 0; }
            protected override void EnsureTabVisible(IDockContent content) { Invalidate(); }

            private int NaturalWidth(int index)
            {
                return TextRenderer.MeasureText(Tabs[index].Content.DockHandler.TabText ?? "", Font).Width + (IsDocument ? 16 + Height : 16);
            }

            private int TabWidth(int index)
            {
                int total = 0;
                for (int i = 0; i < Tabs.Count; i++) total += NaturalWidth(i);
                return total <= ClientSize.Width ? NaturalWidth(index) : NaturalWidth(index) * ClientSize.Width / total;
            }

            protected override void OnMouseUp(MouseEventArgs e)
            {
                int index = HitTest(e.Location);
                if (e.Button == MouseButtons.Left && IsDocument && index >= 0 && Tabs[index].Content == DockPane.ActiveContent
                    && CloseBox(GetTabBounds(Tabs[index])).Contains(e.Location))
                    DockPane.CloseActiveContent();
                else
                    base.OnMouseUp(e);
            }

            protected override Rectangle GetTabBounds(Tab tab)
            {
                int x = 0;
                for (int i = 0; i < Tabs.Count; i++)
                {
                    if (Tabs[i] == tab) return new Rectangle(x, 0, TabWidth(i), Height);
                    x += TabWidth(i);
                }
                return Rectangle.Empty;
            }

            protected override int HitTest(Point point)
            {
                for (int i = 0; i < Tabs.Count; i++)
                    if (GetTabBounds(Tabs[i]).Contains(point)) return i;
                return -1;
            }

            public override GraphicsPath GetOutline(int index)
            {
                GraphicsPath path = new GraphicsPath();
                Rectangle bounds = RectangleToScreen(GetTabBounds(Tabs[index]));
                path.AddRectangle(DockPane.RectangleToClient(bounds));
                return path;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                e.Graphics.FillRectangle(SystemBrushes.Control, ClientRectangle);
                for (int i = 0; i < Tabs.Count; i++)
                {
                    Rectangle bounds = GetTabBounds(Tabs[i]);
                    bool active = Tabs[i].Content == DockPane.ActiveContent;
                    e.Graphics.FillRectangle(active ? SystemBrushes.Window : SystemBrushes.Control, bounds);
                    e.Graphics.DrawRectangle(SystemPens.ControlDark, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
                    if (active)
                        e.Graphics.FillRectangle(SystemBrushes.Highlight, bounds.X, bounds.Bottom - 3, bounds.Width, 3);
                    Rectangle text = bounds;
                    if (active && IsDocument)
                    {
                        text.Width = CloseBox(bounds).Left - bounds.Left;
                        DrawCloseBox(e.Graphics, CloseBox(bounds), SystemColors.ControlText);
                    }
                    TextRenderer.DrawText(e.Graphics, Tabs[i].Content.DockHandler.TabText, Font, text, SystemColors.ControlText,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                }
            }
        }

        /// <summary>
        /// Auto-hidden panes are not offered: the strip, which spans the whole dock panel, stays
        /// hidden so that it does not cover the docked windows (Mono does not clip it to its tabs).
        /// </summary>
        private class AutoHideStrip : AutoHideStripBase
        {
            public AutoHideStrip(DockPanel panel) : base(panel) { }
            protected override void SetVisibleCore(bool value) { base.SetVisibleCore(false); }
            protected override int MeasureHeight() { return Font.Height + 6; }
            protected override IDockContent HitTest(Point point) { return null; }
            protected override Rectangle GetTabBounds(Tab tab) { return Rectangle.Empty; }
        }

        /// <summary>
        /// A dock window; shown, it comes to the front, since under Mono the dock panel's other
        /// children would cover it.
        /// </summary>
        private class Window : DockWindow
        {
            public Window(DockPanel panel, DockState state) : base(panel, state) { }

            protected override void OnVisibleChanged(EventArgs e)
            {
                base.OnVisibleChanged(e);
                if (Visible)
                    BringToFront();
            }
        }

        private class Splitter : SplitterBase
        {
            protected override int SplitterSize { get { return 4; } }
        }

        /// <summary>The outline of where a dragged pane would go is not drawn.</summary>
        private class Outline : DockOutlineBase
        {
            protected override void OnShow() { }
            protected override void OnClose() { }
        }

        /// <summary>The pane indicator: left, right, top, bottom and fill in a cross.</summary>
        private class PaneIndicator : PictureBox, DockPanel.IPaneIndicator
        {
            private const int Cell = 24;
            private DockStyle status;

            public PaneIndicator()
            {
                Size = new Size(3 * Cell, 3 * Cell);
                // A plain highlight-coloured 72-by-72 square. DockPanelSuite's pane indicator
                // instead shows arrow images and swaps to a highlighted image as Status changes;
                // here Status only stores the value.
                BackColor = SystemColors.Highlight;
            }

            public GraphicsPath DisplayingGraphicsPath
            {
                get
                {
                    GraphicsPath path = new GraphicsPath();
                    path.AddRectangle(new Rectangle(Cell, 0, Cell, 3 * Cell));
                    path.AddRectangle(new Rectangle(0, Cell, 3 * Cell, Cell));
                    return path;
                }
            }

            public DockStyle HitTest(Point point)
            {
                Point local = PointToClient(point);
                int col = local.X / Cell, row = local.Y / Cell;
                if (!Visible || col < 0 || row < 0 || col > 2 || row > 2) return DockStyle.None;
                if (row == 1 && col == 1) return DockStyle.Fill;
                if (row == 1) return col == 0 ? DockStyle.Left : DockStyle.Right;
                if (col == 1) return row == 0 ? DockStyle.Top : DockStyle.Bottom;
                return DockStyle.None;
            }

            public DockStyle Status { get { return status; } set { status = value; } }
        }

        /// <summary>A panel indicator at one side of the dock panel.</summary>
        private class PanelIndicator : PictureBox, DockPanel.IPanelIndicator
        {
            private readonly DockStyle side;
            private DockStyle status;

            public PanelIndicator(DockStyle side)
            {
                this.side = side;
                Size = new Size(24, 24);
                BackColor = SystemColors.Highlight;
            }

            public DockStyle HitTest(Point point)
            {
                return Visible && ClientRectangle.Contains(PointToClient(point)) ? side : DockStyle.None;
            }

            public DockStyle Status { get { return status; } set { status = value; } }
        }
    }
}
