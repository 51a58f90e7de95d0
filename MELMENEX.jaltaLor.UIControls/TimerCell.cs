/*
 * Grid cell for Timer and FreeTimer parameters that are edited through a masked text box. The
 * constructor subscribes to the editor's Validating event, which cancels any input the parameter's
 * CheckValue rejects. StartEdit records the mouse position and sets a mask built from the
 * culture's time separator, and for free timers from the format type. It then fills the box with
 * StringValue. EndEdit writes a changed value into StringValue and may show the stored text in the
 * cell; on failure it shows an ErrorHint with the parameter's format string at the recorded mouse
 * position.
 */
using System;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Real;

namespace MELMENEX.jaltaLor.UIControls
{
	/// <summary>
	/// Summary description for TimerCell.
	/// </summary>
	public class TimerCell : Cell
	{
		public TimerCell(
			object value,
			SourceGrid2.DataModels.IDataModel editor
			):base(value, editor)
		{
			editor.Validating += editor_Validating;
		}

		private void editor_Validating(object sender, SourceGrid2.ValidatingCellEventArgs e)
		{
			MELMENEX.jaltaLor.GeneralLogic.Parameter param = (MELMENEX.jaltaLor.GeneralLogic.Parameter)Tag;
			// Commas are replaced by dots before comparing, so the input "01:30,5" matches a
			// stored "01:30.5" and passes without a check.
			string txt = string.Format("{0}", Convert.ToString(e.NewValue));
			txt = txt.Replace(',', '.');
			// An unchanged non-null value returns early, and parameter types other than Timer and
			// FreeTimer pass without any check.
			if (e.NewValue != null && param.StringValue.Equals(txt))
				return;

			// must be a standard or free timer parameter
			if (param.ParameterType  ==  PDBEnums.ParameterType.Timer)
			{
				MELMENEX.jaltaLor.GeneralLogic.TimeParameter timerParam = param as MELMENEX.jaltaLor.GeneralLogic.TimeParameter;
				if (! timerParam.CheckValue(e.NewValue, false))
				{
					e.Cancel = true;
				}
			}
			else if (param.ParameterType  ==  PDBEnums.ParameterType.FreeTimer)
			{
				MELMENEX.jaltaLor.GeneralLogic.FreeTimerParameter FreeTimerParam = param as MELMENEX.jaltaLor.GeneralLogic.FreeTimerParameter;
				if (! FreeTimerParam.CheckValue(e.NewValue, false))
				{
					e.Cancel = true;
				}
			}
		}

		System.Drawing.Point mousePosition;

		public override void StartEdit(SourceGrid2.Position position, object newStartEditValue)
		{
			// The position is captured before editing starts, so a failed EndEdit can later place
			// its error hint at this point.
			mousePosition = System.Windows.Forms.Control.MousePosition;
			base.StartEdit (position, newStartEditValue);
			MELMENEX.jaltaLor.GeneralLogic.Parameter param = (MELMENEX.jaltaLor.GeneralLogic.Parameter)Tag;

			SourceGrid2.GridSubPanel panel = Grid.PanelAtPosition(position);
			MaskedEditor textBox = (MaskedEditor) DataModel;
            System.Windows.Forms.MaskedTextBox maskedTextBox = textBox.GetEditorTextBox(panel);

			// With a colon as separator the mask is "00:00": two required digits, the separator,
			// then two required digits.
			string mask = string.Format("00{0}00",System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator);

			// must be standard or free timer parameter
			switch (param.ParameterType)
			{
				case  PDBEnums.ParameterType.FreeTimer:
				{
					MELMENEX.jaltaLor.GeneralLogic.FreeTimerParameter freeTimerParam = param as MELMENEX.jaltaLor.GeneralLogic.FreeTimerParameter;
					switch (freeTimerParam.FormatType)
					{
						// Format t keeps whatever mask the editor already has, and so does any
						// format type not listed here.
						case 't':
							break;
						case 'h':
						case 'm':
							maskedTextBox.Mask = mask;
							break;
						// Format u gives "00:00.000" with a colon separator, and s gives "00.000",
						// each adding three digits after the decimal point.
						case 'u':
						{
							string dec = ".";
							maskedTextBox.Mask = string.Format("00{0}00{1}000",System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator, dec);
							break;
						}
						case 's':
						{
							string dec = ".";
							maskedTextBox.Mask = string.Format("00{0}000",dec);
							break;
						}
					}
				}
					break;
				case  PDBEnums.ParameterType.Timer:
					maskedTextBox.Mask = mask;
					break;
				default:
					// Any other parameter type throws, so this cell must be used only for Timer
					// and FreeTimer parameters.
					throw new System.InvalidOperationException("{EE907F76-8BDC-4308-8B1E-24119A59D34F}Unexpected parameter type.");
			}
			
			// The text is set after the mask, so the stored value is laid into the new mask.
			maskedTextBox.Text = param.StringValue;
		}

