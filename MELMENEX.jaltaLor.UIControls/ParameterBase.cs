/*
 * Turns parameters into SourceGrid2 cells with matching editors, and writes title rows above
 * parameter grids. A caller gets an editor from GetEditor and passes it, with a visual model, to
 * CreateEditorCell. Both methods switch on the same ParameterType values, so a type added to one
 * switch needs a case in the other as well. InsertHeaderLine builds a path of parent item names
 * and hands it to InsertHeader, which puts a full-width row at grid row 0. All header cells share
 * one visual model, built the first time it is needed.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using SourceGrid2;
using SourceGrid2.Cells.Real;
using MELMENEX.jaltaLor.PDBEnums;
using MELMENEX.jaltaLor.GeneralLogic;
using SourceGrid2.DataModels;
using SourceGrid2.Cells.Virtual;
using SourceGrid2.VisualModels;
using SourceGrid2.BehaviorModels;

namespace MELMENEX.jaltaLor.UIControls
{
    //----------------------------------------------------------------------
    public static class ParameterBase
    {
        //----------------------------------------------------------------------
        public static Cell CreateEditorCell(Parameter parameter, Common visualModel, DataModelBase editor)
        {
            // create cell by param type
            Cell parameterCell = null;
            // A type with no case here goes to default and returns null before Tag, visual model
            // and tooltip are set, so callers must check for null. Integer and Index both get a
            // NumericCell and differ only in the bounds their editor carries.
            switch (parameter.ParameterType)
            {
                case ParameterType.Option:
                    parameterCell = new EnumCell(parameter as Item, editor);
                    break;
                case ParameterType.Symbol:
                    parameterCell = new EnumBitmapCell(parameter as SymbolParameter, editor);
                    break;
                case ParameterType.Float:
                    parameterCell = new FloatCell(parameter.FloatValue, editor);
                    break;
                case ParameterType.Integer:
                    parameterCell = new NumericCell(parameter, editor);
                    break;
                case ParameterType.Index:
                    parameterCell = new NumericCell(parameter, editor);
                    break;
                case ParameterType.Equation:
                case ParameterType.ParamName:
                    parameterCell = new StringCell(parameter.StringValue, editor);
                    break;
                case ParameterType.TimerTime:
                case ParameterType.Time:
                    parameterCell = new TimerCell(parameter.StringValue, editor);
                    break;
                default:
                    return null;
            }
            // Tag keeps the source parameter, so grid code can map an edited cell back to the
            // parameter it shows.
            parameterCell.Tag = parameter;

            parameterCell.VisualModel = visualModel;
            Common cellVisualModel = (parameterCell as CellVirtual).VisualModel as Common;
            cellVisualModel.BackColor = System.Drawing.Color.White;
            // Symbol cells get a clone of the passed-in model, so the image set below stays on
            // this cell's own model and not on the shared one. The image is looked up in Symbols
            // by the parameter's current Value.
            if (parameter is SymbolParameter)
            {
                parameterCell.VisualModel = visualModel.Clone(false) as Common;
                ((parameterCell as CellVirtual).VisualModel as Common).Image = (Image)(parameter as SymbolParameter).Symbols[parameter.Value];
            }

            // установка возможных действий с ячейкой таблицы
            (parameterCell as CellVirtual).EditableMode = (EditableMode)(
                (int)EditableMode.Focus |
                (int)EditableMode.DoubleClick |
                (int)EditableMode.AnyKey |
                (int)EditableMode.F2Key
                );


            parameterCell.ToolTipText = parameter.FormatString;

            return parameterCell;
        }

        public static DataModelBase GetEditor(Parameter parameter)
        {
            switch (parameter.ParameterType)
            {
                case ParameterType.Option:
                    // An Option parameter with no option list gets no editor, and the caller
                    // receives null.
                    string[] options = (parameter as Item).GetOptionList();
                    if (options != null)
                        return new EditorEnum(typeof(string), options, true);
                    else
                        return null;

                case ParameterType.Symbol:
                    SymbolParameter symParam = parameter as SymbolParameter;
                    return new EditorEnumBitmaps(typeof(Bitmap), symParam.Symbols, true);

                case ParameterType.Float:
                    return new FloatEditor();

                case ParameterType.Integer:
                    // Integer uses the signed parameter's Min and Max as the editor's bounds, and
                    // Index below uses the unsigned parameter's. Both edit their values as Int64.
                    SignedParameter sp = parameter as SignedParameter;
                    return new NumericEditor(typeof(Int64), sp.Min, sp.Max, 1);

                case ParameterType.Index:
                    UnSignedParameter usp = parameter as UnSignedParameter;
                    return new NumericEditor(typeof(Int64), usp.Min, usp.Max, 1);

                case ParameterType.ParamName:
                case ParameterType.Equation:
                    StringParameter stringParam = parameter as StringParameter;
                    return new StringEditor(stringParam.MaxCountOfCharacters);

                case ParameterType.TimerTime:
                case ParameterType.Time:
                    return new MaskedEditor(typeof(string));

                default:
                    return null;
            }
        }

        /// <summary>
        /// row is passed by reference and raised by one because the header goes in at grid row 0,
        /// which pushes every existing row down by one, including the row the caller holds.
        /// </summary>
        public static void InsertHeaderLine(ref int row, string functionViewName, Parameter parameter, Grid grid)
        {
            StringBuilder parametersPath = new StringBuilder();
            GetNames(ref parametersPath, parameter.Parent);
            // Example: function "Main" with parents "A" under "B" under "C", where C sits directly
            // under the project, gives "Main->B->A".
            parametersPath.Insert(0, string.Format("{0}->", functionViewName));
            InsertHeader(parametersPath.ToString(), grid);
            row++;
        }

        /// <summary>
        /// Walks up from item toward the root. The first name is appended with no separator, and
        /// each later name is put in front with "-&gt;", so the topmost name comes first. Recursion
        /// stops at an item whose parent is a Project, which is left out, or after an item with no
        /// parent, which is included.
        /// </summary>
        private static void GetNames(ref StringBuilder names, Item item)
        {
            if (item.Parent is Project)
                return;
            if(names.Length==0)
                names.Append(item.Name);
            else
                names.Insert(0, item.Name + "->");
            if(item.Parent!=null)
                GetNames(ref names,item.Parent);
        }

        public static void InsertHeader(string title, Grid grid)
        {
            (grid as GridVirtual).Rows.Insert(0);

            // An empty grid gets one column so the header cell has a place. The row count already
            // includes the row inserted above.
            if ((grid as GridVirtual).ColumnsCount == 0)
                (grid as GridVirtual).Redim((grid as GridVirtual).RowsCount, 1);
            grid[0, 0] = new Cell();

            // The cell spans every column present now. Columns added later are not covered by the
            // span.
            grid[0, 0].ColumnSpan = (grid as GridVirtual).ColumnsCount;
            (grid[0, 0] as CellVirtual).VisualModel = VisualHeaderModel;
            grid[0, 0].Value = title;
            (grid[0, 0] as CellVirtual).Behaviors.Add(Unselectable.Default);

            // When there is only one column, it is widened to fill the grid.
            if ((grid as GridVirtual).ColumnsCount == 1)
                (grid as GridVirtual).StretchColumnsToFitWidth();
        }

        private static Common visualHeaderModel;
        private static Common VisualHeaderModel
        {
            get
            {
                // Built once, on first use, and then shared by every header cell, so any change to
                // it shows on all headers. Focus and selection keep the light gray background and
                // only turn the text white.
                if (ParameterBase.visualHeaderModel == null)
                {
                    ParameterBase.visualHeaderModel = new Common(false);
                    Color backColor = Color.LightGray;
                    ParameterBase.visualHeaderModel.Border = RectangleBorder.NoBorder;
                    ParameterBase.visualHeaderModel.BackColor = backColor;
                    ParameterBase.visualHeaderModel.SelectionBorder = RectangleBorder.NoBorder;
                    ParameterBase.visualHeaderModel.FocusBackColor = backColor;
                    ParameterBase.visualHeaderModel.FocusForeColor = Color.White;
                    ParameterBase.visualHeaderModel.SelectionBackColor = backColor;
                    ParameterBase.visualHeaderModel.SelectionForeColor = Color.White;
                }
                return ParameterBase.visualHeaderModel;
            }
        }

    }
}
