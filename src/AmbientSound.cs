/*
 * Plays the attached AudioSource from a random point in its clip when a collider enters this
 * trigger, and pauses it when one leaves. Each change waits a random delay of up to 0.3 seconds.
 */
using UnityEngine;
using System.Collections;

public class AmbientSound : MonoBehaviour {
	private AudioSource src;
	
	private void Awake() {
		src = GetComponent<AudioSource>();
	}

    private void OnTriggerEnter(Collider other) {
        if (this.enabled) {
            // Stopping by name cancels a delayed change that is still pending, so the latest
            // trigger event wins.
            StopCoroutine("StaggeredChange");
            StartCoroutine("StaggeredChange", true);
        }
    }
    private void OnTriggerExit(Collider other) {
        if (this.enabled) {
            StopCoroutine("StaggeredChange");
        }
        if (this.enabled) {
            StartCoroutine("StaggeredChange", false);
        }
    }

    private IEnumerator StaggeredChange(bool enable) {
        yield return new WaitForSeconds(Random.Range(0f, 0.3f));
        if (enable) {
            src.time = Random.Range(0f, src.clip.length);
            src.Play();
        } else {
            src.Pause();
        }
    }
}
