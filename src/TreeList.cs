/*
 * Keeps a forest of GameObjects, looked up by object in a dictionary, with the first object added
 * as a root stored as head. A child attaches only to a parent that is already present; for an
 * unknown parent the child is logged and dropped.
 */
using System.Collections.Generic;
using UnityEngine;

public class TreeList
{	
	public TreeNode head;	
	public Dictionary<GameObject, TreeNode> nodes = new Dictionary<GameObject, TreeNode>();
	public void Add(GameObject obj)
	{
		Add(null, obj);
	}
	public void Add(GameObject parent, GameObject obj)
	{
		if (parent != null)
		{
			if(nodes.ContainsKey(parent)) {
				TreeNode parentNode = nodes[parent];
				
				//create node
				TreeNode node = new TreeNode();
				node.parent = parentNode;
				node.value = obj;
				
				//add child
				parentNode.children.Add(node);
				
				//add to dictionary
				nodes.Add(obj,node);
			} else {
				Debug.Log ("I don't even..." + parent.name);
			}
		}
		else
		{
			TreeNode node = new TreeNode();
			node.value = obj;
			
			// Later root objects go into the dictionary but are not linked from head.
			if (head == null)
			{
				head = node;
			}
			
			nodes.Add(obj,node);
		}
	}
	public void Remove(GameObject obj)
	{
		// Drops only the dictionary entry; the node stays linked in its parent's children and in
		// head.
		nodes.Remove(obj);
	}
	
	public long Count
	{
		get
		{
			return nodes.Count;
		}
	}
}

public class TreeNode
{
	public TreeNode parent;
	public GameObject value;
	public List<TreeNode> children = new List<TreeNode>();
}
