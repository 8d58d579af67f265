/*
 * Enables the start button and hides the missing-name warning only while the input box has text,
 * keeping defaultEnabled in step with Enabled.
 */
using UnityEngine;

public class NameEntryHandler : MonoBehaviour {

	public TextMesh noNameWarning;
	public GUIButton startButton;
	
	void OnTextChange(GUIInputBox inputBox){
		if (inputBox.Text != string.Empty){
			noNameWarning.renderer.enabled = false;
			startButton.Enabled = true;
			startButton.defaultEnabled = true;
		}else{
			noNameWarning.renderer.enabled = true;
			startButton.Enabled = false;
			startButton.defaultEnabled = false;
		}
	}
}
