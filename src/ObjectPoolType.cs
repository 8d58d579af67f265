/*
 * Holds one pool bucket per prefab name: checked-out objects sit in used and returned ones in
 * free.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectPoolType
{
	public string name = string.Empty;
	public List<GameObject> used = new List<GameObject>();
	public List<GameObject> free = new List<GameObject>();

	public ObjectPoolType(string typeName)
	{
		name = typeName;
	}
}
