/*
 * A Windows Forms tree control that shows a project's internal group addresses as children of one
 * root node and lets the user edit them through context menus and drag-and-drop. The constructor
 * only applies layout settings; Initialize loads the node icons from embedded bitmaps and then
 * fills the tree through LoadAddresses, which reaches the lazily built RootNode. Context menu
 * items from each node's Item are wired to UICommandHandler, and the resulting commands reach
 * menu_OnUICommand, which sorts, opens add and change dialogs, deletes, or passes Find and
 * Favourite on to listeners. For drag-and-drop, DragEnter and DragOver choose the effect from the
 * hovered node and the dragged data, and DragDrop either creates a new child address or attaches
 * communication objects to an address.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using System.ComponentModel;
using MELMENEX.jaltaLor.GeneralLogic;
using MELMENEX.jaltaLor.PDBEnums;
using System.Data ;
using System.Resources;

namespace MELMENEX.jaltaLor.UIControls
{
	/// <summary>
	/// Summary description for InternalAddresses.
	/// </summary>
	public class InternalAddresses : GroupAddressesBase
	{
        private System.ComponentModel.IContainer components;
        private ImageList imageList;

        #region Construction/Destruction
        //============================================

        protected override void Dispose( bool disposing )
		{
			// Owned components are released only on explicit disposal, while base.Dispose runs in
			// every case.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.SuspendLayout();
            // 
            // InternalAddresses
            // 
            this.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.ForeColor = System.Drawing.SystemColors.WindowText;
            this.Scrollable = true;
            this.ScrollToSelNode = true;
            this.ShowNodeToolTips = true;
            this.Size = new System.Drawing.Size(255, 97);
            this.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.InternalAddresses_DrawNode);
            this.ResumeLayout(false);

		}
		#endregion

        
        //============================================
        #region Interface

        public InternalAddresses()
        {
            // Only the designer settings and the DrawNode hookup happen here; images and addresses
            // are loaded later, in Initialize.
            InitializeComponent();
        }
        public override void Initialize()
        {
            // The base setup runs first, and only then are the image list and the address nodes
            // built on top of it.
            base.Initialize();

            // get the manifest ressource stream
            Assembly assembly = System.Reflection.Assembly.GetAssembly(typeof(AddressBase));

            // create an ImageList
            imageList = new ImageList();
            // Magenta is the transparent colour for each bitmap, and the order of adding gives
            // these three images the indexes 0, 1 and 2.
            imageList.Images.Add(Image.FromStream(assembly.GetManifestResourceStream("MELMENEX.jaltaLor.GeneralLogic.bmp.Favourites.bmp")), Color.Magenta);
            imageList.Images.Add(Image.FromStream(assembly.GetManifestResourceStream("MELMENEX.jaltaLor.GeneralLogic.bmp.InternalAddress.bmp")), Color.Magenta);
            imageList.Images.Add(Image.FromStream(assembly.GetManifestResourceStream("MELMENEX.jaltaLor.GeneralLogic.bmp.InternalAddresses.bmp")), Color.Magenta);
            // The list is attached before LoadAddresses creates any nodes.
            this.ImageList = imageList;

            // Reading RootNode creates the root and adds it to the tree on first access, so the
            // children always have a parent to go under.
            LoadAddresses(this.RootNode);
        }
        protected override TreeNode RootNode
        {
            get
            {
                // The root is created once, from an Address built with true and parented to the
                // Project; later reads return the same node.
                if (rootNode == null)
                {
                    Address address = new Address(true);
                    address.Parent = this.Project;
                    rootNode = CreateNode(address);

                    this.Nodes.Add(rootNode);
                }
                return rootNode;
            }
        }

        protected override void LoadAddresses(TreeNode parent)
        {
            // Each entry of the project's UInt16-keyed InternalAddresses becomes a direct child of
            // RootNode, in the dictionary's enumeration order, whatever node is passed as parent.
            foreach (System.Collections.Generic.KeyValuePair<UInt16, Address> add in this.Project.InternalAddresses)
            {
                this.RootNode.Nodes.Add(CreateNode(add.Value));
            }

            this.RootNode.Expand();
        }

        protected override ContextMenu GetContextMenuForNode(TreeNode node)
        {
            // A null node gets no menu, and so does a node with no Tag.
            if (node == null)
            {
                return null;
            }

            if (node.Tag != null)
            {
                // The menu comes from the node's own Item, and each item of it then gets state
                // that depends on this tree.
                ContextMenu menu = ((Item)node.Tag).GetContextMenu();
                if (menu != null)
                {
                    foreach (MenuItemCommand item in menu.MenuItems)
                    {
                        // Every item of the returned menu is wired so that its command reaches
                        // UICommandHandler.
                        item.OnUICommand += new UICommand(UICommandHandler);

                        if (item.Command == Command.Sort)
                        {
                            // Sort is disabled on a node without children, since there is nothing
                            // to order.
                            if (node.Nodes.Count == 0)
                            {
                                item.Enabled = false;
                            }
                        }
                        if (item.Command == Command.Find)
                        {
                            // The Find check mark mirrors the static search mode flag that is
                            // shared through GroupAddressesBase.
                            if (GroupAddressesBase.IsSearchMode)
                            {
                                item.Checked = true;
                            }
                            else
                            {
                                item.Checked = false;
                            }
                        }
                        if (item.Command == Command.Favourite)
                        {
                            // Favourite is disabled only when the address is already a favourite
                            // and the favourites view is active; in any other case it stays
                            // enabled.
                            if (((AddressBase)(node.Tag)).IsFavourite && GroupAddressesBase.IsFavouritesActivated)
                            {
                                item.Enabled = false;
                            }
                            else
                            {
                                item.Enabled = true;
                            }
                        }
                    }
                }
                return menu;
            }
            else
                return null;
        }

        protected override void menu_OnUICommand(Item item, UICommandEventArgs commandEventArgs)
        {
            // Setting Cancel tells the caller that the command was not carried out; commands not
            // listed here are ignored.
            switch (commandEventArgs.Command)
            {
                case Command.Sort:
                    this.UpdateAfterSort(item);
                    break;
                case Command.Find:
                    // The check state of the Find item becomes the shared search mode, and the
                    // command is then passed on to listeners.
                    GroupAddressesBase.IsSearchMode = commandEventArgs.Checked;
                    this.FireOnUICommand(item, commandEventArgs);
                    break;
                case Command.AddGA:
                    {
                        // The dialog opens in add mode on the given address; if the user confirms,
                        // it supplies the count and the naming choices used below.
                        Form dlg = new AddChangeGroupAddressDlg((Address)item, DlgAction.AddNew, true);
                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            // AddMoreAddresses receives the dialog's Count, DefaultName and
                            // AcceptDefaultName together with the item's Number.
                            if (item is Address)
                            {
                                ((Address)(item)).AddMoreAddresses(((AddChangeGroupAddressDlg)dlg).Count,
                                                            ((AddChangeGroupAddressDlg)dlg).DefaultName,
                                                            ((AddChangeGroupAddressDlg)dlg).AcceptDefaultName,
                                                            ((Address)item).Number);
                            }
                        }
                        else
                        {
                            // Any result other than OK cancels the command.
                            commandEventArgs.Cancel = true;
                        }
                        // The dialog is disposed only after its properties have been read.
                        dlg.Dispose();
                    }
                    break;
                case Command.Change:
                    {
                        Form dlg = new AddChangeGroupAddressDlg((Address)item, DlgAction.Change, true);
                        if (dlg.ShowDialog() != DialogResult.OK)
                        {
                            commandEventArgs.Cancel = true;
                        }
                        dlg.Dispose();
                    } break;
                case Command.Delete:
                    // The result of PreDelete becomes the Cancel value of the delete command.
                    commandEventArgs.Cancel = PreDelete(item);
                    break;
                case Command.Favourite:
                    {
                        this.FireOnUICommand(item, commandEventArgs);
                    }
                    break;
            }
        }

        protected override TreeNode FindTreeNode(TreeNode from, Item address, int oldNumber)
        {
            // Each visited node is expanded, so a search leaves open every branch it passes
            // through.
            if (!from.IsExpanded)
                from.Expand();

            // Testen ob Root ist
            if (((Address)from.Tag).Number == ((Address)address).Number && !((Address)from.Tag).IsRoot)
            {
                // Matching uses the Number alone, and the root is skipped even when its Number is
                // equal.
                return from;
            }
            else
            {
                // The search is depth-first, and the first match found in child order is returned.
                foreach (TreeNode node in from.Nodes)
                {
                    TreeNode result = FindTreeNode(node, address, oldNumber);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }
		#endregion


		/// <summary>
		/// Raises the Favourite command with no item.
		/// </summary>
		void groupAddress_Favourites(object sender, EventArgs e)
		{
			// fire on ui command with favourites
			this.FireOnUICommand(null, new UICommandEventArgs(Command.Favourite));
		}

		#region Drag and Drop
		protected override void GroupAddresses_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // The effect starts as None, so each early return refuses the drop.
            e.Effect = DragDropEffects.None;

            Point point = new Point(e.X, e.Y);
            // The event gives screen coordinates, which must be made client-relative before
            // GetNodeAt.
            Point pointClient = this.PointToClient(point);
            TreeNode over = this.GetNodeAt(pointClient);
            if (over == null)
                return;
            // While the cursor is over an expanded node the timer is stopped; over a collapsed
            // node it is started, and time_Tick handles its Tick.
            if (over.IsExpanded)
            {
                if (this.timer != null)
                {
                    this.timer.Enabled = false;
                }
            }
            else
            {
                if (this.timer == null)
                {
                    this.timer = new Timer();
                    // The timer is created on the first hover over a collapsed node, with a 1500
                    // ms interval, and is reused after that.
                    this.timer.Interval = 1500;
                    this.timer.Tick += new EventHandler(time_Tick);
                }

                this.timer.Enabled = true;
            }

            if (over == null) return;

            // A string payload can only link when Link is allowed and the string equals the marker
            // "internalgroupaddress"; any other string leaves the effect at None.
            if (e.Data.GetData(typeof(string)) != null)
            {
                // Link or Move for Paste
                if (((e.AllowedEffect & DragDropEffects.Link) == DragDropEffects.Link) &&
                    e.Data.GetDataPresent(typeof(string)))
                {
                    if (e.Data.GetData(typeof(string)).Equals("internalgroupaddress"))
                    {
                        if ((over != null && over.Tag is Address) || ((Address)over.Tag).IsRoot)
                        {
                            e.Effect = DragDropEffects.Link;
                        }

                    }
                    else
                    {
                        e.Effect = DragDropEffects.None;
                    }
                }
            }
            else if (e.Data.GetData(typeof(CommunicationObject[])) != null)
            {
                // Communication objects may only be dropped on a non-root address, never on the
                // root node.
                if (over.Tag is AddressBase && !((AddressBase)over.Tag).IsRoot)
                {
                    // Link oder move Describtion
                    if (((e.AllowedEffect & DragDropEffects.Link) == DragDropEffects.Link) &&
                        e.Data.GetDataPresent(typeof(CommunicationObject[])))
                    {
                        CommunicationObject[] coArray = (CommunicationObject[])e.Data.GetData(typeof(CommunicationObject[]));
                        AddressBase address = over.Tag as AddressBase;
                        // Group Address
                        if (over.Tag != null && coArray != null)
                        {
                            // A single object must pass CanDrop, while two or more objects get
                            // Link without a check here; for example, one refused object gives
                            // None, but three objects give Link, and DragDrop then checks each
                            // one.
                            if ((coArray.Length == 1 && address.CanDrop(coArray.GetValue(0), DropAction.GroupAddress)) || coArray.Length > 1)
                            {
                                e.Effect = DragDropEffects.Link;
                            }
                        }
                        else
                        {
                            e.Effect = DragDropEffects.None;
                        }

                    }
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
            }

            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        protected override void GroupAddresses_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // The timer is stopped first so that no node expands after the drop.
            if (this.timer != null)
            {
                this.timer.Enabled = false;
            }
            TreeNode selNode = null;

            Point point = new Point(e.X, e.Y);
            Point pointClient = this.PointToClient(point);
            selNode = this.GetNodeAt(pointClient);
            if (selNode != null)
            {
                if (e.Effect == DragDropEffects.Link && e.Data.GetDataPresent(typeof(string)))
                {
                    if (e.Data.GetData(typeof(string)).Equals("internalgroupaddress"))
                    {
                        ushort newNumber = 0;
                        // A new address is created only when GetNextFreeGroupAddress reports
                        // success for the project.
                        if (Address.GetNextFreeGroupAddress(this.Project, 0, ref newNumber, true))
                        {
                            Address address;
                            // A drop on a child node creates a sibling through the node's parent,
                            // and a drop on the root creates a child of the root.
                            if (!((AddressBase)selNode.Tag).IsRoot)
                            {
                                address = ((Address)selNode.Parent.Tag).CreateNewChildAddress(string.Empty, false, 0);
                            }
                            else
                            {
                                address = ((Address)(selNode.Tag)).CreateNewChildAddress(string.Empty, false, 0);
                            }
                            UICommandEventArgs uiArgs = new UICommandEventArgs(Command.AddGA);
                            // The new address goes through the AddGA path, so the user sees the
                            // add dialog for it.
                            this.menu_OnUICommand(address, uiArgs);
                        }
                    }
                } // CO
                else
                {
                    if (e.Effect == DragDropEffects.Link && e.Data.GetDataPresent(typeof(CommunicationObject[])))
                    {
                        // Link or Move Describtion
                        CommunicationObject[] coArray = (CommunicationObject[])e.Data.GetData(typeof(CommunicationObject[]));
                        AddressBase address = selNode.Tag as AddressBase;

                        if (address != null)
                        {
                            // An address that still has its default name must first be named
                            // through a change dialog, and its old Number is kept to report the
                            // change.
                            if (address.HasDefaultName)
                            {
                                Form dlg;
                                int oGA = address.Number;
                                // ETS projects and internal addresses get the group address
                                // dialog, while any other address is cast to PPAddress for the
                                // action dialog.
                                if (MELMENEX.jaltaLor.GeneralLogic.Project.IsETS || address.IsInternal)
                                {
                                    dlg = new AddChangeGroupAddressDlg(address, DlgAction.Change, address.IsInternal);
                                }
                                else
                                {
                                    dlg = new AddChangeActionDlg((PPAddress)address, DlgAction.Change, this.Project.OuterDevice.AddressViewType);
                                }
                                bool accepted = dlg.ShowDialog() == DialogResult.OK;
                                dlg.Dispose();
                                if (!accepted)
                                {
                                    // Cancelling the dialog aborts the whole drop, so no objects
                                    // are attached.
                                    return;
                                }
                                if (address.HasDefaultName)
                                {
                                    // If the name is still the default after the dialog, the
                                    // default name is written to the address explicitly.
                                    address.SetName(address.DefaultName);
                                }
                                // The project is told about the changed address together with its
                                // number from before the dialog.
                                this.Project.GroupAddressChanged(address, oGA);
                            }
                            foreach (CommunicationObject co in coArray)
                            {
                                // Each object is checked on its own, and refused objects are
                                // skipped without notice, so a drag of several objects may attach
                                // only some of them.
                                if (address.CanDrop(co, DropAction.GroupAddress))
                                {
                                    address.Drop(co, DropAction.GroupAddress);
                                }
                            }
                        }
                    }
                }
            }
        }

        protected override void GroupAddresses_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // At enter, only the marker string is accepted, as Move; DragOver then recomputes the
            // effect while the cursor moves.
            if (e.Data.GetDataPresent(typeof(string)))
            {
                if (e.Data.GetData(typeof(string)).Equals("internalgroupaddress"))
                {
                    e.Effect = DragDropEffects.Move;
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        //============================================
        #endregion

        private void InternalAddresses_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // Drawing is delegated to DrawNodeEx, which fits the owner-drawn text mode set in
            // InitializeComponent.
            this.DrawNodeEx(sender, e);
        }
	}
}
