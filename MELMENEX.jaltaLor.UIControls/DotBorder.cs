/*
 * A grid cell visual model that draws every cell border as dotted lines, keeping the color and
 * width set for each side in Border.
 */
using System.Drawing;
using System.Windows.Forms;
using SourceGrid2.Cells;
using SourceGrid2.VisualModels;
using SourceGrid2;

namespace MELMENEX.jaltaLor.UIControls
{
	public class DotBorder : SourceGrid2.VisualModels.Common
	{
		public DotBorder()
		{
		}

        /// <summary>
        /// Each of the four sides is drawn dotted around the client rectangle, using that side's
        /// own Border color and width.
        /// </summary>
        protected override void DrawCell_Border(SourceGrid2.Cells.ICellVirtual p_Cell, SourceGrid2.Position p_CellPosition, PaintEventArgs e, Rectangle p_ClientRectangle, DrawCellStatus p_Status)
        {
            ControlPaint.DrawBorder(e.Graphics, p_ClientRectangle, 
                Border.Left.Color, Border.Left.Width, ButtonBorderStyle.Dotted,
                Border.Top.Color, Border.Top.Width, ButtonBorderStyle.Dotted,
                Border.Right.Color, Border.Right.Width, ButtonBorderStyle.Dotted,
                Border.Bottom.Color, Border.Bottom.Width, ButtonBorderStyle.Dotted);
        }
	}
}
