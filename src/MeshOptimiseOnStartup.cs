/*
 * On Awake, waits a random 0.1 to 1 second and then merges the child meshes into triangle strips,
 * which spreads the work when many objects start together.
 */
using UnityEngine;

public class MeshOptimiseOnStartup : MonoBehaviour 
{
	private bool optimised = false;
	void Awake()
	{
		if (!optimised)
		{
			optimised = true;
			StartCoroutine(StaggeredOptimiser());
		}
	}
	
	private System.Collections.IEnumerator StaggeredOptimiser()
	{
		yield return new WaitForSeconds(Random.Range(0.1f, 1.0f));
		MeshOptimiser.Process(gameObject, true);
	}
}
