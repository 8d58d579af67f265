using UnityEngine;

// GUIMouse: Attached to the camera that is rendering the in-game GUI,
//           this in-game mouse handler will send OnMouseEnter/Leave,
//           OnMouseDown and OnMouseClick to the object under the cursor.

public class GUIMouse : MonoBehaviour {
    private GameObject _lastOver = null;
	
    /// <summary>
    /// Replaces Unity's built-in mouse events with a raycast from this camera, so only colliders
    /// are hit.
    /// </summary>
    private void Update() {
        Ray ray = camera.ScreenPointToRay(Input.mousePosition);

        // One point in the scene (not GUI) can collide at most
        GameObject over = null;
        RaycastHit rayHit;
        if (Physics.Raycast(ray, out rayHit)) {
            over = rayHit.transform.gameObject;
        }

        // Handle mouse moving off something
        if (over != _lastOver) {
            if (_lastOver)
                _lastOver.BroadcastMessage("OnMouseLeave",
                    SendMessageOptions.DontRequireReceiver);

            _lastOver = over;

            if (_lastOver)
                _lastOver.BroadcastMessage("OnMouseEnter",
                    SendMessageOptions.DontRequireReceiver);
            
        }
        if (Input.GetMouseButtonDown(0) && _lastOver) {
            _lastOver.BroadcastMessage("OnMouseDown",
                SendMessageOptions.DontRequireReceiver);
        }
        // Release fires a click on whatever is under the cursor now, even if the press began
        // elsewhere.
        if (Input.GetMouseButtonUp(0) && _lastOver) {
            // Adapted from OnMouseUpAsButton
            _lastOver.BroadcastMessage("OnMouseClick",
                SendMessageOptions.DontRequireReceiver);
            // Make inputbox regain focus if necessary
            _lastOver.BroadcastMessage("OnMouseEnter",
                SendMessageOptions.DontRequireReceiver);
        }
    }
}
