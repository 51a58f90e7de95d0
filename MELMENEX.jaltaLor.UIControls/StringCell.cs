/*
 * Grid cell for a text parameter. When editing ends successfully, it copies the cell value as a
 * string into StringValue of the Parameter held in Tag, logs the assignment and detaches the
 * editor control from its panel.
 */
using System;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Real;

namespace MELMENEX.jaltaLor.UIControls
{
	/// <summary>
	/// Summary description for StringCell.
	/// </summary>
	public class StringCell : Cell
	{
		public StringCell(object value, SourceGrid2.DataModels.IDataModel editor)
            :base(value, editor)
		{
		}

		bool endEdit = false;

		public override bool EndEdit(bool cancel)
		{
			// A nested call made during base.EndEdit returns false at once; the flag is reset in
			// finally.
			if (endEdit)
				return false;

			try
			{
				endEdit = true;
				bool success = base.EndEdit(cancel);
			
				SourceGrid2.Grid    grid  = Grid;
	 
				SourceGrid2.GridSubPanel panel = grid.PanelAtPosition(
					new SourceGrid2.Position(Row, Column));

				if (panel == null)
					throw new SourceGrid2.SourceGridException("Invalid Cell Position, panel not found");

				StringEditor textBox = (StringEditor)DataModel;

				// If the editor is not attached to this panel, true is returned and the parameter
				// stays unchanged.
				if (!textBox.IsAttached(panel))
					return true;

				if (success)
				{
                    MELMENEX.jaltaLor.GeneralLogic.Parameter parameter = (MELMENEX.jaltaLor.GeneralLogic.Parameter)Tag;
                    // The value is written only when the text differs from the stored StringValue,
                    // so an unchanged edit produces no assignment and no log entry.
                    if (this.Value != null && ! parameter.StringValue.Equals(Convert.ToString(this.Value)))
                    {
                        GeneralLogic.Logging.WriteLineStartTime(string.Format(
                            "{0}Assigning string value of {1} parameter {2}.",
                            "{2EA7F8DE-CEA7-4754-B06A-C3F88603697F}",
                            this.Value,
                            parameter.Name
                            ));
                        parameter.StringValue = Convert.ToString(this.Value);
                        GeneralLogic.Logging.WriteLine(
                                "{97878702-531A-4b61-81C9-801F55C17667}String value assigned.",
                            500
                            );
                    }
					textBox.DetachEditorControl(panel);
				}
				return success;
			}
			finally
			{
				endEdit = false;
			}
		}
	}
}
