/*
 * Provides a grid cell editor that edits a value through a ComboBoxEnum drop-down. The drop-down
 * is created on first request and reused until the editor is detached from a grid panel. After a
 * detach it is dropped, so the next request builds a new one. Starting an edit attaches the
 * control to the cell's panel and links it to the cell position so the grid sizes it. The control
 * is then filled with either the typed start text or the cell's current value.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using SourceLibrary.Windows.Forms;
using SourceGrid2;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Real;
using SourceGrid2.DataModels;
using SourceGrid2.Cells.Virtual;
using SourceGrid2.VisualModels;
using SourceGrid2.VisualModels.Interface;
using SourceGrid2.Editors;

namespace MELMENEX.jaltaLor.UIControls
{
	public class EditorEnum : EditorComboBox
	{
		/// <summary>
		/// Set by CreateEditorControl and cleared by DetachEditorControl, so it is null between a
		/// detach and the next creation.
		/// </summary>
		private ComboBoxEnum comboBox;

		public EditorEnum( Type type, ICollection standardValues, bool standardValueExclusive ) : base( type, standardValues, standardValueExclusive )
		{
			AllowStringConversion = false;
		}

		public override Control CreateEditorControl()
		{
			if( comboBox == null)
			{
				comboBox = new ComboBoxEnum(this);
				comboBox.TextBox.BorderStyle = BorderStyle.Fixed3D;
			}
			return comboBox;
		}

		public ushort SelectedIndex
		{
			// Reads the live control, so it needs the control to have been created first.
			get { return (ushort)(comboBox.SelectedIndex); }
		}
		
		public override void InternalStartEdit(SourceGrid2.Cells.ICellVirtual p_Cell, Position p_Position, object p_StartEditValue)
		{
			if (p_Cell == null)
				throw new ArgumentNullException("p_Cell");

			if (p_Cell.Grid == null)
				throw new SourceGrid2.SourceGridException("Cell is not bounded to a grid");

			// The control is attached and shown only when no edit is running; a repeated call
			// during an edit goes straight to loading the value.
			if (IsEditing == false && EnableEdit)
			{
				if (EditCell != null)
					throw new SourceGrid2.SourceGridException("There is already a Cell in edit state");

				GridSubPanel subPanel = p_Cell.Grid.PanelAtPosition(p_Position);
				if (subPanel == null)
					throw new SourceGrid2.SourceGridException("Invalid Cell Position, panel not found");

				AttachEditorControl(subPanel);
				Control editor = GetEditorControl(subPanel);
				//NB: il controllo viene proporzionato alla tabella
				p_Cell.Grid.LinkedControls[editor] = p_Position;
				p_Cell.Grid.RefreshLinkedControlsBounds();

				editor.Show();
				editor.BringToFront();
				editor.Focus();

				SetEditCell(p_Cell, p_Position);
			}

			if (!EnableEdit)
				return;

			ComboBoxTyped comboBox = GetEditorComboBox(p_Cell.Grid.PanelAtPosition(p_Position));

			if ( p_StartEditValue is string && IsStringConversionSupported() )
			{
				comboBox.TextBox.Text = SourceLibrary.Windows.Forms.TextBoxTyped.ValidateCharactersString((string)p_StartEditValue, comboBox.TextBox.ValidCharacters, comboBox.TextBox.InvalidCharacters);
				if (comboBox.TextBox.Text != null)
					comboBox.TextBox.SelectionStart = comboBox.TextBox.Text.Length;
				else
					comboBox.TextBox.SelectionStart = 0;
			}
			else
			{
				// Without usable start text, the combo shows the stored cell value with all its
				// text selected, so typing replaces it.
				comboBox.Value = p_Cell.GetValue(p_Position);

				//Select all the text
				comboBox.SelectAllTextBox();
			}
		}

		public override void DetachEditorControl(GridSubPanel gridPanel)
		{
			base.DetachEditorControl (gridPanel);
			// Clearing the reference makes the next CreateEditorControl build a new control
			// instead of reusing the one tied to the old panel.
			comboBox = null;
		}
	}
}
