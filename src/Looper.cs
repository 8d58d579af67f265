/*
 * Loops two objects along the same offset half a cycle apart, with a period of five seconds, and
 * shows the logo only early in each cycle.
 */
using UnityEngine;

public class Looper : MonoBehaviour {

	public GameObject obj1;
	public GameObject obj2;
	public GameObject logo;
	private Vector3 pos;
	private Vector3 delta;
	private float timeSub;
	
	void Start () {
		pos = obj1.transform.localPosition;
		delta = obj2.transform.localPosition - pos;
	}
	
	void Update () {
		// x runs from 0 to 1 every 5 seconds, offset so the cycle restarts on enable. At x 0.25,
		// obj1 sits at pos plus half of delta and obj2 at pos plus 1.5 delta.
		float x = ((Time.time-timeSub-0.10f)/5)%1;
		obj1.transform.localPosition = pos + delta * x * 2;
		obj2.transform.localPosition = pos + delta * ((x+0.5f)%1) * 2;
		if (x < 0.48f){
			if (!logo.renderer.enabled){
				logo.renderer.enabled = true;
			}
		}else{
			if (logo.renderer.enabled){
				logo.renderer.enabled = false;
			}
		}
	}
	
	void OnEnable(){
		timeSub = Time.time;
	}
}
