// Stand-in for the SourceGrid2 grid library (not served by any registry): the data models that edit
// a cell through an editor control placed over it, written from the project's callers.
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using SourceGrid2.Cells;

namespace SourceGrid2.DataModels
{
    public interface IDataModel
    {
        ICellVirtual EditCell { get; }
        event ValidatingCellEventHandler Validating;
    }

    public class DataModelBase : IDataModel
    {
        readonly Type valueType;
        ICellVirtual editCell;
        Position editPosition = Position.Empty;

        public DataModelBase(Type valueType)
        {
            this.valueType = valueType;
            EnableEdit = true;
            AllowStringConversion = true;
            EditableMode = EditableMode.Focus | EditableMode.DoubleClick | EditableMode.AnyKey | EditableMode.F2Key;
        }

        public Type ValueType { get { return valueType; } }
        public ICollection StandardValues { get; set; }
        public object DefaultValue { get; set; }
        public bool AllowStringConversion { get; set; }
        public bool IsStringConversionSupported()
        {
            return AllowStringConversion && TypeDescriptor.GetConverter(valueType).CanConvertFrom(typeof(string));
        }
        public EditableMode EditableMode { get; set; }
        public bool EnableEdit { get; set; }
        public bool IsEditing { get { return editCell != null; } }
        public ICellVirtual EditCell { get { return editCell; } }
        public Position EditPosition { get { return editPosition; } }

        protected void SetEditCell(ICellVirtual cell, Position p)
        {
            editCell = cell;
            editPosition = p;
        }

        public virtual void InternalStartEdit(ICellVirtual cell, Position p, object startEditValue) { }

        public virtual bool InternalEndEdit(bool cancel)
        {
            if (IsEditing && !cancel && !InternalApplyEdit()) return false;
            SetEditCell(null, Position.Empty);
            return true;
        }

        public virtual bool InternalApplyEdit()
        {
            return IsEditing && EnableEdit ? SetCellValue(EditCell, EditPosition, GetEditedValue()) : true;
        }

        public virtual object GetEditedValue() { return null; }

        /// <summary>Validates the value (Validating may change or refuse it) and stores it in the cell.</summary>
        public bool SetCellValue(ICellVirtual cell, Position p, object value)
        {
            ValidatingCellEventArgs e = new ValidatingCellEventArgs(cell, value);
            OnValidating(e);
            if (e.Cancel) return false;
            Cells.Virtual.CellVirtual target = cell as Cells.Virtual.CellVirtual;
            if (target != null) target.SetValue(p, e.NewValue);
            return true;
        }

        public event ValidatingCellEventHandler Validating;

        protected virtual void OnValidating(ValidatingCellEventArgs e)
        {
            if (Validating != null) Validating(this, e);
        }

        /// <summary>Converts an edited value to the value type; empty text gives null.</summary>
        protected object ConvertValue(object value)
        {
            if (value == null || (value is string && ((string)value).Length == 0)) return null;
            if (valueType.IsInstanceOfType(value)) return value;
            if (value is string) return TypeDescriptor.GetConverter(valueType).ConvertFromString((string)value);
            return Convert.ChangeType(value, valueType);
        }
    }

    /// <summary>A data model that edits through one control per grid panel.</summary>
    public abstract class EditorControlBase : DataModelBase
    {
        readonly Hashtable controls = new Hashtable();

        public EditorControlBase(Type valueType) : base(valueType) { }

        public abstract Control CreateEditorControl();
        public Control GetEditorControl(GridSubPanel panel) { return (Control)controls[panel]; }
        public bool IsAttached(GridSubPanel panel) { return controls.ContainsKey(panel); }

        public virtual void AttachEditorControl(GridSubPanel panel)
        {
            if (IsAttached(panel)) return;
            Control control = CreateEditorControl();
            control.Visible = false;
            controls[panel] = control;
            panel.Controls.Add(control);
            OnEditorAttached(new ControlEventArgs(control));
        }

        public virtual void DetachEditorControl(GridSubPanel panel)
        {
            Control control = GetEditorControl(panel);
            if (control == null) return;
            panel.Controls.Remove(control);
            controls.Remove(panel);
        }

        /// <summary>
        /// Enter in the editor or in a control of it ends the edit, Escape cancels it; leaving ends
        /// it, and cancels it when the value is refused.
        /// </summary>
        protected virtual void OnEditorAttached(ControlEventArgs e)
        {
            HandleKeys(e.Control);
            e.Control.Leave += delegate { if (!EndCellEdit(false)) EndCellEdit(true); };
        }

        void HandleKeys(Control control)
        {
            control.KeyDown += delegate (object sender, KeyEventArgs k)
            {
                if (k.KeyCode == Keys.Enter) { EndCellEdit(false); k.Handled = true; }
                else if (k.KeyCode == Keys.Escape) { EndCellEdit(true); k.Handled = true; }
            };
            foreach (Control child in control.Controls) HandleKeys(child);
        }

        bool EndCellEdit(bool cancel)
        {
            Cells.Real.Cell cell = EditCell as Cells.Real.Cell;
            return cell == null || cell.Grid == null || cell.EndEdit(cancel);
        }

