/*
 * Recycles GameObjects by prefab name instead of creating and destroying them. Each name has a
 * used list and a free list. Objects first created here get an ObjectPoolNameTracker holding that
 * name, which Destroy reads to find the list to return them to. Returned objects are deactivated
 * and renamed with a ~ prefix, and the public Used and Free counters follow these list moves. Size
 * caches mesh bounds per object name.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectPool : MonoBehaviour
{
	public int Used = 0;
	public int Free = 0;

	/// <summary>
	/// Keyed by the prefab's name, so two prefabs sharing a name share one pool.
	/// </summary>
	private Dictionary<string, ObjectPoolType> types = new Dictionary<string, ObjectPoolType>();
	private Dictionary<string, Vector3> sizes = new Dictionary<string, Vector3>();
	
	private static ObjectPool p_Instance = null;
	public static ObjectPool Singleton
	{
		get
		{
			if (p_Instance == null)
			{
				p_Instance = FindObjectOfType(typeof(ObjectPool)) as ObjectPool;
			}
			
			return p_Instance;
		}
	}

	public GameObject Instantiate(GameObject original, bool enabled)
	{
		return Instantiate(original, Vector3.zero, Quaternion.identity, enabled);
	}

	public GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, bool enabled)
	{
		ObjectPoolType type;
		if (types.ContainsKey(original.name))
		{
			type = types[original.name];
		}
		else
		{
			type = new ObjectPoolType(original.name);
			types.Add(type.name, type);
		}

		GameObject result;
		if (type.free.Count > 0)
		{
			// Reuses the earliest returned object first.
			result = type.free[0];
			type.free.RemoveAt(0);
			Free --;
		}
		else
		{
			result = Instantiate(original, position, rotation) as GameObject;
			result.transform.parent = gameObject.transform;

			ObjectPoolNameTracker tracker = result.AddComponent<ObjectPoolNameTracker>();
			tracker.prefabName = original.name;

			// Only newly created objects receive OnPoolStartup; reused ones do not.
			result.BroadcastMessage("OnPoolStartup", SendMessageOptions.DontRequireReceiver);
		}

		result.transform.position = position;
		result.transform.rotation = rotation;
		type.used.Add(result);
		Used ++;

		if (enabled == true)
		{
			result.SetActiveRecursively(true);
		}
		else
		{
			result.SetActiveRecursively(false);
		}

		return result;
	}

	public void Destroy(GameObject destroyee)
	{
		if (destroyee != null)
		{
			destroyee.BroadcastMessage("OnPoolDestroy", destroyee, SendMessageOptions.DontRequireReceiver);
			ObjectPoolNameTracker tracker = destroyee.GetComponent<ObjectPoolNameTracker>();
			if (tracker != null)
			{
				if (types.ContainsKey(tracker.prefabName))
				{
					ObjectPoolType type = types[tracker.prefabName];
					if (type.used.Contains(destroyee))
					{
						// Only objects currently checked out are moved, so returning the same
						// object twice has no further effect.
						destroyee.SetActiveRecursively(false);

						type.free.Add(destroyee);
						type.used.Remove(destroyee);
						destroyee.name = "~" + tracker.prefabName;
						Used --;
						Free ++;
					}
				}
				else
				{
					Debug.Log("Destroying unknown type " + tracker.prefabName);
				}
			}
			else
			{
				Debug.Log("Destroying non-pooled (opnt) object " + destroyee.name);
			}
		}
	}

	public void RepoolAll()
	{
		foreach (ObjectPoolType type in types.Values)
		{
			// Entries destroyed elsewhere compare equal to null in Unity. Dropping them keeps Used
			// in step and keeps Destroy from receiving null, which would leave the list unchanged
			// and the loop below spinning.
			Used -= type.used.RemoveAll(obj => obj == null);
			while (type.used.Count > 0)
			{
				// Each Destroy moves the last used object to free, shrinking the list until the
				// loop ends.
				Destroy(type.used[type.used.Count - 1]);
			}
		}
	}

	public void ReallyDestroy()
	{
		GameObject obj;
		foreach (ObjectPoolType type in types.Values)
		{
			// Each pass takes one free and one used object and destroys them for real, until both
			// lists are empty.
			while (type.free.Count > 0 || type.used.Count > 0)
			{
				if (type.free.Count > 0)
				{
					obj = type.free[type.free.Count - 1];
					type.free.RemoveAt(type.free.Count - 1);
					Object.Destroy(obj);
				}
				if (type.used.Count > 0)
				{
					obj = type.used[type.used.Count - 1];
					type.used.RemoveAt(type.used.Count - 1);
					Object.Destroy(obj);
				}
			}
		}
		types = new Dictionary<string, ObjectPoolType>();
	}

	/// <summary>
	/// Measures the world-space box spanning the bounds corners of every child mesh, seeded by the
	/// first mesh; with no meshes the size is zero. The result is cached by name, so later moves,
	/// or other objects with the same name, reuse the first measurement.
	/// </summary>
	public Vector3 Size(GameObject obj)
	{
		if (!sizes.ContainsKey(obj.name))
		{
			Vector3 min = Vector3.zero;
			Vector3 max = Vector3.zero;
			MeshFilter[] objs;
			objs = obj.GetComponentsInChildren<MeshFilter>(true);
			foreach (MeshFilter mf in objs)
			{
				Vector3 tMin = mf.transform.TransformPoint(mf.mesh.bounds.min);
				Vector3 tMax = mf.transform.TransformPoint(mf.mesh.bounds.max);
				min = mf == objs[0] ? tMin : Vector3.Min(min, tMin);
				max = mf == objs[0] ? tMax : Vector3.Max(max, tMax);
			}
			sizes.Add(obj.name, max - min);
		}
		return sizes[obj.name];
	}
}
