using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SourceGrid2;
using SourceGrid2.VisualModels;
using SourceLibrary.Windows.Forms;
using SourceGrid2.Cells.Real;
using SourceLibrary.ComponentModel.Validation;

using MELMENEX.jaltaLor.GeneralLogic;


namespace MELMENEX.jaltaLor.UIControls
{
	/// <summary>
	/// Summary description for ComboBoxEnum.
	/// </summary>
	public class ComboBoxEnum : ComboBoxTyped
	{
		#region	Fields

		private SourceGrid2.DataModels.EditorComboBox	editor;
		private Cell									currentCell;

		#endregion
		
		#region Construtor

		public ComboBoxEnum(SourceGrid2.DataModels.EditorComboBox editor)
		{
			this.Editor = editor;
		}

		#endregion
		
		#region Properties

		/// <summary>
		/// Editor Instance
		/// <see cref="SourceGrid2.DataModels.EditorComboBox"/>
		/// </summary>
		public SourceGrid2.DataModels.EditorComboBox Editor
		{
			set
			{
				editor = value;
			}
			get
			{
				return editor;
			}
		}

		/// <summary>
		/// Cell which is under edit. <see cref="SourceGrid2.Cells.Real.Cell"/>
		/// </summary>
		public Cell CurrentCell
		{
			get
			{
				return currentCell;
			}
		}

		#endregion
		#region Methods

		/// <summary>
		/// Open the DropDown. This method is public because the user can decide to "code" the opening editor operation and not using the grid events.
		/// <see cref="EditorComboBox.OpenEditMode"/>
		/// </summary>
		/// <param name="cell"></param>
		public void ShowListBox(Cell cell)
		{

			if (Editor == null)
				throw new ApplicationException("Editor is null");

			// Kept for CurrentCell, and it stays set after the list closes.
			currentCell = cell;


			OnDropDownOpen(EventArgs.Empty);


			((Control)TextBox).Height = ((SourceGrid2.Cells.Virtual.CellVirtual)cell).Grid.Rows[cell.Row].Height;

			using (ListBox listBox = new ListBox())
			{
				listBox.BorderStyle = BorderStyle.None;

				// required to have the dropped down list to align to the bottom edge of the cell
				// also, forces scrollbars on if items are not all visible
				listBox.IntegralHeight = false;

				//fill the listbox using the standard values of the validator
				if (base.Validator.StandardValues != null)
				{
					// The entries are the validator's standard values in display form; without
					// standard values the list stays empty.
					foreach(object val in base.Validator.StandardValues)
						listBox.Items.Add( Validator.ValueToDisplayString(val) );
				}


				//calculate the listbox position and size
				Grid grid = (Grid)((SourceGrid2.Cells.Virtual.CellVirtual)cell).Grid;
				Rectangle gridBounds = grid.RectangleRelativeToAbsolute(grid.ClientRectangle);

				// Compares the vertical midpoints of the row and the grid. With a grid spanning 0
				// to 400 (midpoint 200) and a row spanning 300 to 320 (midpoint 310), the row lies
				// below, so the 300 pixels above it are used. Otherwise the space below the row is
				// used.
				int valueTextBoxBottom		=	
					((SourceGrid2.Cells.Virtual.CellVirtual)cell).Grid.Rows[cell.Row].Bottom - ((SourceGrid2.Cells.Virtual.CellVirtual)cell).Grid.Rows[cell.Row].Height/2;
				int gridBoundBottom			=	gridBounds.Bottom-gridBounds.Height/2;

				int availableHeight;

				//calculate the correct available size based on the space around the cell
				if (valueTextBoxBottom > gridBoundBottom)
					availableHeight = ((SourceGrid2.Cells.Virtual.CellVirtual)cell).Grid.Rows[cell.Row].Top - gridBounds.Top;
				else
					availableHeight = gridBounds.Bottom - ((SourceGrid2.Cells.Virtual.CellVirtual)cell).Grid.Rows[cell.Row].Bottom;


				//calculate the total height of the dropdown list ( width of each item * total items + IntegralHeight )
				int totalItemsHeight		=	listBox.ItemHeight;
				totalItemsHeight			*=	listBox.Items.Count;
				// Height is one item's height times the count plus one pixel; for example, 13 × 10
				// + 1 = 131.
				totalItemsHeight++;


				//ensure the dropdown list have the maximum possible width
				Graphics g					=	base.CreateGraphics();
				Font stringFont				=	Font;
				int actualWith				=	0;
				
				// Finds the widest display string in the combo box font. The width is then capped
				// at 255 and the height at the available space, so 131 against 100 available gives
				// 100 with scrollbars.
				for (int i=0;i<listBox.Items.Count;i++)
				{
					SizeF measureSize	=	g.MeasureString(listBox.Items[i].ToString(), stringFont);
					if (measureSize.Width > actualWith)
						actualWith		=	(int)measureSize.Width;
				}
				g.Dispose();

				//apply the final measures
				listBox.ClientSize		=	new Size(
												Math.Min(255,actualWith),
												Math.Min(availableHeight,totalItemsHeight));



				DropDownCustom dropDown = new DropDownCustom(this, listBox);

				try 
				{


					//mark the current item in the list
					if (SelectedIndex >= 0 && SelectedIndex < listBox.Items.Count) 
					{
						// An item is preselected only when the current index is within the list.
						listBox.SelectedIndex	=	SelectedIndex;
					}
		


					//add the listeners
					listBox.SelectedIndexChanged	+=	new EventHandler(ListBox_SelectedChange);
					listBox.Click					+=	new EventHandler(ListBox_Click);

					listBox.KeyDown += new KeyEventHandler(lb_KeyDown);

					//invoke the method and fire showing the dropdown
					dropDown.ShowDropDown();



					//remove the listeners
					listBox.KeyDown -= new KeyEventHandler(lb_KeyDown);

					// These handlers are removed once ShowDropDown returns, so they act only while
					// this list is shown.
					listBox.Click				-=	new EventHandler(ListBox_Click);
					listBox.SelectedIndexChanged-=	new EventHandler(ListBox_SelectedChange);


					((Control)TextBox).Focus();

					OnDropDownClosed(EventArgs.Empty);
				}
				finally
				{
					// The drop-down is disposed even if showing it throws; the using block
					// disposes the list box.
					if (dropDown != null)
						((IDisposable)dropDown).Dispose();
				}
			}
		}


