/*
 * Provides a grid text editor for strings that limits input to the given maximum length. When
 * validation finds no edited value, it puts the default string of the StringParameter held in the
 * cell's Tag into the new value. Base validation then runs on that value.
 */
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
	public class StringEditor : EditorTextBox
	{
		public StringEditor( uint maxCountOfCharacters ) : base( typeof( string ) )
		{
			this.MaxLength = (int)maxCountOfCharacters;
		}
		
		protected override void OnValidating(ValidatingCellEventArgs e)
		{
			object val = GetEditedValue();
			if( val == null ) 
			{
				StringCell cell = e.Cell as StringCell;
				MELMENEX.jaltaLor.GeneralLogic.StringParameter cbo = cell.Tag as MELMENEX.jaltaLor.GeneralLogic.StringParameter;
				e.NewValue = cbo.DefaultStringValue;
			}
			base.OnValidating (e);
		}
	}
}
