using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace MELMENEX.jaltaLor.UIControls
{
    /// <summary>
    /// A selected node of an MWTreeView.
    /// </summary>
    public class MWTreeNodeWrapper
    {
        public MWTreeNodeWrapper(TreeNode node)
        {
            Node = node;
        }

        public TreeNode Node { get; private set; }
    }

    /// <summary>
    /// A tree view whose nodes are selected several at a time: Ctrl+click toggles a node, Shift+click
    /// adds the nodes between the last one and this one, a plain click selects this one alone.
    /// Selected nodes are drawn highlighted.
    /// </summary>
    public class MWTreeView : TreeView
    {
        private Hashtable selNodes = new Hashtable();
        private Hashtable checkedNodes = new Hashtable();
        private TreeNode lastNode;

        /// <summary>
        /// The selected nodes: the node is the key, an MWTreeNodeWrapper of it the value.
        /// </summary>
        public Hashtable SelNodes
        {
            get { return selNodes; }
            set { selNodes = value == null ? new Hashtable() : value; }
        }

        public Hashtable CheckedNodes
        {
            get { return checkedNodes; }
            set { checkedNodes = value == null ? new Hashtable() : value; }
        }

        /// <summary>
        /// Scrolls a newly selected node into view.
        /// </summary>
        public bool ScrollToSelNode { get; set; }

        public void ClearSelNodes()
        {
            ClearSelNodes(null);
        }

        /// <summary>
        /// Unselects the nodes but one; the selection starts a new table, so that a walk through
        /// the old one goes on.
        /// </summary>
        public void ClearSelNodes(TreeNode except)
        {
            Hashtable kept = new Hashtable();
            foreach (TreeNode node in selNodes.Keys)
            {
                if (node != except)
                {
                    node.BackColor = Color.Empty;
                    node.ForeColor = Color.Empty;
                }
                else
                {
                    kept.Add(node, selNodes[node]);
                }
            }
            selNodes = kept;
        }

        public void SelectNode(TreeNode node, bool changeSelNode)
        {
            if (!selNodes.ContainsKey(node))
                selNodes.Add(node, new MWTreeNodeWrapper(node));
            node.BackColor = SystemColors.Highlight;
            node.ForeColor = SystemColors.HighlightText;
            lastNode = node;
            if (changeSelNode)
                SelectedNode = node;
            if (ScrollToSelNode)
                node.EnsureVisible();
        }

        private void DeselectNode(TreeNode node)
        {
            node.BackColor = Color.Empty;
            node.ForeColor = Color.Empty;
            selNodes.Remove(node);
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            TreeNode node = e.Node;
            if ((ModifierKeys & Keys.Control) != 0)
            {
                if (selNodes.ContainsKey(node))
                    DeselectNode(node);
                else
                    SelectNode(node, false);
            }
            else if ((ModifierKeys & Keys.Shift) != 0 && lastNode != null && lastNode.Parent == node.Parent)
            {
                TreeNodeCollection siblings = node.Parent == null ? Nodes : node.Parent.Nodes;
                int from = Math.Min(lastNode.Index, node.Index), to = Math.Max(lastNode.Index, node.Index);
                TreeNode anchor = lastNode;
                for (int i = from; i <= to; i++)
                {
                    SelectNode(siblings[i], false);
                }
                lastNode = anchor;
            }
            else
            {
                ClearSelNodes();
                SelectNode(node, false);
            }
            base.OnAfterSelect(e);
        }
    }
}
