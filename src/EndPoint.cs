/*
 * Marks the open end of a tunnel section. When a main or portal camera is about to render it and
 * no section is linked yet, it asks the tunnel manager to generate the next section in its theme.
 */
using UnityEngine;
using System;
using System.Collections;

public class EndPoint : MonoBehaviour {

	public bool alwaysPortal;
	public bool ignoreParentTexture;
	
	[NonSerialized]
	public int themeID;
	[NonSerialized]
	public GameObject sectionLink;

	/// <summary>
	/// Clears the theme and link when pooled, so a reused end point extends again.
	/// </summary>
	void OnPoolDestroy() {
		themeID = 0;
		sectionLink = null;
	}
	
	void OnWillRenderObject() {
		if (enabled && sectionLink==null){
			if(Camera.current.tag == "MainCamera"
			   || Camera.current.tag == "PortalCamera"){
				StartCoroutine("ExtendTunnels");
			}
		}
	}

	IEnumerator ExtendTunnels() {
		// Defers generation to the next frame instead of running it inside the render callback.
		yield return null;
		TunnelManager.Singleton.GenerateTunnel(this, themeID);
	}
}