		/// <summary>
		/// Adds or remove a delegate which will be invoked every time the SelectedIndex is changed by the user using the ComboBoxEnum
		/// </summary>
		public event System.EventHandler SelectedIndexChanged;

		/// <summary>
		/// Raises nothing when there are no subscribers.
		/// </summary>
		protected virtual void OnSelectedIndexChanged(EventArgs e)
		{
			if (SelectedIndexChanged != null)
				SelectedIndexChanged(this, e);
		}

		private void ListBox_SelectedChange(object sender, EventArgs e)
		{
			// Any key other than Enter or Escape sets keyDown, so the selection change that key
			// causes is ignored rather than committed, and the flag is cleared here.
			if (this.keyDown)
			{
				keyDown = false;
				return;
			}
			SelectedIndex			=	((ListBox)sender).SelectedIndex;
			OnSelectedIndexChanged(EventArgs.Empty);
		}

		
		private void ListBox_Click(object sender, EventArgs e)
		{
			((Control)TextBox).Focus();
		}


		private bool keyDown = false;
		/// <summary>
		/// Listener required to move the focus to the ValueEditBox when the user press Enter or Escape since the dropdownlist is focused and need to be closed.
		/// Listener also required to update the cell value when the enter key is pressed even if the mouse is not click on an item.
		/// </summary>
		/// <see cref="lb_KeyDown"/>
		private void lb_KeyDown(object sender, KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Return)
			{
				// Enter commits the highlighted item even when no item was clicked.
				SelectedIndex			=	((ListBox)sender).SelectedIndex;
				OnSelectedIndexChanged(EventArgs.Empty);
			}
			else if(e.KeyCode == Keys.Escape)
			{
				//Use a existing method to cancel the selection of the index: passing no value has parameter
				OnSelectedIndexChanged();
				OnSelectedIndexChanged(EventArgs.Empty);
			}
			// The problem with the above is that if the user starts typing a symbol name, the control closes
			else
				keyDown = true;
		}
		#endregion
	}
}
