/*
 * Sets the text of a text mesh through a scene singleton found lazily on first access; the
 * renderer stays hidden until a non-empty string is assigned.
 */
using UnityEngine;
 
public class DeathSpeed : MonoBehaviour
{
	private static DeathSpeed p_Instance = null;
	public static DeathSpeed Singleton
	{
		get
		{
			if (p_Instance == null)
			{
				p_Instance = FindObjectOfType(typeof(DeathSpeed)) as DeathSpeed;
			}
			
			return p_Instance;
		}
	}

	public void Start() {
		renderer.enabled = false;
	}

	public string deathspeed {
        get {
			return GetComponent<TextMesh>().text;
		}
		set {
			// An empty string only hides the renderer and keeps the old text, which the getter
			// still returns.
			if (value == string.Empty) {
				renderer.enabled = false;
			} else {
				GetComponent<TextMesh>().text = value;
				renderer.enabled = true;
			}
		}
	}
}
