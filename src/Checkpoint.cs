/*
 * Activating a checkpoint with a linked section tells the tunnel manager that section was entered.
 */
using UnityEngine;

public class Checkpoint : MonoBehaviour {

	public GameObject section;
	
	public void Activate(){
		if (section!=null){
			TunnelManager.Singleton.EnterSection(section);
		}
	}
}
