// Stand-in for the Balloon.NET library (not served by any registry): a small top-most hint window
// that points at a place on the screen and closes on a click or key, written from its caller.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Balloon { internal class NamespaceAnchor { } }

namespace Balloon.NET
{
    /// <summary>
    /// Shows a borderless top-most window 12 pixels left of AnchorPoint, sized from its label, with
    /// an upward tail. On load it notes the focused control of another open form and hands focus
    /// back once shown. A message filter closes the window on keys, clicks or mouse moves as the
    /// CloseOn flags allow, and the window disposes itself after closing.
    /// </summary>
    public class BalloonHelp : Form, IMessageFilter
    {
        const int WM_KEYDOWN = 0x100, WM_LBUTTONDOWN = 0x201, WM_RBUTTONDOWN = 0x204, WM_MOUSEMOVE = 0x200;
        readonly Label text = new Label();
        readonly Button close = new Button();

        public BalloonHelp()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            BackColor = SystemColors.Info;
            Padding = new Padding(6, 12, 6, 6);
            text.AutoSize = true;
            text.Location = new Point(8, 14);
            close.Text = "x";
            close.Size = new Size(16, 16);
            close.Visible = false;
            close.Click += delegate { Close(); };
            Controls.Add(text);
            Controls.Add(close);
        }

        public string Content { get { return text.Text; } set { text.Text = value; } }
        public Point AnchorPoint { get; set; }
        public bool CloseOnMouseClick { get; set; }
        public bool CloseOnKeyPress { get; set; }
        public bool CloseOnDeactivate { get; set; }
        public bool CloseOnMouseMove { get; set; }
        public bool ShowCloseButton { get { return close.Visible; } set { close.Visible = value; } }

        protected override bool ShowWithoutActivation { get { return true; } }

        /// <summary>Places the balloon below the anchor, its tail pointing up at it.</summary>
        protected override void OnLoad(EventArgs e)
        {
            int iconWidth = ShowIcon && Icon != null ? 20 : 0;
            text.Left = 8 + iconWidth;
            Size = new Size(text.PreferredWidth + 24 + iconWidth, text.PreferredHeight + 24);
            close.Location = new Point(Width - 20, 4);
            Location = new Point(AnchorPoint.X - 12, AnchorPoint.Y);
            Application.AddMessageFilter(this);
            foreach (Form form in Application.OpenForms)
                if (form != this && focused == null) focused = Focused(form);
            base.OnLoad(e);
        }

        private Control focused;

        private static Control Focused(Control parent)
        {
            if (parent.Focused) return parent;
            foreach (Control child in parent.Controls)
            {
                Control found = Focused(child);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// The window and control that had the keyboard keep it, once the balloon is shown.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            BeginInvoke((MethodInvoker)GiveBackFocus);
        }

        void GiveBackFocus()
        {
            if (focused != null)
            {
                focused.FindForm().Activate();
                focused.Focus();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawRectangle(SystemPens.InfoText, 0, 8, Width - 1, Height - 9);
            e.Graphics.FillPolygon(SystemBrushes.InfoText, new[] { new Point(8, 8), new Point(12, 0), new Point(20, 8) });
            if (ShowIcon && Icon != null) e.Graphics.DrawIcon(Icon, new Rectangle(6, 14, 16, 16));
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            if (CloseOnDeactivate) Close();
        }

        public bool PreFilterMessage(ref Message m)
        {
            if ((m.Msg == WM_KEYDOWN && CloseOnKeyPress)
                || ((m.Msg == WM_LBUTTONDOWN || m.Msg == WM_RBUTTONDOWN) && CloseOnMouseClick)
                || (m.Msg == WM_MOUSEMOVE && CloseOnMouseMove))
                BeginInvoke((MethodInvoker)Close);
            return false;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Application.RemoveMessageFilter(this);
            base.OnFormClosed(e);
            BeginInvoke((MethodInvoker)Dispose);
        }
    }
}