        /// <summary>
        /// Drops the edit of a cell that left the grid: the editor is hidden, nothing is applied.
        /// </summary>
        internal void AbortEdit()
        {
            if (!IsEditing || EditCell.Grid == null) return;
            GridVirtual grid = EditCell.Grid;
            Control control = GetEditorControl(grid.PanelAtPosition(EditPosition));
            SetEditCell(null, Position.Empty);
            if (control != null)
            {
                grid.LinkedControls.Remove(control);
                control.Hide();
            }
        }

        /// <summary>Places the editor over the cell and loads the value into it.</summary>
        public override void InternalStartEdit(ICellVirtual cell, Position p, object startEditValue)
        {
            if (IsEditing || !EnableEdit || cell.Grid == null) return;
            GridSubPanel panel = cell.Grid.PanelAtPosition(p);
            AttachEditorControl(panel);
            Control control = GetEditorControl(panel);
            cell.Grid.LinkedControls[control] = p;
            cell.Grid.RefreshLinkedControlsBounds();
            control.Show();
            control.BringToFront();
            SetEditCell(cell, p);
            SetEditValue(control, startEditValue is string ? startEditValue : cell.GetValue(p), startEditValue is string);
            control.Focus();
        }

        public override bool InternalEndEdit(bool cancel)
        {
            if (!IsEditing) return true;
            GridVirtual grid = EditCell.Grid;
            if (!cancel && !InternalApplyEdit())
            {
                Control failed = GetEditorControl(grid.PanelAtPosition(EditPosition));
                if (failed != null) failed.Focus();
                return false;
            }
            Control control = GetEditorControl(grid.PanelAtPosition(EditPosition));
            SetEditCell(null, Position.Empty);
            if (control != null)
            {
                bool hadFocus = control.ContainsFocus;
                grid.LinkedControls.Remove(control);
                control.Hide();
                if (hadFocus) grid.SetFocusOnCells();
            }
            return true;
        }

        public override object GetEditedValue()
        {
            Control control = EditCell == null ? null : GetEditorControl(EditCell.Grid.PanelAtPosition(EditPosition));
            return control == null ? null : GetControlValue(control);
        }

        protected virtual void SetEditValue(Control control, object value, bool typed)
        {
            control.Text = Convert.ToString(value);
        }

        protected virtual object GetControlValue(Control control)
        {
            return ConvertValue(control.Text);
        }
    }

    public class EditorTextBox : EditorControlBase
    {
        public EditorTextBox(Type valueType) : base(valueType) { }
        public int MaxLength { get; set; } = 32767;

        public override Control CreateEditorControl()
        {
            return new TextBox { BorderStyle = BorderStyle.None, MaxLength = MaxLength };
        }

        protected override void SetEditValue(Control control, object value, bool typed)
        {
            TextBox box = (TextBox)control;
            box.MaxLength = MaxLength;
            box.Text = Convert.ToString(value);
            box.SelectionStart = box.Text.Length;
            if (!typed) box.SelectAll();
        }
    }

    public class EditorNumericUpDown : EditorControlBase
    {
        readonly decimal maximum, minimum, increment;

        public EditorNumericUpDown(Type valueType, decimal maximum, decimal minimum, decimal increment) : base(valueType)
        {
            this.maximum = maximum;
            this.minimum = minimum;
            this.increment = increment;
        }

        public override Control CreateEditorControl()
        {
            return new NumericUpDown { Maximum = maximum, Minimum = minimum, Increment = increment, BorderStyle = BorderStyle.None };
        }

        protected override void SetEditValue(Control control, object value, bool typed)
        {
            NumericUpDown box = (NumericUpDown)control;
            decimal v;
            if (value == null || !decimal.TryParse(Convert.ToString(value), out v)) v = Math.Max(minimum, Math.Min(maximum, 0));
            box.Value = Math.Max(minimum, Math.Min(maximum, v));
        }

        protected override object GetControlValue(Control control)
        {
            return Convert.ChangeType(((NumericUpDown)control).Value, ValueType);
        }
    }

    public class EditorComboBox : EditorControlBase
    {
        /// <summary>
        /// The exclusive flag is ignored in this stub, unlike SourceGrid2, where it sets
        /// StandardValuesExclusive and so limits the editor to the standard values.
        /// </summary>
        public EditorComboBox(Type valueType, ICollection standardValues, bool standardValuesExclusive) : base(valueType)
        {
            StandardValues = standardValues;
        }

        public override Control CreateEditorControl()
        {
            return new SourceLibrary.Windows.Forms.ComboBoxTyped();
        }

        /// <summary>The editor hands its values to the combo box it edits with, whichever made it.</summary>
        protected override void OnEditorAttached(ControlEventArgs e)
        {
            base.OnEditorAttached(e);
            ((SourceLibrary.Windows.Forms.ComboBoxTyped)e.Control).Validator.StandardValues = StandardValues;
        }

        public SourceLibrary.Windows.Forms.ComboBoxTyped GetEditorComboBox(GridSubPanel panel)
        {
            return (SourceLibrary.Windows.Forms.ComboBoxTyped)GetEditorControl(panel);
        }

        protected override void SetEditValue(Control control, object value, bool typed)
        {
            ((SourceLibrary.Windows.Forms.ComboBoxTyped)control).Value = value;
        }

        protected override object GetControlValue(Control control)
        {
            return ((SourceLibrary.Windows.Forms.ComboBoxTyped)control).Value;
        }
    }
}

namespace SourceGrid2.DataModels.Validations { internal class NamespaceAnchor { } }
namespace SourceGrid2.Editors { internal class NamespaceAnchor { } }
