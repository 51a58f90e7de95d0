using System;
using System.Drawing;
using System.Windows.Forms;

using MELMENEX.jaltaLor.GeneralLogic;

namespace MELMENEX.jaltaLor.UIControls
{
    /// <summary>
    /// Implementation of function tree of KNX/EIB devices.
    /// </summary>
    public class GeneralFunctionTree : FunctionTreeBase
    {
        private Device[] devices;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public GeneralFunctionTree() : base(maxIndent, gridColumns, treeWidth, gridColumnsWidth)
        {
        }

        /// <summary>
        /// Identifies whether the specified device object belongs to this tree type.
        /// </summary>
        /// <param name="device">Device to check for.</param>
        /// <returns>True if device object belongs to this tree type, false otherwise.</returns>
        protected override bool ForMe(Device device)
        {
            if (device == null)
                return false;

            // A null device never belongs to this tree. Otherwise only devices whose product is
            // flagged SpecialProduct are shown here.
            return device.Product.SpecialProduct;
        }

        /// <summary>
        /// Update display of device.<br />
        /// Called after device has been changed, so eventArgs
        /// gives information about the changes.
        /// </summary>
        /// <param name="device">Device to (possibly) update.</param>
        /// <param name="eventArgs">Information about the changes.</param>
        protected override void DeviceChanged(Device device, ChangeEventArgs eventArgs)
        {
            // Children and Collection changes are handled for any device. Every other change is
            // ignored unless ForMe accepts the device.
            switch(eventArgs.ChangeEventDescription.Specifier)
            {
                case ChangeEventSpecifier.Children:
                case ChangeEventSpecifier.Collection:
                    break;
                default:
                    if (!ForMe(device))
                        return;
                    break;
            }
            int row;
            // Painting stays off during the update. The finally block resizes and restores the
            // previous Redraw state even if the update throws.
            bool redraw = this.Redraw;
            try
            {
                this.Redraw = false;
                // This is null when the change's parent is not a Channel.
                Channel changedChannel = eventArgs.ChangeEventDescription.Parent as Channel;

                switch(eventArgs.ChangeEventDescription.Specifier)
                {
                    case ChangeEventSpecifier.Deletion:
                        row = GetRow(changedChannel);
                        TreeItem ti = this.GetTreeItem(row);
                        // An open node is collapsed before its line is removed.
                        if (ti.State == TreeItem.TreeItemState.Open)
                            CollapseNode(row, ti);
                        RemoveLine(row);
                        // The project is told about the selection change because the deleted
                        // channel's row is gone.
                        project.OnSelectionChanged(changedChannel,
                                                   new SelectionChangedEventArgs(this)); //deleted, so treeview must update
                        break;
                    default:
                        base.DeviceChanged(device, eventArgs);
                        break;
                }
            }
            finally
            {
                this.AutoSizeAll();
                this.Redraw = redraw;
            }
        }

        /// <summary>
        /// Buffer all functions of the specified devices to be displayed.<br />
        /// Device is an array of device object, normally containing only one element.
        /// It would contain the device and its repeater, only if this device has one.
        /// Only update TreeView, don't call a grid refresh.
        /// </summary>
        public Device[] Devices
        {
            set
            {
                bool redrawOld = this.Redraw;
                try
                {
                    this.Redraw = false;
                    // Rows are cleared only when devices were set before. On the first assignment
                    // the grid has no rows yet.
                    if (devices != null)
                    {
                        base.Redim(0, ColumnsCount);
                        LostFocusRow = -1; //grid rows deleted --> lost focus is not valid any more
                    }
                    // The value must not be null, because its Length is read next.
                    devices = value;
                    int row = 0;
                    ushort indent = 0;

                    // With fewer than two devices the grid stays empty. The return still passes
                    // through finally, so Redraw is restored.
                    if (devices.Length < 2)
                        return; //we need a repeater to see stuff

                    // Only the channels of the second device are listed as top-level nodes.
                    Channel[] chs = devices[1].Channels;
                    foreach(Channel ch in chs)
                        InsertLine(ref row, ch, indent); //insert all channel nodes
                    this.AutoSizeAll();
                }
                finally
                {
                    this.Redraw = redrawOld;
                }
            }
        }

        /// <summary>
        /// Set color of all rows corresponding to the objects, used by.
        /// </summary>
        /// <param name="project">Project object.</param>
        /// <param name="address">Address of object.</param>
        /// <param name="color">Color to be set.</param>
        protected override void SetColor(Project project, Item address, Color color)
        {
            // The found associations are kept in SearchedAssociations. Only those whose channel's
            // device belongs to this tree are coloured.
            SearchedAssociations = GetAssociations(project, address);

            foreach(Association assoc in SearchedAssociations)
            {
                Channel ch = assoc.CommunicationObject.Application.Channel;
                if (ForMe(ch.Device))
                {
                    int row = GetRow(ch);
                    TreeItem ti = this.GetTreeItem(row);
                    this.SetColor(row, ti.NameColumn, color, ti.Item);

                    // For an open node the rows below it are coloured too, up to RowsCount.
                    if (ti.State == TreeItem.TreeItemState.Open)
                    {
                        this.SetColor(row, RowsCount, assoc, ti.Item, color, true);
                    }
                }
            }
        }
    }
}
