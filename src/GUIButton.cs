/*
 * Drives a mesh-based button: a child TextMesh shows the label, and child objects named Fill and
 * Outline form the background. While Enabled, the mouse messages swap the outline for the fill on
 * hover and turn the text black. A disabled button shows grey text and ignores hover and press.
 */
using UnityEngine;

public class GUIButton : MonoBehaviour {
    // Caching
    private GameObject _fill, _outline;
    private TextMesh _textMesh;
	
    // Configurable from Unity dialog box
	public string defaultText = "Text";
	public bool defaultEnabled = true;
	
	// Client-accessible variables
	private string _text;
	public string Text {
		get {
			return _text;
		}
		set {
			_text = value;
			// Awake must set _textMesh before Text is first assigned, or this line throws.
			_textMesh.text = Text;
		}
	}
	private bool _enabled;
	public bool Enabled {
		get { return _enabled; }
		set {
			_enabled = value;
			// The null check lets Enabled be assigned before Awake has found the TextMesh; the
			// colour then waits for Awake's own assignment.
			if (_textMesh != null) {
				if (_enabled)
					_textMesh.renderer.material.color = Color.white;
				else
					_textMesh.renderer.material.color = Color.grey;
			}
		}
	}
	
	private void Awake() {
		_textMesh = GetComponentInChildren<TextMesh>();
        Text = defaultText;
		
        _fill = transform.FindChild("Fill").gameObject;
        _outline = transform.FindChild("Outline").gameObject;

        _outline.renderer.enabled = true;

		Enabled = defaultEnabled;
	}
	
    // Simple mouse enter: fill background and inversion
    private void OnMouseEnter() {
		if (_enabled) {
	        _fill.renderer.enabled = true;
	        _outline.renderer.enabled = false;
	        _textMesh.renderer.material.color = Color.black;
		}
    }
    private void OnMouseLeave() {
		if (_enabled) {
	        _fill.renderer.enabled = false;
	        _outline.renderer.enabled = true;
	        _textMesh.renderer.material.color = Color.white;
		}
    }
    private void OnMouseDown() {
		if (_enabled) {
	        _outline.renderer.enabled = true;
	        _textMesh.renderer.material.color = Color.black;
		}
    }
}
