/*
 * Shows a ranking string on a text mesh through a lazily found scene singleton; an empty string
 * hides the renderer, which starts hidden.
 */
using UnityEngine;
 
public class Ranking : MonoBehaviour
{
	private static Ranking p_Instance = null;
	public static Ranking Singleton
	{
		get
		{
			if (p_Instance == null)
			{
				p_Instance = FindObjectOfType(typeof(Ranking)) as Ranking;
			}
			
			return p_Instance;
		}
	}
	
	public void Start() {
		renderer.enabled = false;
	}
	
	public string ranking {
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
