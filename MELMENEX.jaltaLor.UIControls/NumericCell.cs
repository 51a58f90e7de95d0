/*
 * Grid cell for an integer parameter. It shows the value as text, or as a zero-padded four-digit
 * string for KNX PIN parameters. Editing starts only for decimal, 64-bit, 32-bit or null input.
 * Ending an edit converts the cell value to long and hands it to ValueChanged, which writes it
 * into the Parameter held in Tag. During that write the parameter is published as NumericEditCell
 * on the owning ParameterTree or ParameterMatrix and cleared afterwards, while flags keep
 * StartEdit, EndEdit and ValueChanged from re-entering.
 */
using System;
using SourceGrid2;
using SourceGrid2.Cells.Real;

namespace MELMENEX.jaltaLor.UIControls
{
    /// <summary>
    /// Summary description for NumericCell.
    /// </summary>
    public class NumericCell : Cell
    {
        /// <summary>
        /// The parameter is not stored here, so SetValue, EndEdit and ValueChanged read it back
        /// from Tag. For example, a PIN value of 42 is shown as "0042", while any other parameter
        /// shows Convert.ToString of its value.
        /// </summary>
        public NumericCell(MELMENEX.jaltaLor.GeneralLogic.Parameter parameter, SourceGrid2.DataModels.IDataModel editor)
            : base(IsPinCode(parameter)
                       ? (object) GetAsString(parameter.Value)
                       : Convert.ToString(parameter.Value), editor)
        {
        }

        private static bool IsPinCode(GeneralLogic.Parameter parameter)
        {
            return parameter != null
                   && parameter.ParameterTypeExtension ==
                      MELMENEX.jaltaLor.PDBEnums.ParameterTypeExtension.KNXPin;
        }

        /// <summary>
        /// Format d4 pads to at least four digits: 7 gives "0007", 12345 stays "12345" and -5 gives
        /// "-0005".
        /// </summary>
        private static string GetAsString(long value)
        {
            return string.Format("{0:d4}", value);
        }

        bool isStartEdit = false;

        public override void StartEdit(SourceGrid2.Position position, object newValue)
        {
            // The flag is set while base.StartEdit runs, so a nested call back into StartEdit
            // returns at once instead of recursing.
            if (isStartEdit)
                return;
            try
            {
                isStartEdit = true;
                // Any other value type, for example a string, is ignored and no editor is opened.
                if ((newValue is Decimal) || (newValue is Int64) || (newValue is Int32) || (newValue == null))
                    base.StartEdit(position, newValue);
            }
            finally
            {
                isStartEdit = false;
            }
        }

        public override void SetValue(Position p_Position, object value)
        {
            MELMENEX.jaltaLor.GeneralLogic.Parameter param =
                (MELMENEX.jaltaLor.GeneralLogic.Parameter) Tag;
            // Only a long value of a PIN parameter is reformatted; an int or decimal passes
            // through unchanged.
            if (IsPinCode(param) && (value is long))
                value = GetAsString((long)value);
            base.SetValue(p_Position, value);
        }

        /// <summary>
        /// To avoid recursion.
        /// </summary>
        bool isEndEdit = false;

        /// <summary>
        /// End editing.
        /// </summary>
        /// <param name="cancel">If true, editing will be canceled.</param>
        /// <returns>True, if edit ended successfully.</returns>
        public override bool EndEdit(bool cancel)
        {
            // A nested call reports success without doing anything, so the outer call alone
            // finishes the edit.
            if (isEndEdit)
                return true;

            isEndEdit = true;
            try
            {
                SourceGrid2.Grid grid = Grid;
                GridSubPanel panel = grid.PanelAtPosition(
                    new Position(Row, Column));

                if (panel == null)
                    throw new SourceGridException("Invalid Cell Position, panel not found");

                bool endSuccess = base.EndEdit(cancel);
            
                MELMENEX.jaltaLor.UIControls.NumericEditor textBox = (NumericEditor)DataModel;

                // base.EndEdit has already run here; if the editor control is not attached to this
                // panel, true is returned and the parameter is not touched.
                if (!textBox.IsAttached(panel))
                    return true;

                // Convert.ToInt64 rounds a decimal (12.6 becomes 13) before the value reaches the
                // parameter, and only after that write is the editor control detached.
                if (endSuccess && (Value != null))
                {
                    ValueChanged(Convert.ToInt64(Value));
                    textBox.DetachEditorControl(panel);
                }
                return endSuccess;
            }
            finally
            {
                isEndEdit = false;
            }
        }

        bool isValueChanging = false;

        /// <summary>
        /// The value is written only when it differs from the parameter's current value, and the
        /// flag stops a nested call from writing again.
        /// </summary>
        internal void ValueChanged(long value)
        {
            if (isValueChanging)
                return;

            MELMENEX.jaltaLor.GeneralLogic.Parameter param =
                (MELMENEX.jaltaLor.GeneralLogic.Parameter) Tag;
            if (param.Value != Convert.ToInt64(value))
            {
                SourceGrid2.Grid grid = this.Grid;
                try
                {
                    isValueChanging = true;
                    
                    // The log masks the value of a PIN parameter as four asterisks.
                    GeneralLogic.Logging.WriteLineStartTime(string.Format(
                        "{0}Assigning numeric value {1} of parameter {2}.",
                        "{D5C93985-CFC7-4be8-8193-BC7090D79FFE}",
                        IsPinCode(param) ? (object) "****" : value,
                        param.Name
                        ));
                    // The parameter is announced as NumericEditCell before the assignment and
                    // reset to null in finally, so it is cleared even if the assignment throws.
                    SaveNumericEditorCell(grid, param);
                    param.Value = Convert.ToInt64(value);
                    GeneralLogic.Logging.WriteLine(
                        "{A11F4AA5-8ECD-4c01-BB2A-70E23195E59F}Numeric value assigned.",
                        500
                        );
                }
                finally
                {
                    SaveNumericEditorCell(grid, null);
                    isValueChanging = false;
                }
            }
        }

        private void SaveNumericEditorCell(SourceGrid2.Grid grid, MELMENEX.jaltaLor.GeneralLogic.Parameter parameter)
        {
            // Any grid that is not a ParameterTree is cast to ParameterMatrix, so the cell must
            // sit in one of these two grid types or the cast throws.
            if (grid is ParameterTree)
            {
                ((ParameterTree) grid).NumericEditCell = parameter;
            }
            else
                ((ParameterMatrix) grid).NumericEditCell = parameter;
        }
    }
}