		/// <summary>
		/// To avoid recursion.
		/// </summary>
		bool isEndEdit = false;

		public override bool EndEdit(bool cancel)
		{
			if (isEndEdit)
				return true;

			isEndEdit = true;
			// A wait cursor is shown while the edit ends, and the previous cursor is restored in
			// finally.
			System.Windows.Forms.Cursor oldCur = System.Windows.Forms.Cursor.Current;
		    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			
            try
            {
                bool success = base.EndEdit(cancel);
            
                SourceGrid2.Grid    grid  = Grid;

                SourceGrid2.GridSubPanel panel = grid.PanelAtPosition(
                    new SourceGrid2.Position(Row, Column));

                if (panel == null)
                    throw new SourceGrid2.SourceGridException("Invalid Cell Position, panel not found");

                MaskedEditor textBox = (MaskedEditor)DataModel;

                if (!textBox.IsAttached(panel))
                    return true;

                if (success)
                {
                    MELMENEX.jaltaLor.GeneralLogic.Parameter parameter = (MELMENEX.jaltaLor.GeneralLogic.Parameter)Tag;
                    string dspString = string.Format("{0}", Convert.ToString(this.Value));
                    // Convert.ToString of a null Value gives an empty string, so the null check is
                    // what skips the write.
                    if (this.Value != null && ! parameter.StringValue.Equals(dspString))
                    {
                        GeneralLogic.Logging.WriteLineStartTime(string.Format(
                            "{0}Assigning timer value {1} of parameter {2}.",
                            "{C7C5FB7A-5D5A-4b60-8C30-78843CA13169}",
                            this.Value,
                            parameter.Name
                            ));
                        parameter.StringValue = Convert.ToString(this.Value);
                        GeneralLogic.Logging.WriteLine(
                            "{A7FEA8DD-9172-4ed6-8160-8EBA1F4067AC}Timer value assigned.",
                            500
                            );
                        // When the stored text differs from the cell value, the cell is set to the
                        // stored text; for free timers this happens only if CheckCalculatedValue
                        // accepts the cell value.
                        if (! parameter.StringValue.Equals(this.Value))
                        {
                            if (parameter.ParameterType  ==  PDBEnums.ParameterType.FreeTimer)
                            {
                                GeneralLogic.FreeTimerParameter freeTimerParam = parameter as GeneralLogic.FreeTimerParameter;
                                if (freeTimerParam.CheckCalculatedValue(this.Value))
                                    this.Value = parameter.StringValue;
                            }
                            else
                                this.Value = parameter.StringValue;
                        }
                    }
                    textBox.DetachEditorControl(panel);
                }
                else
                {
                    // Show message
                    ErrorHint eh;
                    MELMENEX.jaltaLor.GeneralLogic.Parameter parameter = (MELMENEX.jaltaLor.GeneralLogic.Parameter)Tag;
                    eh = new ErrorHint(parameter.FormatString);
                    eh.Show(grid, mousePosition);
                }
                return success;
            }
            finally
            {
                isEndEdit = false;
                if (oldCur != null)
                    System.Windows.Forms.Cursor.Current = oldCur;
            }
		}
	}
}
