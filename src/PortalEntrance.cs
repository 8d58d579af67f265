/*
 * Sits on each masked object of a portal entrance, holds the materials, tag and layer to restore,
 * and tells its Portal when a main or portal camera is about to draw it. Such a camera, if it is
 * not the portal's own, becomes the Viewer and makes the portal Visible. When the manager's corner
 * check is on, that camera also needs a clear line to the entrance centre or a box corner.
 */
using UnityEngine;

public class PortalEntrance : MonoBehaviour {
    public bool visible;
    public Portal portal;
    public Material[] originalMaterials;
    public string originalTag;
    public int originalLayer;

    private PortalManager pm;
	
    private void Start() {
        pm = PortalManager.Singleton;
    }
    /// <summary>
    /// Runs for each camera that draws this renderer, so a portal seen through another portal takes
    /// that portal's camera as its viewer.
    /// </summary>
    private void OnWillRenderObject() {
        Camera cam = Camera.current;
        // If this is an active camera...
        if (cam.tag == "MainCamera" || cam.tag == "PortalCamera") {
            // ...and it's not the camera we're using for this portal...
            if (cam != portal._camera) {
                // ...and customizations are disallowed or any one corner is visible...
                if (!pm.enablePortalsByCornerVisbility || 
				    PointVisible(cam.transform.position, portal._entrance.transform.position) ||
                    AnyPointsVisible(cam.transform.position, portal._entranceBoundsCorners)) {
					// ...then set this camera as the viewer and begin rendering this portal.
                    if (cam != portal.Viewer) {
                        portal.Viewer = cam;
                    }
                    // The flag makes this run once until Portal.LateUpdate clears it on its last
                    // helper, when the entrance leaves the viewer's frustum.
                    if (!visible) {
                        visible = true;
                        portal.Visible = true;
                    }
                }
            }
        }
    }
    private void OnPoolDestroy(GameObject destroyee) {
        portal.OnPoolDestroy(destroyee);
        originalTag = "";
        originalLayer = 0;
        visible = false;
    }
	
    /// <summary>
    /// A point counts as visible when the line from the camera hits nothing, or its first hit is
    /// the entrance object itself.
    /// </summary>
    private bool PointVisible(Vector3 pos, Vector3 point) {
        RaycastHit hit;
        if (!Physics.Linecast(pos, point, out hit))
			return true;
		if (hit.transform.gameObject == portal._entrance)
			return true;
		return false;
    }
    private bool AnyPointsVisible(Vector3 pos, Vector3[] points) {
        RaycastHit hit;
        foreach (Vector3 point in points) {
            if (!Physics.Linecast(pos, point, out hit))
                return true;
            if (hit.transform.gameObject == portal._entrance)
                return true;
        }
        return false;
    }
}
