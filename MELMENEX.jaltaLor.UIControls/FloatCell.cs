/*
 * Implements a grid cell that edits the float parameter kept in its Tag. Validation parses the
 * typed text and cancels values outside the parameter's Min and Max. Ending a successful edit
 * writes a changed value back to the parameter and detaches the editor. A failed edit shows an
 * error hint at the mouse position saved when editing started.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SourceLibrary.Windows.Forms;
using MELMENEX.jaltaLor.GeneralLogic;
using SourceGrid2;
using SourceGrid2.Cells;
using SourceGrid2.DataModels;
using SourceGrid2.VisualModels;

namespace MELMENEX.jaltaLor.UIControls
{
	public class FloatCell : SourceGrid2.Cells.Real.Cell
	{
		private Point mousePosition;

		public FloatCell( object value, IDataModel editor ) : base( value, editor )
		{
			editor.Validating+=new ValidatingCellEventHandler(editor_Validating);
		}

		public override void StartEdit(Position position, object newStartEditValue)
		{
			// Saved here because EndEdit later shows its error hint at this point, after the mouse
			// may have moved.
			mousePosition = Control.MousePosition;
			base.StartEdit (position, newStartEditValue);
		}

		private void editor_Validating(object sender, ValidatingCellEventArgs e)
		{
			bool isValid = false;
			FloatParameter param = this.Tag as FloatParameter;
			try
			{
				// Example: with Min 0 and Max 100, the text 150 parses but fails the range check,
				// and the text abc throws FormatException; either way Cancel is set.
				float value = float.Parse(Convert.ToString(((SourceGrid2.ValidatingEventArgs) e).NewValue));
				if(value < param.Min || value > param.Max)
				{
					isValid = false;
				}
				else
				{
					isValid = true;
				}
			}
			catch(FormatException)
			{
				isValid = false;
			}
			catch(OverflowException)
			{
				isValid = false;
			}
			
			if(!isValid)
			{
				e.Cancel = true;
			}
		}

		public override bool EndEdit(bool cancel)
		{
			bool ret	= base.EndEdit(cancel);
			Position cellPosition	= new Position(Row,Column);
			Grid grid	= Grid;
			GridSubPanel subPanel = grid.PanelAtPosition(cellPosition);
			if (subPanel == null)
				throw new SourceGrid2.SourceGridException("Invalid Cell Position, panel not found");
			FloatEditor editor = (FloatEditor) DataModel;
			// If the editor control is not attached to this panel, the edit counts as successful
			// and nothing is written or shown.
			if( !editor.IsAttached( subPanel ) )
				return true;
			if(ret)
			{
				Parameter param = (Parameter)Tag;
				// Writes only when the value differs from the stored one, which avoids a needless
				// assignment and its log entries.
				if( Value != null && param.FloatValue != Convert.ToDouble( Value ) ) 
				{
					Logging.WriteLineStartTime( string.Format( "{0}Assigning float value {1} of parameter {2}."
						, "{2DFC2346-A41C-404d-8ECC-8FC505147FFB}", Value, param.Name ) );
					param.FloatValue = (float)( Convert.ToDouble( Value ) );
					Logging.WriteLine( "{BD6703AC-18E8-4fbb-A990-34E41E4F1C70}Float value assigned.", 500 );
				}
				editor.DetachEditorControl(subPanel);
			}else{
				Parameter param = Tag as Parameter;
				ErrorHint hint = new ErrorHint(param.FormatString);
				hint.Show(Grid, mousePosition);
			}
			return ret;
		}
	}
}
