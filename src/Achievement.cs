/*
 * Shows a message on a text mesh and blanks it two seconds later.
 */
using UnityEngine;
using System.Collections;

public class Achievement : MonoBehaviour
{
	private static Achievement p_Instance = null;
	public static Achievement Singleton
	{
		get
		{
			if (p_Instance == null)
			{
				p_Instance = FindObjectOfType(typeof(Achievement)) as Achievement;
			}
			
			return p_Instance;
		}
	}

	public TextMesh text;

	public void Display(string information)
	{
		text.text = information;
		// Stopping the earlier timer keeps an older clear from blanking this newer message early.
		StopAllCoroutines();
		StartCoroutine(ClearDisplay());
	}

	private IEnumerator ClearDisplay()
	{
		yield return new WaitForSeconds(2f);
		text.text = string.Empty;
	}
}
