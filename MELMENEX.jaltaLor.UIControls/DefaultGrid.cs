/*
 * Gives leftover display width or height in equal parts to the columns or rows flagged
 * EnableStretch. Nothing changes when the content already fills the display, when there are no
 * columns or rows, or when none are flagged.
 */
using System.Windows.Forms;

using SourceGrid2;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Virtual;
using SourceGrid2.Cells.Real;
using SourceGrid2.DataModels;
using SourceGrid2.Selection;

namespace MELMENEX.jaltaLor.UIControls
{
	public class DefaultGrid : Grid
	{
		public override void StretchColumnsToFitWidth()
		{
			if (ColumnsCount > 0)
			{
				// Columns.Right is the right edge of the last column, that is, the total column
				// width.
				int totalwide = Columns.Right;
				if (DisplayRectangle.Width > totalwide)
				{
					int autosizeableCols = 0;
					for (int i = 0; i < ColumnsCount; i++)
					{
						if ((Columns[i].AutoSizeMode & SourceGrid2.AutoSizeMode.EnableStretch) == SourceGrid2.AutoSizeMode.EnableStretch)
							autosizeableCols++;
					}

					if (autosizeableCols > 0)
					{
						// Integer share: display 500, columns 440 and 3 stretchable columns give
						// 20 each; with 61 pixels spare the 1 left over stays unused.
						int extrawide = (DisplayRectangle.Width - totalwide) / autosizeableCols;
						for (int i = 0; i < ColumnsCount; i++)
						{
							if ((Columns[i].AutoSizeMode & SourceGrid2.AutoSizeMode.EnableStretch) == SourceGrid2.AutoSizeMode.EnableStretch)
								Columns[i].Width += extrawide;
						}
					}
				}
			}
		}

		public override void StretchRowsToFitHeight()
		{
			if (RowsCount > 0)
			{
				int totalhigh = Rows.Bottom;
				if (DisplayRectangle.Height > totalhigh)
				{
					int autosizeableRows = 0;
					for (int i = 0; i < RowsCount; i++)
					{
						if ((Rows[i].AutoSizeMode & SourceGrid2.AutoSizeMode.EnableStretch) == SourceGrid2.AutoSizeMode.EnableStretch)
							autosizeableRows++;
					}

					if (autosizeableRows > 0)
					{
						// Same split for rows: 100 spare pixels over 3 rows give 33 each, and 1
						// pixel stays unused.
						int extrahigh = (DisplayRectangle.Height - totalhigh) / autosizeableRows;
						for (int i = 0; i < RowsCount; i++)
						{
							if ((Rows[i].AutoSizeMode & SourceGrid2.AutoSizeMode.EnableStretch) == SourceGrid2.AutoSizeMode.EnableStretch)
								Rows[i].Height += extrahigh;
						}
					}
				}
			}
		}
	}
}
