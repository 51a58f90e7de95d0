using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MELMENEX.jaltaLor.GeneralLogic;

namespace MELMENEX.jaltaLor.UIControls
{
    /// <summary>
    /// Base of the address trees: nodes made from the project's addresses and loaded when first
    /// expanded (a node with a single node without Tag is not loaded yet), the items' context menus
    /// with their commands passed to menu_OnUICommand, a closed node opened by hovering over it
    /// while dragging, addresses dragged as AddressBase[], and the tree reloaded when the project's
    /// addresses change.
    /// </summary>
    public class GroupAddressesBase : MWTreeView
    {
        protected TreeNode rootNode;
        protected Timer timer;
        private Project project;
        private UICommand uiCommandHandler;

        public GroupAddressesBase()
        {
            AllowDrop = true;
            HideSelection = false;
            DragOver += new DragEventHandler(this.GroupAddresses_DragOver);
            DragDrop += new DragEventHandler(this.GroupAddresses_DragDrop);
            DragEnter += new DragEventHandler(this.GroupAddresses_DragEnter);
            KeyDown += new KeyEventHandler(this.GroupAddresses_KeyDown);
            BeforeExpand += new TreeViewCancelEventHandler(this.OnBeforeExpand);
        }

        /// <summary>
        /// Whether address trees search (shared by all of them).
        /// </summary>
        public static bool IsSearchMode { get; set; }

        /// <summary>
        /// Whether a favourites tree is shown.
        /// </summary>
        public static bool IsFavouritesActivated { get; private set; }

        public event UICommand OnUICommand;

        /// <summary>
        /// The project whose addresses the tree shows; set before Initialize.
        /// </summary>
        public Project Project
        {
            get { return project; }
            set
            {
                if (project != null)
                {
                    project.OnGroupAddressChanged -= new GroupAddressEventHandler(this.Project_AddressesChanged);
                    project.OnGroupAddressDeleted -= new GroupAddressEventHandler(this.Project_AddressesChanged);
                    project.OnGroupAddressMoved -= new GroupAddressEventHandler(this.Project_AddressesChanged);
                }
                project = value;
                project.OnGroupAddressChanged += new GroupAddressEventHandler(this.Project_AddressesChanged);
                project.OnGroupAddressDeleted += new GroupAddressEventHandler(this.Project_AddressesChanged);
                project.OnGroupAddressMoved += new GroupAddressEventHandler(this.Project_AddressesChanged);
            }
        }

        /// <summary>
        /// Empties the tree; the subclasses then load it from the root.
        /// </summary>
        public virtual void Initialize()
        {
            Nodes.Clear();
            ClearSelNodes();
            rootNode = null;
            if (this is FavouritAddresses)
                IsFavouritesActivated = true;
        }

        protected virtual TreeNode RootNode
        {
            get { return rootNode; }
        }

        protected virtual void LoadAddresses(TreeNode parent)
        {
        }

        /// <summary>
        /// Replaces a node's placeholder by its children.
        /// </summary>
        public virtual void LoadAddressesFromParent(TreeNode parent)
        {
            if (parent.Nodes.Count == 1 && parent.Nodes[0].Tag == null)
            {
                parent.Nodes.RemoveAt(0);
                LoadAddresses(parent);
            }
        }

        protected virtual void OnBeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            LoadAddressesFromParent(e.Node);
        }

        /// <summary>
        /// A node for an item: the address number before the name, the item's image.
        /// </summary>
        protected TreeNode CreateNode(Item item)
        {
            string text = item.ToString();
            TreeNode node = new TreeNode(text) { Tag = item, ToolTipText = text };
            int image = item.ImageIndex;
            if (item is Room)
                image = 6;
            else if (item is PPFunction)
                image = 7;
            node.ImageIndex = node.SelectedImageIndex = image;
            return node;
        }

        /// <summary>
        /// The placeholder of a node not loaded yet.
        /// </summary>
        protected TreeNode CreateDummyNode()
        {
            return new TreeNode();
        }

        protected virtual TreeNode FindTreeNode(TreeNode from, Item item, int oldNumber)
        {
            if (from.Tag == item)
                return from;
            foreach (TreeNode node in from.Nodes)
            {
                TreeNode found = FindTreeNode(node, item, oldNumber);
                if (found != null)
                    return found;
            }
            return null;
        }

