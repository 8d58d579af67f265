/*
 * Toggle-style button whose Value sets its look. When true, the Fill child shows and the label is
 * white; when false, the fill is hidden and the label is grey. The outline shows in both states.
 * Hover and press only tint the fill while the button is enabled and not already set, and nothing
 * in this class changes Value on click.
 */
using UnityEngine;

public class GUIRadioButton : MonoBehaviour {
    // Caching
    private GameObject _fill, _outline;
    private TextMesh _textMesh;
	
    // Configurable from Unity dialog box
	public string defaultText = "";
	public bool defaultEnabled = true;
	public bool defaultValue = false;
	
	// Client-accessible variables
	private string _text;
	public string Text {
		get {
			return _text;
		}
		set {
			_text = value;
			_textMesh.text = Text;
		}
	}

	private bool _enabled;
	public bool Enabled {
		get { return _enabled; }
		set {
			_enabled = value;
		}
	}

	private bool _value;
	public bool Value {
		get { return _value; }
		set {
			_value = value;
			SetValue();
		}
	}
	
	private void Awake() {
		_textMesh = GetComponentInChildren<TextMesh>();
        Text = defaultText;
		
        _fill = transform.FindChild("Fill").gameObject;
        _outline = transform.FindChild("Outline").gameObject;

		Enabled = defaultEnabled;
	}
	
    // Simple mouse enter: fill background and inversion
    private void OnMouseEnter() {
		if (_enabled && !_value) {
	        _fill.renderer.enabled = true;
	        // A grey fill marks hover; OnMouseDown turns it white while the button is held.
	        _fill.renderer.material.color = Color.grey;
	        _outline.renderer.enabled = false;
		}
    }
    private void OnMouseLeave() {
		if (_enabled && !_value) {
			SetValue(); // Reestablish visibility of × and outline
		}
    }
    private void OnMouseDown() {
		if (_enabled && !_value) {
			_fill.renderer.material.color = Color.white;
		}
    }
	
	/// <summary>
	/// Used by the Value setter and by OnMouseLeave, which restores the resting look after hover
	/// tints.
	/// </summary>
	private void SetValue() {
		// Handle X and outline
		if (_value) {
			_fill.renderer.enabled = true;
			_textMesh.renderer.material.color = Color.white;
		} else {
			_fill.renderer.enabled = false;
			_textMesh.renderer.material.color = Color.grey;
		}
		_outline.renderer.enabled = true;
	}
}
