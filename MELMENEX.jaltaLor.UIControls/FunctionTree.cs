/*
 * Shows project devices as a tree grid and skips those whose product is marked special. The
 * subsystems of each device's attached device are listed beneath it. Setting Devices rebuilds
 * every row with redrawing suspended. Later change notifications update only the rows they affect
 * by collapsing and re-expanding nodes, and several kinds also raise the project's
 * selection-changed event. Coloring marks the top row of each device reached through an address's
 * associations.
 */
using System.Drawing;
using System.Windows.Forms;
using Balloon;
using SourceLibrary;
using SourceLibrary.ExceptionHandler;
using SourceLibrary.IO;
using SourceLibrary.Environment;
using MELMENEX.jaltaLor.PDBEnums;
using MELMENEX.jaltaLor.ProductData;
using MELMENEX.jaltaLor.GeneralLogic;
using SourceGrid2;
using SourceGrid2.Cells.Virtual;
using SourceGrid2.Cells.Real;
using SourceGrid2.VisualModels;
using SourceGrid2.DataModels;
using SourceGrid2.Editors;
using Cell = SourceGrid2.Cells.Virtual.CellBackColorBorder;
using SubSystem = MELMENEX.jaltaLor.GeneralLogic.SubSystem;

namespace MELMENEX.jaltaLor.UIControls
{
	using SourceLibrary.Windows.Forms;
	
	/// <summary>
	/// Summary description for FunctionTree
	/// </summary>
	public class FunctionTree : FunctionTreeBase
	{
		/// <summary>
		/// Holds the list given to the Devices setter; a non-null value means earlier rows exist
		/// and must be cleared.
		/// </summary>
		Device[] devices;
		#region Constructor
		
		public FunctionTree() : base( FunctionTree.maxIndent, FunctionTree.gridColumns, FunctionTree.treeWidth, FunctionTree.gridColumnsWidth )
		{
		}
		#endregion //Constructor
		
		public Device[] Devices
		{
			set
			{
				bool oldRedraw = Redraw;
				try
				{
					Redraw = false;
					if( devices != null ) // Redim verzichtet leider auf das setzen der ColumnsCount
					{
						// Cuts the grid to zero rows but passes the current column count, so the
						// columns stay. Resetting LostFocusRow stops it from pointing at a deleted
						// row.
						Redim( 0, ColumnsCount );
						LostFocusRow = -1;
					}
					devices = value;
					int		row		= 0;
					ushort	level	= 0;
					// Rows are added in list order; row is passed by reference and advances past
					// each inserted line, so the next insert lands below.
					foreach( Device device in devices )
					{
						if( !device.Product.SpecialProduct )
						{
							InsertLine( ref row, device, level );
							if( device.AttachedDevice != null && device.AttachedDevice.SubSystems.Length > 0 )
							{
								InsertSubSystems( ref row, device.AttachedDevice );
							}
						}
					}
					AutoSizeAll( );
				}
				finally
				{
					Redraw = oldRedraw;
				}
			}
		}
		
		protected override bool InsertEditor( ref int rowNumber, TreeItem treeItem )
		{
			if( base.InsertEditor( ref rowNumber, treeItem ) )
				return true;
			// When the base does not handle the item, its name cell spans up to the last column.
			this[rowNumber,treeItem.NameColumn].ColumnSpan = ColumnsCount - treeItem.NameColumn;
			return false;
		}
		
		private void InsertSubSystems( ref int row, Device device )
		{
			ushort	level	= 0;
			foreach( SubSystem subSystem in device.SubSystems )
			{
				InsertLine( ref row, subSystem, level );
			}
		}
		
		protected override bool ForMe( Device device )
		{
			if( device == null )
				return false;
			return !device.Product.SpecialProduct;
		}
		
