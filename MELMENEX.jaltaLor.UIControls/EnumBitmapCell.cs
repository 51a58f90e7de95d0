/*
 * A grid cell that edits its value through an EditorEnumBitmaps data model. Starting an edit opens
 * a bitmap combo box dropdown, and the dropdown closing ends the edit. When the base EndEdit
 * returns true and the editor is still attached, the chosen index is attached to the row's tree
 * item. The cell image is then taken from the SymbolParameter in Tag, the row is resized to that
 * image, and the text is cleared. A flag keeps nested EndEdit calls from repeating this work.
 */
using System;
using SourceGrid2;
using SourceGrid2.DataModels;
using SourceGrid2.Cells.Real;
using SourceLibrary.Windows.Forms;
using MELMENEX.jaltaLor.GeneralLogic;

namespace MELMENEX.jaltaLor.UIControls
{


	/// <summary>
	/// Summary description for EnumBitmapCell.
	/// </summary>
	public class EnumBitmapCell : Cell
	{
		#region Fields

		/// <summary>
		/// Set while EndEdit runs, so that a nested call, such as one raised by the dropdown
		/// closing during the edit, returns true at once.
		/// </summary>
		private		bool	isEndEdit = false ;

		#endregion


		#region Construtor

		public EnumBitmapCell(SymbolParameter parameter, DataModelBase editor)
		{
			//initializes the editor
			this.SetDataModel(editor);

			this.EditableMode = SourceGrid2.EditableMode.F2Key 
				| SourceGrid2.EditableMode.SingleClick
				| SourceGrid2.EditableMode.AnyKey
				| SourceGrid2.EditableMode.Focus;
		}

		#endregion

		public override void StartEdit(Position position, object newStartEditValue)
		{
			if(this.Grid == null)
				return;
			
			base.StartEdit(position, newStartEditValue);

			if(this.Grid == null)
				return;

			EditorEnumBitmaps editor = (EditorEnumBitmaps)this.DataModel;

			// If the editor is not attached to the scrollable panel, the edit stays started but no
			// dropdown is shown.
			if (!editor.IsAttached(this.Grid.ScrollablePanel))
				return;

			BitmapComboBox comboBox = ((EditorEnumBitmaps)this.DataModel).GetEditorComboBox((SourceGrid2.Grid)this.Grid);
			// The handler is added only around ShowListBox, so that closing the dropdown ends this
			// cell's edit; it is then removed so it does not stay registered on the combo box.
			comboBox.DropDownClosed += new EventHandler(cb_DropDownClosed);
			comboBox.ShowListBox();
			comboBox.DropDownClosed -= new EventHandler(cb_DropDownClosed);
		}

		// Do some special handling when ending the edit so we can track if the user has
		// saved this value to see the symbol on the symbol box
		public override bool EndEdit(bool p_bCancel)
		{
			if (isEndEdit)
				return true;
			isEndEdit = true;

			try 
			{

				TreeGrid treeGrid = (TreeGrid)this.Grid;
				bool bCanceled = base.EndEdit(p_bCancel);

				if (treeGrid != null)
				{
					if (bCanceled)
					{
						SourceGrid2.GridSubPanel panel = this.Grid.PanelAtPosition(new Position(this.Row, this.Column));
						// The editor's panel is looked up from the cell's own row and column, and
						// a missing panel is an error.
						if (panel == null)
							throw new SourceGridException("{EF20D109-1CF6-4453-8CCB-9A3D5D66CED1}Invalid Cell Position, panel not found");

						EditorEnumBitmaps editor = (EditorEnumBitmaps)this.DataModel;

						if (!editor.IsAttached(panel))
							return true;

						TreeItem modified = treeGrid.GetTreeItem(this.Row);


						Logging.WriteLineStartTime(string.Format("{0}Attaching bitmap option {1} of item {2}.", "{69CB1347-84EB-4e1b-86BA-7565337E0577}", 
								editor.SelectedIndex, modified.Item.Name));
						modified.Item.AttachOption(editor.SelectedIndex);

						if (this.Row > -1 && this.Column > -1)
						{
							// Focus moves to the cell one column to the left of this one.
							treeGrid.SetFocusCell(treeGrid[this.Row, this.Column - 1]);

							BitmapComboBox comboBox = ((EditorEnumBitmaps)this.DataModel).GetEditorComboBox((SourceGrid2.Grid)this.Grid);
							((SourceGrid2.VisualModels.Common)VisualModel).Image = (System.Drawing.Image) ((SymbolParameter)this.Tag).Symbols[comboBox.SelectedIndex];
							((GridVirtual)treeGrid).Rows[this.Row].Height = this.Height;
							this.Value = "";
						}
						editor.DetachEditorControl(panel);
						Logging.WriteLine("{8826F0F9-C6C2-4985-A711-AA5C8490E062}Option attached.", 500);
					}
				}
				return bCanceled;
			}
			finally 
			{
				// Cleared in finally, so an exception during EndEdit does not leave later EndEdit
				// calls returning early.
				isEndEdit = false;
			}

		}

		public int Height
		{
			get
			{
				// GetBounds needs a unit reference; its height is taken as a whole number of
				// pixels.
				System.Drawing.GraphicsUnit dummy = System.Drawing.GraphicsUnit.Pixel;
				int iHeight = (int)((SourceGrid2.VisualModels.Common)VisualModel).Image.GetBounds(ref dummy).Height;

				return iHeight;
			}
		}


		private void cb_DropDownClosed(object sender, EventArgs e)
		{
			this.EndEdit(false);
		}

		public void SetDataModel(DataModelBase editor)
		{
			this.DataModel = editor;
		}

	}
}
