/*
 * Single-line text field drawn on a child TextMesh. Focus enables the component, so Update reads
 * keystrokes only while focused, and a coroutine toggles a trailing bar every half second. Only
 * A–Z, digits, underscore and hyphen are kept, upper-cased, up to MaxLength characters. Each
 * change, whether through Text or typing, sends OnTextChange to the notifier object and redraws.
 */
using UnityEngine;
using System.Collections;

public class GUIInputBox : MonoBehaviour {
    public GameObject notifier;
    public int MaxLength = 20;
    public string Default;
    public bool DefaultFocused;
	private string _text;
	private bool _focused;
   
	public string Text {
		get {
			return _text;
		}
		set {
			_text = value;
			notifier.SendMessage("OnTextChange", this,
			                SendMessageOptions.DontRequireReceiver);
			UpdateDisplay();
		}
	}
	
	public bool Focused {
		get {
			return _focused;
		}
		set {
			_focused = value;
			UpdateDisplay();
			// Enabling the component switches keyboard handling on or off; StopAllCoroutines then
			// ends any earlier blink loop, so at most one runs.
			this.enabled = _focused;
			StopAllCoroutines();
			// A coroutine cannot start on an inactive object, so the blink starts only when the
			// object is active.
			if (this.enabled && gameObject.active) {
				StartCoroutine("FlashCursor");
			}
		}
	}
	
    private TextMesh _mesh;
    private bool _cursor;
	
	private void Awake() {
		_mesh = GetComponentInChildren<TextMesh>();
		Text = Default;
		Focused = DefaultFocused;
	}

    private void UpdateDisplay() {
        if (_focused && _cursor) {
            _mesh.text = _text + "|";
        } else {
            _mesh.text = _text;
        }
    }
    private void Update() {
        bool dirty = false;
		
		// Handle backspace here because for consistency reasons I'll allow
		// backspace to continue deleting if the key is held. String input
		// doesn't handle this.
        if (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete)) {
            if (_text.Length > 0) {
                _text = _text.Substring(0, _text.Length - 1);
                dirty = true;
            }
        } else {
            // Grab input from Unity
            string input = Input.inputString.ToUpper();

            // Loop through input and remove unallowed characters
            char c;
            for (int i = 0; i < input.Length; i ++) {
                c = input[i];

                // Backspace
                if (c == '\b') {
                    if (_text.Length > 0) {
                        _text = _text.Substring(0, _text.Length - 1);
                        dirty = true;
                    }
                } else if ((c >= 'A' && c <= 'Z') ||
                           (c >= '0' && c <= '9') ||
                            c == '_' || c == '-') {
                    // At MaxLength (default 20) extra characters are dropped; a '\b' later in the
                    // same input string can still free room for the ones after it.
                    if (_text.Length < MaxLength) {
                        _text += c;
                        dirty = true;
                    }
                }
            }
        }
		
        if (dirty) {
            notifier.SendMessage("OnTextChange", this,
                SendMessageOptions.DontRequireReceiver);
            UpdateDisplay();
        }
    }
    private IEnumerator FlashCursor() {
        while (true) {
            _cursor = !_cursor;
            UpdateDisplay();
            yield return new WaitForSeconds(0.5f);
        }
    }
}
