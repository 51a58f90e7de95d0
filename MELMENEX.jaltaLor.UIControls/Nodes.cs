/*
 * Keeps each tree node's state under its Guid so the state outlives individual TreeItem objects;
 * None is never stored, and an absent id reads as None.
 */
using System;
using System.Collections;

namespace MELMENEX.jaltaLor.UIControls
{
    public class Nodes
	{
		Hashtable nodes;

		public Nodes()
		{
			nodes = new Hashtable();
		}

		public TreeItem.TreeItemState this[Guid id]
		{
			get
			{
				if(nodes.ContainsKey(id))
				{
					return (TreeItem.TreeItemState)nodes[id];
				}
				else
				{
					return TreeItem.TreeItemState.None;
				}
			}

			set
			{
				if(value != TreeItem.TreeItemState.None)
				{
					nodes[id] = value;
				}
				else
				{
					nodes.Remove(id);
				}
			}
		}

		public void CollapseAll()
		{
			// Iterates a copy because assigning to the live Hashtable while enumerating it would
			// make the enumerator throw.
			Hashtable clone = (Hashtable)nodes.Clone();
			IDictionaryEnumerator enumerator = clone.GetEnumerator();
			while(enumerator.MoveNext())
			{
				nodes[enumerator.Key] = TreeItem.TreeItemState.Closed;
			}
		}
	}
}
