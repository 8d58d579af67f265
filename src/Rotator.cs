/*
 * Spins its object every frame at a per-axis rate chosen at random in Awake, and stops spinning
 * while paused by disabling itself.
 */
using UnityEngine;
 
 public class Rotator : MonoBehaviour {
     public Vector3 rotate;
     
     void Awake(){
         // The inspector value is a limit: a rotate.x of 30 becomes a rate anywhere from -30 to 30
         // degrees per second.
         rotate.x = Random.Range(-rotate.x, rotate.x);
         rotate.y = Random.Range(-rotate.y, rotate.y);
         rotate.z = Random.Range(-rotate.z, rotate.z);
     }
     
     // Update is called once per frame
     void Update () {
         transform.Rotate(rotate * Time.deltaTime);
     }
     
     public void OnPause() {
         enabled = false;
     }	
     public void OnUnpause() {
         enabled = true;
     }
 }
