using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using JaltaLorApp;
using MELMENEX.jaltaLor.GeneralLogic;
using MELMENEX.jaltaLor.PluginInterface;
using MELMENEX.jaltaLor.UIControls;
using MELMENEX.jaltaLor.UIJaltaLor;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace JaltaLor.Tests.Start
{
    /// <summary>
    /// The main window as the start makes it, with the host stand-in and the plug-ins of UIPlugins.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Reads a private instance field by name. GetField with these flags does not see private
        /// fields declared in a base class, and a name it does not find makes GetValue throw
        /// NullReferenceException.
        /// </summary>
        static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        [Fact]
        public void MainWindowListsTheViewsAndThePluginAndEndsTheRendererAndSavesTheImageOnClosing()
        {
            MainForm form = Program.Start(true);
            form.Show();
            // Lets the messages queued by Show run, so the docked views exist before they are
            // read.
            System.Windows.Forms.Application.DoEvents();
            DockContent[] views = form.Views.Cast<DockContent>().ToArray();
            Assert.Equal(7, views.Length);
            IPluginDialog preview = views.OfType<IPluginDialog>().Single();
            ToolStripMenuItem viewsMenu = (ToolStripMenuItem)form.MainMenuStrip.Items[0];
            Assert.Contains(viewsMenu.DropDownItems.Cast<ToolStripItem>(), i => preview.ID.Equals(i.Tag));

            // A MenuStrip is also a ToolStrip, so it has to be excluded to single out the tool
            // strip.
            ToolStrip toolStrip = form.Controls.OfType<ToolStrip>().Single(t => !(t is MenuStrip));
            Assert.Same(form, toolStrip.Parent);
            toolStrip.Items[0].PerformClick();
            Assert.Equal(DockState.DockLeft, preview.MainDialog.DockState);
            views[0].DockHandler.FloatAt(new System.Drawing.Rectangle(300, 200, 400, 300));
            // The float window is only placed once its messages run, so the location is read after
            // DoEvents.
            System.Windows.Forms.Application.DoEvents();
            Assert.Equal(new System.Drawing.Point(300, 200), views[0].DockHandler.FloatPane.FloatWindow.Location);

            Project project = Field<Project>(form, "project");
            HostApplication host = Field<HostApplication>(Project.HostApplication, "hostApplication");
            // the views that use the renderer, counted; the preview's own closing code ends its use
            FieldInfo users = preview.GetType().GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static);
            // Read before closing. The close has to lower the count by exactly one, so 3 users
            // become 2.
            int before = (int)users.GetValue(null);
            form.Close();
            Assert.Equal(before - 1, (int)users.GetValue(null));
            // The host must hold the image the project gives at the moment it closes.
            Assert.Equal(project.GetImage(), host.Blob);
            Assert.True(host.Exited);
        }

        [Fact]
        public void SelectionsAndSearchesReachTheViewsTheyComeFromAndBothFunctionTrees()
        {
            MainForm form = Program.Start(true);
            form.Show();
            System.Windows.Forms.Application.DoEvents();
            Project project = Field<Project>(form, "project");
            GeneralFunctionTree general = Field<GeneralFunctionTree>(form, "generalFunctionTree");
            project.OnSelectionChanged(project.Devices[1].Channels[0], new SelectionChangedEventArgs(general));
            Assert.Equal("General functions->Central", Field<ParameterTree>(form, "parameterTree")[0, 0].Value);

            GroupAddressesBase addresses = Field<GroupAddressesBase[]>(form, "addressTrees")[0];
            GroupAddressesBase.IsSearchMode = true;
            addresses.SelectedNode = addresses.Nodes[0].Nodes[1];
            GroupAddressesBase.IsSearchMode = false;
            Assert.Same(addresses.Nodes[0].Nodes[1].Tag, general.SearchedGroupAddress);
            form.Close();
        }
    }
}
