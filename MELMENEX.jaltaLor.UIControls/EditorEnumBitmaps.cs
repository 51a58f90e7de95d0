/*
 * Provides a grid cell editor whose control is a BitmapComboBox used to pick an image. Editing
 * starts only on the grid's focused cell. It then loads the image of the cell's visual model into
 * the combo. The value read back is the combo's EditObject rather than text.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using SourceLibrary.Windows.Forms;
using SourceGrid2;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Real;
using SourceGrid2.DataModels;
using SourceGrid2.Cells.Virtual;
using SourceGrid2.VisualModels;
using SourceGrid2.VisualModels.Interface;

namespace MELMENEX.jaltaLor.UIControls
{
	public class EditorEnumBitmaps : EditorControlBase
	{
		#region Private Fields
		private BitmapComboBox	comboBox;
		private bool			standardValueExclusive;
		#endregion //Private Fields
	
		#region Constructors
		public EditorEnumBitmaps( Type type, ICollection standardValues, bool standardValueExclusive ) : base( type )
		{
			this.StandardValues = standardValues;
			this.standardValueExclusive = standardValueExclusive;
			AllowStringConversion = false;
		}
		#endregion //Constructors
	
		#region Override
		public override Control CreateEditorControl()
		{
			if( comboBox == null )
			{
				comboBox = new BitmapComboBox( this );
				comboBox.PictureBox.BorderStyle = BorderStyle.Fixed3D;
			}
			return comboBox;
		}

		public ushort SelectedIndex
		{
			get { return (ushort)(comboBox.SelectedIndex); }
		}

		public virtual BitmapComboBox GetEditorComboBox( Grid grid )
		{
			return (BitmapComboBox)GetEditorControl( grid.ScrollablePanel );
		}

		public override void InternalStartEdit(ICellVirtual cell, Position position, object startEditValue)
		{
			// Returns without editing when the cell has no grid or no focus cell, or when the
			// focus cell is at another row or column.
			if( cell.Grid == null || ((Grid)cell.Grid).FocusCell == null || ((Grid)cell.Grid).FocusCell.Column != ((Cell)cell).Column || ((Grid)cell.Grid).FocusCell.Row != ((Cell)cell).Row )
				return;
			base.InternalStartEdit(cell, position, startEditValue);

			BitmapComboBox comboBox = GetEditorComboBox((Grid)cell.Grid);
			// The cast needs the cell's visual model to be a Common; any other model throws
			// InvalidCastException.
			Common bitmap = (Common)cell.VisualModel;
			comboBox.EditObject = bitmap.Image;
		}

		protected override void OnEditorAttached( ControlEventArgs e )
		{
		}
	
		public override object GetEditedValue()
		{
			// Depends on EditCell being set, so it only works while an edit is active.
			return GetEditorComboBox((Grid)EditCell.Grid).EditObject;
		}

		#endregion //Override
	}
}
