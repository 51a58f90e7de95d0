/*
 * Holds a float cell editor for the SourceGrid2 grid and a base user control whose AttachOption
 * hook does nothing unless a subclass overrides it.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace MELMENEX.jaltaLor.UIControls
{
    public class FloatEditor : SourceGrid2.DataModels.EditorTextBox
    {
        public FloatEditor() : base(typeof(float))
        {}

        public override bool InternalApplyEdit()
        {
            // Not editing counts as success; a value that fails to convert or store is traced and
            // reported as false instead of being thrown.
            if(IsEditing && EnableEdit)
            {
                try
                {
                    return SetCellValue(EditCell,EditPosition,GetEditedValue());
                }
                catch(Exception e)
                {
                    Trace.WriteLine(e.Message);
                    return false;
                }
            }
            else
                return true;
        }
    }

    public class TreeForm : UserControl
    {
        public virtual void AttachOption(int row, TreeItem treeItem, ushort optionIndex)
        {}
    }
}
