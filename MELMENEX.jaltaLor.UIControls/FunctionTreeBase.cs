/*
 * Keeps a tree grid of project items in step with the project, and handles context-menu commands,
 * drag and drop, and highlighting of a searched group address. Setting Project hooks device and
 * group-address events. DeviceChanged then rebuilds the affected nodes by collapsing and
 * re-expanding them. Group-address events rebuild the whole tree. Before rows that may carry the
 * search highlight are removed, the search is stashed in savedSearchedAddress and cleared, and
 * ActivateSearch restores it afterwards. While dragging, a 1500 ms timer expands a closed node
 * under the pointer, and a 300 ms timer throttles auto-scrolling at the visible edges. Derived
 * classes decide which devices they show (ForMe) and how a searched address is painted.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using SourceGrid2;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Real;
using MELMENEX.jaltaLor.PDBEnums;
using MELMENEX.jaltaLor.GeneralLogic;

namespace MELMENEX.jaltaLor.UIControls
{
	/// <summary>
	/// Derived classes must implement ForMe and may override SetColor(Project, Item, Color). That
	/// overload does nothing here, so search highlighting only appears when a subclass paints it.
	/// </summary>
	public abstract class FunctionTreeBase  : TreeGrid
	{
		/// <summary>
		/// The layout parameters, not the static fields of the same names, are passed to the base.
		/// </summary>
		public FunctionTreeBase(ushort maxIndent, ushort gridColumns, ushort treeWidth, ushort gridColumnsWidth) : 
			base(maxIndent, gridColumns, treeWidth, gridColumnsWidth)
		{
			this.DragOver += new DragEventHandler(FunctionTree_DragOver);
			this.DragDrop += new DragEventHandler(FunctionTreeBase_DragDrop);
			this.DragLeave += new EventHandler(FunctionTreeBase_DragLeave);
			this.MouseDown += new MouseEventHandler(FunctionTreeBase_MouseDown);
		}
		#region property
		public override Project Project
		{
			// Handlers are detached from the previous project before the new one is hooked, so a
			// control that is moved to another project stops reacting to the old one. The new
			// value must not be null, because it is subscribed to at once.
			set
			{
				if(project != null)
				{
					project.OnDeviceChanged -= new DeviceChanged(DeviceChanged);
					project.OnGroupAddressChanged -= new GroupAddressEventHandler(project_OnGroupAddressChanged);
					project.OnGroupAddressDeleted -= new GroupAddressEventHandler(project_OnGroupAddressDeleted);
					project.OnGroupAddressMoved -= new GroupAddressEventHandler(project_OnGroupAddressMoved);

				}
				project = value;
				project.OnDeviceChanged += new DeviceChanged(DeviceChanged);
				project.OnGroupAddressChanged += new GroupAddressEventHandler(project_OnGroupAddressChanged);
				project.OnGroupAddressDeleted += new GroupAddressEventHandler(project_OnGroupAddressDeleted);
				project.OnGroupAddressMoved += new GroupAddressEventHandler(project_OnGroupAddressMoved);
			}
		}
		#endregion property

		#region TreeGrid Overrides
		/// <summary>
		/// Asks for confirmation only when the edited cell is the item's editor column and the item
		/// is active and not disabled. Every other edit is allowed without a prompt. Because
		/// &amp;&amp; short-circuits, IsActive is reached only for editor-column cells.
		/// </summary>
		protected override bool WantToChange(Cell cell)
		{
			TreeItem treeItem = GetTreeItem(cell.Row);
			if((treeItem.EditorColumn == cell.Column)
				&& (IsActive(treeItem.Item))
				&& !(treeItem.Item.Disable))
			{
				if(MessageBox.Show(
					StringResources.LoadString("{CCAB959A-AF43-4832-A753-057B094EF6D0}"),
					StringResources.LoadString("{08E13550-F509-4075-95A8-98C5B65CC97C}"), 
					MessageBoxButtons.YesNo, 
					MessageBoxIcon.Question) == DialogResult.No)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Only Device, SubSystem and Channel are handled; any other item type throws
		/// InvalidOperationException.
		/// </summary>
		private bool IsActive(Item item)
		{
			if(item is Device)
			{
				return ((Device)item).IsActive;
			}
			else if(item is SubSystem)
			{
				return ((SubSystem)item).IsActive;
			}
			else if(item is Channel)
			{
				return ((Channel)item).IsActive;
			}
			throw(new InvalidOperationException("{04EA9152-2B87-4cd0-B42D-E0E2E6D62AE3}Unexpedted item type."));
		}
		#endregion TreeGrid Overrides
		#region DeviceChanged
		/// <summary>
		/// Reacts to a device change by rebuilding only the rows it touches, except in the default
		/// case. Channel is null whenever the description's Parent is not a Channel, so the
		/// ChannelAppCreated and ChannelAppDelete cases rely on events that carry a channel parent.
		/// </summary>
		protected virtual void DeviceChanged(Device device, ChangeEventArgs eventArgs)
		{
			int row;
			Channel channel = eventArgs.ChangeEventDescription.Parent as Channel;
			TreeItem treeItem = null;
			switch(eventArgs.ChangeEventDescription.Specifier)
			{
				case ChangeEventSpecifier.ParameterDelete :
					// Stashes the current search and clears its highlight. ActivateSearch restores
					// it later, on a ParameterApply or GroupAddressChanged.
					if(SearchedGroupAddress != null)
					{
					savedSearchedAddress = SearchedGroupAddress;
						SearchedAddress(Project, null);
					}
					break;
				case ChangeEventSpecifier.ParameterApply :
					Parameter parameter = (Parameter)eventArgs.ChangeEventDescription.LastValue;
					Item startItem = null;
					// Climbs to the topmost shown node that holds the parameter so its whole
					// subtree is rebuilt. For an application parameter this is the channel's
					// device, or that device's subsystem. For a device parameter it is the device,
					// or its subsystem.
					if(parameter.Application != null)
					{
						startItem = parameter.Application.Channel.Parent;
						if((startItem is Device) && (startItem.Parent is SubSystem))
							startItem = startItem.Parent;
					}
					else
					{
						startItem = parameter.Device;
						if(startItem.Parent != null && startItem.Parent is SubSystem)
							startItem = startItem.Parent;
					}
					row = GetRow(startItem);
					// Falls back to the channel row when the device or subsystem row is not shown
					// and the parameter has an application.
					if(row == -1 && parameter.Application != null)
						row = GetRow(parameter.Application.Channel);
					if(row > -1)
					{
						// A static channel parameter with the channel extension can change the
						// channel's name, so the name cell is refreshed. This happens only when
						// the row found is a Channel row, as after the fallback lookup.
						if(!parameter.IsDynamic && parameter.ParameterType == PDBEnums.ParameterType.ChannelParameter && 
							parameter.ParameterTypeExtension == ParameterTypeExtension.Channel)
						{
							channel = GetTreeItem(row).Item as Channel;
							if(channel != null)
							{
								this[row, GetTreeItem(row).NameColumn].Value = channel.Name;
							}
						}

						// Collapsing and re-expanding rebuilds the child rows from the model. The
						// state is reset from HasChildren because the change may have added or
						// removed children. For example, an open node that still has children
						// becomes Closed and is expanded again, while a node left with no children
						// becomes None.
						treeItem = GetTreeItem(row);
						bool wasOpen = treeItem.State == TreeItem.TreeItemState.Open;
						if(wasOpen)
						{
							InternalCollapseNode(row, treeItem, false);
						}
						TreeItem.TreeItemState state = (treeItem.Item.HasChildren) ? TreeItem.TreeItemState.Closed : TreeItem.TreeItemState.None;
						SetState(row, state);
						if(wasOpen)
						{
							ExpandNode(ref row, treeItem);
						}
					}
					if(parameter.Application != null)
					{
						row = GetRow(parameter.Application.Channel);
						if(row > -1)
						{
							treeItem = GetTreeItem(row);
						}
						if(row > -1 && treeItem != null)
						{
							// The channel is reselected with selection-changed events blocked. The
							// previous blocking flag is restored in finally, even if selecting
							// throws.
							bool wasTriggerMethodFiredInBlockedState = Project.IsSelectionChangedEventBlocked;
							try
							{
								Project.IsSelectionChangedEventBlocked = true;
								this[row, treeItem.NameColumn].Select = true;
							}
							finally
							{
								Project.IsSelectionChangedEventBlocked = wasTriggerMethodFiredInBlockedState;
							}
						}
					}
					// Restores a highlight stashed by an earlier ParameterDelete or
					// RemoveAssociation.
					ActivateSearch();
					break;
				case ChangeEventSpecifier.ChannelAppCreated :
				case ChangeEventSpecifier.ChannelAppDelete :
					// The node rebuilt is the channel's device, or that device's subsystem when it
					// sits in one. The mouse cell position is cleared between the collapse and the
					// expand.
					Item parentCollapse;
					if((channel.Parent is Device) && (channel.Parent.Parent is SubSystem))
					{
						parentCollapse = channel.Parent.Parent;
					}
					else
					{
						parentCollapse = channel.Parent;
					}
					row = GetRow(parentCollapse);
					bool reselect = false;
					if(row > -1)
					{
						treeItem = GetTreeItem(row);
						InternalCollapseNode(row, treeItem, false);
						if(!MouseCellPosition.IsEmpty())
							MouseCellPosition = SourceGrid2.Position.Empty;
						ExpandNode(ref row, treeItem);
						reselect = true;
					}

					// When the channel has its own row, that row's children are replaced. Remove
					// drops the old child rows, then child channels and the existing, visible
					// communication objects are inserted one indent level deeper, directly below
					// the channel.
					row = GetRow(channel);
					if(row == -1)
					{
						// The channel has no rows in this grid; listeners still see it selected.
						project.OnSelectionChanged(channel, new SelectionChangedEventArgs(this));
						break;
					}
					treeItem = GetTreeItem(row);
					// On creation, for a special product, the editor cell shows the new
					// application's name.
					if(parentCollapse is Device && ((Device)parentCollapse).Product.SpecialProduct && eventArgs.ChangeEventDescription.Specifier != ChangeEventSpecifier.ChannelAppDelete)
					{
						this[row, treeItem.EditorColumn].Value = channel.Application.Name;
					}
					Remove(row, channel, treeItem.IndentLevel);
					TreeItem.TreeItemState state1 = (treeItem.Item.HasChildren) ? TreeItem.TreeItemState.Closed : TreeItem.TreeItemState.None;
					SetState(row, state1);
					row++;
					if(channel.Channels.Length > 0)
					{
						foreach(Channel ch in channel.Channels)
						{
							InsertLine(ref row, ch, (ushort)(treeItem.IndentLevel + 1));
						}
					}
					if(channel.Application.CommunicationObjects.Length > 0)
					{
						foreach(CommunicationObject co in channel.Application.CommunicationObjects)
						{
							if(co.Exists && co.Visible)
							{
								InsertLine(ref row, co, (ushort)(treeItem.IndentLevel + 1));
							}
						}
					}
					// On creation, the device's last channel is inserted as a top-level row after
					// all current rows. This needs the device to have at least one channel.
					if(eventArgs.ChangeEventDescription.Specifier != ChangeEventSpecifier.ChannelAppDelete)
					{
						Channel[] channels = channel.Device.Channels;
						row = this.RowsCount;
						InsertLine(ref row, channels[channels.Length - 1], 0);
					}
					// The channel is reselected only if the parent node was shown and rebuilt.
					// Selection listeners are notified in either case.
					if(reselect)
					{
						row = GetRow(channel);
						if(row > -1 && treeItem != null)
						{
							this[row, treeItem.NameColumn].Select = true;
						}
					}
					project.OnSelectionChanged(channel, new SelectionChangedEventArgs(this));
					RefreshSearch();
					break;
				case ChangeEventSpecifier.ClearDevice :
					// Expects the cleared device to have a row. A None state is raised to Closed,
					// and an open node is collapsed, so that the following expand rebuilds the
					// children from the model.
					row = GetRow(eventArgs.ChangeEventDescription.Parent);
					treeItem = GetTreeItem(row);
					if(treeItem.State == TreeItem.TreeItemState.None)
					{
						SetState(row, TreeItem.TreeItemState.Closed);
					}
					if(treeItem.State == TreeItem.TreeItemState.Open)
					{
						CollapseNode(row, treeItem);
					}
					int parentRow = row;
					ExpandNode(ref row, treeItem);
					RefreshSearch();
					// sometimes it wont refresh
					if(parentRow > -1 && treeItem != null && parentRow + 1 < RowsCount)
					{
						Selection.Clear();
						row = parentRow + 1;
						treeItem = GetTreeItem(row);
						this[row, treeItem.NameColumn].Select = true;
						MouseDownPosition = new Position(row, treeItem.NameColumn);
						ActivateContextMenu(row);
					}
					break;
				case ChangeEventSpecifier.AddressHasChanged :
					// If the changed address is the searched one, the highlight is dropped and a
					// project-wide change is announced through Project.DeviceChanged.
					AddressBase address = eventArgs.ChangeEventDescription.LastValue as AddressBase;
					if(IsSearched(address))
					{
						SearchedAddress(Project, null);
						Project.DeviceChanged(null, new ChangeEventDescription(null, ChangeEventSpecifier.ProjectHasChanged));
					}
					break;
				case ChangeEventSpecifier.GroupAddressChanged :
					// Parent is expected to be an Association that has a row. Nothing happens when
					// it is not shown.
					row = GetRow(eventArgs.ChangeEventDescription.Parent);
					if(row < 0)
						return;
					treeItem = GetTreeItem(row);
					Association association = treeItem.Item as Association;
					// When the communication object has no children left, its node loses the
					// expand state. treeItem then refers to the object's row, and its NameColumn
					// is used for the focus below.
					if(!association.CommunicationObject.HasChildren)
					{
						int index = GetRow(association.CommunicationObject);
						treeItem = GetTreeItem(index);
						SetState(index, TreeItem.TreeItemState.None);
					}
					RemoveLine(row);
					// Focus moves to whatever row now sits at the removed index, provided one
					// exists.
					if(RowsCount > row)
					{
						SetFocusCell(new SourceGrid2.Position(row, treeItem.NameColumn));
						ActivateContextMenu(row);
					}
					ActivateSearch();
					break;
				default :
					// Any other specifier rebuilds the whole tree.
					InternalCollapseAll(false);
					InternalExpandAll(true);
					break;
			}
		}

		/// <summary>
		/// A one-shot restore: the stash is cleared after use, so a second call does nothing.
		/// </summary>
		private void ActivateSearch()
		{
			if(savedSearchedAddress != null)
			{
				SearchedAddress(Project, savedSearchedAddress);
				savedSearchedAddress = null;
			}
		}
		private bool IsSearched(AddressBase address)
		{
			// Returns false when either side is null; otherwise the result comes from Equals.
			if(SearchedGroupAddress == null || address == null)
				return false;
			else
			{
				if(address.Equals(SearchedGroupAddress))
					return true;
			}
			return false;
		}

		private void SetColor(Device device, Color color)
		{
			if(! ForMe(device))
				return;
			int row = GetTopParentRow(device);
			do
			{
				TreeItem ti = GetTreeItem(row);
				SetColor(row, ti.NameColumn, color, ti.Item);
				row ++;
			}while(GetNextItem(ref row, 0));
		}
		/// <summary>
		/// Returns the row of a device that sits directly under the project, otherwise the row of
		/// its SubSystem parent.
		/// </summary>
		protected int GetTopParentRow(Device device)
		{
			if(device.Parent is Project)
				return GetRow(device);
			else
			{
				SubSystem subSystem = device.Parent as SubSystem;
				return GetRow(subSystem);
			}
		}
		protected abstract bool ForMe(Device device);
		/// <summary>
		/// Changed, moved and deleted group addresses all trigger the same full rebuild.
		/// </summary>
		protected void project_OnGroupAddressChanged(object sender, GroupAddressEventArgs args)
		{
			AddressChanged();
		}
		protected void project_OnGroupAddressMoved(object sender, GroupAddressEventArgs args)
		{
			AddressChanged();
		}
		protected void project_OnGroupAddressDeleted(object sender, GroupAddressEventArgs args)
		{
			AddressChanged();
		}
		private void AddressChanged()
		{
			// The scroll position is saved around the rebuild so the view does not jump back to
			// the top.
			System.Drawing.Point point = CustomScrollPosition;
			InternalCollapseAll(false);
			InternalExpandAll(true);
			CustomScrollPosition = point;
		}
		#endregion DeviceChanged
		#region ContextMenu
		public event UICommand OnUICommand;
		/// <summary>
		/// Created on first use and then reused, so every menu item is hooked to the same delegate.
		/// </summary>
		private UICommand UICommandHandler
		{
			get
			{
				if(uiCommandHandler == null)
				{
					uiCommandHandler = new UICommand(menu_OnUICommand);
				}
				return uiCommandHandler;
			}
		}
		/// <summary>
		/// Returns false only when a subscriber sets Cancel. With no subscribers the result is
		/// true.
		/// </summary>
		internal bool FireOnUICommand(Item item, UICommandEventArgs commandEventArgs)
		{
			if(OnUICommand != null)
			{
				OnUICommand(item, commandEventArgs);
				if(commandEventArgs.Cancel)
					return false;
				return true;
			}
			return true;
		}

		/// <summary>
		/// Each menu item must be a MenuItemCommand, because the cast throws otherwise. Items are
		/// added to the name cell's list and hooked before the base connects the menu. A null menu
		/// skips the base call too.
		/// </summary>
		public override void ConnectMenu(System.Windows.Forms.ContextMenu menu, Cell nameCell)
		{
			if(menu == null)
				return;
			for(int i = 0; i < menu.MenuItems.Count; i++)
			{
				MenuItemCommand item = (MenuItemCommand)menu.MenuItems[i];
				nameCell.ContextMenuItems.Add(item);
				item.OnUICommand += UICommandHandler;
			}
			base.ConnectMenu(menu, nameCell);
		}

		/// <summary>
		/// When the user declines a confirmation, Cancel is set to true and the method returns
		/// without further work.
		/// </summary>
		private void menu_OnUICommand(Item item, UICommandEventArgs commandEventArgs)
		{
			switch(commandEventArgs.Command)
			{
				case Command.DeleteClass :
					if(MessageBox.Show(
						StringResources.LoadString("{86B18FAF-3BF6-481e-AC5A-5672C1EEEF7F}"),
						StringResources.LoadString("{08E13550-F509-4075-95A8-98C5B65CC97C}"), 
						MessageBoxButtons.YesNo, 
						MessageBoxIcon.Question) == DialogResult.No)
					{
						commandEventArgs.Cancel = true;
						return;
					}
					break;
				// AutoSizeAll runs after both Expand and Collapse.
				case Command.Expand :
					BaseFunctionExpandAll(GetRow(item));
					// normaly AutosizeAll() is not needed. In situations, where the opening and closing of tree nodes is fast, the scrollbars dissappear
					this.AutoSizeAll();
					break;
				case Command.Collapse :
					int row = GetRow(item);
					CollapseNode(row, GetTreeItem(row));
					// normaly AutosizeAll() is not needed. In situations, where the opening and closing of tree nodes is fast, the scrollbars dissappear
					this.AutoSizeAll();
					break;
				// These commands are not handled here; they are only passed on to OnUICommand
				// subscribers.
				case Command.DivertObject :
				case Command.DivertAction :
				case Command.SortCommObjectsAndAssosiations :
					FireOnUICommand(item, commandEventArgs);
					break;
				case Command.ObjectSettings :
					// The item must be a CommunicationObject. After OK, its channel's node is
					// collapsed and expanded to show the new settings.
					CommunicationObject commObj = item as CommunicationObject;
					ObjectSettings dialog = new ObjectSettings();
					dialog.CommunicationObject = commObj;
					dialog.StartPosition = FormStartPosition.CenterParent;
					if(dialog.ShowDialog(this) == DialogResult.OK)
					{
						int channelRow = GetRow(commObj.Application.Channel);
						InternalCollapseNode(channelRow, GetTreeItem(channelRow), false);
						ExpandNode(ref channelRow, GetTreeItem(channelRow));
					}
					break;
				case Command.RemoveAssociation :
					if(MessageBox.Show(
						StringResources.LoadString("{D7B71491-0B46-422f-A357-DE83047851B5}"),
						StringResources.LoadString("{08E13550-F509-4075-95A8-98C5B65CC97C}"), 
						MessageBoxButtons.YesNo, 
						MessageBoxIcon.Question) == DialogResult.No)
					{
						commandEventArgs.Cancel = true;
						return;
					}
					// If the association's address is the searched one, the search is stashed and
					// cleared, as on ParameterDelete.
					Association association = item as Association;
					if(IsSearched(association.Address))
					{
						savedSearchedAddress = SearchedGroupAddress;
						SearchedAddress(Project, null);
					}
					break;
				case Command.ChangeGA:
					// Cancel is set when the address dialog is dismissed.
					commandEventArgs.Cancel = ! ChangeAddress(((Association)item).Address);
					break;
				case Command.ExpandAssociations :
					// Rebuilds and opens the node of the association's communication object.
					Association association2 = item as Association;
					int row2 = GetRow(association2.CommunicationObject);
					TreeItem ti = GetTreeItem(row2);
					CollapseNode(row2, ti);
					ExpandNode(ref row2, ti);
					break;
				case Command.ChangeDevice :
					this.Project.ProjectChanged(null, new ChangeEventDescription(null, ChangeEventSpecifier.ProjectHasChanged));
					break;
			}
		}
		#endregion ContextMenu
		#region drag
		private void FunctionTree_DragOver(object sender, DragEventArgs e)
		{
			// PointToClient turns the screen pointer into client coordinates. The checks run in
			// order: no cell; hover timer; auto-scroll, which wins over any drop effect; subsystem
			// data; address data. Anything else gives None.
			Point screenPt = PointToClient(Control.MousePosition);
			Cell cell = (Cell)GetCell(this.PositionAtPoint(screenPt));
			if(cell == null)
			{
				e.Effect = DragDropEffects.None;
				System.Diagnostics.Trace.WriteLine("DragEnter: cell == null");
				return;
			}
			TreeItem treeItem = GetTreeItem(cell.Row);
			if(treeItem.State == TreeItem.TreeItemState.Closed)
			{
				// Created once and reused. While the pointer rests on a closed node, time_Tick
				// expands it after 1.5 seconds.
				if(timer == null)
				{
					timer = new Timer();
					timer.Interval = 1500;
					timer.Tick += new EventHandler(time_Tick);
				}
				timer.Enabled = true;
			}
			else
			{
				if(timer != null)
					timer.Enabled = false;
			}
			if(DoScroll())
			{
				e.Effect = DragDropEffects.Scroll;
				return;

			}
			// Dragged subsystems may only be moved, and only where the target item's CanDrop
			// accepts them.
			SubSystem subSystem = e.Data.GetData(typeof(SubSystem)) as SubSystem;
			if(subSystem != null)
			{
				if(treeItem.Item.CanDrop(e.Data, GetDropAction(e.Effect)))
				{
					e.Effect = DragDropEffects.Move;
					return;
				}
				else
				{
					e.Effect = DragDropEffects.None;
					return;
				}
			}

			// PPAddress and ETSAddress values are wrapped in new Address objects, and any other
			// entry must already be an Address. The data is rewritten as Address[] so that CanDrop
			// and FunctionTreeBase_DragDrop both read the same format.
			AddressBase[] addresses = (AddressBase[])e.Data.GetData(typeof(AddressBase[]));
			System.Collections.ArrayList adrl = new System.Collections.ArrayList();
			if(addresses != null)
			{
				foreach(AddressBase adb in addresses)
				{
					Address address;
					if(adb is PPAddress)
					{
						address = new Address((PPAddress)adb);
					}
					else if(adb is ETSAddress)
					{
						address = new Address((ETSAddress)adb);
					}
					else
					{
						address = (Address)adb;
					}
					adrl.Add(address);
				}
				e.Data.SetData((Address[])adrl.ToArray(typeof(Address)));
				if(! treeItem.Item.CanDrop(e.Data, GetDropAction(e.Effect)))
				{
					e.Effect = DragDropEffects.None;
					System.Diagnostics.Trace.WriteLine("DragDropEffect None wegen:");
					System.Diagnostics.Trace.WriteLine("Row: " + cell.Row);
					System.Diagnostics.Trace.WriteLine(treeItem.Item);
					return;
				}
				e.Effect = DragDropEffects.Link;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}
		/// <summary>
		/// Returns null for an empty position instead of looking up a row.
		/// </summary>
		private TreeItem GetTreeItem(SourceGrid2.Position position)
		{
			if(position.IsEmpty())
				return null;
			return GetTreeItem(position.Row);
		}
		private void FunctionTreeBase_DragLeave(object sender, System.EventArgs e)
		{
			System.Diagnostics.Trace.WriteLine("DragLeave was called.");
			if(timer != null)
				timer.Enabled = false;
		}
		/// <summary>
		/// Only a single left click starts a drag. The click must not fall on the indent column of
		/// a node that has an expand state, and the item must allow dragging.
		/// </summary>
		private void FunctionTreeBase_MouseDown(object sender, MouseEventArgs e)
		{
			if(e.Button != MouseButtons.Left || e.Clicks == 2)
			{
				return;
			}
			System.Diagnostics.Trace.WriteLine(string.Format("FunctionTreeBase_MouseDown, Clicks: {0}", e.Clicks));
			Position position = this.PositionAtPoint(new System.Drawing.Point(e.X, e.Y));
			if(position.IsEmpty())
				return;
			TreeItem treeItem = GetTreeItem(position.Row);
			if(treeItem != null && (treeItem.IndentLevel != position.Column || treeItem.State == TreeItem.TreeItemState.None)
				&& treeItem.Item != null && treeItem.Item.CanDrag())
			{
				// A drag on a communication object carries all selected draggable objects, not
				// just the one clicked.
				if(treeItem.Item is CommunicationObject)
				{
					CommunicationObject[] coArray = GetSelectedCOs(position.Row);
					DoDragDrop(coArray, GetDragDropEffects(treeItem.Item));
				}
				else
				{
					DoDragDrop(treeItem.Item, GetDragDropEffects(treeItem.Item));
				}
			}
		}
		/// <summary>
		/// Collects the draggable communication objects on the selected rows, and adds the clicked
		/// row's object when that row is not selected. For example, with rows 4 and 6 selected, a
		/// click on row 9 yields three objects, while a click on row 4 yields two.
		/// </summary>
		private CommunicationObject[] GetSelectedCOs(int mouseDownRow)
		{
			SourceGrid2.RowInfo[] rowInfoArray = Selection.SelectedRows;
			System.Collections.Generic.List<CommunicationObject> coList = new System.Collections.Generic.List<CommunicationObject>(rowInfoArray.Length);
			bool foundMouseDownCO = false;
			CommunicationObject coSelected;
			foreach(SourceGrid2.RowInfo row in rowInfoArray)
			{
				if(row.Index == mouseDownRow)
				{
					foundMouseDownCO = true;
				}
				coSelected = GetTreeItem(row.Index).Item as CommunicationObject; 
				if(coSelected != null && coSelected.CanDrag())
				{
					coList.Add(coSelected);
				}
			}
			if(!foundMouseDownCO)
			{
				CommunicationObject co = GetTreeItem(mouseDownRow).Item as CommunicationObject;
				if(co != null && co.CanDrag())
				{
					coList.Add(co);
				}
			}
			return coList.ToArray();
		}

		/// <summary>
		/// Subsystems are moved and all other items are linked, matching the effects that
		/// FunctionTree_DragOver allows.
		/// </summary>
		private DragDropEffects GetDragDropEffects(Item item)
		{
			if(item is SubSystem)
				return DragDropEffects.Move;
			return DragDropEffects.Link;
		}
		private void FunctionTreeBase_DragDrop(object sender, DragEventArgs e)
		{
			if(timer != null)
				timer.Enabled = false;
			Point point = this.PointToClient(Control.MousePosition);
			Cell cell = (Cell)GetCell(this.PositionAtPoint(point));
			TreeItem ti = GetTreeItem(cell.Row);
			// Each dropped address that still has its default name must first be changed in a
			// dialog. Declining any of them cancels the whole drop.
			if(e.Effect == DragDropEffects.Link && e.Data.GetDataPresent(typeof(Address[])))
			{
				Address[] addresses = (Address[]) e.Data.GetData(typeof(Address[]));
				foreach(Address address in addresses)
				{
					if(address.HasDefaultName)
					{
						if(!ChangeAddress(address))
						{
							return;
						}
					}
				}
				e.Data.SetData(addresses);
			}
			ti.Item.Drop(e.Data, GetDropAction(e.Effect));
		}
		/// <summary>
		/// Edits an address through one of two paths and returns true only when the dialog ends
		/// with OK. ETS projects and internal addresses are edited in place, and
		/// GroupAddressChanged is raised with the old number.
		/// </summary>
		private bool ChangeAddress(Address address)
		{
			Form dlg;
			int oldNumber = address.Number;
			if(Project.IsETS || address.IsInternal)
			{
				dlg = new AddChangeGroupAddressDlg(address, DlgAction.Change, address.IsInternal);
				if(dlg.ShowDialog() == DialogResult.OK)
				{
					if(address.HasDefaultName)
					{
						address.SetName(address.DefaultName);
					}
					project.GroupAddressChanged(address, oldNumber);
					return true;
				}
				else
				{
					return false;
				}
			}
			// Otherwise the PPAddress is looked up by number, and its room and function are
			// remembered. The dialog's result then supplies the new number and name.
			PPAddress ppAddress = Project.PPAddresses()[address.Number];
			Room oldRoom = ppAddress.Room;
			PPFunction oldFunction = ppAddress.Function;
			dlg = new AddChangeActionDlg(ppAddress, DlgAction.Change, project.OuterDevice.AddressViewType);
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				ppAddress = ((AddChangeActionDlg)dlg).Address;
				address.Number = ppAddress.Number;
				if(ppAddress.HasDefaultName)
				{
					address.SetName(ppAddress.DefaultName);
					ppAddress.SetName(ppAddress.DefaultName);
				}
				else
				{
					address.SetName(ppAddress.Name);
				}
				// If room and function are unchanged, only a change event is raised. Otherwise the
				// address is moved in whichever hierarchy the view type shows, and
				// GroupAddressMoved is raised. For example, in the Room view a new function alone
				// moves nothing, yet the moved event still fires.
				if(oldFunction == ppAddress.Function && oldRoom == ppAddress.Room)
				{
					project.GroupAddressChanged(ppAddress, oldNumber);
					return true;
				}
				if(oldRoom != ppAddress.Room)
				{
					switch(project.OuterDevice.AddressViewType)
					{
						case Address.ViewType.Room :
						case Address.ViewType.FunctionAndRoom :
						case Address.ViewType.Custom :
							ppAddress.Move(oldRoom, ppAddress.Room);
							break;
					}
				}
				if(oldFunction != ppAddress.Function)
				{
					switch(project.OuterDevice.AddressViewType)
					{
						case Address.ViewType.Function :
						case Address.ViewType.RoomAndFunction :
							ppAddress.Move(oldFunction, ppAddress.Function);
							break;
					}
				}
				Project.GroupAddressMoved(ppAddress, oldNumber, ppAddress.Parent);
				return true;
			}
			return false;
		}

		private DropAction GetDropAction(DragDropEffects dragDropEffects)
		{
			switch(dragDropEffects)
			{
				case DragDropEffects.Link :
					return DropAction.Copy;
				default :
					return DropAction.Copy;
			}

		}
		
		// wegen drag'n'drop
		private bool DoScroll()
		{
			// Returns true when the pointer is near an edge of the visible rows, even if the
			// scroll itself is throttled. Rows 0 and the last row never scroll. If the row below
			// is hidden, the grid scrolls down to it; else if the row above is hidden, it scrolls
			// up.
			Point screenPt = PointToClient(Control.MousePosition);
			Cell cell = (Cell)GetCell(this.PositionAtPoint(screenPt));
			if(cell == null)
			{
				return false;
			}
			if(cell.Row == RowsCount - 1 || cell.Row == 0)
			{
				return false;
			}
			Cell nextCell = (Cell)this[cell.Row + 1, 0];
			if(IsCellVisible(nextCell))
			{
				Cell backCell = (Cell)this[cell.Row - 1, 0];
				if(IsCellVisible(backCell))
				{
					return false;
				}
				else
				{
					ScrollToCell(backCell);
					return true;
				}
			}
			ScrollToCell(nextCell);
			return true;
		}
		private void ScrollToCell(Cell cell)
		{
			// Scrolls at most once per 300 ms, gated by canDragScroll. The hover-expand timer is
			// stopped in both branches so that scrolling past nodes does not expand them.
			if(canDragScroll)
			{
				ShowCell(cell);
				canDragScroll = false;
				if(dragScrollTimer == null)
				{
					dragScrollTimer = new Timer();
					dragScrollTimer.Interval = 300;
					dragScrollTimer.Tick += new EventHandler(dragScrollTimer_Tick);
				}
				dragScrollTimer.Enabled = true;
				if(timer != null)
					timer.Enabled = false;
			}
			else
			{
				if(timer != null)
					timer.Enabled = false;
			}
		}

		Timer dragScrollTimer;
		bool canDragScroll = true;
		private void dragScrollTimer_Tick(object sender, EventArgs e)
		{
			canDragScroll = true;
			dragScrollTimer.Enabled = false;
		}
		/// <summary>
		/// If the node under the pointer is still closed, it is expanded and the timer keeps
		/// running. The next tick then finds the node open and stops the timer.
		/// </summary>
		private void time_Tick(object sender, EventArgs e)
		{
			Point screenPt = PointToClient(Control.MousePosition);
			Cell cell = (Cell)GetCell(this.PositionAtPoint(screenPt));
			if(cell == null)
			{
				timer.Enabled = false;
				return;
			}
			TreeItem treeItem = GetTreeItem(cell.Row);
			if(treeItem.State == TreeItem.TreeItemState.Closed)
			{
				int row = cell.Row;
				ExpandNode(ref row, treeItem);
			}
			else
			{
				timer.Enabled = false;
			}
		}
		#endregion drag
		#region Search

		/// <summary>
		/// Only cleared here. ExpandNode uses it to paint the searched associations in newly opened
		/// rows.
		/// </summary>
		protected Association[] SearchedAssociations
		{
			get
			{
				return searchedAssociations;
			}
			set
			{
				searchedAssociations = value;
			}
		}
		/// <summary>
		/// Passing the current address again does nothing, and null clears the highlight. A
		/// different address clears the old highlight, then paints the new one light green. With no
		/// current search, null is ignored.
		/// </summary>
		public void SearchedAddress(Project project, Item address)
		{
			Item newSearchedAddress = null;
			if(searchedAddress != null)
			{
				if(address != null && address == searchedAddress)
					return;
				else if(address != null && address != searchedAddress)
					newSearchedAddress = address;
				ChangeSearchMode(project, searchedAddress, BackColor, false);
				if(newSearchedAddress != null)
					ChangeSearchMode(project, newSearchedAddress, Color.LightGreen, true);
			}
			else
			{
				if(address == null) return;
				ChangeSearchMode(project, address, Color.LightGreen, true);
			}
		}
		public Item SearchedGroupAddress
		{
			get
			{
				return searchedAddress;
			}
		}
		/// <summary>
		/// On clearing, the old address is repainted with BackColor before the field is nulled,
		/// because SetColor is handed searchedAddress.
		/// </summary>
		private void ChangeSearchMode(Project project, Item searchedaddress, Color color, bool isSearched)
		{
			if(isSearched)
			{
				searchedAddress = searchedaddress;
				SetColor(project, searchedAddress, color);
			}
			else
			{
				SetColor(project, searchedAddress, color);
				searchedAddress = null;
				SearchedAssociations = null;
			}
		}
		/// <summary>
		/// Repaints the current search after rows have been rebuilt.
		/// </summary>
		protected void RefreshSearch()
		{
			if(SearchedGroupAddress != null)
				ChangeSearchMode(project, SearchedGroupAddress, Color.LightGreen, true);
		}
		/// <summary>
		/// Leaves without children are skipped. After the base call, row points past the last
		/// inserted child, which bounds the search. Each searched association then colours the
		/// child of this node that lies on its path, one level deep only, because goDeeper is
		/// false.
		/// </summary>
		protected override void ExpandNode(ref int row, TreeItem treeItem)
		{
			if(!treeItem.Item.HasChildren)
				return;
			Logging.WriteLineStartTime(string.Format("{0}Expanding node for {1}.", "{241099BC-E969-4e07-A65A-C51DC0DEDCF1}", treeItem.Item.Name));
			int groupRow = row;
			base.ExpandNode(ref row, treeItem);
			int groupEndRow = row;
			if(SearchedAssociations == null)
				return;
			Color color = Color.LightGreen;
			Item groupItem = GetTreeItem(groupRow).Item;
			bool goDeeper = false;
			foreach(Association association in SearchedAssociations)
			{
				SetColor(groupRow, groupEndRow, association, groupItem, color, goDeeper);
			}
			Logging.WriteLine("{F280A7B4-93F6-41ba-9B42-C78FA57DA589}Node expanded.", 500);
		}
		/// <summary>
		/// The association is itself the child when parentItem is its communication object;
		/// otherwise the search climbs from that object.
		/// </summary>
		protected Item GetNextChildren(Association association, Item parentItem)
		{
			if(association.CommunicationObject.Equals(parentItem))
			{
				return association;
			}
			else
			{
				return GetNextChildren(association.CommunicationObject, parentItem);
			}
		}
		/// <summary>
		/// Climbs the parents until the item directly under parentItem is found, and returns null
		/// on reaching a SubSystem or a top-level item. Under a SubSystem, and for communication
		/// objects, the grandparent is compared instead of the parent.
		/// </summary>
		private Item GetNextChildren(Item item, Item parentItem)
		{
			if(item is SubSystem || item.Parent is Project)
			{
				return null;
			}
			else
			{
				if(parentItem is SubSystem)
				{
					if(item.Parent.Parent.Equals(parentItem))
					{
						return item;
					}
					return GetNextChildren(item.Parent, parentItem);
				}
				if(item is CommunicationObject)
				{
					if(item.Parent.Parent.Equals(parentItem))
					{
						return item;
					}
					return GetNextChildren(item.Parent.Parent, parentItem);
				}
				if(item.Parent.Equals(parentItem))
				{
					return item;
				}
				return GetNextChildren(item.Parent, parentItem);
			}
		}
		/// <summary>
		/// Painting with BackColor means restoring: the item's own colour is used if it has one.
		/// The visual model is cloned so that other cells sharing it keep their colours. On
		/// restore, selection and focus use DarkGray.
		/// </summary>
		protected void SetColor(int row, int column, Color color, Item item)
		{
			Cell cell = (Cell)this[row, column];
			if(color.Equals(BackColor))
			{
				if(!item.BackColor.Equals(Color.Empty))
					cell.BackColor = item.BackColor;
				else
					cell.BackColor = color;
			}
			else
				cell.BackColor = color;
			SourceGrid2.VisualModels.Common visualModel = (SourceGrid2.VisualModels.Common)cell.VisualModel.Clone(false);
			if(color.Equals(BackColor))
				color = Color.DarkGray;
			visualModel.SelectionBackColor = color;
			visualModel.FocusBackColor = color;
			cell.VisualModel = visualModel;
		}
		/// <summary>
		/// Returns false when no item on the association's path lies under parentItem. The row is
		/// looked up only between startRow and endRow. When goDeeper is set, open nodes are
		/// coloured recursively.
		/// </summary>
		protected bool SetColor(int startRow, int endRow, Association association, Item parentItem, Color color, bool goDeeper)
		{
			Item startItem = GetNextChildren(association, parentItem);
			if(startItem == null)
				return false;
			int textRow = GetRow(startRow, endRow, startItem);
			if(textRow > -1)
			{
				int row = textRow;
				TreeItem ti = GetTreeItem(row);
				SetColor(row, ti.NameColumn, color, ti.Item);
				if(goDeeper && ti.State == TreeItem.TreeItemState.Open)
				{
					SetColor(row, endRow, association, ti.Item, color, goDeeper);
				}
			}
			return true;
		}
		/// <summary>
		/// PP and ETS addresses are looked up by their number as non-internal, while an Address
		/// uses its own IsInternal flag.
		/// </summary>
		protected Association[] GetAssociations(Project project, Item address)
		{
			if(address is PPAddress)
				return project.Associations.Get(((PPAddress)address).Number, false);
			else if(address is ETSAddress)
				return project.Associations.Get(Address.GetNumber((ETSAddress)address), false);
			else
			{
				Address ad = address as Address;
				return project.Associations.Get(ad.Number, ad.IsInternal);
			}
		}

		/// <summary>
		/// Does nothing here; derived classes paint the searched address.
		/// </summary>
		protected virtual void SetColor(Project project, Item address, Color color)
		{
		}
		#endregion
		#region member
		/// <summary>
		/// Static defaults; the constructor uses its own parameters instead.
		/// </summary>
		protected static ushort maxIndent = 6; 
		protected static ushort gridColumns = 1; 
		protected static ushort treeWidth = 20; 
		protected static ushort gridColumnsWidth = 60; 

		private UICommand uiCommandHandler;
		/// <summary>
		/// Hover-expand timer used while dragging; created on first use.
		/// </summary>
		private Timer timer;
		private Item searchedAddress;
		/// <summary>
		/// Holds a search while its rows are rebuilt; ActivateSearch restores and clears it.
		/// </summary>
		private Item savedSearchedAddress;
		private Association[] searchedAssociations;
		
		#endregion member

	}
}
