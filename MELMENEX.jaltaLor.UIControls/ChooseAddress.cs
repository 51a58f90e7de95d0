/*
 * Shows a modal dialog with a lazily filled, multi-select tree that mirrors a GroupAddressesBase
 * tree and lists only the entries the given communication object accepts as a reference drop. Each
 * dialog node's Tag holds the source TreeNode, and that node's Tag holds the domain item. A node
 * with children gets one empty placeholder child, and BeforeExpand swaps it for real children
 * through Initialize. A right click opens the item's context menu with some commands hidden;
 * menu_OnUICommand adds new addresses and reloads the affected branch. OK wraps the selected
 * addresses into toConnectAddresses, which ToConnectedAddresses returns after Load has created the
 * list.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using MELMENEX.jaltaLor.GeneralLogic;
using MELMENEX.jaltaLor.PDBEnums;

namespace MELMENEX.jaltaLor.UIControls
{
	/// <summary>
	/// Dialog zur Auswahl von Adressen für ein Kommunikationsobjekt.
	/// </summary>
	public class ChooseAddress : System.Windows.Forms.Form
	{
		// Diese Klasse enthält eine TreeView zur Auswahl der PP-Adr.
		// um den CommunicationObjekt zu verbinden. Die WinFormTreeView
		// in dieser Klasse verhält sich wie eine Stanned-TreeView deswegen
		// kann man mehr als eine Adresse auf einmal auswählen!

		private MELMENEX.jaltaLor.GeneralLogic.CommunicationObject communicationObject = null;
		/// <summary>
		/// Source tree: its Nodes[0] becomes the dialog's root, it supplies the ImageList, and it
		/// loads children on demand through LoadAddressesFromParent.
		/// </summary>
		private GroupAddressesBase addresses;
		/// <summary>
		/// Created in Load and filled in OKButton_Click; ToArray(typeof(Address)) in
		/// ToConnectedAddresses needs every entry to be an Address.
		/// </summary>
		private ArrayList toConnectAddresses;

		/// <summary>
		/// Built lazily by UICommandHandler, so every menu item gets the same delegate instance.
		/// </summary>
		private MELMENEX.jaltaLor.GeneralLogic.UICommand uiCommandHandler = null;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox groupBox;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.Button CancelButton;
		private MWTreeView chooseAddresses;

		public ChooseAddress(GroupAddressesBase addresses, MELMENEX.jaltaLor.GeneralLogic.CommunicationObject communicationObject)
		{
			InitializeComponent();
			this.communicationObject = communicationObject;
			this.addresses = addresses;
		}

		protected UICommand UICommandHandler
		{
			get
			{
				if (uiCommandHandler == null)
					uiCommandHandler = new MELMENEX.jaltaLor.GeneralLogic.UICommand(menu_OnUICommand);
				return uiCommandHandler;
			}
		}

		/// <summary>
		/// Only Command.NewAddress is handled; any other command does nothing.
		/// </summary>
		private void menu_OnUICommand(Item item, UICommandEventArgs commandEventArgs)
		{
			switch (commandEventArgs.Command)
			{
				case Command.NewAddress:
				{
					Form dlg;
					// ETSAddress and Address items get the group address dialog; any other item is
					// cast to PPAddress, so it must be one.
					if (item is ETSAddress || item is Address)
						dlg = new AddChangeGroupAddressDlg(item, DlgAction.AddNew, false);
					else
						dlg = new AddChangeActionDlg(item as PPAddress, DlgAction.AddNew, ((PPAddress)item).Project.OuterDevice.AddressViewType);

					if (dlg.ShowDialog() == DialogResult.OK)
					{
						// For an ETSAddress the new addresses go to its parent, starting at its
						// own number; an Address adds them to itself.
						if (item is ETSAddress)
							(item.Parent as ETSAddress).AddMoreAddresses((dlg as AddChangeGroupAddressDlg).Count, (item as ETSAddress).Number,
								(dlg as AddChangeGroupAddressDlg).DefaultName, (dlg as AddChangeGroupAddressDlg).AcceptDefaultName);
						else if (item is Address)
							(item as Address).AddMoreAddresses((dlg as AddChangeGroupAddressDlg).Count, (dlg as AddChangeGroupAddressDlg).DefaultName,
								(dlg as AddChangeGroupAddressDlg).AcceptDefaultName,(item as Address).Number);
						else
						{
							// The dialog's Address replaces item, and its parent, a Room or a
							// PPFunction, creates the requested count of addresses.
							item = (dlg as AddChangeActionDlg).Address;
							if (item.Parent is Room)
								(item.Parent as Room).AddMoreAddresses((dlg as AddChangeActionDlg).Count, (item as PPAddress).Number,
									(dlg as AddChangeActionDlg).DefaultName, (dlg as AddChangeActionDlg).AcceptDefaultName,
									(dlg as AddChangeActionDlg).ObjectType, (item as PPAddress).Function);
							else if (item.Parent is PPFunction)
								(item.Parent as PPFunction).AddMoreAddresses((dlg as AddChangeActionDlg).Count, (item as PPAddress).Number,
									(dlg as AddChangeActionDlg).DefaultName, (dlg as AddChangeActionDlg).AcceptDefaultName,
									(dlg as AddChangeActionDlg).ObjectType, (item as PPAddress).Room);
						}
					}
					else
						commandEventArgs.Cancel = true;
					// The dialog is disposed on both outcomes, and the branch below is reloaded
					// even after a cancel.
					dlg.Dispose();

					TreeNode selNode = this.chooseAddresses.SelectedNode;
					// Under an Address item the whole tree below the root is cleared and rebuilt.
					if (((TreeNode)selNode.Tag).Tag is Address)
					{
						this.chooseAddresses.Nodes[0].Nodes.Clear();
						Initialize(this.chooseAddresses.Nodes[0]);
						this.chooseAddresses.Nodes[0].Expand();
					}
					else
					{
						TreeNode node;
						// In ETS projects a MainAndMiddle group reloads its parent; any other
						// level reloads itself.
						if (Project.IsETS)
						{
							if (((ETSAddress)((TreeNode)selNode.Tag).Tag).GroupLevel == ETSGroupLevel.MainAndMiddle)
								node = selNode.Parent;
							else
								node = selNode;
						}
						else
						{
							// Rooms, functions and root PPAddress nodes reload their own children;
							// a leaf reloads its parent so the new sibling shows up.
							if (((TreeNode)selNode.Tag).Tag is Room || ((TreeNode)selNode.Tag).Tag is PPFunction)
								node = selNode;
							else if (((TreeNode)selNode.Tag).Tag is PPAddress && ((PPAddress)((TreeNode)selNode.Tag).Tag).IsRoot)
								node = selNode;
							else
								node = selNode.Parent;
						}

						// Calling Initialize directly adds real children with non-null Tags, so
						// BeforeExpand does not load them a second time on Expand.
						node.Nodes.Clear();
						Initialize(node);
						node.Expand();
					}
					break;
				}
			}
		}

		private void ChooseAddress_Load(object sender, EventArgs e)
		{
			toConnectAddresses = new ArrayList();

			this.chooseAddresses.ImageList = this.addresses.ImageList;

			TreeNode node = new TreeNode();
			node.Tag = this.addresses.Nodes[0];
			// The root uses a fixed image index instead of the source node's.
			node.ImageIndex = 5;
			node.SelectedImageIndex = 5;
			// The placeholder makes the root expandable; node.Expand below fires BeforeExpand,
			// which fills the first level.
			node.Nodes.Add(new TreeNode());
			node.Text = ((TreeNode)node.Tag).Text;
			this.chooseAddresses.Nodes.Add(node);

			// The title comes from one of two resource keys, depending on whether the source is
			// InternalAddresses.
			if (this.addresses is InternalAddresses)
				this.Text = StringResources.LoadString("{6544E5C3-CACD-4aa3-9F93-E272014D4899}");
			else
				this.Text = StringResources.LoadString("{FBA2A70F-A68C-425b-B8BE-BED6F9044AD0}");

			node.Expand();
			// OK stays disabled until AfterSelect sees a selectable address.
			this.OKButton.Enabled = false;
		}

		private void CancelButton_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// The designer gives this button DialogResult.OK, so the dialog closes after this handler.
		/// SelNodes is a Hashtable, so the result order is not defined, and nodes without an
		/// AddressBase item are skipped.
		/// </summary>
		private void OKButton_Click(object sender, EventArgs e)
		{
			foreach (MWTreeNodeWrapper wrapper in this.chooseAddresses.SelNodes.Values)
			{
				if (((TreeNode)wrapper.Node.Tag).Tag is AddressBase)
				{
					AddressBase addr = (AddressBase)((TreeNode)wrapper.Node.Tag).Tag;
					if (addr is PPAddress)
					{
						Address address = new Address(addr as PPAddress);
						this.toConnectAddresses.Add(address);
					}
					else if (addr is ETSAddress)
					{
						Address address = new Address(addr as ETSAddress);
						this.toConnectAddresses.Add(address);
					}
					else
						this.toConnectAddresses.Add(addr);
				}
			}
		}

		public Address[] ToConnectedAddresses
		{
			get
			{
				return (Address[])this.toConnectAddresses.ToArray(typeof(Address));
			}
		}

		/// <summary>
		/// Has the source load the children of parent's source node, then mirrors each child that
		/// CanDrop accepts as a reference.
		/// </summary>
		private void Initialize(TreeNode parent)
		{
			this.addresses.LoadAddressesFromParent((TreeNode)parent.Tag);

			foreach (TreeNode node in ((TreeNode)parent.Tag).Nodes)
			{
				// Only MainAndMiddle ETS groups, PPAddress and Address entries are tested; other
				// nodes such as rooms, functions and upper ETS levels are always kept, so the user
				// can still browse through them.
				if (node.Tag is ETSAddress && ((ETSAddress)node.Tag).GroupLevel == ETSGroupLevel.MainAndMiddle)
				{
					Address address = new Address(node.Tag as ETSAddress);
					if (!this.communicationObject.CanDrop(address, MELMENEX.jaltaLor.PDBEnums.DropAction.Reference)) continue;
				}
				else if (node.Tag is PPAddress)
				{
					Address address = new Address(node.Tag as PPAddress);
					if (!this.communicationObject.CanDrop(address, MELMENEX.jaltaLor.PDBEnums.DropAction.Reference)) continue;
				}
				else if (node.Tag is Address)
				{
					if (!this.communicationObject.CanDrop(node.Tag as Address, MELMENEX.jaltaLor.PDBEnums.DropAction.Reference)) continue;
				}

				// The new node's Tag points at the source node, keeping the two-level Tag chain
				// that the other handlers read.
				TreeNode childNode = new TreeNode();
				childNode.Tag = node;
				childNode.Text = ((TreeNode)childNode.Tag).Text;
				childNode.ImageIndex = node.ImageIndex;
				childNode.SelectedImageIndex = node.SelectedImageIndex;

				if (node.Tag is AddressBase && ((AddressBase)node.Tag).HasChildren)
					childNode.Nodes.Add(new TreeNode());
				else if (node.Tag is Room && ((Room)node.Tag).HasChildren)
					childNode.Nodes.Add(new TreeNode());
				else if (node.Tag is PPFunction && ((PPFunction)node.Tag).HasChildren)
					childNode.Nodes.Add(new TreeNode());

				parent.Nodes.Add(childNode);
			}
		}

		/// <summary>
		/// Takes the source node; the item's own menu is reused with its commands routed to this
		/// dialog, and Delete, cut, Undelete, Export and ChooseActions are hidden.
		/// </summary>
		private ContextMenu GetContextMenu(TreeNode node)
		{
			ContextMenu menu = ((Item)node.Tag).GetContextMenu();
			if (menu != null)
			{
				foreach (MenuItemCommand menuItem in menu.MenuItems)
				{
					menuItem.OnUICommand += this.UICommandHandler;

					if (menuItem.Command == Command.Delete || menuItem.Command == Command.Edit_CutWithItems ||
						menuItem.Command == Command.Undelete || menuItem.Command == Command.Export || menuItem.Command == Command.ChooseActions)
						menuItem.Visible = false;
				}
			}
			return menu;
		}

		private void DrawNodeEx(object sender, DrawTreeNodeEventArgs e)
		{
			if (e.Node == null || e.Node.Tag == null) return;

			// The tooltip always holds the full text, even when the drawn text is shortened.
			e.Node.ToolTipText = ((Item)((TreeNode)e.Node.Tag).Tag).ToString();

			string nodeText;

			nodeText = ((Item)((TreeNode)e.Node.Tag).Tag).ToString();

			// A node whose bounds start at x 0 stores its full text and is not drawn below.
			if (e.Node.Bounds.X == 0)
				e.Node.Text = nodeText;

			// Space left for text, e.g. client width 262 and node X 40 gives 222 pixels.
			int wide = this.chooseAddresses.ClientSize.Width - e.Node.Bounds.X;

			if (System.Windows.Forms.TextRenderer.MeasureText(nodeText, this.chooseAddresses.Font).Width > wide)
			{
				// ModifyString makes MeasureText write the shortened text into nodeText itself. The
				// string keeps its length and the visible part ends at the first '\0', which is
				// cut off below; an index of 0 leaves the string unchanged.
				System.Windows.Forms.TextRenderer.MeasureText(nodeText, this.chooseAddresses.Font, new Size(wide, 0), System.Windows.Forms.TextFormatFlags.ModifyString | System.Windows.Forms.TextFormatFlags.EndEllipsis);

				int index = nodeText.IndexOf("\0");
				if (index > 0)
					nodeText = nodeText.Substring(0, index);
			}
			// Text is assigned only when it differs, so an unchanged node is not updated.
			if (!e.Node.Text.Equals(nodeText)) e.Node.Text = nodeText;

			if (e.Node.Bounds.X > 0)
			{
				// A node whose BackColor equals SystemColors.Highlight is drawn as selected, on a
				// RoyalBlue fill.
				if (e.Node.BackColor == SystemColors.Highlight)
				{
					e.Graphics.FillRectangle(Brushes.RoyalBlue, e.Bounds);
					System.Windows.Forms.TextRenderer.DrawText(e.Graphics, nodeText, this.chooseAddresses.Font, e.Node.Bounds, SystemColors.HighlightText, System.Windows.Forms.TextFormatFlags.NoPadding);
				}
				else
					System.Windows.Forms.TextRenderer.DrawText(e.Graphics, nodeText, this.chooseAddresses.Font, e.Node.Bounds, SystemColors.ControlText, System.Windows.Forms.TextFormatFlags.NoPadding);
			}
		}

		private void chooseAddresses_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			// A lone child with a null Tag is the placeholder; real children always carry their
			// source node.
			if (e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Tag == null)
			{
				e.Node.Nodes.RemoveAt(0);
				// Only AddressBase, Room and PPFunction items reload; for any other item the
				// placeholder is removed and the node stays empty.
				if (((TreeNode)e.Node.Tag).Tag is Item)
				{
					Item item = ((TreeNode)e.Node.Tag).Tag as Item;
					if (item is AddressBase || item is Room || item is PPFunction)
						Initialize(e.Node);
				}
			}
		}

		private void chooseAddresses_AfterSelect(object sender, TreeViewEventArgs e)
		{
			Item item = ((TreeNode)e.Node.Tag).Tag as Item;
			// Root nodes never enable OK; among the rest, only MainAndMiddle ETS groups, PPAddress
			// and Address entries do.
			if (item is AddressBase && !((AddressBase)item).IsRoot)
			{
				if ((item is ETSAddress && ((ETSAddress)item).GroupLevel == ETSGroupLevel.MainAndMiddle) ||
					item is PPAddress || item is Address)
					this.OKButton.Enabled = true;
				else
					this.OKButton.Enabled = false;
			}
			else
				this.OKButton.Enabled = false;
		}

		private void chooseAddresses_MouseClick(object sender, MouseEventArgs e)
		{
			// A click outside any node leaves the current context menu unchanged.
			TreeNode node = this.chooseAddresses.GetNodeAt(e.X, e.Y);
			if (node != null)
			{
				System.Windows.Forms.MouseButtons eButton = e.Button;
				// A right click makes the clicked node the only selection and shows its menu; any
				// other button removes the form's context menu.
				if (eButton == System.Windows.Forms.MouseButtons.Right)
				{
					this.chooseAddresses.ClearSelNodes(node);
					this.chooseAddresses.SelectNode(node, true);
					this.ContextMenu = GetContextMenu((TreeNode)node.Tag);
				}
				else
					this.ContextMenu = null;
			}
		}

		private void chooseAddresses_DrawNode(object sender, DrawTreeNodeEventArgs e)
		{
			DrawNodeEx(sender, e);
		}

		#region Standard-Codes
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Vom Windows Form Designer generierter Code

		/// <summary>
		/// OwnerDrawText routes node text drawing to DrawNodeEx, and the DialogResult values on
		/// both buttons make ShowDialog return after their Click handlers.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseAddress));
			this.groupBox = new System.Windows.Forms.GroupBox();
			this.chooseAddresses = new MWTreeView();
			this.OKButton = new System.Windows.Forms.Button();
			this.CancelButton = new System.Windows.Forms.Button();
			this.groupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox
			// 
			this.groupBox.Controls.Add(this.chooseAddresses);
			this.groupBox.Location = new System.Drawing.Point(12, 12);
			this.groupBox.Name = "groupBox";
			this.groupBox.Size = new System.Drawing.Size(268, 197);
			this.groupBox.TabIndex = 0;
			this.groupBox.TabStop = false;
			// 
			// chooseAddresses
			// 
			this.chooseAddresses.BackColor = System.Drawing.SystemColors.Control;
			this.chooseAddresses.CheckedNodes = ((System.Collections.Hashtable)(resources.GetObject("chooseAddresses.CheckedNodes")));
			this.chooseAddresses.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chooseAddresses.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
			this.chooseAddresses.Location = new System.Drawing.Point(3, 16);
			this.chooseAddresses.Name = "chooseAddresses";
			this.chooseAddresses.SelNodes = ((System.Collections.Hashtable)(resources.GetObject("chooseAddresses.SelNodes")));
			this.chooseAddresses.ShowNodeToolTips = true;
			this.chooseAddresses.Size = new System.Drawing.Size(262, 178);
			this.chooseAddresses.TabIndex = 0;
			this.chooseAddresses.MouseClick += new System.Windows.Forms.MouseEventHandler(this.chooseAddresses_MouseClick);
			this.chooseAddresses.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.chooseAddresses_AfterSelect);
			this.chooseAddresses.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.chooseAddresses_DrawNode);
			this.chooseAddresses.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.chooseAddresses_BeforeExpand);
			// 
			// OKButton
			// 
			this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKButton.Location = new System.Drawing.Point(205, 235);
			this.OKButton.Name = "OKButton";
			this.OKButton.Size = new System.Drawing.Size(75, 23);
			this.OKButton.TabIndex = 1;
			this.OKButton.Text = "OK";
			this.OKButton.UseVisualStyleBackColor = true;
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			// 
			// CancelButton
			// 
			this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelButton.Location = new System.Drawing.Point(12, 235);
			this.CancelButton.Name = "CancelButton";
			this.CancelButton.Size = new System.Drawing.Size(75, 23);
			this.CancelButton.TabIndex = 2;
			this.CancelButton.Text = "Cancel";
			this.CancelButton.UseVisualStyleBackColor = true;
			this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
			// 
			// ChooseAddress
			// 
			this.AcceptButton = this.OKButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Controls.Add(this.CancelButton);
			this.Controls.Add(this.OKButton);
			this.Controls.Add(this.groupBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChooseAddress";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ChooseAddress";
			this.Load += new System.EventHandler(this.ChooseAddress_Load);
			this.groupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
	}
}
