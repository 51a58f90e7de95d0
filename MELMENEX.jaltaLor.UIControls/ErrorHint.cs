/*
 * Shows a green information balloon that closes on a click or key press, but not on mouse moves or
 * deactivation. Show anchors it at the horizontal centre of a control at a given Y and opens it
 * through a one-shot 200 ms timer.
 */
#define DEBUG

using System;
using System.Windows.Forms;
using System.Drawing;

using Balloon.NET;

namespace MELMENEX.jaltaLor.UIControls
{
	public class ErrorHint : BalloonHelp
	{
		private Timer timer = null;

		public ErrorHint(string hint)
		{
			Content = hint;

			CloseOnMouseClick = true;
			CloseOnKeyPress = true;
			CloseOnDeactivate = false;
			CloseOnMouseMove = false;
			ShowCloseButton = false;

			Icon = new Icon(SystemIcons.Information, 16, 16);
			ShowIcon = true;
			BackColor = Color.LightGreen;
		}

		public static Point AnchorPointFromControl(Control anchorControl, Point cellPoint)
		{
			// A null control throws ArgumentException.
			if (anchorControl == null)
				throw new ArgumentException();

			Point anchorPoint = anchorControl.Location;
			Size anchorSize = anchorControl.Size;

			// Location is relative to the parent, so it is turned into screen coordinates; without
			// a parent it is used as it is.
			if (anchorControl.Parent != null)
				anchorPoint = anchorControl.Parent.PointToScreen(anchorPoint);

			// Y is taken from cellPoint unconverted. Example: a control at (100,50) with width 80,
			// whose parent's origin is at screen (300,200), gives X 440 and Y = cellPoint.Y.
			anchorPoint.Y = cellPoint.Y;
			anchorPoint.X += (anchorSize.Width / 2);
			return anchorPoint;
		}

		public void Show(Control control, Point cellPoint)
		{
			AnchorPoint = AnchorPointFromControl(control, cellPoint);
			if (timer == null)
			{
				timer = new Timer();
				timer.Interval = 200;
				timer.Tick += new EventHandler(time_Tick);
			}
			timer.Enabled = true;
		}

		private void time_Tick(object sender, EventArgs e)
		{
			// Switching the timer off first makes each Show call open the balloon once.
			timer.Enabled = false;
			Show();
		}
	}
}
