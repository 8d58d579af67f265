/*
 * At Start, opens a portal from this object to the destination's position, then hides the
 * destination.
 */
using UnityEngine;

public class InstantPortal : MonoBehaviour {
    public GameObject destination;
    private void Start() {
        PortalManager.Singleton.Create(gameObject, destination.transform.position);
        destination.renderer.enabled = false;
    }
}
