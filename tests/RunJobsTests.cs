/*
 * Plays whole runs through the game's own input and stepping, and checks each stage: the countdown
 * and ramp, steering, tunnel growth and pruning, portals, live rank, pause, crash and leaving the
 * tunnel. RunTest supplies the shared helpers: Go starts a run the way a player does, Shown reads
 * HUD text only while its renderer is on, and Node looks up a live section by name. Tests step the
 * engine in fixed slices inside bounded loops, so a state that never arrives makes the following
 * assert fail rather than hang. All state is read through the Player and TunnelManager singletons.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using Xunit;

// Base for the run jobs: the craft, the tunnels, a run started as the player starts it.
public abstract class RunTest : GameTest {
	protected static Player P { get { return Player.Singleton; } }
	protected static TunnelManager TM { get { return TunnelManager.Singleton; } }

	/// <summary>
	/// The default tracker is a loopback address on port 1. J20 needs a real score server, so it
	/// calls Launch with its own URL instead of using Go.
	/// </summary>
	protected static void Go(string tracker = "http://127.0.0.1:1/") {
		Launch(tracker);
		Host.Type("PILOT");
		Host.Click("ButtonGo");
	}

	// A HUD text as the screen shows it: empty while hidden.
	protected static string Shown(string name) {
		// GameObject.Find returns null for a missing object, so an unknown name throws here
		// instead of reading as hidden.
		return GameObject.Find(name).renderer.enabled ? Text(name) : "";
	}

	protected static bool Near(Vector3 a, Vector3 b, float d = 0.1f) {
		return (a - b).magnitude < d;
	}

	protected static GameObject Node(string name) {
		// Single throws unless exactly one live section has the name, so this only works while
		// names like "1-2-Straight" are unique in the tree.
		return TM.tree.nodes.Keys.Single(s => s.name == name);
	}
}

public class RunJobsTests : RunTest {
	[Fact]
	public void J15_StartARun_CountdownRampFogMenuCrosshairIntro() {
		Launch();
		Host.Type("PILOT");
		// Fog reaches 200 on the menu; after the countdown it is expected at 1299–1300.
		Assert.Equal(200, RenderSettings.fogEndDistance);
		Host.Click("ButtonGo");
		// Start speed 100: 100 / 30 = 3 intro sections end to end from the origin.
		Assert.True(Node("2-3-Straight").transform.position == new Vector3(800, 0, 0));
		List<string> counts = new List<string>();
		float speed = 0;
		// At most 80 steps of 0.05 s, that is 4 s, stopping once GO shows.
		for (int i = 0; i < 80 && Shown("Countdown") != "GO"; i++) {
			// Only changes of the countdown text are recorded, so counts holds the sequence of
			// values shown, with no repeats.
			if (counts.LastOrDefault() != Shown("Countdown")) counts.Add(Shown("Countdown"));
			// Speed never drops during the countdown and stays under 100, so the ramp only climbs.
			Assert.True(P.speed >= speed && P.speed < 100);
			speed = (float)P.speed;
			Engine.Step(0.05f);
		}
		Assert.Equal(new[] { "3", "2", "1" }, counts);
		Assert.Equal(100f, (float)P.speed);
		Assert.InRange(RenderSettings.fogEndDistance, 1299, 1300);
		Assert.True(GameObject.Find("Menu").transform.localScale == Vector3.zero);
		Assert.True(Game.Singleton.crosshair.enabled && Screen.lockCursor && !Screen.showCursor);
	}

	[Fact]
	public void J16_Steering_InvertAndMouseModeRespected_DoubleTapBarrelRoll() {
		Launch();
		Host.Type("PILOT");
		Host.Click("ButtonOptions");
		Run(2);
		Host.Click("ButtonMInvOn");
		Host.Click("ButtonBack");
		Run(2);
		Host.Click("ButtonGo");
		// Four seconds at 0.05 s steps take the countdown past GO before any steering input.
		Run(4, 0.05f);
		// Inverted: pushing up dips the nose.
		Engine.SetAxis("Vertical", 1);
		Engine.Step(0.05f);
		Engine.SetAxis("Vertical", 0);
		Assert.True(P.transform.forward.y < -0.01f);
		// Relative mode: the cursor right of centre turns right (toward -z), the axes count no more.
		Engine.SetMousePosition(1024, 384);
		// The horizontal axis is then pushed left (-1), yet the craft still turns right, which
		// shows the axis is ignored in this mode.
		Game.Singleton.ButtonMModeRel();
		Engine.SetAxis("Horizontal", -1);
		Engine.Step(0.05f);
		Assert.True(P.transform.forward.z < -0.01f);
		Engine.SetAxis("Horizontal", 0);
		Engine.SetMousePosition(512, 384);
		// Press, release, press, release in four 0.05 s steps makes a double tap.
		foreach (float roll in new float[] { 1, 0, 1, 0 }) {
			Engine.SetAxis("Roll", roll);
			Engine.Step(0.05f);
		}
		Run(0.6f, 0.05f);
		// Upside down 0.6 s later, then upright after another 0.8 s, so the roll completes instead
		// of holding.
		Assert.True(P.transform.up.y < -0.8f);
		Run(0.8f, 0.05f);
		Assert.True(P.transform.up.y > 0.9f);
	}

	[Fact]
	public void J17_EndlessTunnel_GrowsFromTheTheme_ThirtyKept_ObstaclesAtMarkers() {
		Go();
		Run(6.5f, 0.05f);
		Assert.True(TM.tree.Count >= 30);
		// Passes only if at least one live section is named after a non-Straight section of theme
		// 0.
		Assert.Contains(TM.tree.nodes.Keys, s => TM.themes[0].sections.Any(t => t.name != "Straight" && s.name.EndsWith("-" + t.name)));
		// First throws if no marker has received an obstacle yet.
		ObstacleMarker m = Object.FindObjectsOfType(typeof(ObstacleMarker)).Cast<ObstacleMarker>().First(o => o.obstacle);
		Assert.True(!m.enabled && m.obstacle.active && m.obstacle.GetComponent<Obstacle>());
		Assert.True(m.obstacle.transform.position == m.transform.position);
	}

	[Fact]
	public void J18_Checkpoint_PrunesBehind_BackToPool_ReverserMoves() {
		Go();
		GameObject first = Node("1-Straight"), second = Node("1-2-Straight");
		// Up to 200 steps (10 s) until the second intro section heads the tree, meaning the craft
		// has entered it.
		for (int i = 0; i < 200 && TM.tree.head.value != second; i++) Engine.Step(0.05f);
		// The first section leaves the tree at once. Its deactivation and the pool name
		// "~Straight" only show after a further 0.2 s.
		Assert.False(TM.tree.nodes.ContainsKey(first));
		Run(0.2f, 0.05f);
		Assert.False(first.active);
		Assert.Equal("~Straight", first.name);
		// On the entered section's entrance, facing back, open for sections behind.
		Assert.True(TM.reverser.transform.position == new Vector3(400, 0, 0));
		Assert.True(TM.reverser.transform.right == -Vector3.right);
		Assert.Contains(TM.reverser.GetComponent<EndPoint>(), TM.endPoints);
		// With only the reverser open and too few sections, the top-up builds behind from it.
		EndPoint back = TM.reverser.GetComponent<EndPoint>();
		// Clearing the link reopens the reverser. The tree is then reduced to the second section
		// alone, with the reverser as the only open end.
		back.sectionLink = null;
		TM.tree = new TreeList();
		TM.tree.Add(second);
		TM.endPoints = new List<EndPoint> { back };
		Run(0.3f, 0.05f);
		Assert.True(back.sectionLink);
	}

	[Fact]
	public void J19_Portal_CameraOnWhileSeen_CraftMovedToExit() {
		// The F3 key below only works in editor mode.
		Engine.IsEditor = true;
		Launch();
		Host.Type("PILOT");
		// F3: the next section placed (the intro's second) goes through a portal.
		Host.Key("f3");
		Host.Click("ButtonGo");
		// Selects the portal whose entrance is at x 400, where the intro's second section begins.
		Portal portal = Object.FindObjectsOfType(typeof(Portal)).Cast<Portal>().Single(p => p.EntrancePosition == new Vector3(400, 0, 0));
		Vector3 exit = portal.ExitPosition;
		GameObject entrance = portal._entrance;
		// The portal camera must be on at each step until the craft reaches x 395.
		for (int i = 0; i < 150 && P.transform.position.x < 395; i++) {
			Engine.Step(0.05f);
			Assert.True(portal._camera.enabled);
		}
		Run(0.2f, 0.05f);
		Assert.True(Near(P.transform.position, exit, 60));
		Assert.False(portal._camera.enabled);
		// Pruned behind the craft, the entrance gets its own material back.
		for (int i = 0; i < 100 && entrance.active; i++) Engine.Step(0.05f);
		Assert.False(entrance.active);
		// After pruning, the entrance renderer has a single material left.
		Assert.Single(entrance.renderer.sharedMaterials);
	}

	[Fact]
	public void J20_LiveRank_After8s_RankAndBest() {
		int port = ScoreServer.FreePort();
		ScoreServer server = new ScoreServer(port);
		server.Start();
		string url = "http://127.0.0.1:" + port + "/";
		HttpClient http = new HttpClient();
		// Two saved scores in mode 1-500: ACE at 5000 and PILOT at 120, so PILOT is expected
		// second.
		http.GetStringAsync(url + "?action=save&mode=1-500&playername=ACE&score1=5000").Wait();
		http.GetStringAsync(url + "?action=save&mode=1-500&playername=PILOT&score1=120").Wait();
		// A player who has reached 500 starts there; its intro outlasts 8 s.
		PlayerPrefs.SetInt("1-FastestSpeed", 500);
		PlayerPrefs.SetInt("1-InitialSpeed", 500);
		Launch(url);
		// Waits until the menu's leaderboard has loaded.
		Jobs.Until(() => Text("Name1") != "");
		Host.Type("PILOT");
		Host.Click("ButtonGo");
		Run(10.5f, 0.1f);
		// Still hidden at 10.5 s; by 12 s the rank shows.
		Assert.Equal("", Shown("LiveRank"));
		Run(1.5f, 0.1f);
		// Stopping the server before asserting means a failed assert does not leave it running.
		server.Stop();
		Assert.Equal("RANK : 2      BEST : 2", Shown("LiveRank"));
	}

	[Fact]
	public void J21_Pause_FrozenResumes_RRestarts_XMenu() {
		Go();
		Run(4.5f, 0.05f);
		Host.Key("space");
		Vector3 at = P.transform.position;
		Assert.Equal("PAUSED", Shown("Countdown"));
		Run(1, 0.05f);
		// The position is unchanged after a second spent paused.
		Assert.True(P.transform.position == at);
		Host.Key("p");
		Run(0.2f, 0.05f);
		Assert.Equal("", Shown("Countdown"));
		// In 0.2 s at roughly 100 the craft covers about 20, so more than 10 proves it is moving
		// again.
		Assert.True(P.transform.position.x > at.x + 10);
		Host.Key("escape");
		// Escape and then R restart the run: the countdown is back at 3 and the craft is at
		// (10,0,0).
		Host.Key("r");
		Assert.Equal("3", Shown("Countdown"));
		Assert.True(P.running && P.transform.position == new Vector3(10, 0, 0) && !P.darkBackground.renderer.enabled);
		Run(4.5f, 0.05f);
		Host.Key("p");
		Host.Key("x");
		Assert.False(P.running);
		Assert.Equal("", Shown("Countdown"));
		Assert.True(GameObject.Find("Menu").transform.localScale == Vector3.one && !Screen.lockCursor && !Game.Singleton.crosshair.enabled);
	}

	[Fact]
	public void J22_Crash_GameOverMarkerScore_MenuAfter7s() {
		Go();
		Run(8.5f, 0.1f);
		Engine.SetAxis("Horizontal", 1);
		// At most 40 steps (2 s) of full horizontal input until the craft dies.
		for (int i = 0; i < 40 && P.alive; i++) Engine.Step(0.05f);
		Assert.Equal("GAME OVER", Shown("Countdown"));
		GameObject marker = P.instantiatedDeathMarker;
		// The marker must be active and parented to an object that has a collider.
		Assert.True(marker.active && marker.transform.parent.GetComponent<Collider>());
		Assert.True(Near(marker.transform.position, P.transform.position, 20));
		Assert.StartsWith("FINAL SPEED : ", Shown("SpeedIndicator"));
		Run(6.5f, 0.1f);
		Assert.Equal("GAME OVER", Shown("Countdown"));
		// 7.1 s after the crash loop ends, the menu is back. The marker compares equal to null
		// once destroyed, and the craft is reset.
		Run(0.6f, 0.1f);
		Assert.True(GameObject.Find("Menu").transform.localScale == Vector3.one && marker == null);
		Assert.True(P.transform.position == new Vector3(10, 0, 0));
	}

	[Fact]
	public void J23_LeavingTheTunnel_RebuiltAroundCraftAfterTwoChecks() {
		Go();
		Run(4.5f, 0.05f);
		// Out in the open, far from the tunnels.
		P.transform.position = P.prevPos = new Vector3(0, 5000, 5000);
		float left = Time.time;
		// Up to 60 steps (3 s) until the tree's head is a new "Start" section.
		for (int i = 0; i < 60 && TM.tree.head.value.name != "Start"; i++) Engine.Step(0.05f);
		// The rebuild must come between 1.05 s and 2.05 s after the craft is moved away.
		Assert.InRange(Time.time - left, 1.05f, 2.05f);
		Transform start = TM.tree.head.value.transform;
		Assert.Equal("Start", start.name);
		Assert.True(Near(start.position, P.transform.position, 20));
		// k runs 0 to 4, so straights sit at 0, 400, 800, 1200 and 1600 along the start's right.
		for (int k = 0; k < 5; k++)
			Assert.Contains(TM.tree.nodes.Keys, s => s.name.EndsWith("Straight") && Near(s.transform.position, start.position + start.right * 400 * k));
		Run(1, 0.05f);
		Assert.True(P.alive);
	}
}
