/*
 * Shows external group addresses as a lazily loaded tree: in ETS projects a main/middle/sub group
 * hierarchy, otherwise rooms and functions that hold push-button addresses, arranged by the
 * device's AddressViewType. Initialize sets up the images and the root, and every expandable node
 * gets a dummy child with a null Tag so it shows an expand mark. On expansion,
 * LoadAddressesFromParent swaps that dummy for real children through LoadExternalGroupAddresses.
 * Context-menu commands and drag-and-drop both end in menu_OnUICommand, which opens the add or
 * change dialogs and sets Cancel when the user declines. FindTreeNode walks only the branches that
 * can hold an item, expanding them on the way so their children get loaded.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using MELMENEX.jaltaLor.GeneralLogic;
using MELMENEX.jaltaLor.PDBEnums;


namespace MELMENEX.jaltaLor.UIControls
{
	/// <summary>
	/// Uses inherited members that are not declared here, such as rootNode, timer, CreateNode,
	/// CreateDummyNode, IsSearchMode and FireOnUICommand.
	/// </summary>
	public class ExternalAddresses : GroupAddressesBase
	{
		/// <summary>
		/// The order of the Add calls in Initialize fixes each bitmap's index in this list.
		/// </summary>
		private System.Windows.Forms.ImageList imageList;
		/// <summary>
		/// Disposed in Dispose only when it is non-null.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Only applies the designer layout; no addresses load until Initialize is called.
		/// </summary>
		public ExternalAddresses() : base()
		{
			InitializeComponent();
		}

		#region Main Initialization
        /// <summary>
        /// Initializes ...
        /// </summary>
        public override void Initialize()
		{
			// The base runs first, then the images are set, and only then is the tree filled.
			base.Initialize();
			Assembly appAssembly = Assembly.GetAssembly(typeof(AddressBase));
			imageList = new System.Windows.Forms.ImageList();
			// The Color argument is the mask colour, so magenta pixels in each bitmap are drawn
			// transparent.
			imageList.Images.Add(System.Drawing.Image.FromStream(appAssembly.GetManifestResourceStream("MELMENEX.jaltaLor.GeneralLogic.bmp.Favourites.bmp")), Color.Magenta);
			imageList.Images.Add(System.Drawing.Image.FromStream(appAssembly.GetManifestResourceStream("MELMENEX.jaltaLor.GeneralLogic.bmp.Address.bmp")), Color.Magenta);
			imageList.Images.Add(System.Drawing.Image.FromStream(appAssembly.GetManifestResourceStream("MELMENEX.jaltaLor.GeneralLogic.bmp.MainGroup.bmp")), Color.Magenta);
			imageList.Images.Add(System.Drawing.Image.FromStream(appAssembly.GetManifestResourceStream("MELMENEX.jaltaLor.GeneralLogic.bmp.MiddleGroup.bmp")), Color.Magenta);
			imageList.Images.Add(System.Drawing.Image.FromStream(appAssembly.GetManifestResourceStream("MELMENEX.jaltaLor.GeneralLogic.bmp.SubGroup.bmp")), Color.Magenta);
			imageList.Images.Add(System.Drawing.Image.FromStream(appAssembly.GetManifestResourceStream("MELMENEX.jaltaLor.GeneralLogic.bmp.ExternalAddressRoot.bmp")), Color.Magenta);
			imageList.Images.Add(System.Drawing.Image.FromStream(appAssembly.GetManifestResourceStream("MELMENEX.jaltaLor.GeneralLogic.bmp.Room.bmp")), Color.Magenta);
			imageList.Images.Add(System.Drawing.Image.FromStream(appAssembly.GetManifestResourceStream("MELMENEX.jaltaLor.GeneralLogic.bmp.Function.bmp")), Color.Magenta);
			// Assigned before LoadAddresses so the list is in place when the first nodes are
			// created.
			ImageList = imageList;
			// Reading RootNode creates the root on first use; its tag is a root address, so
			// LoadAddresses takes the top-level branch.
			LoadAddresses(RootNode);
		}
		#endregion

		#region Override for MenuItemHandling
		/// <summary>
		/// Commands not handled below do nothing and leave Cancel untouched. Setting Cancel to true
		/// tells the caller that the command did not go through.
		/// </summary>
		protected override void menu_OnUICommand(Item item, UICommandEventArgs commandEventArgs)
		{
			Form addChangeGroupAddressDlg;
			switch (commandEventArgs.Command)
			{
				case Command.UpdateAfterSort:
					UpdateAfterSort(item);
					break;
				case Command.SearchEnabled:
					IsSearchMode = commandEventArgs.Checked;
					FireOnUICommand(item, commandEventArgs);
					break;
				// Any item that is not an ETSAddress is cast to PPAddress, so another type throws
				// InvalidCastException.
				case Command.Add:
					if(item is ETSAddress)
					{
						addChangeGroupAddressDlg = new AddChangeGroupAddressDlg((ETSAddress)item, DlgAction.AddNew, false);
					}
					else
					{
						addChangeGroupAddressDlg = new AddChangeActionDlg((PPAddress)item, DlgAction.AddNew, Project.OuterDevice.AddressViewType);
					}
					// On OK, the parent of the edited address adds further addresses, using the
					// dialog's Count and default-name settings and the address's own Number as the
					// starting point.
					if (addChangeGroupAddressDlg.ShowDialog() == DialogResult.OK)
					{
						if(item is ETSAddress)
						{
							// Weitere Gruppenadressen hinzufügen
							((ETSAddress)item.Parent).AddMoreAddresses(((AddChangeGroupAddressDlg)addChangeGroupAddressDlg).Count, ((ETSAddress)item).Number, ((AddChangeGroupAddressDlg)addChangeGroupAddressDlg).DefaultName, ((AddChangeGroupAddressDlg)addChangeGroupAddressDlg).AcceptDefaultName);						
						}
						else
						{
							// Weitere Aktionen hinzufügen
							item = ((AddChangeActionDlg)addChangeGroupAddressDlg).Address;
							// For actions, item is first replaced by the dialog's Address. The
							// parent is a Room or a PPFunction depending on the view, and the
							// other dimension (Function or Room) is passed on so the added actions
							// share it. With any other parent, nothing more is added.
							if(item.Parent is Room)
							{
								((Room)item.Parent).AddMoreAddresses(((AddChangeActionDlg)addChangeGroupAddressDlg).Count, ((PPAddress)item).Number, ((AddChangeActionDlg)addChangeGroupAddressDlg).DefaultName, ((AddChangeActionDlg)addChangeGroupAddressDlg).AcceptDefaultName, ((AddChangeActionDlg)addChangeGroupAddressDlg).ObjectType, ((PPAddress)item).Function);
							}
							else if(item.Parent is PPFunction)
							{
								((PPFunction)item.Parent).AddMoreAddresses(((AddChangeActionDlg)addChangeGroupAddressDlg).Count, ((PPAddress)item).Number, ((AddChangeActionDlg)addChangeGroupAddressDlg).DefaultName, ((AddChangeActionDlg)addChangeGroupAddressDlg).AcceptDefaultName, ((AddChangeActionDlg)addChangeGroupAddressDlg).ObjectType, ((PPAddress)item).Room);
							}
						}
					}
					else
					{
						// A declined Add is reported as cancelled, so callers such as the drop
						// handlers can tell that no address was accepted.
						commandEventArgs.Cancel = true;
					}
					break;
				// The dialog edits the item in place; the only result reported back is Cancel when
				// the user does not confirm.
				case Command.Modify:
					if(item is ETSAddress)
					{
						addChangeGroupAddressDlg = new AddChangeGroupAddressDlg((ETSAddress)item, DlgAction.Change, false);
					}
					else
					{
						addChangeGroupAddressDlg = new AddChangeActionDlg((PPAddress)item, DlgAction.Change, Project.OuterDevice.AddressViewType);
					}					
					if (addChangeGroupAddressDlg.ShowDialog() != DialogResult.OK)
					{
						commandEventArgs.Cancel = true;
					}
					break;
				case Command.Remove:
					// PreDelete's result becomes Cancel, so a true return blocks the removal.
					commandEventArgs.Cancel = PreDelete(item);
					break;
				case Command.Favourites:
					// Forwarded unchanged so the favourites handling elsewhere can act on the
					// item.
					FireOnUICommand(item, commandEventArgs);
					break;
			}
		}
		#endregion
		#region Class Relevant Methods
		/// <summary>
		/// The root branch builds the top level: a single dummy for ETS, or room or function nodes
		/// for push-button projects. Any other node is filled from its own item.
		/// </summary>
		protected override void LoadAddresses(TreeNode parent)
		{
			if(parent.Tag is AddressBase && ((AddressBase)parent.Tag).IsRoot)
			{
				if(MELMENEX.jaltaLor.GeneralLogic.Project.IsETS)
				{
					LoadETSAddresses();
				}
				else
				{
					LoadPPAddresses(Project.OuterDevice.AddressViewType);
				}
				// In ETS mode the root holds only its dummy here; its real children come from
				// LoadAddressesFromParent when it expands.
				RootNode.Expand();
			}
			else
			{
				LoadExternalGroupAddresses(parent);
			}
		}

		/// <summary>
		/// Builds the root once, from an empty ETSAddress or PPAddress chosen by Project.IsETS with
		/// Project set, and adds it to the top-level nodes. Later reads return the cached node, so
		/// the root type stays as first decided.
		/// </summary>
		protected override TreeNode RootNode
		{
			get
			{
				if (rootNode == null)
				{
					AddressBase rootObject;
					if(MELMENEX.jaltaLor.GeneralLogic.Project.IsETS)
					{
						rootObject = new ETSAddress();
						rootObject.Project = Project;
					}
					else
					{
						rootObject = new PPAddress();
						rootObject.Project = Project;
					}
					this.rootNode = CreateNode(rootObject);
					this.Nodes.Add(rootNode);
				}
				return rootNode;
			}
		}

        /// <summary>
        /// Returns the node whose tag matches item, or null. oldNumber is the number an address had
        /// before a change, and it is used when matching a plain Address.
        /// LoadExternalGroupAddresses passes -1 for it. Dummy nodes, whose Tag is null, never
        /// match.
        /// </summary>
        protected override TreeNode FindTreeNode(TreeNode from, Item item, int oldNumber)
		{
			// Falls die Rückgabe 'null' ergibt, gibt's Ärger!											
			// das heisst: der Knoten existiert noch nicht
			if (from.Tag == null)
			{
				return null;
			}

			// Two ETS addresses match only as the same object. A node on the same group level but
			// not the same object cannot contain the item, so the search only goes down from
			// ancestors of the item.
			if (from.Tag is ETSAddress && item is ETSAddress)
			{
				if (from.Tag as Item == item)
				{
					return from;
				}

				if (((ETSAddress)from.Tag).GroupLevel == ((ETSAddress)item).GroupLevel)
				{
					return null;
				}

				if (!IsParentChildRelation((Item)from.Tag, item))
				{
					return null;
				}
			}
			else if ((from.Tag is ETSAddress) && (item is Address))
			{
				// A sub group is a leaf and matches on its full number. A main or middle group is
				// searched only when its Number equals the main or middle part of oldNumber, as
				// split by Address.GetMainGroup or GetMiddleGroup.
				if (((ETSAddress)from.Tag).GroupLevel == ETSGroupLevel.Sub)
				{
					if (Address.GetNumber((ETSAddress)from.Tag) == oldNumber)
					{
						return from;
					}
					return null;
				}
				else if (((ETSAddress)from.Tag).GroupLevel == ETSGroupLevel.Main && ((ETSAddress)from.Tag).Number != Address.GetMainGroup((ushort)oldNumber))
				{
					// diese Hauptgruppe passt nicht für die oldNumber
					return null;
				}
				else if (((ETSAddress)from.Tag).GroupLevel == ETSGroupLevel.Middle && ((ETSAddress)from.Tag).Number != Address.GetMiddleGroup((ushort)oldNumber))
				{
					// diese Mittelgruppe passt nicht für die oldNumber
					return null;
				}
			}
			else if (from.Tag is PPAddress && item is PPAddress)
			{
				// Push-button addresses match by Number rather than by identity, and nodes below a
				// PPAddress are not searched.
				if (((PPAddress)from.Tag).Number == ((PPAddress)item).Number)
				{
					return from;
				}
				return null;
			}
			else if (from.Tag is PPAddress && item is Address)
			{
				// Without a match by oldNumber, control falls through to the expansion and the
				// child search below.
				if (((PPAddress)from.Tag).Number == oldNumber)
				{
					return from;
				}
			}
			else if(from.Tag is Room && item is Room)
			{
				// In RoomOnly a name match is enough. In the combined views the same room name can
				// appear under several functions, so the parent must match as well. Any other view
				// returns null.
				Address.ViewType type = Project.OuterDevice.AddressViewType;
				switch(type)
				{
					case Address.ViewType.RoomOnly:
						if(((Item)from.Tag).Name == item.Name) return from;
						break;
					case Address.ViewType.RoomFunction:
					case Address.ViewType.FunctionRoom:
						if(((Item)from.Tag).Name.Equals(item.Name) && ((Item)from.Tag).Parent == item.Parent) return from;
						break;
				}
				return null;
			}
			else if(from.Tag is PPFunction && item is PPFunction)
			{
				// Same rule as for rooms, with FunctionOnly as the name-only view.
				Address.ViewType type = Project.OuterDevice.AddressViewType;
				switch(type)
				{
					case Address.ViewType.FunctionOnly:
						if(((Item)from.Tag).Name.Equals(item.Name)) return from;
						break;
					case Address.ViewType.RoomFunction:
					case Address.ViewType.FunctionRoom:
						if(((Item)from.Tag).Name.Equals(item.Name) && ((Item)from.Tag).Parent == item.Parent) return from;
						break;
				}
				return null;
			}
			else
			{
				// All remaining pairs are searched only when from's item is the item itself or one
				// of its ancestors.
				if (!IsParentChildRelation((Item)from.Tag, item))
				{
					return null;
				}
			}

			// Expanding first loads the lazy children, so a search fills every branch along its
			// path.
			if (!from.IsExpanded)
			{
				from.Expand();
			}
			// Depth-first, and the first match found is returned.
			foreach (TreeNode node in from.Nodes)
			{
				TreeNode nodeResult = FindTreeNode(node, item, oldNumber);
				if (nodeResult != null)
				{
					return nodeResult;
				}
			}

			return null;
		}

		/// <summary>
		/// Takes the menu from the node's item, hooks this control's handler to each entry and
		/// adjusts the enabled and checked state for this node. Every entry must be a
		/// MenuItemCommand, or the foreach cast throws.
		/// </summary>
		protected override ContextMenu GetContextMenuForNode(TreeNode node)
		{
			if (node == null)
			{
				return null;
			}
			if (node.Tag != null)
			{
				ContextMenu cm = ((Item)node.Tag).GetContextMenu();
				if (cm != null)
				{
					foreach (MenuItemCommand item in cm.MenuItems)
					{
						item.OnUICommand += this.UICommandHandler;
						// Delete stays enabled only for addresses that are still new.
						if (item.Command == Command.Delete && !((Item)node.Tag).IsNew)
						{
							item.Enabled = false;
						}
						// Sorting is disabled when the node has no children.
						if (item.Command == Command.UpdateAfterSort && node.Nodes.Count == 0)
						{
							item.Enabled = false;
						}
						if (item.Command == Command.SearchEnabled)
						{
							if (IsSearchMode)
							{
								item.Checked = true;
							}
							else
							{
								item.Checked = false;
							}
						}
						if (item.Command == Command.Favourites)
						{
							// Favourites is disabled only when the address is already a favourite
							// and favourites are activated.
							if (((AddressBase)node.Tag).IsFavourite && IsFavouritesActivated)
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
				return cm;
			}
			return null;
		}
		protected override void GroupAddresses_DragOver(object sender, DragEventArgs e)
		{
			// The effect starts as None and becomes Link only in the cases listed below, which the
			// drop handler then relies on.
			e.Effect = DragDropEffects.None;
			Point screenPoint = new Point(e.X, e.Y);
			Point clientPoint = PointToClient(screenPoint);
			TreeNode dropNode = GetNodeAt(clientPoint);
			if (dropNode == null)
			{
				return;
			}
			// Hovering over a collapsed node arms a 1500 ms timer handled by time_Tick, while an
			// expanded node disables it. The timer is created once and then reused.
			if (dropNode.IsExpanded)
			{
				if (timer != null)
				{
					timer.Enabled = false;
				}
			}
			else
			{
				if (timer == null)
				{
					timer = new System.Windows.Forms.Timer();
					timer.Interval = 1500;
					timer.Tick += new EventHandler(time_Tick);
				}
				timer.Enabled = true;
			}
			// Wird momentan ein ListBoxItem gedragged?
			if (e.Data.GetData(typeof(String)) != null)
			{
				// A string payload names the kind of group being dragged: "maingroup",
				// "middlegroup" or "subgroup".
				if((e.AllowedEffect & DragDropEffects.Link) == DragDropEffects.Link)
				{
					if(e.Data.GetDataPresent(typeof(String)))
					{
						if(e.Data.GetData(typeof(String)).Equals("maingroup"))
						{
							// gewählte Mainknoten dürfen nicht als Mainknoten an Hauptgruppenknoten gedropt werden (machen keinen Sinn)
							if(dropNode != null && dropNode.Tag is ETSAddress && ((AddressBase)dropNode.Tag).IsRoot)
							{
								// No return follows here, so the main-level check below can also
								// set Link for a root whose GroupLevel is Main.
								e.Effect = DragDropEffects.Link;
							}
							if(dropNode != null && dropNode.Tag is ETSAddress && ((ETSAddress)dropNode.Tag).GroupLevel == ETSGroupLevel.Main)
							{
								e.Effect = DragDropEffects.Link;
								return;
							}
						}
						else if(e.Data.GetData(typeof(String)).Equals("middlegroup"))
						{
							// gewählte Mittelknoten dürfen nicht als Mittelknoten an Mittelgruppenknoten gedropt Werden (machen aus dem gleichen Grund wie oben keinen Sinn) ---> werden über das Datenmodell über die Mittelgruppen-Hauptgruppen-Kombination abgehandelt
							if(dropNode != null && dropNode.Tag is ETSAddress && ((ETSAddress)dropNode.Tag).GroupLevel == ETSGroupLevel.Main && !((AddressBase)dropNode.Tag).IsRoot)
							{
								// A middle group is accepted on a non-root main group, where it
								// becomes a child, or on a middle group, where it becomes a
								// sibling.
								e.Effect = DragDropEffects.Link;
							}
							if(dropNode != null && dropNode.Tag is ETSAddress && ((ETSAddress)dropNode.Tag).GroupLevel == ETSGroupLevel.Middle)
							{
								e.Effect = DragDropEffects.Link;
								return;
							}
						}
						else if(e.Data.GetData(typeof(String)).Equals("subgroup"))
						{
							// gewählte Subknoten können nur als neuer Subknoten an andere Knoten gedropt werden, wenn diese eine der folgenden Anforderungen erfüllen:
							// IM MODE: Haupt/Mittel/Sub --> der Zielknoten ist nicht RootKnoten und besitzt den Levelstatus von 1
							if(dropNode != null && dropNode.Tag is ETSAddress && MELMENEX.jaltaLor.GeneralLogic.Project.AddressLevel == Address.Level.ThreeLevel && ((ETSAddress)dropNode.Tag).GroupLevel == ETSGroupLevel.Middle && !((AddressBase)dropNode.Tag).IsRoot)
							{
								// The level that can take a new sub group depends on AddressLevel:
								// middle groups in three-level mode and main groups in two-level
								// mode.
								e.Effect = DragDropEffects.Link;
								return;
							}
							// IM MODE: Haupt/Sub --> der Zielknoten ist nicht RootKnoten und besitzt den Levelstatus von 0
							else if(dropNode != null && dropNode.Tag is ETSAddress && MELMENEX.jaltaLor.GeneralLogic.Project.AddressLevel == Address.Level.TwoLevel && ((ETSAddress)dropNode.Tag).GroupLevel == ETSGroupLevel.Main && !((AddressBase)dropNode.Tag).IsRoot)
							{
								e.Effect = DragDropEffects.Link;
								return;
							}
							// egal welcher Mode ausgewählt ist: der Zielknoten ist nicht RootKnoten, besitzt den Status von 2 (SubGroupLevel)
							else if(dropNode != null && dropNode.Tag is ETSAddress && ((ETSAddress)dropNode.Tag).GroupLevel == ETSGroupLevel.Sub && !((AddressBase)dropNode.Tag).IsRoot)
							{
								// A sub group is always accepted on another sub group, where it
								// becomes a sibling, and on push-button rooms, functions and
								// addresses.
								e.Effect = DragDropEffects.Link;
								return;
							}
							else if(dropNode != null && (dropNode.Tag is Room || dropNode.Tag is PPFunction || dropNode.Tag is PPAddress))
							{
								e.Effect = DragDropEffects.Link;
								return;
							}
						}
					}
				}
			}
				// Werden momentan Kommunikationsobjekte gedragged?
			else if (e.Data.GetData(typeof(CommunicationObject[])) != null && dropNode.Tag is AddressBase && !((AddressBase)dropNode.Tag).IsRoot)
			{			
				// Communication objects are accepted only on a non-root AddressBase.
				if((e.AllowedEffect & DragDropEffects.Link) == DragDropEffects.Link)
				{
					if(e.Data.GetDataPresent(typeof(CommunicationObject[])))
					{
						CommunicationObject[] droppedObject = (CommunicationObject[])e.Data.GetData(typeof(CommunicationObject[]));
						AddressBase addr = dropNode.Tag as AddressBase;
						if (dropNode.Tag != null && droppedObject != null)
						{
							// several objects can be droped
							if (droppedObject.Length == 1 && addr.CanDrop(droppedObject.GetValue(0), DropAction.Copy) || droppedObject.Length > 1)
							{
								e.Effect = DragDropEffects.Link;
							}
							return;
						}
						else
						{
							e.Effect = DragDropEffects.None;
							return;
						}
					}
				}
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}
		protected override void GroupAddresses_DragDrop(object sender, DragEventArgs e)
		{
			// The hover-expand timer is stopped first so it cannot fire after the drop.
			if (timer != null)
			{
				timer.Enabled = false;
			}
			TreeNode dropNode = null;
			Point screenPoint = new Point(e.X, e.Y);
			Point clientPoint = PointToClient(screenPoint);
			dropNode = GetNodeAt(clientPoint);
			if (dropNode != null)
			{
				// ETS: eine bestimmte Gruppenadresse (Haupt-, Mittelgruppenadresse)
				if(e.Effect == DragDropEffects.Link && e.Data.GetDataPresent(typeof(String)))
				{
					if(dropNode.Tag is ETSAddress)
					{
						ETSAddress newAddress = null;
						// Dropped on the root, the new main group goes under the root; dropped on
						// a main group, it becomes a sibling under that group's parent.
						if(e.Data.GetData(typeof(String)).Equals("maingroup") && dropNode.Tag is ETSAddress && ((ETSAddress)dropNode.Tag).GroupLevel == ETSGroupLevel.Main)
						{
							if(((AddressBase)dropNode.Tag).IsRoot)
							{
								newAddress = ((ETSAddress)dropNode.Tag).CreateNewChildAddress(0, "", false);
							}
							else
							{
								newAddress = ((ETSAddress)dropNode.Parent.Tag).CreateNewChildAddress(0, "", false);
							}
						}
						else if(e.Data.GetData(typeof(String)).Equals("middlegroup") && dropNode.Tag is ETSAddress && !((AddressBase)dropNode.Tag).IsRoot)
						{
							// Dropped on a middle group, the new address becomes a sibling; on any
							// other accepted node it becomes a child.
							if(((ETSAddress)dropNode.Tag).GroupLevel == ETSGroupLevel.Middle)
							{
								newAddress = ((ETSAddress)((Item)dropNode.Tag).Parent).CreateNewChildAddress(0, "", false);
							}
							else
							{
								newAddress = ((ETSAddress)dropNode.Tag).CreateNewChildAddress(0, "", false);
							}							
						}
						else if(e.Data.GetData(typeof(String)).Equals("subgroup") && dropNode.Tag is ETSAddress && !((AddressBase)dropNode.Tag).IsRoot)
						{
							if(((ETSAddress)dropNode.Tag).GroupLevel == ETSGroupLevel.Sub)
							{
								newAddress = ((ETSAddress)((Item)dropNode.Tag).Parent).CreateNewChildAddress(0, "", false);
							}
							else
							{
								newAddress = ((ETSAddress)dropNode.Tag).CreateNewChildAddress(0, "", false);
							}							
						}
						// newAddress stays null when no case matched, and the drop then does
						// nothing.
						if(newAddress != null)						
						{
							UICommandEventArgs e1 = new UICommandEventArgs(Command.Add);
							// Routing the drop through Add opens the same dialog as the menu does;
							// the Cancel flag on e1 is not read afterwards.
							this.menu_OnUICommand(newAddress , e1);
							return;
						}
					}
					else
					{
						if(e.Data.GetData(typeof(String)).Equals("subgroup"))
						{
							if(dropNode.Tag is Room || dropNode.Tag is PPFunction)
							{
								ushort Number = 0;
								// Fills Number by ref, starting from 0; the template is then
								// placed under the room or function that was dropped on.
								PPAddress.GetNextFreeGroupAddress(Project, 0, ref Number);
								PPAddress newAddress = PPAddress.CreateTemplateAddress(Project, dropNode.Tag as Item, Number);
								UICommandEventArgs e1 = new UICommandEventArgs(Command.Add);
								this.menu_OnUICommand(newAddress , e1);
								return;
							}
						}
						
						if(e.Data.GetData(typeof(String)).Equals("subgroup") && dropNode.Tag is PPAddress)
						{
							ushort nr = 0;
							PPAddress.GetNextFreeGroupAddress(Project, 0, ref nr);
							Item Parent;
							// A non-root address lends its parent to the template. For the root, a
							// default parent is taken from the first function or room according to
							// the view.
							if(!((AddressBase)dropNode.Tag).IsRoot)
							{
								Parent = ((Item)dropNode.Tag).Parent;
							}
							else
							{
								switch(Project.OuterDevice.AddressViewType)
								{
									case Address.ViewType.FunctionOnly:
										Parent = (Item)Project.Functions[0];
										break;
									case Address.ViewType.RoomFunction:
										Parent = (Item)Project.Functions[0];
										// Parent refers to the project's own first function or
										// room, so this assignment changes that object's Parent.
										// Views not listed throw ArgumentException.
										Parent.Parent = (Item)Project.Rooms[0];
										break;
									case Address.ViewType.FunctionRoom:
										Parent = (Item)Project.Rooms[0];
										Parent.Parent = (Item)Project.Functions[0];
										break;
									case Address.ViewType.SearchList:
									case Address.ViewType.RoomOnly:
										Parent = (Item)Project.Rooms[0];
										break;
									default:
										throw new System.ArgumentException();
								}
							}
							PPAddress newAddress = PPAddress.CreateTemplateAddress(Project, Parent, nr);
							UICommandEventArgs e1 = new UICommandEventArgs(Command.Add);
							this.menu_OnUICommand(newAddress , e1);
							return;
						}
					}
				}
					// Kommunikationsobjekte wurden gedropt
				else if(e.Effect == DragDropEffects.Link && e.Data.GetDataPresent(typeof(CommunicationObject[])))
				{
					CommunicationObject[] droppedObject = (CommunicationObject[])e.Data.GetData(typeof(CommunicationObject[]));
					AddressBase addr = dropNode.Tag as AddressBase;
					if(addr != null)
					{
						// A new address that still has its default name must be edited first;
						// declining the dialog aborts the whole drop, and no objects are attached.
						if(addr.HasDefaultName && addr.IsNew)
						{
							// Taken before the dialog so the change notifications can locate the
							// node by its old number.
							int oldNumber = addr.Number;
							if(MELMENEX.jaltaLor.GeneralLogic.Project.IsETS || addr.IsInternal)
							{
								Form addChangeGroupAddressDlg = new AddChangeGroupAddressDlg(addr, DlgAction.Change, addr.IsInternal);
								if (addChangeGroupAddressDlg.ShowDialog() == DialogResult.OK)
								{
									// If the name is still the default after the dialog, it is
									// stored explicitly through SetName.
									if(addr.HasDefaultName)
									{
										addr.SetName(addr.DefaultName);
									}
									Project.GroupAddressChanged(addr, oldNumber);
								}
								else return;
							}
							else //PushButton
							{
								// The room and function are kept so that changes made in the
								// dialog can be detected afterwards.
								Room oldRoom = ((PPAddress)addr).Room;
								PPFunction oldFunction = ((PPAddress)addr).Function;
								Form addChangeGroupAddressDlg = new AddChangeActionDlg((PPAddress)addr, DlgAction.Change, Project.OuterDevice.AddressViewType);
								if (addChangeGroupAddressDlg.ShowDialog() == DialogResult.OK)
								{
									addr = ((AddChangeActionDlg)addChangeGroupAddressDlg).Address;
									// When neither the room nor the function changed, the edit is
									// reported as a change. Otherwise the address is moved only in
									// the views where that room or function is its tree parent,
									// and only then is a move reported.
									if(oldFunction == ((PPAddress)addr).Function && oldRoom == ((PPAddress)addr).Room)
									{
										Project.GroupAddressChanged(addr, oldNumber);
									}
									if(oldRoom != ((PPAddress)addr).Room)
									{
										switch(Project.OuterDevice.AddressViewType)
										{
											case Address.ViewType.SearchList:
											case Address.ViewType.RoomOnly:
											case Address.ViewType.FunctionRoom:
												((PPAddress)addr).Move(oldRoom, ((PPAddress)addr).Room);
												break;
										}
									}
									if(oldFunction != ((PPAddress)addr).Function)
									{
										switch(Project.OuterDevice.AddressViewType)
										{
											case Address.ViewType.FunctionOnly:
											case Address.ViewType.RoomFunction:										
												((PPAddress)addr).Move(oldFunction, ((PPAddress)addr).Function);
												break;
										}
									}
									if(addr.HasDefaultName)
									{
										addr.SetName(addr.DefaultName);
									}								
									if(oldFunction != ((PPAddress)addr).Function || oldRoom != ((PPAddress)addr).Room)
										Project.GroupAddressMoved(addr, oldNumber, addr.Parent);
								}
								else return;
							}
						}
						// Each object is checked on its own, so objects that the address refuses
						// are skipped without notice.
						foreach (CommunicationObject obj in droppedObject)
						{
							if(addr.CanDrop(obj, DropAction.Copy)) 
							{
								addr.Drop(obj, DropAction.Copy);
							}					
						}
					}		
				}
			}
		}
		protected override void GroupAddresses_DragEnter(object sender, DragEventArgs e)
		{
			// Hauptgruppen, Mittelgruppen und Subgruppen können vernünftigerweise nur AN Grp.Adr.-Knoten gedragged werden (verschieben)
			if(e.Data.GetDataPresent( typeof(String) ))
			{
				// These three payloads get Move here. Everything else, communication objects
				// included, starts at None, and DragOver then sets the effect on each move.
				if(e.Data.GetData(typeof(String)).Equals("maingroup") || e.Data.GetData(typeof(String)).Equals("middlegroup") || e.Data.GetData(typeof(String)).Equals("subgroup"))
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
		/// <summary>
		/// Lädt die Gruppenadressen, die untergeordnet zu der des übergebenen Elterknotens liegen in die Ansicht
		/// </summary>
		/// <param name="parent"></param>
		private void LoadExternalGroupAddresses(TreeNode parent)
		{
			// Removes the dummy when it is the only child, then adds the real children of the
			// node's item.
			Item obj = parent.Tag as Item;
			if (obj != null)
			{
				if (parent.Nodes.Count == 1 && parent.Nodes[0].Tag == null)
				{
					parent.Nodes.RemoveAt(0);
				}

				if (obj is ETSAddress)
				{
					ETSAddress[] groupAddresses = ((ETSAddress)obj).SubAddresses;

					if (groupAddresses != null && groupAddresses.Length > 0)
					{
						// In two-level mode only main groups get a dummy, so sub groups are
						// leaves; in three-level mode middle groups get one as well. Main groups
						// get the root item as Parent, so IsParentChildRelation can reach them
						// from the root.
						if(MELMENEX.jaltaLor.GeneralLogic.Project.AddressLevel == Address.Level.TwoLevel)
						{
							foreach (ETSAddress ga in groupAddresses)
							{
								TreeNode newParentNode = CreateNode(ga);

								// add dummy children
								if (ga.GroupLevel == ETSGroupLevel.Main)
								{
									newParentNode.Nodes.Add(CreateDummyNode());
									((Item)newParentNode.Tag).Parent = this.RootNode.Tag as Item;
								}

								parent.Nodes.Add(newParentNode);
							}
						}
						else
						{
							foreach (ETSAddress ga in groupAddresses)
							{
								TreeNode newParentNode = CreateNode(ga);

								// add dummy children
								if (ga.GroupLevel == ETSGroupLevel.Middle)
								{
									newParentNode.Nodes.Add(CreateDummyNode());
								}
                                if (ga.GroupLevel == ETSGroupLevel.Main)
                                {
                                    newParentNode.Nodes.Add(CreateDummyNode());
                                    ((Item)newParentNode.Tag).Parent = this.RootNode.Tag as Item;
                                }

								parent.Nodes.Add(newParentNode);
							}
						}
					}
				}
				else if (obj is Room)
				{
					// For a room, SearchList, RoomOnly and FunctionRoom list its addresses,
					// RoomFunction lists its functions, and other views add nothing.
					Address.ViewType type = Project.OuterDevice.AddressViewType;
					switch(type)
					{
						case Address.ViewType.SearchList:
						case Address.ViewType.RoomOnly:
						case Address.ViewType.FunctionRoom:
							PPAddress[] pPAddresses = ((Room)obj).Addresses;
							if (pPAddresses != null && pPAddresses.Length > 0)
							{
								foreach (PPAddress ga in pPAddresses)
								{
									// An address node is added only when FindTreeNode, called with
									// -1 as oldNumber, finds no existing node for it below parent,
									// so reloading does not duplicate it.
									TreeNode newParentNode = FindTreeNode(parent, ga, -1);
									if(newParentNode == null) parent.Nodes.Add(CreateNode(ga));
								}
							}
							break;
						case Address.ViewType.RoomFunction:
							// Function nodes under a room get dummies so they can expand to their
							// addresses.
							PPFunction[] ppFunctions = ((Room)obj).Functions;
							if (ppFunctions != null && ppFunctions.Length > 0)
							{
								foreach (PPFunction ga in ppFunctions)
								{
									TreeNode newParentNode = CreateNode(ga);
									// add dummy children
									newParentNode.Nodes.Add(CreateDummyNode());
									parent.Nodes.Add(newParentNode);
								}
							}
							break;
					}
				}
				else if (obj is PPFunction)
				{
					// For a function, FunctionOnly and RoomFunction list its addresses, while
					// FunctionRoom lists its rooms as expandable nodes.
					Address.ViewType type = Project.OuterDevice.AddressViewType;
					switch(type)
					{
						case Address.ViewType.FunctionOnly:
						case Address.ViewType.RoomFunction:
							PPFunction pPFunction = obj as PPFunction;
							PPAddress[] pPAddresses = pPFunction.Addresses;
							if (pPAddresses != null && pPAddresses.Length > 0)
							{
								foreach (PPAddress ga in pPAddresses)
								{
									TreeNode newParentNode = FindTreeNode(parent, ga, -1);
									if(newParentNode == null) parent.Nodes.Add(CreateNode(ga));
								}
							}
							break;
						case Address.ViewType.FunctionRoom:
							Room[] rooms = ((PPFunction)obj).Rooms;
							if (rooms != null && rooms.Length > 0)
							{
								foreach (Room ga in rooms)
								{
									TreeNode newParentNode = CreateNode(ga);
									// add dummy children
									newParentNode.Nodes.Add(CreateDummyNode());
									parent.Nodes.Add(newParentNode);
								}
							}
							break;
					}
				}
			}
		}
		/// <summary>
		/// Only a dummy is added; the main groups load when the root is first expanded.
		/// </summary>
		private void LoadETSAddresses()
		{
			TreeNode rootChild = CreateDummyNode();
			RootNode.Nodes.Add(rootChild);
		}
		/// <summary>
		/// Rooms head the tree for SearchList, RoomOnly and RoomFunction, and functions for
		/// FunctionOnly and FunctionRoom, each with a dummy child. Any other view throws
		/// ArgumentException.
		/// </summary>
		private void LoadPPAddresses(Address.ViewType addressView)
		{
			switch (addressView)
			{					
				case Address.ViewType.SearchList:
				case Address.ViewType.RoomOnly:
				case Address.ViewType.RoomFunction:
					foreach (Room room in Project.Rooms)
					{	
						TreeNode rootRoom = CreateNode(room);
						// add dummy children
						rootRoom.Nodes.Add(CreateDummyNode());
						this.RootNode.Nodes.Add(rootRoom);
					}
					break;
				case Address.ViewType.FunctionOnly:
				case Address.ViewType.FunctionRoom:
					foreach (PPFunction function in Project.Functions)
					{
						TreeNode rootFunction = CreateNode(function);
						// add dummy children
						rootFunction.Nodes.Add(CreateDummyNode());
						this.RootNode.Nodes.Add(rootFunction);
					}
					break;
				default:
					throw new System.ArgumentException("Methode: LoadPPAddresses(); Adressansicht ist unbekannt.");		
			}
		}

		/// <summary>
		/// Acts only while the node still holds just its dummy, so later expansions do not reload
		/// it. Internal addresses lose the dummy but get no children.
		/// </summary>
		public override void LoadAddressesFromParent(TreeNode parent)
		{
			if (parent.Nodes.Count == 1 && parent.Nodes[0].Tag == null)
			{
				parent.Nodes.RemoveAt(0);	
					
				if (parent.Tag is Item)
				{
					Item obj = parent.Tag as Item;
					if((obj is AddressBase && !((AddressBase)obj).IsInternal) || obj is Room || obj is PPFunction)
					{
						this.LoadExternalGroupAddresses(parent);
					}
				}
			}
		}
		/// <summary>
		/// True when parent is child itself or any ancestor reached by following Parent links
		/// upward until null. For example, with sub, middle and main groups, sub's parent is the
		/// middle group, not main, so the search recurses on the middle group, whose parent is
		/// main, and returns true.
		/// </summary>
		private bool IsParentChildRelation(Item parent, Item child)
		{
			bool result = (parent == child);
			if (!result)
			{
				Item Parent = child.Parent;
				if (Parent == null)
				{
					return false;
				}
				else if (Parent == parent)
				{
					return true;
				}
				result = IsParentChildRelation(parent, Parent);
			}
			return result;
		}
		#endregion
		#region EventHandling
		/// <summary>
		/// Raises the Favourites command with no item.
		/// </summary>
		private void groupAddress_Favourites(object sender, EventArgs e)
		{
			FireOnUICommand(null, new UICommandEventArgs(Command.Favourites));
		}
		/// <summary>
		/// Every expansion goes through LoadAddressesFromParent, which loads the children only the
		/// first time.
		/// </summary>
		protected override void OnBeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			LoadAddressesFromParent(e.Node);
		}
		/// <summary>
		/// OwnerDrawText mode raises DrawNode for node text, and DrawNodeEx does the drawing.
		/// </summary>
		private void ExternalAddresses_DrawNode(object sender, System.Windows.Forms.DrawTreeNodeEventArgs e)
		{
			DrawNodeEx(sender, e);
		}
		/// <summary>
		/// Releases components when disposing, then lets the base release the rest.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
		#region CodeGenerated by IDE
		/// <summary>
		/// Fills the parent and turns on owner-drawn node text, with a minimum size of 255 by 300
		/// pixels.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ExternalAddresses
			// 
			this.Dock = System.Windows.Forms.DockStyle.Fill;
			this.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
			this.MinimumSize = new System.Drawing.Size(255, 300);
			this.Scrollable = true;
			this.ScrollToSelNode = true;
			this.ShowNodeToolTips = true;
			this.Size = new System.Drawing.Size(255, 300);
			this.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.ExternalAddresses_DrawNode);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