        protected TreeNode FindTreeNode(Item item, int oldNumber)
        {
            foreach (TreeNode node in Nodes)
            {
                TreeNode found = FindTreeNode(node, item, oldNumber);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Whether the tree shows the address.
        /// </summary>
        protected bool ContaintsAddress(AddressBase address)
        {
            return FindTreeNode(address, -1) != null;
        }

        /// <summary>
        /// Loads the item's node again, so its children show in the order the host now gives.
        /// </summary>
        protected void UpdateAfterSort(Item item)
        {
            TreeNode node = item == null ? null : FindTreeNode(item, -1);
            if (node == null || node == RootNode)
            {
                Reload();
                return;
            }
            node.Nodes.Clear();
            node.Nodes.Add(CreateDummyNode());
            LoadAddressesFromParent(node);
            node.Expand();
        }

        private void Project_AddressesChanged(object sender, GroupAddressEventArgs e)
        {
            if (rootNode != null)
                Reload();
        }

        /// <summary>
        /// Builds the tree again from the project; the nodes that were shown take the place of the
        /// new ones of the same text, with their items and children, and what was loaded or open
        /// is so again, so that a dialog mirroring the tree keeps its nodes.
        /// </summary>
        private void Reload()
        {
            TreeNode[] shown = new TreeNode[Nodes.Count];
            Nodes.CopyTo(shown, 0);
            // Mono collapses the selected node when it is taken out of the tree
            TreeNode selected = SelectedNode;
            bool selectedExpanded = selected != null && selected.IsExpanded;
            Nodes.Clear();
            ClearSelNodes();
            rootNode = null;
            LoadAddresses(RootNode);
            Adopt(Nodes, shown);
            if (selectedExpanded)
                selected.Expand();
        }

        private void Adopt(TreeNodeCollection nodes, TreeNode[] shown)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                TreeNode node = nodes[i];
                foreach (TreeNode old in shown)
                {
                    if (old.Text != node.Text)
                        continue;
                    bool expanded = old.IsExpanded;
                    if (old.Nodes.Count != 1 || old.Nodes[0].Tag != null)
                        LoadAddressesFromParent(node);
                    TreeNode[] children = new TreeNode[node.Nodes.Count], oldChildren = new TreeNode[old.Nodes.Count];
                    node.Nodes.CopyTo(children, 0);
                    old.Nodes.CopyTo(oldChildren, 0);
                    node.Nodes.Clear();
                    old.Nodes.Clear();
                    old.Tag = node.Tag;
                    old.ImageIndex = node.ImageIndex;
                    old.SelectedImageIndex = node.SelectedImageIndex;
                    nodes.RemoveAt(i);
                    nodes.Insert(i, old);
                    if (rootNode == node)
                        rootNode = old;
                    old.Nodes.AddRange(children);
                    if (expanded)
                        old.Expand();
                    Adopt(old.Nodes, oldChildren);
                    break;
                }
            }
        }

        protected virtual ContextMenu GetContextMenuForNode(TreeNode node)
        {
            if (node == null || node.Tag == null)
                return null;
            ContextMenu menu = ((Item)node.Tag).GetContextMenu();
            if (menu != null)
                foreach (MenuItemCommand item in menu.MenuItems)
                {
                    item.OnUICommand += new UICommand(UICommandHandler);
                }
            return menu;
        }

        /// <summary>
        /// A right click selects the node and shows its context menu.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Right)
                return;
            TreeNode node = GetNodeAt(e.Location);
            if (node == null)
                return;
            SelectedNode = node;
            ContextMenu menu = GetContextMenuForNode(node);
            if (menu != null)
                menu.Show(this, e.Location);
        }

        protected UICommand UICommandHandler
        {
            get
            {
                if (uiCommandHandler == null)
                    uiCommandHandler = new UICommand(menu_OnUICommand);
                return uiCommandHandler;
            }
        }

        protected virtual void menu_OnUICommand(Item item, UICommandEventArgs commandEventArgs)
        {
        }

        /// <summary>
        /// Passes a command on to the tree's listeners; false when one of them cancels it.
        /// </summary>
        protected bool FireOnUICommand(Item item, UICommandEventArgs commandEventArgs)
        {
            if (OnUICommand != null)
                OnUICommand(item, commandEventArgs);
            return !commandEventArgs.Cancel;
        }

        /// <summary>
        /// Whether the item is to be kept: true stops its deletion.
        /// </summary>
        protected virtual bool PreDelete(Item item)
        {
            return false;
        }

        /// <summary>
        /// Dragging selected addresses hands them on as AddressBase[].
        /// </summary>
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            List<AddressBase> addresses = new List<AddressBase>();
            foreach (MWTreeNodeWrapper selected in SelNodes.Values)
            {
                AddressBase address = selected.Node.Tag as AddressBase;
                if (address != null && !address.IsRoot)
                    addresses.Add(address);
            }
            AddressBase dragged = ((TreeNode)e.Item).Tag as AddressBase;
            if (dragged != null && !dragged.IsRoot && !addresses.Contains(dragged))
                addresses.Add(dragged);
            if (addresses.Count > 0)
                DoDragDrop(addresses.ToArray(), DragDropEffects.Link | DragDropEffects.Copy);
        }

        #region EventHandling
        protected virtual void GroupAddresses_DragOver(object sender, DragEventArgs e)
        {
        }

        protected virtual void GroupAddresses_DragDrop(object sender, DragEventArgs e)
        {
        }

        protected virtual void GroupAddresses_DragEnter(object sender, DragEventArgs e)
        {
        }

        protected virtual void GroupAddresses_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Opens the closed node under the pointer after hovering during a drag.
        /// </summary>
        protected void time_Tick(object sender, EventArgs e)
        {
            timer.Enabled = false;
            TreeNode node = GetNodeAt(PointToClient(Control.MousePosition));
            if (node != null && !node.IsExpanded)
                node.Expand();
        }

        #endregion

        /// <summary>
        /// Draws a node's text, cut with an ellipsis to the tree's width, highlighted when selected.
        /// </summary>
        protected void DrawNodeEx(object sender, DrawTreeNodeEventArgs e)
        {
            if (e.Node.Bounds.IsEmpty)
                return;
            bool selected = e.Node.BackColor == SystemColors.Highlight;
            Rectangle bounds = new Rectangle(e.Bounds.X, e.Bounds.Y, Math.Max(0, ClientSize.Width - e.Bounds.X), e.Bounds.Height);
            using (Brush background = new SolidBrush(selected ? SystemColors.Highlight : BackColor))
                e.Graphics.FillRectangle(background, bounds);
            TextRenderer.DrawText(e.Graphics, e.Node.Text, Font, bounds, selected ? SystemColors.HighlightText : ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }
    }
}
