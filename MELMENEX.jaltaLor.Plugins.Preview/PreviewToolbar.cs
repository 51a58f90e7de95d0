/*
 * Provides one toolbar button that brings the preview view to the front. The button is built once
 * and cached. Its click handler walks the main form's views and activates each plugin dialog whose
 * ID equals the preview dialog's ID.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

using MELMENEX.jaltaLor.PluginInterface;
using WeifenLuo.WinFormsUI.Docking;
using MELMENEX.jaltaLor.GeneralLogic;
using System.Drawing;
using System.Reflection;

namespace MELMENEX.jaltaLor.Plugins.Preview
{
    public class PreviewToolbar : IPluginToolbar
    {
        #region IPluginToolbar Members

        private ArrayList buttons;

        ToolStripButton[] IPluginToolbar.ToolBarButtons
        {
            get
            {
                if (buttons == null)
                {
                    this.buttons = new ArrayList();
                    ToolStripButton plugInButton = new ToolStripButton();
                    plugInButton.ToolTipText = StringResources.LoadString("{D4FBB376-3AC5-47d5-AC76-0BF9CEA0FD40}");
                    plugInButton.Visible = true;
                    plugInButton.DisplayStyle = ToolStripItemDisplayStyle.Image;

                    // The icon is an embedded manifest resource, and the stream is left open
                    // because GDI+ needs the source stream for the Image's whole lifetime.
                    Stream s = Assembly.GetAssembly(typeof(PreviewToolbar)).GetManifestResourceStream("MELMENEX.jaltaLor.Plugins.Preview.bmp.MultiControlDisplay.ico");
                    Image image = Image.FromStream(s);
                    plugInButton.Image = image;

                    plugInButton.Click += new EventHandler(this.Button_Click);
                    buttons.Add(plugInButton);
                }
                // Each call returns a new array, but it holds the same cached button.
                return (ToolStripButton[])this.buttons.ToArray(typeof(ToolStripButton));
            }
        }

        #endregion

        void Button_Click(object sender, EventArgs e)
        {
            ToolStripButton tl = sender as ToolStripButton;
            // The host form is reached through the button's owning ToolStrip, whose parent must
            // implement IMainForm.
            IMainForm pf = tl.Owner.Parent as IMainForm;

            foreach (DockContent dc in pf.Views)
            {
                if (dc is IPluginDialog)
                {
                    if (((IPluginDialog)dc).ID.Equals(PreviewDialog.id))
                    {
                        pf.ActivateView(dc);
                    }
                }
            }
        }
    }
}
