/*
 * Supplies the plugin's menu entries to the host. Only a request for the Views menu yields an
 * item: one entry labelled from the string resources and tagged with the preview dialog's ID.
 * Every other menu request returns null, and so does Menus.
 */
using MELMENEX.jaltaLor.PluginInterface;
using System.Windows.Forms;

namespace MELMENEX.jaltaLor.Plugins.Preview
{
    public class PlugInMenu : IPluginMenu
    {
        #region IPluginMenu Members

        ToolStripMenuItem[] IPluginMenu.MenuItems(ForMenu forMenu)
        {
            ToolStripMenuItem[] items = null;
            if (forMenu == ForMenu.Views)
            {
                items = new ToolStripMenuItem[] { 
                        new ToolStripMenuItem(StringResources.LoadString("{50BF1ACA-618F-4b8d-B36F-5ED16BC7A831}"))
                        {
                            Tag = PreviewDialog.id
                        }
                    };
            }
            return items;
        }

        ToolStripMenuItem[] IPluginMenu.Menus()
        {
            return null;
        }

        #endregion
    }
}
