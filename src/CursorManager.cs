/*
 * Locks and hides the cursor on a left click, and unlocks and shows it again when Escape is
 * pressed.
 */
using UnityEngine;

public class CursorManager : MonoBehaviour {
	void Update () {
		if (Input.GetKeyDown ("escape") && Screen.lockCursor == true) {
			Screen.lockCursor = false;
			Screen.showCursor = true;
		}
		
		if (Input.GetMouseButtonDown (0) && Screen.lockCursor == false) {
			Screen.lockCursor = true;
			Screen.showCursor = false;
		}
	}
}
