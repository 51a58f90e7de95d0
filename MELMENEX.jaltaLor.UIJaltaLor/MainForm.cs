/*
 * Builds the main window around a dock panel. The two function trees, a parameter view shared by
 * the parameter tree and the parameter matrix, and the three address trees each become a docked
 * view with its own entry in a Views menu. Plug-ins add their dialogs as further views, along with
 * their menus and tool buttons. After that, project events drive the window: a selected channel
 * fills the parameter view, a change to the favourites reloads the favourites tree, and commands
 * from any tree arrive at OnUICommand. The constructor only builds and wires the parts, and OnLoad
 * shows the views and fills the address trees.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MELMENEX.jaltaLor.GeneralLogic;
using MELMENEX.jaltaLor.PluginInterface;
using MELMENEX.jaltaLor.UIControls;
using WeifenLuo.WinFormsUI.Docking;

namespace MELMENEX.jaltaLor.UIJaltaLor
{
    /// <summary>
    /// The main window: the function trees, the parameter view of the selected channel and the
    /// address trees docked around it, the plug-ins' views, a Views menu and a tool strip.
    /// </summary>
    public class MainForm : Form, IMainForm
    {
        private readonly Project project;
        private readonly DockPanel dockPanel = new DockPanel();
        private readonly MenuStrip menuStrip = new MenuStrip();
        private readonly ToolStrip toolStrip = new ToolStrip();
        private readonly List<DockContent> views = new List<DockContent>();
        private readonly FunctionTree functionTree = new FunctionTree();
        private readonly GeneralFunctionTree generalFunctionTree = new GeneralFunctionTree();
        private readonly ParameterTree parameterTree = new ParameterTree();
        private readonly ParameterMatrix parameterMatrix = new ParameterMatrix();
        private readonly FavouritAddresses favourites = new FavouritAddresses();
        private readonly DockContent parameterView;
        private readonly GroupAddressesBase[] addressTrees;

        /// <summary>
        /// The texts of this assembly and of the views, before any view is made.
        /// </summary>
        static MainForm()
        {
            // A static constructor runs before the first instance constructor, so both resource
            // classes know their assembly before Title or any view name is loaded; each RootName
            // is the assembly file name without its extension, so a location ending in X.dll gives
            // X.
            StringResources.AssemblyName = typeof(MainForm).Assembly.Location;
            StringResources.RootName = Path.GetFileNameWithoutExtension(StringResources.AssemblyName);
            UIControls.StringResources.AssemblyName = typeof(UIControls.StringResources).Assembly.Location;
            UIControls.StringResources.RootName = Path.GetFileNameWithoutExtension(UIControls.StringResources.AssemblyName);
        }

        public MainForm(Project project, object[] plugins)
        {
            this.project = project;
            Text = StringResources.LoadString("Title");
            Size = new Size(1000, 700);

            dockPanel.Dock = DockStyle.Fill;
            dockPanel.DocumentStyle = DocumentStyle.DockingWindow;
            dockPanel.Theme = new DockPanelTheme.PlainTheme();
            dockPanel.Theme.Extender.FloatWindowFactory = new FloatWindowFactory();
            // Windows Forms docks controls from the last added to the first, so the menu strip
            // takes the top edge, the tool strip goes below it, and the dock panel fills what
            // remains.
            Controls.Add(dockPanel);
            Controls.Add(toolStrip);
            Controls.Add(menuStrip);

            functionTree.Project = project;
            functionTree.Devices = project.Devices;
            // Commands from both function trees and from every address tree go to the single
            // handler OnUICommand.
            functionTree.OnUICommand += new UICommand(this.OnUICommand);
            generalFunctionTree.Project = project;
            generalFunctionTree.Devices = project.Devices;
            generalFunctionTree.OnUICommand += new UICommand(this.OnUICommand);
            parameterTree.Project = project;
            parameterTree.Attach();
            parameterMatrix.Project = project;
            parameterMatrix.Attach();
            // Order matters here: index 0, the external tree, is the one ChooseAddress receives,
            // and favourites stays in a field so Project_FavouritesChanged can reload it.
            addressTrees = new GroupAddressesBase[] { new ExternalAddresses(), new InternalAddresses(), favourites };
            foreach (GroupAddressesBase tree in addressTrees)
            {
                // The Project setter subscribes the tree to the project's address events, and it
                // has to run before the tree's Initialize in OnLoad.
                tree.Project = project;
                tree.OnUICommand += new UICommand(this.OnUICommand);
                tree.AfterSelect += new TreeViewEventHandler(this.AddressTree_AfterSelect);
            }
            project.SelectionChanged += new SelectionChangedEventHandler(this.Project_SelectionChanged);
            project.OnFavouritesChanged += new GroupAddressEventHandler(this.Project_FavouritesChanged);

            ToolStripMenuItem viewsMenu = new ToolStripMenuItem(StringResources.LoadString("Views"));
            AddView(viewsMenu, functionTree, "FunctionTree", DockState.DockLeft);
            AddView(viewsMenu, generalFunctionTree, "GeneralFunctionTree", DockState.DockLeft);
            // The view is kept because the matrix is put into the same view, underneath the tree.
            parameterView = AddView(viewsMenu, parameterTree, "Parameters", DockState.Document);
            parameterView.Controls.Add(parameterMatrix);
            parameterMatrix.Dock = DockStyle.Fill;
            // The tree and the matrix both fill the view, and Project_SelectionChanged shows only
            // one of them at a time.
            parameterMatrix.Visible = false;
            foreach (GroupAddressesBase tree in addressTrees)
            {
                // The tree's type name, such as ExternalAddresses, is also the resource key for
                // the view's title.
                AddView(viewsMenu, tree, tree.GetType().Name, DockState.DockRight);
            }

            // the plug-ins' views first: they set their texts up for their menus and buttons
            foreach (object plugin in plugins)
            {
                IPluginDialog dialog = plugin as IPluginDialog;
                if (dialog == null)
                    continue;
                dialog.Project = project;
                // Each dialog is tied to the project's first device.
                dialog.Device = project.Devices[0];
                // Plug-in dialogs go into views without AddView, so they get no Views entry from
                // this form and OnLoad leaves them hidden.
                views.Add(dialog.MainDialog);
            }
            foreach (object plugin in plugins)
            {
                IPluginMenu menu = plugin as IPluginMenu;
                // a plug-in without menu entries gives null
                ToolStripMenuItem[] items = menu == null ? null : menu.MenuItems(ForMenu.Views);
                if (items != null)
                {
                    foreach (ToolStripMenuItem item in items)
                    {
                        // PluginMenuItem_Click finds the dialog by comparing the item's Tag with
                        // the dialog's ID, so a plug-in has to tag its items with that ID.
                        item.Click += new EventHandler(this.PluginMenuItem_Click);
                        viewsMenu.DropDownItems.Add(item);
                    }
                }
                items = menu == null ? null : menu.Menus();
                if (items != null)
                    menuStrip.Items.AddRange(items);
                if (plugin is IPluginToolbar)
                    toolStrip.Items.AddRange(((IPluginToolbar)plugin).ToolBarButtons);
            }
            ToolStripMenuItem deviceMenu = new ToolStripMenuItem(StringResources.LoadString("Device"));
            deviceMenu.DropDownItems.Add(StringResources.LoadString("OuterDeviceSettings"), null, new EventHandler(this.OuterDeviceSettings_Click));
            menuStrip.Items.Add(viewsMenu);
            menuStrip.Items.Add(deviceMenu);
            MainMenuStrip = menuStrip;
        }

        private DockContent AddView(ToolStripMenuItem viewsMenu, Control control, string name, DockState state)
        {
            // HideOnClose turns closing into hiding, so the Views entry can bring the same view
            // back; the Tag on the menu entry lets ViewMenuItem_Click find it.
            DockContent view = new DockContent { Text = StringResources.LoadString(name), HideOnClose = true, ShowHint = state };
            view.TabText = view.Text;
            control.Dock = DockStyle.Fill;
            view.Controls.Add(control);
            views.Add(view);
            viewsMenu.DropDownItems.Add(view.Text, null, new EventHandler(this.ViewMenuItem_Click)).Tag = view;
            return view;
        }

        private void ViewMenuItem_Click(object sender, EventArgs e)
        {
            ActivateView((DockContent)((ToolStripItem)sender).Tag);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            foreach (DockContent view in views)
            {
                // Every non-plug-in view opens at its ShowHint place; plug-in views open only
                // through their menu items.
                if (!(view is IPluginDialog))
                    view.Show(dockPanel);
            }
            foreach (GroupAddressesBase tree in addressTrees)
            {
                // Runs only after every tree's Project has been set in the constructor; Initialize
                // empties each tree, which its subclass then loads.
                tree.Initialize();
            }
            functionTree.ExpandAll();
            // The function tree's view was added first, so views[0] is that view, whatever
            // plug-ins are loaded.
            views[0].Activate();
        }

        /// <summary>
        /// Closing, the main window closes the plug-ins' views, so that their own closing code runs.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            foreach (DockContent view in views)
            {
                // Only plug-in views are closed; the form's own views are left as they are.
                if (view is IPluginDialog)
                    view.Close();
            }
        }

        #region IMainForm Members
        public IEnumerable Views
        {
            get { return views; }
        }

        public void ActivateView(DockContent view)
        {
            // Show docks a hidden or closed view again before Activate brings it forward.
            view.Show(dockPanel);
            view.Activate();
        }

        #endregion

        #region callbacks
        private void PluginMenuItem_Click(object sender, EventArgs e)
        {
            object id = ((ToolStripItem)sender).Tag;
            foreach (DockContent view in views)
            {
                // Every view whose ID matches is activated, not only the first.
                if (view is IPluginDialog && ((IPluginDialog)view).ID.Equals(id))
                    ActivateView(view);
            }
        }

        /// <summary>
        /// A channel selected in a function tree shows its parameters, headed with the name of
        /// that tree's view: a matrix in the parameter matrix, the others in the parameter tree.
        /// </summary>
        private void Project_SelectionChanged(object item, SelectionChangedEventArgs e)
        {
            Channel channel = item as Channel;
            // Nothing changes while either view refuses a new selection, or when the item is not a
            // Channel.
            if (channel == null || !parameterTree.CanChangeSelection || !parameterMatrix.CanChangeSelection)
                return;
            Parameter[] parameters = channel.Application.Parameters;
            bool matrix = false;
            foreach (Parameter parameter in parameters)
            {
                // A single Matrix parameter sends the whole list to the matrix; for example,
                // parameters A of type Matrix and B of another type give the tree null and the
                // matrix both.
                if (parameter.ParameterType == PDBEnums.ParameterType.Matrix)
                    matrix = true;
            }
            // The sender is the tree control, whose parent is the DockContent made in AddView, so
            // this is that view's title.
            parameterTree.FunctionViewName = parameterMatrix.FunctionViewName = ((Control)e.Sender).Parent.Text;
            parameterTree.Parameters = matrix ? null : parameters;
            parameterMatrix.Parameters = matrix ? parameters : null;
            parameterTree.Visible = !matrix;
            parameterMatrix.Visible = matrix;
        }

        /// <summary>
        /// In search mode an address selected in an address tree marks the objects linked to it
        /// in both function trees.
        /// </summary>
        private void AddressTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Root addresses are skipped, as they are when dragging.
            if (GroupAddressesBase.IsSearchMode && e.Node.Tag is AddressBase && !((AddressBase)e.Node.Tag).IsRoot)
            {
                functionTree.SearchedAddress(project, (Item)e.Node.Tag);
                generalFunctionTree.SearchedAddress(project, (Item)e.Node.Tag);
            }
        }

        /// <summary>
        /// Commands the views pass on: an object linked to addresses chosen from the address tree,
        /// the search switched off, an address added to the favourites.
        /// </summary>
        private void OnUICommand(Item item, UICommandEventArgs e)
        {
            switch (e.Command)
            {
                case Command.DivertObject:
                case Command.DivertAction:
                    // Addresses are chosen from the external tree, and the item has to be a
                    // CommunicationObject; on OK the chosen addresses are dropped on it as copies.
                    ChooseAddress dialog = new ChooseAddress(addressTrees[0], (CommunicationObject)item);
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        item.Drop(dialog.ToConnectedAddresses, PDBEnums.DropAction.Copy);
                    break;
                case Command.Find:
                    // Unchecking Find clears the marks in both function trees by passing null.
                    if (!e.Checked)
                    {
                        functionTree.SearchedAddress(project, null);
                        generalFunctionTree.SearchedAddress(project, null);
                    }
                    break;
                case Command.Favourites:
                    AddressBase address = item as AddressBase;
                    if (address == null || address.IsRoot)
                        break;
                    // Internal favourites are keyed by Number; external ones are keyed by
                    // Address.GetNumber for an ETSAddress and by Number otherwise, so the same key
                    // replaces an earlier entry.
                    if (address.IsInternal)
                        project.InternalFavourites[address.Number] = address;
                    else
                        project.ExternalFavourites[address is ETSAddress ? Address.GetNumber((ETSAddress)address) : address.Number] = address;
                    project.FavouritAdded(address);
                    break;
            }
        }

        /// <summary>
        /// The favourites view follows every addition and removal.
        /// </summary>
        private void Project_FavouritesChanged(object sender, GroupAddressEventArgs e)
        {
            // The favourites tree is emptied and loaded again from its root.
            favourites.Initialize();
        }

        /// <summary>
        /// The device's physical address and installation place, checked by the host and saved there.
        /// </summary>
        private void OuterDeviceSettings_Click(object sender, EventArgs e)
        {
            OuterDeviceSettings dialog = new OuterDeviceSettings(project.OuterDevice);
            // On cancel the device keeps its values and nothing is saved.
            if (dialog.ShowDialog(this) != DialogResult.OK)
                return;
            project.OuterDevice.PhysicalAddress = dialog.Address;
            // Both values are copied before the host saves, so the save sees the new pair.
            project.OuterDevice.InstallationPlace = dialog.InstallationPlace;
            Project.HostApplication.SaveOuterDeviceSettings(true);
        }
        #endregion
    }
}
