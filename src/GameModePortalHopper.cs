/*
 * Runs a phased game mode in which an orb-collecting phase alternates with a portal-finding phase,
 * and progress is shown on the shared Meter. Orbs come from ObjectPool as tunnel sections are
 * generated and are recorded per section in perTunnelItems. They go back to the pool when their
 * section unloads, when a phase ends or at shutdown. Each collected orb counts toward the phase
 * target and raises the target speed by 10, and OnGameTick eases the player toward that speed.
 * OnGameSetup resets the phase count and opens the first phase.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameModePortalHopper : GameMode
{
	public GameObject prefabOrb;

	public Meter meter;
	public GUIButton guiStartButton;
	public GUIInputBox guiName;

	private const int PhaseFindPortal = 0;
	private const int PhaseCollectOrbs = 1;
	private const int PhaseMax = 1;

	private float phaseTarget;
	private float phaseCurrent;
	private int phaseNumber = 1;
	private int phase = PhaseCollectOrbs;
	private int phaseBeforePortal = PhaseCollectOrbs;
	private int _fastestSpeed = 100;
	private int _initialSpeed = 100;
	private securefloat _sfTargetSpeed = new securefloat();

	/// <summary>
	/// Maps each tunnel section to the pooled items placed in it; a section gets an entry only once
	/// it receives its first item.
	/// </summary>
	private Dictionary<GameObject, List<GameObject>> perTunnelItems = new Dictionary<GameObject, List<GameObject>>();

	void AddTunnelItem(GameObject tunnel, GameObject item)
	{
		List<GameObject> itemList;
		if (perTunnelItems.ContainsKey(tunnel))
		{
			itemList = perTunnelItems[tunnel];
		}
		else
		{
			itemList = new List<GameObject>();
			perTunnelItems.Add(tunnel, itemList);
		}

		itemList.Add(item);
	}

	void RemoveTunnelItems()
	{
		foreach (List<GameObject> itemList in perTunnelItems.Values)
		{
			foreach (GameObject item in itemList)
			{
				ObjectPool.Singleton.Destroy(item);
			}
		}

		perTunnelItems = new Dictionary<GameObject, List<GameObject>>();
	}

	void RemoveTunnelItems(GameObject tunnel)
	{
		if (perTunnelItems.ContainsKey(tunnel))
		{
			List<GameObject> itemList = perTunnelItems[tunnel];
			foreach (GameObject item in itemList)
			{
				ObjectPool.Singleton.Destroy(item);
			}
			perTunnelItems.Remove(tunnel);
		}
	}

	#region game phases

	/// <summary>
	/// A portal phase is followed by a collecting phase, and any other phase by a portal phase.
	/// Integer Random.Range excludes its upper bound, so Range(1, 2) can only give 1, which is
	/// PhaseCollectOrbs.
	/// </summary>
	void NewPhase()
	{
		phaseNumber++;
		if (phase == PhaseFindPortal)
		{
			phase = Random.Range(PhaseFindPortal + 1, PhaseMax + 1);
		}
		else
		{
			phaseBeforePortal = phase;
			phase = PhaseFindPortal;
		}
		SetupPhase();
	}

	void SetupPhase()
	{
		string phaseTitle = string.Empty;
		switch (phase)
		{
			// The portal phase keeps phaseTarget and phaseCurrent from the phase before, so the
			// meter opens with those values.
			case PhaseFindPortal :
				phaseTitle = "FIND THE PORTAL!";
				break;
			case PhaseCollectOrbs :
				phaseTitle = "COLLECT THE ORBS";
				phaseCurrent = 0f;
				// Integer Random.Range excludes the upper bound: at phase 3 it picks 1 or 2,
				// giving a target of 5 or 10 orbs.
				phaseTarget = Random.Range(1, phaseNumber) * 5;
				break;
		}

		meter.Text = "PHASE " + phaseNumber + ": " + phaseTitle;
		meter.Max = phaseTarget;
		meter.Current = phaseCurrent;
		meter.Show();
	}

	void SetPhaseProgress()
	{
		meter.Current = phaseCurrent;

		Debug.Log(phaseCurrent + ", " + meter.Current);
		// The portal phase ends only when progress drops below zero; other phases end once the orb
		// count reaches the target.
		if (phase == PhaseFindPortal)
		{
			if (phaseCurrent < 0)
			{
				EndPhase();
			}
		}
		else
		{
			if (phaseCurrent >= phaseTarget)
			{
				EndPhase();
			}
		}
	}

	void EndPhase()
	{
		Meter.Singleton.Hide();
		RemoveTunnelItems();
		NewPhase();
	}

	#endregion
	#region phase - CollectOrbs

	/// <summary>
	/// Fires rays up to 1000 units long in random directions from the section's origin. Each hit
	/// places an orb 20 units back toward the origin, or at the origin if the wall is nearer. Rays
	/// that hit nothing add no orb, so the 0 to 4 attempts can yield fewer orbs.
	/// </summary>
	void PhaseCollectOrbs_OnGenerateTunnel(GameObject section)
	{
		Vector3 position = section.transform.position;
		int orbs = Random.Range(0, 5);

		for (int i = 0; i < orbs; i++)
		{
			Vector3 direction = Random.onUnitSphere;
			RaycastHit raycastHit;
			if (Physics.Raycast(position, direction, out raycastHit, 1000f))
			{
				Vector3 locationOrb = Vector3.MoveTowards(raycastHit.point, position, 20f);

				GameObject objOrb = ObjectPool.Singleton.Instantiate(prefabOrb, locationOrb, Quaternion.identity, true);
				objOrb.name = "Orb";
				AddTunnelItem(section, objOrb);
			}
		}
	}

	#endregion

	public override string ModeID
	{
	    get { return prefix + "-" + _initialSpeed; }
	}

	public override GameMode.HighScoreModes HighScoreMode
	{
	    get { return GameMode.HighScoreModes.Ascending; }
	}

	public override void OnStartup()
	{
		meter = Meter.Singleton;
	}

	public override void OnSelected()
	{
		// With both speeds at 100, the start button is enabled.
		guiStartButton.Enabled = (_initialSpeed <= _fastestSpeed);
	}

	public override void OnDeselected()
	{
		guiStartButton.Enabled = true;
	}

	public override void OnGameSetup()
	{
		_sfTargetSpeed = _initialSpeed;
		Game.Singleton.firstSpeed = _sfTargetSpeed;

		phaseNumber = 0;
		phase = PhaseFindPortal;
		NewPhase();
	}

	public override void OnGameTick(float timePlayed)
	{
		// Moves the player's speed toward the target by at most 10 per second, so each orb's +10
		// takes about a second to reach.
		if (_sfTargetSpeed != Player.Singleton.speed)
		{
			Player.Singleton.speed = Mathf.MoveTowards((float)Player.Singleton.speed, (float)_sfTargetSpeed, 10f * Time.deltaTime);
		}
	}

	public override bool OnCollision(GameObject with, Vector3 point)
	{
		if (with.name == "Orb")
		{
			ObjectPool.Singleton.Destroy(with);
			// Drops the orb from every section's list, so a later RemoveTunnelItems does not hand
			// back an object that the pool may already have reused.
			foreach (List<GameObject> itemList in perTunnelItems.Values)
			{
				itemList.Remove(with);
			}

			phaseCurrent ++;
			SetPhaseProgress();

			_sfTargetSpeed += 10;

			return true;
		}
		return false;
	}

	public override void OnGenerateTunnel(GameObject section)
	{
		switch (phase)
		{
			case PhaseCollectOrbs :
				PhaseCollectOrbs_OnGenerateTunnel(section);
				break;
		}
	}

	public override void OnUnloadTunnel(GameObject section)
	{
		// Sections that never received items are ignored.
		RemoveTunnelItems(section);
	}

	public override void OnGameComplete(securefloat finalSpeed, float timePlayed)
	{
		
	}

	public override void OnGameShutdown()
	{
		Meter.Singleton.Hide();
		RemoveTunnelItems();
		perTunnelItems = new Dictionary<GameObject, List<GameObject>>();
	}
}
