/*
 * Shows a rank string on a text mesh through a lazily found scene singleton; an empty string hides
 * the renderer, which starts hidden.
 */
using UnityEngine;
 
public class LiveRank : MonoBehaviour
{
	private static LiveRank p_Instance = null;
	public static LiveRank Singleton
	{
		get
		{
			if (p_Instance == null)
			{
				p_Instance = FindObjectOfType(typeof(LiveRank)) as LiveRank;
			}
			
			return p_Instance;
		}
	}
	
	public void Start() {
		renderer.enabled = false;
	}
	
	public string liveRank {
		set {
			if (value == string.Empty) {
				renderer.enabled = false;
			} else {
				GetComponent<TextMesh>().text = value;
				renderer.enabled = true;
			}
		}
	}
}
