/*
 * Shows favourite group addresses as a tree under one root node, filled from the project's
 * ExternalFavourites and InternalFavourites. Initialize must run first, because it builds the node
 * images and loads the favourites. Dropping an address array marks each address as a favourite and
 * adds it to those collections. The Delete key and the delete command clear the flag, remove the
 * entry and call FavouritDeleted. Dropping communication objects on an address links them to it.
 * External entries are keyed by Address.GetNumber in ETS projects and by Number otherwise;
 * internal entries are always keyed by Number.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using MELMENEX.jaltaLor.GeneralLogic;
using System.Reflection;
using MELMENEX.jaltaLor.PDBEnums;

namespace MELMENEX.jaltaLor.UIControls
{
	/// <summary>
	/// Summary description for FavouritAddresses.
	/// </summary>
	public class FavouritAddresses : GroupAddressesBase
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

        /// <summary>
        /// Image indices follow load order: 0 Favourites, 1 Address, 2 InternalAddress. Each bitmap
        /// comes from the embedded resources of the assembly holding AddressBase, with magenta as
        /// the transparent color.
        /// </summary>
        private ImageList imageList;

		public FavouritAddresses()
		{	
			InitializeComponent();
		}

        public override void Initialize()
        {
            // Base initialization runs first. Then the image list is attached and the favourites
            // are loaded into the root, which RootNode creates on first access.
            base.Initialize();

            imageList = new ImageList();
            imageList.Images.Add(Image.FromStream(Assembly.GetAssembly(typeof(AddressBase)).GetManifestResourceStream("MELMENEX.jaltaLor.GeneralLogic.bmp.Favourites.bmp")), Color.Magenta);
            imageList.Images.Add(Image.FromStream(Assembly.GetAssembly(typeof(AddressBase)).GetManifestResourceStream("MELMENEX.jaltaLor.GeneralLogic.bmp.Address.bmp")), Color.Magenta);
            imageList.Images.Add(Image.FromStream(Assembly.GetAssembly(typeof(AddressBase)).GetManifestResourceStream("MELMENEX.jaltaLor.GeneralLogic.bmp.InternalAddress.bmp")), Color.Magenta);
            this.ImageList = imageList;

            LoadAddresses(RootNode);
        }

        protected override TreeNode RootNode
        {
            get 
            { 
                    
                    // The root is created on first read and added to the tree once. It wraps a new
                    // Address(false) whose parent is the project, and later reads return the same
                    // node.
                    if (rootNode == null)
                    {
                        Address root = new Address(false);
                        root.Parent = Project;

                        rootNode = CreateNode(root);

                        Nodes.Add(rootNode);
                    }

                    return rootNode; 
            }
        }

        protected override void LoadAddresses(TreeNode parent)
        {
            TreeNode node;

            // Only entries flagged IsFavourite are shown. External ones get image 1, and text of
            // the form "Name [number]". In ETS projects the number is first converted with
            // Address.GetNumber.
            foreach (AddressBase address in Project.ExternalFavourites.Values)
            {
                if (address.IsFavourite)
                {
                    node = CreateNode(address);
                    node.ImageIndex = 1;
                    node.SelectedImageIndex = 1;
                    if (Project.IsETS)
                    {
                        ushort n = Address.GetNumber(address as ETSAddress);
                        node.Text = string.Format("{0} [{1}]", address.Name, address.GetFormatedNumber(n));
                    }
                    else
                    {
                        node.Text = string.Format("{0} [{1}]", address.Name, address.FormattedNumber);
                    }
                    RootNode.Nodes.Add(node);
                }

                // Expand runs once per external entry, including entries that are not shown.
                RootNode.Expand();
            }

            TreeNode childNode;
            foreach (AddressBase baseAddress in Project.InternalFavourites.Values)
            {
                if (baseAddress.IsFavourite)
                {
                    // Internal favourites take their image from the address's own ImageIndex.
                    // Their text is set after they are added to the root.
                    childNode = CreateNode(baseAddress);
                    RootNode.Nodes.Add(childNode);
                    childNode.ImageIndex = childNode.SelectedImageIndex = baseAddress.ImageIndex;
                    childNode.Text = string.Format("{0} [{1}]", baseAddress.Name, baseAddress.FormattedNumber);
                }
            }
            RootNode.Expand();
        }

        /// <summary>
        /// A depth-first search that expands each node it visits and returns the first matching
        /// node, or null. Two internal addresses, two PPAddress values or two ETSAddress values
        /// match on equal Number, and in these cases the root is excluded. An ETS group-level node
        /// also matches a plain Address whose Number equals its converted number. oldNumber is
        /// passed down unchanged.
        /// </summary>
        protected override TreeNode FindTreeNode(TreeNode from, Item address, int oldNumber)
        {
            if (!from.IsExpanded)
                from.Expand();

            if (((AddressBase)from.Tag).IsInternal && ((AddressBase)address).IsInternal)
            {
                if (((AddressBase)from.Tag).Number == ((AddressBase)address).Number && !((AddressBase)from.Tag).IsRoot)
                {
                    return from;
                }
            }
            else if (from.Tag is PPAddress && address is PPAddress)
            {
                if (((AddressBase)from.Tag).Number == ((AddressBase)address).Number && !((AddressBase)from.Tag).IsRoot)
                {
                    return from;
                }
            }
            else if (from.Tag is ETSAddress && address is ETSAddress)
            {
                if (((AddressBase)from.Tag).Number == ((AddressBase)address).Number && !((AddressBase)from.Tag).IsRoot)
                {
                    return from;
                }
            }
            else if (from.Tag is ETSAddress  &&  address is Address && ((ETSAddress)from.Tag).GroupLevel == ETSGroupLevel.Group && Address.GetNumber((ETSAddress)from.Tag) == ((AddressBase)address).Number)
            {
                return from;
            }

            TreeNode child;
            foreach (TreeNode node in from.Nodes)
            {
                child = FindTreeNode(node, address, oldNumber);
                if (child != null)
                    return child;
            }

            return null;
        }

        protected override ContextMenu GetContextMenuForNode(TreeNode node)
        {
            // There is no menu for an empty spot, for the root, or for an item whose own menu is
            // null.
            if (node == null)
                return null;

            if (node.Tag != null)
            {
                if (((AddressBase)node.Tag).IsRoot)
                    return null;

                ContextMenu menu = ((Item)node.Tag).GetContextMenu();
                if (menu != null)
                {
                    // Every entry must be a MenuItemCommand and is routed to UICommandHandler.
                    // Sort is disabled when the node has no children, and ToggleSearchMode shows
                    // the current search mode as a check mark.
                    foreach (MenuItemCommand item in menu.MenuItems)
                    {
                        item.OnUICommand += UICommandHandler;

                        if (item.Command == Command.Sort && node.Nodes.Count == 0)
                        {
                            item.Enabled = false;       
                        }

                        if (item.Command == Command.ToggleSearchMode)
                        {
                            if (IsSearchMode)
                                item.Checked = true;
                            else
                                item.Checked = false;      
                        }
                    }

                    // The second removal works on the shortened menu, so RemoveAt(3) takes away
                    // the entry that was originally at index 4.
                    menu.MenuItems.RemoveAt(0);             // Spezial
                    menu.MenuItems.RemoveAt(3);				// Add to Favourits
                }

                return menu;
            }

            return null;
        }

        /// <summary>
        /// Finds the tree node for the item. When it is found, this clears its favourite flag,
        /// removes it from the matching favourites collection under the same key used when adding,
        /// and reports it through FavouritDeleted. The result is true in every case.
        /// </summary>
        protected override bool PreDelete(Item item)
        {
            if (item is AddressBase)
            {
                TreeNode node = FindTreeNode(item, -1);
                if (node != null && RootNode != null)
                {
                    ((AddressBase)node.Tag).IsFavourite = false;

                    if (((AddressBase)node.Tag).IsInternal)
                        Project.InternalFavourites.Remove(((AddressBase)node.Tag).Number);
                    else if (Project.IsETS)
                    {
                        Project.ExternalFavourites.Remove(Address.GetNumber((ETSAddress)node.Tag));
                    }
                    else
                    {
                        Project.ExternalFavourites.Remove(((AddressBase)node.Tag).Number);
                    }
                    Project.FavouritDeleted((AddressBase)node.Tag);
                }
            }

            return true;
        }

        protected override void menu_OnUICommand(Item item, UICommandEventArgs commandEventArgs)
        {
            // Sort is passed to UpdateAfterSort. ToggleSearchMode stores the check state and
            // forwards the command. PropertyChanged is forwarded unchanged.
            switch (commandEventArgs.Command)
            { 
                case Command.Sort:

                    UpdateAfterSort(item);
                    break;
                    
                case Command.ToggleSearchMode:

                    IsSearchMode = commandEventArgs.Checked;
                    FireOnUICommand(item, commandEventArgs);

                    break;
                
                // The dialog depends on the address type: the group-address dialog for ETS
                // addresses, the action dialog for PPAddress, and otherwise the group-address
                // dialog with its last argument true. Not confirming the dialog cancels the
                // command.
                case Command.Properties:
                {
                    Form dlg;
                    
                    if (item is ETSAddress)
                        dlg = new AddChangeGroupAddressDlg((ETSAddress)item, DlgAction.Change, false);
                    else if (item is PPAddress)
                        dlg = new AddChangeActionDlg((PPAddress)item, DlgAction.Change, Project.OuterDevice.AddressViewType);
                    else
                        dlg = new AddChangeGroupAddressDlg((Address)item, DlgAction.Change, true);

                    if (dlg.ShowDialog() != DialogResult.OK)
                        commandEventArgs.Cancel = true;

                    break;
                }

                case Command.Delete:

                    // Delete goes only through PreDelete, which removes the favourite; its true
                    // result is stored in Cancel.
                    commandEventArgs.Cancel = PreDelete(item);

                    break;

                case Command.PropertyChanged:

                    FireOnUICommand(item, commandEventArgs); 

                    break;
            }
        }

        /// <summary>
        /// The effect starts as None and stays None unless a check below allows a link. Hovering
        /// over a collapsed node enables a 1.5 s timer handled by time_Tick, and hovering over an
        /// expanded node disables it.
        /// </summary>
        protected override void GroupAddresses_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;

            Point dropPoint = new Point(e.X, e.Y);
            Point treeViewPoint = PointToClient(dropPoint);

            TreeNode node = GetNodeAt(treeViewPoint);
            if (node == null)
                return;

            // Setup timer
            if (node.IsExpanded)
            {
                if (timer != null)
                    timer.Enabled = false;
            }
            else
            {
                // The timer is created once and reused by later drags.
                if (timer == null)
                {
                    timer = new Timer();
                    timer.Interval = 1500;
                    timer.Tick += new EventHandler(time_Tick);
                }
                timer.Enabled = true;
            }

            if (e.Data.GetData(typeof(AddressBase[])) != null)
            {
                // An address array can be linked only if the source allows Link and no element is
                // null, the root, or reported by ContaintsAddress. A single failing element
                // rejects the whole drag.
                if ((e.AllowedEffect & DragDropEffects.Link) == DragDropEffects.Link &&
                    e.Data.GetDataPresent(typeof(AddressBase[])))
                {
                    AddressBase[] addresses = (AddressBase[])e.Data.GetData(typeof(AddressBase[]));

                    foreach (AddressBase addressBase in addresses)
                    {
                        if (addressBase == null || addressBase.IsRoot || ContaintsAddress(addressBase))
                        {
                            e.Effect = DragDropEffects.None;
                            return;
                        }
                    }
                    e.Effect = DragDropEffects.Link;
                }
            }
            else if (e.Data.GetData(typeof(CommunicationObject[])) != null)
            {
                // Communication objects may only be dropped on a node that holds a non-root
                // address.
                if (!(node.Tag is AddressBase) || ((AddressBase)node.Tag).IsRoot)
                {
                    e.Effect = DragDropEffects.None;
                    return;
                }

                if ((e.AllowedEffect & DragDropEffects.Link) == DragDropEffects.Link &&
                    e.Data.GetDataPresent(typeof(CommunicationObject[])))
                {
                    CommunicationObject[] cos = (CommunicationObject[])e.Data.GetData(typeof(CommunicationObject[]));

                    AddressBase address = node.Tag as AddressBase;
                    if (address != null && cos != null)
                    {
                        // && binds tighter than ||, so a single object is accepted only if CanDrop
                        // allows it, while two or more are accepted without a check. For example,
                        // three objects give Link without any CanDrop call, but one rejected
                        // object returns with the effect still None.
                        if (cos.Length == 1 && address.CanDrop(cos.GetValue(0), DropAction.Automatically) || cos.Length > 1)
                            e.Effect = DragDropEffects.Link;
                        else
                            return;
                    }
                    else
                    {
                        e.Effect = DragDropEffects.None;
                        return;
                    }

                }
            }
            else
                e.Effect = DragDropEffects.None;
        }

        protected override void GroupAddresses_DragDrop(object sender, DragEventArgs e)
        {
            // The expand timer is stopped before the drop is handled.
            if (timer != null)
		        timer.Enabled = false;

            TreeNode aNode = null;
            Point dropPoint = new Point(e.X, e.Y);
            Point treeViewPoint = PointToClient(dropPoint);

            aNode = GetNodeAt(treeViewPoint);

            // The selection is cleared first. Then each dropped address is flagged as a favourite,
            // added to the internal or external collection under its key, and reported through
            // FavouritAdded. No tree nodes are added here directly.
            if (e.Effect == DragDropEffects.Link && e.Data.GetDataPresent(typeof(AddressBase[])))
            {
                AddressBase[] adrArr = (AddressBase[])e.Data.GetData(typeof(AddressBase[]));

                if (adrArr != null)
                {
                    ClearSelNodes();

                    foreach (AddressBase adrB in adrArr)
                    {
                        adrB.IsFavourite = true;
                        if (adrB.IsInternal)
                            Project.InternalFavourites.Add(adrB.Number, adrB);
                        else if (Project.IsETS)
                        {
                            Project.ExternalFavourites.Add(Address.GetNumber(adrB as ETSAddress), adrB);
                        }
                        else
                        {
                            Project.ExternalFavourites.Add(adrB.Number, adrB);
                        }
                        Project.FavouritAdded(adrB);
                    }
                }
            }
            else if (e.Effect == DragDropEffects.Link && e.Data.GetDataPresent(typeof(CommunicationObject[])))
            {
                CommunicationObject[] cObjArr = (CommunicationObject[])e.Data.GetData(typeof(CommunicationObject[]));

                // aNode is the node under the drop point. For communication objects, DragOver
                // allowed Link only over a node holding a non-root address.
                AddressBase address = aNode.Tag as AddressBase;
                if (address != null)
                {
                    // An address still carrying its default name is edited first, and cancelling
                    // the dialog abandons the whole drop. If the address still has its default
                    // name afterwards, that name is set explicitly. GroupAddressChanged receives
                    // the number from before the dialog.
                    if (address.HasDefaultName)
                    {
                        int oldNumber = address.Number;
                        Form dlg;
                        if (Project.IsETS || address.IsInternal)
                            dlg = new AddChangeGroupAddressDlg(address, DlgAction.Change, address.IsInternal);
                        else
                        {
                            PPAddress a = address as PPAddress;
                            dlg = new AddChangeActionDlg(a, DlgAction.Change, Project.OuterDevice.AddressViewType);
                        }

                        if (dlg.ShowDialog() != DialogResult.OK)
                            return;

                        if (address.HasDefaultName)
                        {
                            address.SetName(address.DefaultName);
                        }

                        Project.GroupAddressChanged(address, oldNumber);

                    }

                    // Each object is dropped only when CanDrop allows it, including objects that
                    // DragOver accepted without a check.
                    foreach (CommunicationObject co in cObjArr)
                    {
                        if (address.CanDrop(co, DropAction.Automatically))
                            address.Drop(co, DropAction.Automatically);
                    }
                }
            }
        }
        protected override void GroupAddresses_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes every selected address from the favourites using the same keys as
            // PreDelete, then clears the selection. Nodes whose tag is not an address are skipped.
            if (e.KeyCode == Keys.Delete && SelNodes.Count > 0)
            {
                foreach (MWTreeNodeWrapper wrapper in SelNodes.Values)
                {
                    AddressBase adrB = wrapper.Node.Tag as AddressBase;
                    if (adrB != null)
                    {
                        adrB.IsFavourite = false;
                        if (adrB.IsInternal)
                            Project.InternalFavourites.Remove(adrB.Number);
                        else if (Project.IsETS)
                            Project.ExternalFavourites.Remove(Address.GetNumber((ETSAddress)adrB));
                        else
                        {
                            Project.ExternalFavourites.Remove(adrB.Number);
                        }
                        Project.FavouritDeleted(adrB);
                    }
                }
                ClearSelNodes();
            }
        }

        /// <summary>
        /// Drawing of node text, set by DrawMode OwnerDrawText, is handed to DrawNodeEx.
        /// </summary>
        private void FavouritAddresses_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            DrawNodeEx(sender, e);
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.SuspendLayout();
            // 
            // FavouritAddresses
            // 
            this.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.Scrollable = true;
            this.ScrollToSelNode = true;
            this.ShowNodeToolTips = true;
            this.Size = new System.Drawing.Size(255, 97);
            this.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.FavouritAddresses_DrawNode);
            this.ResumeLayout(false);
		}

		#endregion
	}
}
