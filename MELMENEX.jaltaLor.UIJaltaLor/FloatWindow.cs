using System.Windows.Forms;
using System.Drawing;
using WeifenLuo.WinFormsUI.Docking;

namespace MELMENEX.jaltaLor.UIJaltaLor
{
	/// <summary>
	/// Supplies floating windows to the DockPanel with a 210x230 minimum size, 2-pixel padding and
	/// a start position centred on the parent, or given by the bounds where there are some.
	/// </summary>
	internal class FloatWindowFactory : DockPanelExtender.IFloatWindowFactory
	{
		public FloatWindow CreateFloatWindow(DockPanel dockPanel, DockPane pane)
		{
			FloatWindow window = new MyFloatWindow(dockPanel, pane);
			window.MinimumSize = new System.Drawing.Size(210, 230);
			window.StartPosition = FormStartPosition.CenterParent;
			window.Padding = new Padding(2);
			return window;
		}

		/// <summary>
		/// Same settings as the overload above, but the start position stays manual, so the bounds
		/// give the initial position and size.
		/// </summary>
		public FloatWindow CreateFloatWindow(DockPanel dockPanel, DockPane pane, Rectangle bounds)
		{
			FloatWindow window = new MyFloatWindow(dockPanel, pane, bounds);
			window.MinimumSize = new System.Drawing.Size(210, 230);
			window.StartPosition = FormStartPosition.Manual;
			window.Padding = new Padding(2);
			return window;
		}
	}

	/// <summary>
	/// Passes its arguments straight to FloatWindow without further changes.
	/// </summary>
	internal class MyFloatWindow : FloatWindow
	{
		#region Konstruktoren
		public MyFloatWindow(DockPanel dockPanel, DockPane pane) 
			: base(dockPanel, pane)
		{

		}

		public MyFloatWindow(DockPanel dockPanel, DockPane pane, Rectangle bounds) 
			: base(dockPanel, pane, bounds)
		{

		}
		#endregion
	}
}
