/*
 * Moves the object in local Y and Z on a repeating cycle of length time. With syncAxis set it
 * moves along a line; otherwise it traces an ellipse with radii rangeX and rangeY. Pausing shifts
 * the start time by the paused span, so the motion resumes where it stopped.
 */
using UnityEngine;

public class Oscillator : MonoBehaviour {

	public float time = 2;
	public float rangeX = 0;
	public float rangeY = 0;
	public bool syncAxis = false;
	private float timeStart;
	private float timePause;
	
	void Awake() {
		timeStart = Time.time;
	}

	void Update () {
		float a = ((Time.time - timeStart) % time) / time; //0 to 1
		float sin = Mathf.Sin(a*Mathf.PI*2);
		float x;
		float y;
		if (syncAxis){
			x = sin*rangeX;
			y = sin*rangeY;
		}else{
			x = sin*rangeX;
			y = Mathf.Cos(a*Mathf.PI*2)*rangeY;
		}
		Vector3 p = transform.localPosition;
		p.y = x;
		p.z = y;
		transform.localPosition = p;
	}

	/// <summary>
	/// Call OnUnpause afterwards, because it relies on the pause time stored here.
	/// </summary>
	public void OnPause(){
		enabled = false;
		timePause = Time.time;
	}

	public void OnUnpause(){
		timeStart += Time.time - timePause;
		enabled = true;
	}
}
