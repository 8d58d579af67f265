/*
 * Records which pool name an instance belongs to, so it can be returned.
 */
using UnityEngine;

public class ObjectPoolNameTracker : MonoBehaviour
{
	public string prefabName;
}
