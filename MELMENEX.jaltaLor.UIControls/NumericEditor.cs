/*
 * NumericUpDown grid editor that, while attached, sends every value change straight to the
 * NumericCell being edited. It also replaces the end-of-edit step: it hides the control on success
 * and keeps focus on it when applying the edit fails.
 */
using System;
using System.Windows.Forms;

using SourceGrid2;
using SourceGrid2.DataModels;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Real;
using SourceGrid2.Cells.Virtual;

namespace MELMENEX.jaltaLor.UIControls
{
	public class NumericEditor : EditorNumericUpDown
	{
		public NumericEditor(Type type, decimal minimum, decimal maximum, decimal increment) : base(type, maximum, minimum, increment)
		{
		}

		public override void AttachEditorControl(GridSubPanel gridPanel)
		{
			base.AttachEditorControl(gridPanel);
			NumericUpDown control = GetControl(gridPanel);
			// Subscribing after the base attach and unsubscribing before the base detach ties the
			// handler to the control's attached lifetime; a new delegate with the same target and
			// method removes the one added here.
			control.ValueChanged += new EventHandler(control_ValueChanged);
		}

		public override void DetachEditorControl(GridSubPanel gridPanel)
		{
			NumericUpDown control = GetControl(gridPanel);
			control.ValueChanged -= new EventHandler(control_ValueChanged);
			base.DetachEditorControl(gridPanel);
		}

		public override bool InternalEndEdit(bool p_Cancel)
		{
			// When no edit is running, the call returns true at once.
			if (IsEditing)
			{
				GridVirtual grid = EditCell.Grid;
				GridSubPanel gridPanel = grid.PanelAtPosition(EditPosition);

				bool ok = true;

				// A cancel skips InternalApplyEdit, so ok stays true and the editor closes without
				// writing the value.
				if (p_Cancel == false)
					ok = InternalApplyEdit();

				if (ok == true)
				{
					if (EditCell != null)
					{
						// EditCell is cleared before the control is hidden, so value changes
						// during teardown return early in control_ValueChanged.
						SetEditCell(null, Position.Empty);

						Control ctrl = null;
						if (IsAttached(gridPanel))
							ctrl = GetEditorControl(gridPanel);

						if (ctrl != null)
						{
							// Focus goes back to the cells only if the editor control held it.
							if (grid != null && ctrl.ContainsFocus)
								grid.SetFocusOnCells();
							grid.LinkedControls.Remove(ctrl);
							ctrl.Hide();
						}
					}
				}
				else
				{
					// When applying fails, the edit stays open and the control gets focus back.
					if (EditCell != null && IsAttached(gridPanel))
					{
						Control ctrl = null;
						ctrl = GetEditorControl(gridPanel);
						if (ctrl != null && !ctrl.ContainsFocus)
							ctrl.Focus();
					}
				}

				return ok;
			}
			else
				return true;
		}

		private void control_ValueChanged(object sender, EventArgs e)
		{
			if (EditCell == null)
				return;

			NumericCell cell = EditCell as NumericCell;
			NumericUpDown control = GetControl(cell, new Position(cell.Row, cell.Column));
			// The decimal value is cut to a long toward zero, e.g. 3.7 becomes 3.
			cell.ValueChanged((long)control.Value);
		}

		private NumericUpDown GetControl(Cell cell, Position position)
		{
			// The panel is looked up from the cell's own row and column.
			GridSubPanel docPanel = cell.Grid.PanelAtPosition(position);
			return GetControl(docPanel);
		}

		private NumericUpDown GetControl(GridSubPanel gridPanel)
		{
			NumericUpDown control = GetEditorControl(gridPanel) as NumericUpDown;
			return control;
		}
	}
}
