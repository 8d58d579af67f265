using UnityEngine;

/// <summary>
/// Forwards a click to commandTarget as a named message; a missing receiver is silently ignored.
/// </summary>
public class GUIClick : MonoBehaviour {
    public GameObject commandTarget;
    public string command = "";
	
	// OnMouseClick adapted from OnMouseUpAsButton
    private void OnMouseClick() {
		// Disabled buttons will never call this
		GUIButton button = GetComponent<GUIButton>();
		// GUIMouse broadcasts OnMouseClick to disabled buttons too, so the check has to be made
		// here.
		if (button != null && !button.Enabled)
			return;
		
        commandTarget.SendMessage(command, SendMessageOptions.DontRequireReceiver);
    }
}
