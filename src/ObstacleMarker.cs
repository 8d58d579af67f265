/*
 * Whenever a main or portal camera is about to render this enabled marker, asks the tunnel manager
 * to generate its obstacle.
 */
using UnityEngine;
using System;

public class ObstacleMarker : MonoBehaviour {
	[NonSerialized]
	public int themeID;
	[NonSerialized]
	public GameObject obstacle;
	
	void OnWillRenderObject() {
		if (enabled){
			if(Camera.current.tag == "MainCamera"
			   || Camera.current.tag == "PortalCamera"){
				TunnelManager.Singleton.GenerateObstacle(this, themeID);
			}
		}
	}
}