		protected override void DeviceChanged( Device device, ChangeEventArgs eventArgs )
		{
			// List additions and clears pass for any device; every other change is ignored for
			// null or special-product devices.
			switch( eventArgs.ChangeEventDescription.Specifier )
			{
				case ChangeEventSpecifier.ListAdd:
				case ChangeEventSpecifier.ListClear:
					break;
				default:
					if( !ForMe( device ) )
						return;
					break;
			}
			int row;
			bool oldRedraw = Redraw;
			try
			{
				Redraw = false;
				switch( eventArgs.ChangeEventDescription.Specifier )
				{
					case ChangeEventSpecifier.ChildAdd: //SubSystem
						SubSystem child = eventArgs.ChangeEventDescription.LastValue as SubSystem;
						// Collapsing and then re-expanding the subsystem's node rebuilds its child
						// rows, so the new child appears.
						row = GetRow( child );
						if( row >= 0 )
						{
							TreeItem treeItem = GetTreeItem( row );
							InternalCollapseNode( row, treeItem, false );
							ExpandNode( ref row, treeItem );
						}
						break;
					case ChangeEventSpecifier.ChildRemove: // SubSystem war entfernt worden
					case ChangeEventSpecifier.ListRemove: // Device war entfernt worden
						if( eventArgs.ChangeEventDescription.Specifier == ChangeEventSpecifier.ListRemove )
							LostFocusRow = -1;
						row = GetRow( device );
						if( row != -1 )
						{
							Device lastValue = eventArgs.ChangeEventDescription.LastValue as Device;
							// After the old rows are removed, the device row gets state Open if it
							// still has children and None otherwise. The attached device's
							// subsystems are then reinserted, starting one row below.
							Remove( row, lastValue, 0 );
							TreeItem treeItem = GetTreeItem( row );
							Item item = treeItem.Item;
							TreeItem.TreeItemState state = item.HasChildren ? TreeItem.TreeItemState.Open : TreeItem.TreeItemState.None;
							SetOption( row );
							SetState( row, state );
							if( device.AttachedDevice != null && device.AttachedDevice.SubSystems.Length > 0 )
							{
								row++;
								InsertSubSystems( ref row, device.AttachedDevice );
							}
							RefreshSearch( );
							SelectionChangedEventArgs ec = new SelectionChangedEventArgs( this );
							ec.Specifier = eventArgs.ChangeEventDescription.Specifier;
							project.OnSelectionChanged(device.AttachedDevice, ec );
						}
						break;
					case ChangeEventSpecifier.ValueChange: //SubSystem variiert (Properties gesetzt oder ListenerDescription angefügt)
					case ChangeEventSpecifier.ObjectDataChange: //SubSystem expandiert oder MMIUpdateFrame mit ECS-Daten geändert
						SubSystem setAttrChild = eventArgs.ChangeEventDescription.Parent as SubSystem;
						row = GetRow( setAttrChild );
						if( row > -1 ) 
						{
							TreeItem	treeItem	= GetTreeItem( row );
							Item		item		= treeItem.Item;
							SetOption( row );
							TreeItem.TreeItemState oldstate = treeItem.State;
							TreeItem.TreeItemState state = item.HasChildren ? TreeItem.TreeItemState.Open : TreeItem.TreeItemState.None;
							if( oldstate == TreeItem.TreeItemState.Open ) 
							{
								InternalCollapseNode( row, treeItem, false );
							}
							SetState( row, state );
							if( state == TreeItem.TreeItemState.Open )
							{
								ExpandNode( ref row, treeItem );
							}
						}
						// This is raised even when the subsystem has no row, so listeners still
						// learn of the change.
						project.OnSelectionChanged( setAttrChild.AttachedDevice
							, new SelectionChangedEventArgs( this ) );
						break;
					default:
						base.DeviceChanged( device, eventArgs );
						break;
				}
			}
			finally
			{
				// Sizes are recomputed in the finally block, so the grid matches its rows after
				// any branch, including the one handled by the base.
				AutoSizeAll( );
				Redraw = oldRedraw;
			}
		}
		
		protected override void SetColor( Project project, Item address, Color color )
		{
			// Only associations whose channel device passes ForMe are colored; each is colored at
			// its device's topmost row.
			SearchedAssociations = GetAssociations( project, address );
			foreach( Association association in SearchedAssociations )
			{
				Device device = association.CommunicationObject.Application.Channel.Device;
				if( ForMe( device ) )
				{
					int internRow = GetTopParentRow( device );
					if( internRow >= 0 )
					{
						TreeItem	treeItem	= GetTreeItem( internRow );
						SetColor( internRow, treeItem.NameColumn, color, treeItem.Item );
						// Child rows are colored only when the node is open, because a closed node
						// shows no child rows.
						if(	treeItem.State == TreeItem.TreeItemState.Open )
							SetColor( internRow, RowsCount, association, treeItem.Item, color, true );
					}
				}
			}
		}
	}
}
