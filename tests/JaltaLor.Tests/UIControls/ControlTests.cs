/*
 * Opens a project through JaltaLorApp.Program.OpenProject, hosts each UI control in one window and
 * drives it as a user would: editing grid cells, clicking context-menu items and answering
 * dialogs. Modal dialogs are answered by WithDialog, which starts a WinForms timer before the
 * blocking call; the timer ticks inside the dialog's message loop, finds the dialog and hands it
 * to the test's answer. Cells are located by their values with FindRow, FindColumn, NameCell and
 * Name. Private handlers and fields are reached by reflection. xUnit builds a fresh instance for
 * each test, and Dispose disposes every form still open.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MELMENEX.jaltaLor.GeneralLogic;
using MELMENEX.jaltaLor.PDBEnums;
using MELMENEX.jaltaLor.ProductDatabase;
using MELMENEX.jaltaLor.UIControls;
using SourceGrid2;
using Xunit;

namespace JaltaLor.Tests.UIControls
{
    /// <summary>
    /// The views and dialogs driven on a project made from the product database, in a window.
    /// </summary>
    public class ControlTests : IDisposable
    {
        /// <summary>
        /// Set by the constructor; the two action-dialog tests replace it with OpenProject(false)
        /// before ShowFunctionTree, so the tree binds to that project.
        /// </summary>
        Project project;
        /// <summary>
        /// One host window for the whole test; each Show docks one more control into it.
        /// </summary>
        readonly Form form = new Form();

        public ControlTests()
        {
            // StringResources is given the assembly and resource root before the project or any
            // control is created.
            StringResources.AssemblyName = typeof(StringResources).Assembly.Location;
            StringResources.RootName = "MELMENEX.jaltaLor.UIControls";
            project = JaltaLorApp.Program.OpenProject(true);
        }

        public void Dispose()
        {
            // OpenForms is copied into a list first, because disposing a form removes it from that
            // collection while it is being enumerated; this also disposes dialogs and main forms a
            // test left open.
            foreach (Form open in new System.Collections.Generic.List<Form>(System.Windows.Forms.Application.OpenForms.Cast<Form>()))
                open.Dispose();
            form.Dispose();
        }

        T Show<T>(T control) where T : Control
        {
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            // Processes pending window messages, so the shown control has been laid out before the
            // test reads or edits its cells.
            System.Windows.Forms.Application.DoEvents();
            return control;
        }

        /// <summary>
        /// The first channel's parameters; the ParameterTree test expects the edit of "Count" to
        /// land in element 4.
        /// </summary>
        Parameter[] Gate { get { return project.Devices[0].Channels[0].Application.Parameters; } }

        FunctionTree ShowFunctionTree()
        {
            FunctionTree tree = Show(new FunctionTree());
            // Project is set before Devices, as in the other tree setups here.
            tree.Project = project;
            tree.Devices = project.Devices;
            return tree;
        }

        [Fact]
        public void ParameterTreeEditChangesTheParameter()
        {
            ParameterTree tree = Show(new ParameterTree());
            tree.Project = project;
            // Attach comes before FunctionViewName and Parameters are set.
            tree.Attach();
            tree.FunctionViewName = "Logic";
            tree.Parameters = Gate;
            // Row 0, column 0 shows the view name joined to the first parameter's name.
            Assert.Equal("Logic->Logic gate 1", tree[0, 0].Value);
            // The editable cell sits in the row below the "Count" label, in column 2.
            int row = FindRow(tree, "Count") + 1;
            int column = 2;
            SourceGrid2.Cells.Real.Cell cell = tree[row, column];
            Assert.IsType<NumericCell>(cell);
            // StartEdit shows a NumericUpDown inside the tree's scrollable panel, obtained from
            // the cell's editor.
            cell.StartEdit(new Position(row, column));
            NumericUpDown upDown = (NumericUpDown)((NumericEditor)cell.DataModel).GetEditorControl(tree.ScrollablePanel);
            Assert.True(upDown.Visible);
            // Setting the spinner's value writes through to the parameter at once; no EndEdit is
            // called before the assertion.
            upDown.Value = 42;
            Assert.Equal(42, Gate[4].Value);
        }

        /// <summary>
        /// Runs an action that shows a modal dialog of type T; the dialog, once shown, is handed
        /// to answer (which clicks one of its buttons).
        /// </summary>
        static void WithDialog<T>(Action show, Action<T> answer, string typeName = null) where T : Form
        {
            // This is the WinForms timer, so Tick runs on the UI thread, including inside the
            // modal loop that ShowDialog or the drop-down runs while show blocks; it polls every
            // 50 ms.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                FormCollection forms = System.Windows.Forms.Application.OpenForms;
                // Forms are searched from last to first, so the most recently opened match is
                // taken; typeName narrows T by runtime type name, as "MessageBoxForm" does with T
                // = Form.
                for (int i = forms.Count - 1; i >= 0; i--)
                {
                    Form open = forms[i];
                    if (open is T && open.Visible && (typeName == null || open.GetType().Name == typeName))
                    {
                        // Stopped before answer, because answer can itself pump messages and a
                        // later tick would otherwise answer the same dialog again.
                        timer.Stop();
                        answer((T)open);
                        return;
                    }
                }
            };
            timer.Start();
            // show returns only once the dialog is gone; stopping afterwards also covers a show
            // that opened no dialog, so the timer does not fire during later tests.
            show();
            timer.Stop();
        }

        static TControl Find<TControl>(Control parent, Func<TControl, bool> match) where TControl : Control
        {
            // Depth first: each child is tested before its own descendants, and the first match in
            // Controls order wins; null when nothing matches.
            foreach (Control child in parent.Controls)
            {
                if (child is TControl && match((TControl)child))
                    return (TControl)child;
                TControl found = Find(child, match);
                if (found != null)
                    return found;
            }
            return null;
        }

        static Button Button(Form form, string text)
        {
            // Matches on the exact caption, so "OK" must equal the button text.
            return Find<Button>(form, b => b.Text == text);
        }

        static object Call(object target, string method, params object[] args)
        {
            // Looks up a non-public instance method by name only, so an overloaded name throws
            // AmbiguousMatchException; an exception thrown by the method arrives wrapped in
            // TargetInvocationException, and a void method gives null.
            return target.GetType().GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(target, args);
        }

        [Fact]
        public void ParameterMatrixColumnIsCopiedInsertedAndInverted()
        {
            ParameterMatrix matrix = Show(new ParameterMatrix());
            matrix.Project = project;
            matrix.FunctionViewName = "Scenes";
            // The second channel holds the scene parameters shown in the matrix.
            Parameter[] scenes = project.Devices[0].Channels[1].Application.Parameters;
            matrix.Parameters = scenes;
            Parameter scene1 = scenes[0].Parameters[1], scene3 = scenes[0].Parameters[3];
            // Scene 1 gets the values 1 and 25 so that its copy can be recognised in scene 3.
            scene1.Parameters[0].Value = 1;
            scene1.Parameters[1].Value = 25;

            // The header row is the first row in which a cell reads "Scene 1".
            int headerRow = FindRow(matrix, "Scene 1");
            MenuCollection copy = PopUp(matrix, headerRow, FindColumn(matrix, headerRow, "Scene 1"));
            // Item 0 of the header's menu copies the column.
            copy[0].PerformClick();
            int column3 = FindColumn(matrix, headerRow, "Scene 3");
            MenuCollection insert = PopUp(matrix, headerRow, column3);
            // Insert (item 1) is checked to be enabled after the copy.
            Assert.True(insert[1].Enabled);
            insert[1].PerformClick();
            Assert.Equal(1, scene3.Parameters[0].Value);
            Assert.Equal(25, scene3.Parameters[1].Value);
            // The row under the header shows the copied value 1 as "On".
            Assert.Equal("On", matrix[headerRow + 1, column3].Value);

            // Item 2 inverts the column: 1 becomes 0, shown as "Off".
            PopUp(matrix, headerRow, column3)[2].PerformClick();
            Assert.Equal(0, scene3.Parameters[0].Value);
            Assert.Equal("Off", matrix[headerRow + 1, column3].Value);

            // a header of another colour, as another view builds it, leaves the matrix's headers
            Color headerColor = matrix[headerRow, column3].VisualModel.BackColor;
            new MELMENEX.jaltaLor.UIControls.ColumnHeader("Type", true, Color.Red);
            Assert.Equal(headerColor, matrix[headerRow, column3].VisualModel.BackColor);
        }

        /// <summary>
        /// The context menu a right click on a column header of the matrix pops up.
        /// </summary>
        static MenuCollection PopUp(Grid grid, int row, int column)
        {
            // Simulates a right click: an empty menu is passed to the private ContextMenuPopUp
            // delegate of each CustomEvents behaviour on the cell, and the handlers fill it; a
            // cell with no such behaviour yields an empty menu.
            MenuCollection menu = new MenuCollection();
            foreach (SourceGrid2.BehaviorModels.IBehaviorModel behavior in grid[row, column].Behaviors)
            {
                SourceGrid2.BehaviorModels.CustomEvents events = behavior as SourceGrid2.BehaviorModels.CustomEvents;
                if (events == null)
                    continue;
                // The delegate is read from a non-public field of SourceGrid2's CustomEvents by
                // reflection.
                Delegate popUp = (Delegate)typeof(SourceGrid2.BehaviorModels.CustomEvents).GetField("ContextMenuPopUp",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(events);
                if (popUp != null)
                    popUp.DynamicInvoke(grid, new PositionContextMenuEventArgs(new Position(row, column), grid[row, column], menu));
            }
            return menu;
        }

        static int FindColumn(Grid grid, int row, string value)
        {
            for (int c = 0; c < grid.ColumnsCount; c++)
                if (grid[row, c] != null && value.Equals(grid[row, c].Value))
                    return c;
            // -1 when no cell in the row holds the value; the comparison uses value.Equals, so
            // only string cell values can match.
            return -1;
        }

        /// <summary>
        /// Edits a cell as a click on it does: its list drops down and the value is chosen.
        /// </summary>
        static void Choose(Grid grid, string name, string value)
        {
            // The value is always edited in column 1 of the row labelled name.
            int row = FindRow(grid, name);
            // StartEdit blocks while the drop-down is shown, which is why it runs inside
            // WithDialog.
            WithDialog<SourceLibrary.Windows.Forms.DropDownCustom>(() => grid[row, 1].StartEdit(new Position(row, 1), null), dropDown =>
            {
                ListBox list = (ListBox)dropDown.InnerControl;
                // IndexOf gives -1 for a text that is not listed, which leaves nothing selected.
                list.SelectedIndex = list.Items.IndexOf(value);
                // Hiding the drop-down lets the blocked StartEdit return.
                dropDown.Hide();
            });
        }

        [Fact]
        public void ObjectSettingsCellsSetTheFlagsAndASingleGroupObjectWithTwoAddressesIsRefused()
        {
            CommunicationObject input = project.Devices[0].Channels[0].Application.CommunicationObjects[0];
            ObjectSettings dialog = new ObjectSettings { CommunicationObject = input };
            // Shown modelessly, so the cells can be edited directly without WithDialog.
            dialog.Show();
            DefaultGrid grid = Find<DefaultGrid>(dialog, g => true);
            Choose(grid, "Read", "On");
            Choose(grid, "Priority", "High");
            Button(dialog, "OK").PerformClick();
            Assert.True(input.ReadEnable);
            // The priority "High" is expected to be stored as 0x01.
            Assert.Equal(0x01, input.Priority);

            // Two group addresses, 1 and 2, are made under a new root and copied onto the object,
            // giving it two links.
            Address root = new Address(true) { Parent = project };
            input.Drop(new Address[] { root.CreateNewChildAddress("", false, 1), root.CreateNewChildAddress("", false, 2) }, DropAction.Copy);
            dialog = new ObjectSettings { CommunicationObject = input };
            dialog.Show();
            grid = Find<DefaultGrid>(dialog, g => true);
            // Values are assigned straight to the cells here, not through the drop-down.
            grid[FindRow(grid, "Transmit"), 1].Value = "On";
            grid[FindRow(grid, "Write"), 1].Value = "Off";
            grid[FindRow(grid, "Update"), 1].Value = "Off";
            // OK with Transmit on and two links raises a message box; it is matched by its runtime
            // type name and closed.
            WithDialog<Form>(() => Button(dialog, "OK").PerformClick(), box => box.Close(), "MessageBoxForm");
            // The refusal keeps the dialog open (no result), and none of the three new values is
            // applied: Transmit stays off and Write stays on.
            Assert.Equal(DialogResult.None, dialog.DialogResult);
            Assert.False(input.TransmitEnable);
            Assert.True(input.WriteEnable);
        }

        [Fact]
        public void AddChangeGroupAddressDlgRefusesAnOutOfRangeNumber()
        {
            // A new group address numbered 5.
            Address address = new Address(true) { Parent = project }.CreateNewChildAddress("", false, 5);
            AddChangeGroupAddressDlg dialog = new AddChangeGroupAddressDlg(address, DlgAction.AddNew, true);
            dialog.Show();
            // The number box is the text box that shows "5".
            TextBox number = Find<TextBox>(dialog, t => t.Text == "5");
            number.Text = "16384";
            // ValidateChildren runs the validation that enables or disables OK: 16384 is refused
            // and 16383, one less, is accepted.
            dialog.ValidateChildren();
            Assert.False(Button(dialog, "OK").Enabled);
            number.Text = "16383";
            dialog.ValidateChildren();
            Assert.True(Button(dialog, "OK").Enabled);

            // OK on a refused number keeps the dialog open and the number as it was
            Assert.Equal(new[] { DialogResult.None }, ResultsOfOK(new AddChangeGroupAddressDlg(address, DlgAction.AddNew, true), "16384"));
            Assert.Equal(5, address.Number);
            // The ETS address at child path 0, 0, 1 is marked new and then changed.
            ETSAddress kitchen = new ETSAddress { Project = project }.SubAddresses[0].SubAddresses[0].SubAddresses[1];
            kitchen.IsNew = true;
            // Both "1" and "x" are refused with None, not Abort, so neither OK let a
            // FormatException escape; the number stays 2.
            Assert.Equal(new[] { DialogResult.None, DialogResult.None },
                ResultsOfOK(new AddChangeGroupAddressDlg(kitchen, DlgAction.Change, false), "1", "x"));
            Assert.Equal(2, kitchen.Number);
        }

        /// <summary>
        /// Shows the dialog modally, types each number in turn into its number box, then a name
        /// (which enables OK again) and clicks OK; gives the dialog's result after each click
        /// (Abort for an exception), then closes it.
        /// </summary>
        static DialogResult[] ResultsOfOK(Form dialog, params string[] numbers)
        {
            // One result per typed number, in the same order.
            DialogResult[] results = new DialogResult[numbers.Length];
            // The dialog's own type name is passed, so a message box it opens is not mistaken for
            // it.
            WithDialog<Form>(() => dialog.ShowDialog(), shown =>
            {
                TextBox box = Find<TextBox>(shown, t => t.Name == "addressTxtBox");
                for (int i = 0; i < numbers.Length; i++)
                {
                    box.Text = numbers[i];
                    // The name is typed again after every number, before OK is clicked.
                    Find<TextBox>(shown, t => t.Name == "nameTxtBox").Text = "Stairs";
                    try
                    {
                        Button(shown, "OK").PerformClick();
                        results[i] = shown.DialogResult;
                    }
                    catch (FormatException)
                    {
                        // Abort records a FormatException thrown by the OK click.
                        results[i] = DialogResult.Abort;
                    }
                }
                // Setting DialogResult on a modal form closes it, which ends ShowDialog.
                shown.DialogResult = DialogResult.Cancel;
            }, dialog.GetType().Name);
            return results;
        }

        [Fact]
        public void InternalAddressesAddsAnAddress()
        {
            InternalAddresses tree = Show(new InternalAddresses());
            tree.Project = project;
            tree.Initialize();
            // The context menu of the root node comes from the tree's private builder; its first
            // item adds an address.
            ContextMenu menu = (ContextMenu)Call(tree, "GetContextMenuForNode", tree.Nodes[0]);
            MenuItem add = menu.MenuItems[0];
            WithDialog<AddChangeGroupAddressDlg>(add.PerformClick, dialog =>
            {
                // In the add dialog, the name box is the text box that starts empty.
                Find<TextBox>(dialog, t => t.Text == "").Text = "Stairs";
                Button(dialog, "OK").PerformClick();
            });
            Assert.Equal("Stairs", project.InternalAddresses[0].Name);
            // The new node's text is its number 0 followed by its name.
            Assert.Equal("0 Stairs", tree.Nodes[0].Nodes[0].Text);
        }

        [Fact]
        public void LinkingAnObjectByCommandLinksTheAddressesChosenInTheDialog()
        {
            // The full main form, started with true; its project is read from the private field
            // "project".
            MELMENEX.jaltaLor.UIJaltaLor.MainForm main = JaltaLorApp.Program.Start(true);
            main.Show();
            System.Windows.Forms.Application.DoEvents();
            Project started = (Project)typeof(MELMENEX.jaltaLor.UIJaltaLor.MainForm).GetField("project", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(main);
            CommunicationObject input = started.Devices[0].Channels[0].Application.CommunicationObjects[1];
            // The DivertObject command on the object opens the ChooseAddress dialog.
            WithDialog<ChooseAddress>(() => Call(main, "OnUICommand", input, new UICommandEventArgs(Command.DivertObject)), dialog =>
            {
                MWTreeView choice = Find<MWTreeView>(dialog, t => true);
                choice.Nodes[0].Nodes[0].Expand();
                TreeNode groundFloor = choice.Nodes[0].Nodes[0].Nodes[0];
                groundFloor.Expand();
                choice.SelectedNode = groundFloor.Nodes[0];
                // The false argument adds a second node to the selection instead of replacing the
                // first, as the two links asserted below require.
                choice.SelectNode(groundFloor.Nodes[1], false);
                Button(dialog, "OK").PerformClick();
            });
            // The names are sorted, so the order of Associations does not matter.
            Assert.Equal(new[] { "0/0/1 Hall light", "0/0/2 Kitchen light" }, input.Associations.Select(a => a.Name).OrderBy(n => n));
            main.Close();
        }

        [Fact]
        public void FunctionTreesShowTheDevicesAndFollowTheirChanges()
        {
            FunctionTree tree = ShowFunctionTree();
            // The first four rows, each named by its first non-empty text cell.
            Assert.Equal(new[] { "Logic module", "Area 1", "Area 2", "Area 3" }, new[] { Name(tree, 0), Name(tree, 1), Name(tree, 2), Name(tree, 3) });
            tree.ExpandAll();
            // Rows below the top level exist only after ExpandAll.
            Assert.True(FindRow(tree, "Output") > 0);
            CommunicationObject output = project.Devices[0].Channels[0].Application.CommunicationObjects[2];
            // Address 3 is copied onto the output object; the tree is expanded again so its new
            // row is built, and the test expects it below "Output".
            output.Drop(new Address(true) { Parent = project }.CreateNewChildAddress("", false, 3), DropAction.Copy);
            tree.ExpandAll();
            Assert.True(FindRow(tree, "3 Address 3") > FindRow(tree, "Output"));

            // A second tree, shown in the same window, starts with "Central".
            GeneralFunctionTree general = Show(new GeneralFunctionTree());
            general.Project = project;
            general.Devices = project.Devices;
            Assert.Equal("Central", Name(general, 0));
        }

        [Fact]
        public void SearchMarksTheObjectsOfAModuleLinkedToTheAddressAndClearsTheMarks()
        {
            FunctionTree tree = ShowFunctionTree();
            // AttachOption(1) attaches a module to subsystem 0; the new address is then linked to
            // the first object of that module's first channel.
            project.Devices[0].SubSystems[0].AttachOption(1);
            Address address = new Address(true) { Parent = project }.CreateNewChildAddress("", false, 3);
            address.Drop(project.Devices[0].SubSystems[0].AttachedDevice.Channels[0].Application.CommunicationObjects[0], DropAction.Copy);
            tree.ExpandAll();
            tree.SearchedAddress(project, address);
            // Searching for the address marks the linked object's row light green.
            Assert.Equal(Color.LightGreen, NameCell(tree, "Switching").BackColor);
            // A search for null clears the marks.
            tree.SearchedAddress(project, null);
            Assert.NotEqual(Color.LightGreen, NameCell(tree, "3 Address 3").BackColor);
        }

        static SourceGrid2.Cells.Real.Cell NameCell(Grid grid, string name)
        {
            // The row is the first one holding name, and the cell is the first cell in that row
            // holding it.
            int row = FindRow(grid, name);
            for (int c = 0; c < grid.ColumnsCount; c++)
                if (grid[row, c] != null && name.Equals(grid[row, c].Value))
                    return grid[row, c];
            // Null when the row has no cell equal to name.
            return null;
        }

        [Fact]
        public void ACancelledEditOfARefusedOptionLeavesTheAreaAsItWas()
        {
            FunctionTree tree = ShowFunctionTree();
            // Subsystem 0 gets option 2; the edited cell is the one reading "Not used" in the
            // "Area 2" row.
            project.Devices[0].SubSystems[0].AttachOption(2);
            int row = FindRow(tree, "Area 2"), column = FindColumn(tree, row, "Not used");
            WithDialog<SourceLibrary.Windows.Forms.DropDownCustom>(() => tree[row, column].StartEdit(new Position(row, column), null), dropDown =>
            {
                ((ListBox)dropDown.InnerControl).SelectedIndex = 2;
                dropDown.Hide();
            });
            // EndEdit(true) ends the edit as cancelled and returns true; subsystem 1 keeps option
            // 0.
            Assert.True(tree[row, column].EndEdit(true));
            Assert.Equal(0, project.Devices[0].SubSystems[1].OptionIndex);
        }

        [Fact]
        public void ExternalAddressesLoadTheHostsGroupsWhenExpanded()
        {
            ExternalAddresses tree = Show(new ExternalAddresses());
            tree.Project = project;
            tree.Initialize();
            TreeNode root = tree.Nodes[0];
            // The root's first two children are numbered "0 Lighting" and "1 Blinds".
            Assert.Equal(new[] { "0 Lighting", "1 Blinds" }, new[] { root.Nodes[0].Text, root.Nodes[1].Text });
            // Group entries are loaded when a node expands, so both levels are expanded before the
            // third-level text is read.
            root.Nodes[0].Expand();
            root.Nodes[0].Nodes[0].Expand();
            Assert.Equal("0/0/2 Kitchen light", root.Nodes[0].Nodes[0].Nodes[1].Text);
            tree.SelectedNode = root;
            // A change reported for the root's item must leave the expanded nodes expanded.
            project.GroupAddressChanged((Item)root.Tag, 0);
            Assert.True(tree.Nodes[0].IsExpanded && tree.Nodes[0].Nodes[0].IsExpanded);
        }

        static void DropOn(TreeView tree, TreeNode node, params AddressBase[] addresses)
        {
            // DragEventArgs take screen coordinates, so a point 2 pixels inside the node's bounds
            // is converted to screen coordinates.
            Point screen = tree.PointToScreen(new Point(node.Bounds.X + 2, node.Bounds.Y + 2));
            // The data is stored under the full type name of AddressBase[], then passed to the
            // private drop handler with the Link effect.
            DataObject data = new DataObject(typeof(AddressBase[]).FullName, addresses);
            Call(tree, "GroupAddresses_DragDrop", tree, new DragEventArgs(data, 0, screen.X, screen.Y, DragDropEffects.Link, DragDropEffects.Link));
        }

        [Fact]
        public void FavouritesShowEachAdditionAndRemovalWithTheEntriesOfTheirView()
        {
            MELMENEX.jaltaLor.UIJaltaLor.MainForm main = JaltaLorApp.Program.Start(true);
            main.Show();
            System.Windows.Forms.Application.DoEvents();
            System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            Project started = (Project)typeof(MELMENEX.jaltaLor.UIJaltaLor.MainForm).GetField("project", flags).GetValue(main);
            FavouritAddresses favourites = (FavouritAddresses)typeof(MELMENEX.jaltaLor.UIJaltaLor.MainForm).GetField("favourites", flags).GetValue(main);
            // The drop below uses InternalAddresses[10], and the entry is expected to read "Gate
            // link [10]".
            new Address(true) { Parent = started }.AddMoreAddresses(1, "Gate link", true, 10);
            DropOn(favourites, favourites.Nodes[0], started.InternalAddresses[10]);
            Assert.True(favourites.Nodes[0].IsExpanded);
            // An ETS address, child path 0, 1, 0, is dropped as well; it shows as "Bedroom light
            // [0/1/1]".
            DropOn(favourites, favourites.Nodes[0], new ETSAddress { Project = started }.SubAddresses[0].SubAddresses[1].SubAddresses[0]);
            Assert.Equal(new[] { "Bedroom light [0/1/1]", "Gate link [10]" }, new[] { favourites.Nodes[0].Nodes[0].Text, favourites.Nodes[0].Nodes[1].Text });
            foreach (TreeNode node in favourites.Nodes[0].Nodes)
            {
                // Every favourite's menu is expected to hold Modify, Delete, Sort and Find, in
                // that order.
                ContextMenu menu = (ContextMenu)Call(favourites, "GetContextMenuForNode", node);
                Assert.Equal(new[] { Command.Modify, Command.Delete, Command.Sort, Command.Find }, menu.MenuItems.Cast<MenuItemCommand>().Select(m => m.Command).ToArray());
            }

            favourites.SelectNode(favourites.Nodes[0].Nodes[0], false);
            // The Delete key on the selected ETS entry removes it from the tree and from the
            // project's ExternalFavourites.
            Call(favourites, "GroupAddresses_KeyDown", favourites, new KeyEventArgs(Keys.Delete));
            Assert.Equal("Gate link [10]", favourites.Nodes[0].Nodes.Cast<TreeNode>().Single().Text);
            Assert.Empty(started.ExternalFavourites);
            main.Close();
        }

        [Fact]
        public void AddChangeActionDlgNamesAndFilesAnAction()
        {
            // These action tests need the project opened with false.
            project = JaltaLorApp.Program.OpenProject(false);
            // A template address in the first room with number 0x0005.
            PPAddress address = PPAddress.CreateTemplateAddress(project, project.Rooms[0], 0x0005);
            AddChangeActionDlg dialog = new AddChangeActionDlg(address, DlgAction.Change, project.OuterDevice.AddressViewType);
            dialog.Show();
            // The number box is found by showing the address's formatted number.
            TextBox number = Find<TextBox>(dialog, t => t.Text == address.FormattedNumber);
            number.Text = "x";
            // OK with "x" leaves the number at 0x0005.
            Button(dialog, "OK").PerformClick();
            Assert.Equal(0x0005, address.Number);
            // The number is restored and validated before the name box, still empty, is filled.
            number.Text = address.FormattedNumber;
            dialog.ValidateChildren();
            Find<TextBox>(dialog, t => t.Text == "").Text = "Spot";
            Button(dialog, "OK").PerformClick();
            Assert.Equal("Spot", address.Name);
            // Name changes; room "Hall" and number 0x0005 stay.
            Assert.Equal("Hall", address.Room.Name);
            Assert.Equal(0x0005, address.Number);
        }

        [Fact]
        public void ChangingAnActionFromItsLinkRenamesTheLinkAndTheHostsAddress()
        {
            project = JaltaLorApp.Program.OpenProject(false);
            CommunicationObject input = project.Devices[0].Channels[0].Application.CommunicationObjects[1];
            // The first room's first address is linked to the object, so the tree shows the link
            // as "0/0/1 Hall light".
            project.Rooms[0].Addresses[0].Drop(input, DropAction.Copy);
            FunctionTree tree = ShowFunctionTree();
            tree.ExpandAll();
            // The link row's own menu offers ChangeGA, which opens the action dialog.
            MenuItem change = NameCell(tree, "0/0/1 Hall light").ContextMenuItems.Cast<MenuItemCommand>().Single(m => m.Command == Command.ChangeGA);
            WithDialog<AddChangeActionDlg>(change.PerformClick, dialog =>
            {
                Find<TextBox>(dialog, t => t.Text == "Hall light").Text = "Hall main light";
                Button(dialog, "OK").PerformClick();
            });
            // The new name is expected on the object's link and on the second entry of
            // PPAddresses().
            Assert.Equal("0/0/1 Hall main light", input.Associations[0].Name);
            Assert.Equal("Hall main light", project.PPAddresses()[1].Name);
        }

        static string Name(TreeGrid tree, int row)
        {
            for (int c = 0; c < tree.ColumnsCount; c++)
                if (tree[row, c] != null && tree[row, c].Value is string && ((string)tree[row, c].Value).Length > 0)
                    return (string)tree[row, c].Value;
            // Null when no cell in the row holds a non-empty string.
            return null;
        }

        static int FindRow(Grid grid, string name)
        {
            for (int r = 0; r < grid.RowsCount; r++)
                for (int c = 0; c < grid.ColumnsCount; c++)
                    if (grid[r, c] != null && name.Equals(grid[r, c].Value))
                        return r;
            // Rows are scanned top to bottom and each row left to right; the first row holding
            // name wins, and -1 means none.
            return -1;
        }
    }
}
