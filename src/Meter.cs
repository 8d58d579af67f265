/*
 * Shows a fill level by easing a material's _Cutoff toward a desired value, with a label giving
 * the text and desired/max. Setting Current or Max calls Update directly. Update enables the
 * component while the shown value lags and disables it once caught up, so it only ticks while
 * animating.
 */
using UnityEngine;


public class Meter : MonoBehaviour {

	public Renderer alphaCutoffObject;
	public TextMesh textMesh;
	
	private float _current;
	private string _text = string.Empty;
	private float _desired;
	private float _max = 100;

	private static Meter _instance;
	
	public static Meter Singleton {
		get {
			if (!_instance){
				_instance = FindObjectOfType(typeof(Meter)) as Meter;
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Setting Max redraws the cutoff but not the label; the label changes on the next Current or
	/// Text set.
	/// </summary>
	public float Max {
		get {return _max;}
		set {_max = value; Update();}
	}
	
	public float Current {
		get {return _desired;}
		set {
			_desired = value;
			Update();
			UpdateText();
		}
	}
	
	public string Text {
		get {return _text;}
		set {
			_text = value;
			UpdateText();
			}
	}
	
	public void Show(){
		gameObject.SetActiveRecursively(true);
		Update();
	}
	
	public void Hide(){
		gameObject.SetActiveRecursively(false);
	}
	
	void Update () {
		// Moves at most 0.25 per call. With max 100, a value of 50 gives a cutoff of 1 - 0.5*0.9 =
		// 0.55.
		_current = Mathf.MoveTowards(_current, _desired, 0.25f);
		alphaCutoffObject.material.SetFloat("_Cutoff", 1-_current/_max*0.9f);
		if (enabled && _current == _desired){
			enabled = false;
		}else if (!enabled && _current != _desired){
			enabled = true;
		}
	}
	
	private void UpdateText(){
		// Truncates to whole numbers, so 42.9 of 100 reads (42/100).
		textMesh.text = Text + " (" + (int)_desired + "/" + (int)_max + ")";
	}
	

}
