using UnityEngine;
using System.Collections;
using System;

public class SpeedHackDetector : MonoBehaviour {
	private void Start() {
		// Causes issues (e.g. input being recognized after unfocusing) if false
		Application.runInBackground = true;
		StartCoroutine("Timer");
	}
	
	private IEnumerator Timer() {
		int failureCounts = 0;
		while (true) {
			DateTime dt = DateTime.Now;
			
			// Changing this target miss time will change how sensitive the
			// detector is. If 0.1 (100 milliseconds) is changed to e.g. 0.05,
			// the detector will be more sensitive and result in more false
			// positives.
			yield return new WaitForSeconds(0.1f);
			
			TimeSpan span = DateTime.Now.Subtract(dt);
			
			// Resync - may be less accurate, but repeat failures need detection
			if (span.TotalSeconds < 0.12f) {
				failureCounts = 0;
			} else {
				// Speedhacks (and lag spikes) can make this detector fail.
				// Make sure this failing isn't a temporary spike, but a constant occurence.
				failureCounts++;
				// This takes more than 50 consecutive slow cycles, about 5 s or longer. The
				// counter resets after reporting, so it fires again on continued failure.
				if (failureCounts > 50) {
					gameObject.SendMessage("OnSpeedHackDetected", SendMessageOptions.DontRequireReceiver);
					failureCounts = 0;
				}
			}
		}
	}
}
