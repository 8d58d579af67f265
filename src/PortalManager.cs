using UnityEngine;
using System.Collections;

// Portal manager singleton. Attached to an empty master GameObject.
public class PortalManager : MonoBehaviour {
    static PortalManager p_Instance = null; // Singleton instance

    public static PortalManager Singleton // Singleton accessor
    {
        get {
            if (p_Instance == null) // If we don't have an instance...
            {
                p_Instance = FindObjectOfType(typeof(PortalManager)) as PortalManager; // ...find one in the scene...
            }
            return p_Instance; // ...and return it.
        }
    }
    public GameObject prefabPortal;
    public bool enablePortalsByCornerVisbility;
    /// <summary>
    /// Exit must be set before Entrance, and Entrance before Rotation, since Rotation writes to the
    /// entrance transform.
    /// </summary>
    public GameObject Create(GameObject origin, Vector3 destination) {
        GameObject newPortal = ObjectPool.Singleton.Instantiate(prefabPortal, true);
        Portal p = newPortal.GetComponent<Portal>();
        p.ExitPosition = destination;
        p.Entrance = origin;
        p.Rotation = origin.transform.rotation;
        return newPortal;
    }
    public int ComparePortals(Portal a, Portal b) {
        float aa = (a.ExitPosition - a._camera.transform.position).sqrMagnitude;
        float ab = (b.ExitPosition - b._camera.transform.position).sqrMagnitude;
        return aa.CompareTo(ab);
    }
    /// <summary>
    /// A coroutine defers the sort one frame, so portals activated this frame are counted.
    /// </summary>
    public void Reorder() {
        StartCoroutine(_Reorder());
    }
    private IEnumerator _Reorder() {
        yield return null; // Wait for actual activity
        Portal[] ps = FindObjectsOfType(typeof(Portal)) as Portal[];
        System.Array.Sort(ps, ComparePortals);
        for (int i = 0; i < ps.Length; i++) {
            // The farthest exit gets the lowest depth and renders first, so depths run -1, -2 and
            // so on from nearest to farthest.
            ps[i]._camera.depth = -1 - i;
        }
    }
}
