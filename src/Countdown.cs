/*
 * Shows a countdown string on this object's text mesh, hiding the renderer at start and whenever
 * the string is empty.
 */
using UnityEngine;

public class Countdown : MonoBehaviour
{
	public void Start()
	{
		renderer.enabled = false;
	}

	public string countdown
	{
		set
		{
			if (value == string.Empty)
			{
				renderer.enabled = false;
			}
			else
			{
				GetComponent<TextMesh>().text = value;
				renderer.enabled = true;
			}
		}
	}

	/// <summary>
	/// The instance is found once and cached; it stays null until one exists.
	/// </summary>
	private static Countdown p_Instance = null;
	public static Countdown Singleton
	{
		get
		{
			if (p_Instance == null)
			{
				p_Instance = FindObjectOfType(typeof(Countdown)) as Countdown;
			}
			
			return p_Instance;
		}
	}
}
