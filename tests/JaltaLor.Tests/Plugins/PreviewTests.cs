using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using MELMENEX.jaltaLor.GeneralLogic;
using MELMENEX.jaltaLor.PluginInterface;
using MELMENEX.jaltaLor.Plugins.Preview;
using MELMENEX.jaltaLor.ProductDatabase;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace JaltaLor.Tests.Plugins
{
    /// <summary>
    /// The preview plug-in: its Views entry, its view in a dock panel, and what it hands the renderer.
    /// </summary>
    public class PreviewTests
    {
        /// <summary>
        /// Records what the view asks of the renderer.
        /// </summary>
        class Renderer : IPluginPreview
        {
            /// <summary>
            /// Each Draw call records the image, its version and the channel.
            /// </summary>
            public readonly List<Tuple<byte[], uint, int>> Drawn = new List<Tuple<byte[], uint, int>>();
            public Version Version { get { return new Version(); } }
            public string Name { get { return "renderer"; } }
            public bool Refuses;
            /// <summary>
            /// Setting Refuses makes Init fail, which lets the test exercise the refused path.
            /// </summary>
            public bool Init(IntPtr hWnd) { return !Refuses; }
            public void SetWindowParent(IntPtr hWnd) { }
            public void Draw(IntPtr hDC, byte[] image, uint imageVersion, int channel) { Drawn.Add(Tuple.Create(image, imageVersion, channel)); }
            public void Exit() { }
        }

        [Fact]
        public void PlugInMenuGivesOneViewsEntryTaggedWithThePreview()
        {
            IPluginDialog dialog = new PreviewDialog();
            IPluginMenu menu = new PlugInMenu();
            ToolStripMenuItem[] items = menu.MenuItems(ForMenu.Views);
            Assert.Single(items);
            Assert.Equal("Device preview", items[0].Text);
            // The menu entry is matched to its dialog through this tag.
            Assert.Equal(dialog.ID, items[0].Tag);
        }

        [Fact]
        public void PreviewViewHandsTheImageAndTheSelectedChannelToTheRenderer()
        {
            Project project = JaltaLorApp.Program.OpenProject(true);
            PreviewDialog dialog = new PreviewDialog();
            Renderer renderer = new Renderer();
            // This puts the recorder into the private field "preview" through reflection, so the
            // view draws through it.
            typeof(PreviewDialog).GetField("preview", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dialog, renderer);
            ((IPluginDialog)dialog).Project = project;
            ((IPluginDialog)dialog).Device = project.Devices[0];
            Form form = new Form();
            {
                DockPanel dockPanel = new DockPanel { Dock = DockStyle.Fill, DocumentStyle = DocumentStyle.DockingWindow, Theme = new DockPanelTheme.PlainTheme() };
                form.Controls.Add(dockPanel);
                // The form must be shown so that the dock panel and the view get handles and can
                // paint.
                form.Show();
                dialog.Show(dockPanel, DockState.Document);
                Paint(dialog);
                Assert.Equal(project.GetImage(), renderer.Drawn[renderer.Drawn.Count - 1].Item1);
                Assert.Equal(project.ImageVersion, renderer.Drawn[renderer.Drawn.Count - 1].Item2);

                // Selecting a channel passes its index (1). Selecting the whole device passes -1.
                project.OnSelectionChanged(project.Devices[0].Channels[1], new SelectionChangedEventArgs(this));
                Paint(dialog);
                Assert.Equal(1, renderer.Drawn[renderer.Drawn.Count - 1].Item3);

                project.OnSelectionChanged(project.Devices[0], new SelectionChangedEventArgs(this));
                Paint(dialog);
                Assert.Equal(-1, renderer.Drawn[renderer.Drawn.Count - 1].Item3);
                form.Hide();
            }
        }

        [Fact]
        public void ARefusedInitLeavesTheRendererToTheNextView()
        {
            // This static counter is shared by every preview view. The test zeroes it and puts the
            // old value back so that other tests see no change.
            FieldInfo users = typeof(PreviewDialog).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static);
            int before = (int)users.GetValue(null);
            users.SetValue(null, 0);
            FieldInfo preview = typeof(PreviewDialog).GetField("preview", BindingFlags.NonPublic | BindingFlags.Instance);
            PreviewDialog refused = new PreviewDialog(), next = new PreviewDialog();
            preview.SetValue(refused, new Renderer { Refuses = true });
            preview.SetValue(next, new Renderer());
            Assert.False(((IPluginPreview)refused).Init(IntPtr.Zero));
            Assert.True(((IPluginPreview)next).Init(IntPtr.Zero));
            // Only the accepted Init is counted.
            Assert.Equal(1, (int)users.GetValue(null));
            users.SetValue(null, before);
        }

        /// <summary>
        /// Invalidate and then Update paint synchronously, and DoEvents runs any messages still
        /// queued.
        /// </summary>
        static void Paint(Control control)
        {
            control.Invalidate();
            control.Update();
            System.Windows.Forms.Application.DoEvents();
        }
    }
}
