using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using MELMENEX.jaltaLor.GeneralLogic;
using WeifenLuo.WinFormsUI.Docking;

namespace MELMENEX.jaltaLor.PluginInterface
{
    /// <summary>
    /// The main window as plug-ins see it: its views, and showing one of them.
    /// </summary>
    public interface IMainForm
    {
        IEnumerable Views { get; }
        void ActivateView(DockContent view);
    }

    /// <summary>
    /// The menus of the main window that plug-ins add entries to.
    /// </summary>
    public enum ForMenu
    {
        Views
    }

    /// <summary>
    /// A plug-in's entries for a menu of the main window, and its own menus.
    /// </summary>
    public interface IPluginMenu
    {
        ToolStripMenuItem[] MenuItems(ForMenu forMenu);
        ToolStripMenuItem[] Menus();
    }

    /// <summary>
    /// A plug-in's buttons for the main window's tool strip.
    /// </summary>
    public interface IPluginToolbar
    {
        ToolStripButton[] ToolBarButtons { get; }
    }

    /// <summary>
    /// A plug-in's view, made for the project and its device.
    /// </summary>
    public interface IPluginDialog
    {
        Project Project { set; }
        DockContent MainDialog { get; }
        Point Location { get; set; }
        Guid ID { get; }
        Device Device { set; }
        Version Version { get; }
        string Name { get; }
    }

    /// <summary>
    /// A renderer of the device image into a window.
    /// </summary>
    public interface IPluginPreview
    {
        Version Version { get; }
        string Name { get; }
        bool Init(IntPtr hWnd);
        void SetWindowParent(IntPtr hWnd);
        void Draw(IntPtr hDC, byte[] image, uint imageVersion, int channel);
        void Exit();
    }
}
