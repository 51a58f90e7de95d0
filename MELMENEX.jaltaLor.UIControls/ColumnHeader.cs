/*
 * A SourceGrid2 column header cell that shows a caption in a given back color, uses dark gray and
 * white for selection and focus, can be made unselectable, and has sorting turned off. All headers
 * share one lazily built static visual model, and each header clones it before setting its own
 * back color.
 */
using System.Drawing;
using System.Windows.Forms;

using SourceGrid2.Cells.Real;
using SourceGrid2.Cells.Virtual;
using SourceGrid2.VisualModels;

namespace MELMENEX.jaltaLor.UIControls
{
	public class ColumnHeader : SourceGrid2.Cells.Real.ColumnHeader
	{
		#region Fields

		/// <summary>
		/// Null until the property below is first read, which builds and fills it.
		/// </summary>
		static SourceGrid2.VisualModels.Common visualColumnHeaderModel;
		/// <summary>
		/// Created once on first use; every header built here takes its own copy, so each keeps
		/// the back color it was given.
		/// </summary>
		static SourceGrid2.VisualModels.Common VisualColumnHeaderModel
		{
			get
			{
				if(visualColumnHeaderModel==null)
				{
					visualColumnHeaderModel = new SourceGrid2.VisualModels.Common(false);

					visualColumnHeaderModel.SelectionBackColor = System.Drawing.Color.DarkGray;
					visualColumnHeaderModel.SelectionForeColor = Color.White;
					visualColumnHeaderModel.FocusBackColor = System.Drawing.Color.DarkGray;
					visualColumnHeaderModel.FocusForeColor = Color.White;
				}

				return visualColumnHeaderModel;
			}
		}

		#endregion Fields

		#region Constructors

		public ColumnHeader(string name, bool unselectable, System.Drawing.Color backColor)
		{
			this.Value = name;

			this.VisualModel = (SourceGrid2.VisualModels.Common)VisualColumnHeaderModel.Clone(false);
			this.VisualModel.BackColor = backColor;

			// Adds the library's shared Unselectable behavior, so this header cannot be selected.
			if(unselectable)
				Behaviors.Add(SourceGrid2.BehaviorModels.Unselectable.Default);
			// Sorting is off, so clicking the header does not reorder the column.
			EnableSort = false;
		}

		#endregion Constructors

	}
}
