using UnityEngine;

public class GameModeMomentum : GameMode
{
	public GameObject prefabOrb;
	/// <summary>
	/// Fuel level: while it is above zero the player speeds up, and at zero they slow down.
	/// </summary>
	private float fuel = 100;

	public override string ModeID
	{
		get {
			return "3";
		}
	}

	public override void OnStartup()
	{

	}
	
	public override void OnGameSetup()
	{
		Game.Singleton.firstSpeed = 20;
		fuel = 100;
	}
	
	public override void OnGameTick(float timePlayed)
	{
		if (fuel > 0)
		{
			Player.Singleton.speed += 5 * Time.deltaTime;
		}
		else
		{
			Player.Singleton.speed -= 5 * Time.deltaTime;
		}
		// Burns 2 per second, so a full 100 lasts 50 seconds without orbs, and it is clamped at
		// zero.
		fuel -= 2 * Time.deltaTime;
		if (fuel < 0)
			fuel = 0;
		LiveRank.Singleton.liveRank = ((int)fuel) + "";
		
	}

	public override bool OnCollision(GameObject with, Vector3 point)
	{
		if (with.name == "Orb")
		{
			ObjectPool.Singleton.Destroy(with);
			// Each orb adds 10 fuel, which is five seconds of burn.
			fuel += 10;
			return true;
		} else {
			return false;
		}
		
	}
	
	public override void OnGenerateTunnel(GameObject section)
	{
		
		// The integer Random.Range excludes its maximum, so each section gets 0 to 2 orbs.
		int n = Random.Range(0,3);
		for (int i=0; i<n; i++) {
			Vector3 pos = section.transform.position + Random.insideUnitSphere * 100;
			GameObject orb = ObjectPool.Singleton.Instantiate(prefabOrb, pos, Quaternion.identity, true);
			// OnCollision recognises orbs by this name.
			orb.name = "Orb";
		}
	}
	
}
