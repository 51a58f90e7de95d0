/*
 * Wraps an Item as one row of a TreeGrid, together with its parent, indent level and editor
 * column. The state is mirrored into the grid's Nodes table under the item's ID, so it outlives
 * this TreeItem.
 */
using MELMENEX.jaltaLor.GeneralLogic;

namespace MELMENEX.jaltaLor.UIControls
{
    public class TreeItem
    {
        public enum TreeItemState
        {
            None,
            Closed,
            Open,
            EditorRow,
        };

        Item parentItem, item;
        ushort indentLevel;
        TreeItemState state;
        TreeGrid treeGrid;
        int editorColumn = -1;

        public TreeItem(TreeGrid treeGrid, Item parentItem, Item item, ushort indentLevel)
        {
            Init(treeGrid, parentItem, item, indentLevel);
        }

        /// <summary>
        /// Copies only the grid, parent, item and indent, so the copy's state starts as None and
        /// its EditorColumn as -1.
        /// </summary>
        public TreeItem(TreeItem treeItem)
        {
            Init(treeItem.treeGrid, treeItem.parentItem, treeItem.Item, treeItem.IndentLevel);
        }

        private void Init(TreeGrid treeGrid, Item parentItem, Item item, ushort indentLevel)
        {
            this.treeGrid = treeGrid;
            this.parentItem = parentItem;
            this.item = item;
            this.indentLevel = indentLevel;
        }

        public Item ParentItem
        {
            get
            {
                return parentItem;
            }
        }

        public Item Item
        {
            get
            {
                return item;
            }
        }

        public ushort IndentLevel
        {
            get
            {
                return indentLevel;
            }
            set
            {
                indentLevel = value;
            }
        }

        public TreeItemState State
        {
            get
            {
                return state;
            }

            set
            {
                // The value is written to the grid's table first, and None removes the ID from
                // that table.
                treeGrid.Nodes[item.ID] = value;
                state = value;
            }
        }

        public int EditorColumn
        {
            get
            {
                return editorColumn;
            }
            set
            {
                editorColumn = value;
            }
        }

        /// <summary>
        /// The name sits one column to the right of the indent; for example, indent 2 gives column
        /// 3.
        /// </summary>
        public int NameColumn
        {
            get
            {
                return indentLevel + 1;
            }
        }
    }
}
