/*
 * SourceGrid2 cell editor backed by a borderless, auto-sized MaskedTextBox that uses the current
 * UI culture. GetEditedValue finds the panel at the edit position and returns the text box's Text
 * string as the edited value.
 */
using System;
using System.Windows.Forms;
using System.Threading;

using SourceGrid2;
using SourceGrid2.DataModels.Validations;
using SourceGrid2.Cells.Real;
using SourceGrid2.Cells.Virtual;

namespace MELMENEX.jaltaLor.UIControls
{
	public class MaskedEditor : SourceGrid2.DataModels.EditorControlBase
	{
		public MaskedEditor(Type type) : base(type)
		{
		}

		public override Control CreateEditorControl()
		{
			MaskedTextBox textBox = new MaskedTextBox();
			textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			textBox.AutoSize    = true;
			textBox.Culture = Thread.CurrentThread.CurrentUICulture;
			return textBox;
		}

		public virtual MaskedTextBox GetEditorTextBox(GridSubPanel gridSubPanel)
		{
			return (MaskedTextBox)GetEditorControl(gridSubPanel);
		}

		public override object GetEditedValue()
		{
			GridVirtual grid = EditCell.Grid;
			GridSubPanel gridSubPanel = grid.PanelAtPosition(EditPosition);
			MaskedTextBox textBox = GetEditorTextBox(gridSubPanel);
			return textBox.Text;
		}
	}
}
