/*
 * After each frame's updates, renders the source camera into all six cubemap faces, since mask 63
 * sets six bits.
 */
using UnityEngine;

public class Reflector : MonoBehaviour {
	public Cubemap destinationCubemap;
	public Camera sourceCamera;
	
	void LateUpdate () {
		sourceCamera.RenderToCubemap(destinationCubemap, 63);
	}
}
