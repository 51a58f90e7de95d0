// Stand-in for the SourceLibrary controls (not served by any registry): a typed combo box, a text
// box with character checks and a drop-down window, written from the project's callers.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace SourceLibrary { internal class NamespaceAnchor { } }
namespace SourceLibrary.Environment { internal class NamespaceAnchor { } }
namespace SourceLibrary.ExceptionHandler { internal class NamespaceAnchor { } }
namespace SourceLibrary.IO { internal class NamespaceAnchor { } }
namespace SourceLibrary.ComponentModel.Validation { internal class NamespaceAnchor { } }

namespace SourceLibrary.ComponentModel.Validator
{
    public interface IValidator
    {
        ICollection StandardValues { get; set; }
        string ValueToDisplayString(object value);
    }

    /// <summary>The standard values of a combo box and their display texts.</summary>
    public class ValidatorStandardValues : IValidator
    {
        public ICollection StandardValues { get; set; }
        public string ValueToDisplayString(object value) { return Convert.ToString(value); }
    }
}

namespace SourceLibrary.Windows.Forms
{
    using SourceLibrary.ComponentModel.Validator;

    /// <summary>A text box that accepts only the valid characters and refuses the invalid ones.</summary>
    public class TextBoxTyped : TextBox
    {
        public string ValidCharacters { get; set; }
        public string InvalidCharacters { get; set; }

        public static string ValidateCharactersString(string text, string valid, string invalid)
        {
            if (text == null) return null;
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            foreach (char c in text)
                if ((valid == null || valid.IndexOf(c) >= 0) && (invalid == null || invalid.IndexOf(c) < 0)) result.Append(c);
            return result.ToString();
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && ValidateCharactersString(e.KeyChar.ToString(), ValidCharacters, InvalidCharacters).Length == 0)
                e.Handled = true;
            base.OnKeyPress(e);
        }
    }

    /// <summary>A text box with a drop-down button; the value is one of the validator's standard values.</summary>
    public class ComboBoxTyped : UserControl
    {
        readonly TextBoxTyped textBox = new TextBoxTyped();
        readonly Button button = new Button();
        IValidator validator = new ValidatorStandardValues();
        int selectedIndex = -1;

        public ComboBoxTyped()
        {
            button.Text = "v";
            button.Width = 18;
            button.Dock = DockStyle.Right;
            button.Click += delegate { ShowList(); };
            textBox.Dock = DockStyle.Fill;
            Controls.Add(textBox);
            Controls.Add(button);
        }

        public TextBoxTyped TextBox { get { return textBox; } }
        public IValidator Validator { get { return validator; } set { validator = value; } }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                textBox.Text = value < 0 ? "" : validator.ValueToDisplayString(StandardValue(value));
            }
        }

        public object Value
        {
            get { return selectedIndex < 0 ? null : StandardValue(selectedIndex); }
            set
            {
                int index = -1, i = 0;
                if (validator.StandardValues != null)
                    foreach (object v in validator.StandardValues)
                    {
                        if (Equals(v, value) || Equals(validator.ValueToDisplayString(v), Convert.ToString(value))) { index = i; break; }
                        i++;
                    }
                SelectedIndex = index;
            }
        }

        object StandardValue(int index)
        {
            int i = 0;
            foreach (object v in validator.StandardValues)
                if (i++ == index) return v;
            return null;
        }

        public void SelectAllTextBox() { textBox.SelectAll(); }

        /// <summary>The button drops down the list of the standard values; a click or Enter chooses one.</summary>
        void ShowList()
        {
            OnDropDownOpen(EventArgs.Empty);
            ListBox list = new ListBox { BorderStyle = BorderStyle.None, IntegralHeight = false, Width = Width };
            if (validator.StandardValues != null)
                foreach (object v in validator.StandardValues) list.Items.Add(validator.ValueToDisplayString(v));
            list.Height = list.ItemHeight * Math.Max(1, list.Items.Count) + 2;
            if (selectedIndex < list.Items.Count) list.SelectedIndex = selectedIndex;
            using (DropDownCustom dropDown = new DropDownCustom(this, list))
            {
                list.Click += delegate { SelectedIndex = list.SelectedIndex; dropDown.Hide(); };
                list.KeyDown += delegate (object s, KeyEventArgs k) { if (k.KeyCode == Keys.Enter) { SelectedIndex = list.SelectedIndex; dropDown.Hide(); } };
                dropDown.ShowDropDown();
            }
            textBox.Focus();
            OnDropDownClosed(EventArgs.Empty);
        }

        public event EventHandler DropDownOpen;
        public event EventHandler DropDownClosed;
        protected virtual void OnDropDownOpen(EventArgs e) { if (DropDownOpen != null) DropDownOpen(this, e); }
        protected virtual void OnDropDownClosed(EventArgs e) { if (DropDownClosed != null) DropDownClosed(this, e); }

        /// <summary>Puts the text back to the current selection.</summary>
        protected void OnSelectedIndexChanged() { SelectedIndex = selectedIndex; }
    }

    /// <summary>
    /// A borderless window that shows a control under its parent and blocks until it closes, on
    /// losing focus or on Escape.
    /// </summary>
    public class DropDownCustom : Form
    {
        Control innerControl;

        public DropDownCustom()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            KeyPreview = true;
        }

        public DropDownCustom(Control parentControl, Control innerControl) : this()
        {
            ParentControl = parentControl;
            InnerControl = innerControl;
        }

        public Control ParentControl { get; set; }
        public Control InnerControl
        {
            get { return innerControl; }
            set
            {
                if (innerControl != null) Controls.Remove(innerControl);
                innerControl = value;
                if (value != null) { value.Location = Point.Empty; Controls.Add(value); }
            }
        }

        public void ShowDropDown()
        {
            ClientSize = innerControl.Size;
            Point below = ParentControl.PointToScreen(new Point(0, ParentControl.Height));
            Location = below;
            Deactivate += delegate { Hide(); };
            innerControl.LostFocus += delegate { Hide(); };
            Show(ParentControl.FindForm());
            innerControl.Focus();
            while (Visible)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        protected override bool ShowWithoutActivation { get { return false; } }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) Hide();
            base.OnKeyDown(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && innerControl != null) Controls.Remove(innerControl);
            base.Dispose(disposing);
        }
    }
}
