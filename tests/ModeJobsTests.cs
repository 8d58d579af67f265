/*
 * Plays each mode from the menu, then calls the score table and Challenge end-of-game rules
 * directly. Until steps fixed frames until a condition holds; ExtrasJobsTests shares it, P and Go
 * through a static import. Go clicks GO and waits for ControlsEnabled, which the 3 s countdown
 * holds back. HitOrb moves the live orb in front of the craft, so orb checks need no steering. J11
 * checks the speed against the curve on every frame of a full Challenge run, then reads the score
 * back from a real ScoreServer.
 */
using System;
using UnityEngine;
using Xunit;

// J11-J14: the four game modes played from the menu; then the score table's and Challenge's rules.
public class ModeJobsTests : GameTest {
	internal static Player P { get { return Player.Singleton; } }

	// Frames of dt until the condition holds (false if it never does within the seconds).
	internal static bool Until(Func<bool> done, float seconds = 20, float dt = 0.05f) {
		for (float t = 0; t < seconds; t += dt) {
			if (done()) return true;
			Engine.Step(dt);
		}
		// One last check after the loop, so a condition met on the final frame still counts.
		return done();
	}

	// GO, then the 3 s countdown.
	internal static void Go() {
		Host.Click("ButtonGo");
		Assert.True(Until(() => P.ControlsEnabled, 5));
	}

	// Puts a live orb a little ahead of the craft; true once the craft has taken it (and a frame more).
	static bool HitOrb() {
		GameObject orb = GameObject.Find("Orb");
		// Placed 12 units along the craft's facing, close enough for the craft to reach within the
		// 1 s allowed.
		orb.transform.position = P.transform.position + P.transform.forward * 12;
		// The second Until never succeeds and only runs one more 0.05 s frame, so the orb's
		// effects land before the caller reads them.
		return Until(() => !orb.active, 1) && !Until(() => false, 0.05f);
	}

	[Fact]
	public void J11_ChallengeRun_SpeedFollowsCurve_UnlocksSpeed_ScoreSavedAndSent() {
		int port = ScoreServer.FreePort();
		ScoreServer server = new ScoreServer(port);
		server.Start();
		try {
			Launch("http://127.0.0.1:" + port + "/");
			Host.Type("ACE");
			Go();
			bool unlocked = false;
			int final = 0;
			Assert.True(Until(() => {
				// Curve time is the seconds since the speed start divided by 500, plus the offset
				// the run starts from; 250 s in with an offset of 0 gives 0.5.
				float t = (Time.time - P.timeSpeedStart) / 500 + P.speedCurveOffset;
				// Checked only while the craft is alive and once the curve has moved past its
				// offset; the speed must stay within 1 of the curve value times 1500.
				if (P.alive && t > P.speedCurveOffset) {
					final = (int)P.speed;
					Assert.InRange((float)P.speed - P.speedScaler.Evaluate(t) * 1500, -1, 1);
				}
				unlocked |= Text("Achievement") == "UNLOCKED SPEED 200!";
				return !P.alive;
			}));
			Assert.True(unlocked);
			// The run passes 200, which unlocks that start speed, but ends below 300. The saved
			// fastest speed is floored to the hundred, so it is 200.
			Assert.InRange(final, 201, 299);
			Assert.Equal("FINAL SPEED : " + final, P.speedIndicator.text);
			Assert.Equal("FINAL RANK : 1", Text("LiveRank"));
			Assert.Equal(200, PlayerPrefs.GetInt("1-FastestSpeed"));
			Jobs.Until(() => Text("Name0") == "ACE");
			// Reads the server's list directly; its last line is ACE with the final speed.
			WWW list = new WWW("http://127.0.0.1:" + port + "/?action=list&mode=1-100&sort=DESC");
			Jobs.Until(() => list.isDone);
			Assert.EndsWith("\nACE," + final + "\n", list.text);
		} finally {
			server.Stop();
		}
	}

	[Fact]
	public void J12_Practice_StartSpeedSaved_MouseButtonsSetSpeedWithAccelOff() {
		Launch();
		Host.Type("ACE");
		Host.Click("ButtonModeNext");
		// In PRACTICE, start speed up to 200 and acceleration off; both are saved under keys with
		// the mode's 2- prefix.
		Host.Click("PracticeSpeedUp");
		Host.Click("PracticeAccelOff");
		Assert.Equal("200", Text("PracticeSpeedText"));
		Assert.Equal(200, PlayerPrefs.GetInt("2-InitialSpeed"));
		// Read with a default of 1, so a missing key fails the check.
		Assert.Equal(0, PlayerPrefs.GetInt("2-Accelerate", 1));
		Go();
		Run(1, 0.05f);
		Assert.Equal(200f, (float)P.speed);
		// Left: the target rises 50 a second; right: it falls 200 a second.
		Engine.SetMouseButton(0, true);
		Run(2, 0.05f);
		// Two seconds of the left button raise the target by 100, so the speed nears 300; half a
		// second of the right button lowers it by 100, to about 200.
		Assert.InRange((float)P.speed, 295, 300);
		Engine.SetMouseButton(0, false);
		Engine.SetMouseButton(1, true);
		Run(0.5f, 0.05f);
		Assert.InRange((float)P.speed, 195, 215);
	}

	[Fact]
	public void J13_Momentum_FuelDrains_SpeedRises_OrbAddsFuel() {
		Launch();
		Host.Type("ACE");
		Host.Click("ButtonModeNext");
		Host.Click("ButtonModeNext");
		Go();
		Run(1, 0.05f);
		// In MOMENTUM the LiveRank text shows the fuel.
		int fuel = int.Parse(Text("LiveRank"));
		float speed = (float)P.speed;
		Run(2, 0.05f);
		// Over 2 s the fuel falls by 3 to 5 and the speed rises by 10, about 5 a second.
		Assert.InRange(fuel - int.Parse(Text("LiveRank")), 3, 5);
		Assert.InRange((float)P.speed - speed, 9.9f, 10.1f);
		fuel = int.Parse(Text("LiveRank"));
		Assert.True(HitOrb());
		// Taking an orb adds 9 or 10 fuel.
		Assert.InRange(int.Parse(Text("LiveRank")) - fuel, 9, 10);
		// P pauses and X ends the run, so the next GO starts a new one, whose first frame shows 99
		// fuel.
		Host.Key("p");
		Host.Key("x");
		Go();
		Engine.Step(0.05f);
		Assert.Equal("99", Text("LiveRank"));
	}

	[Fact]
	public void J14_PortalHopper_EachOrbCounts_ThenFindThePortal() {
		// PORTAL HOPPER is offered only in the editor, where one Prev from CHALLENGE reaches it.
		Engine.IsEditor = true;
		Launch();
		Host.Type("ACE");
		Host.Click("ButtonModePrev");
		Host.Click("ButtonGo");
		// The meter text is set as soon as GO is clicked, before the countdown ends.
		Assert.Equal("PHASE 1: COLLECT THE ORBS (0/5)", Text("MeterText"));
		Assert.True(Until(() => P.ControlsEnabled, 5));
		// The first orb found, which the next HitOrb takes.
		GameObject taken = GameObject.Find("Orb");
		for (int i = 1; i < 5; i++) {
			Assert.True(HitOrb());
			Assert.Equal("PHASE 1: COLLECT THE ORBS (" + i + "/5)", Text("MeterText"));
		}
		// A taken orb leaves its section: reused for a new one, it outlives the sections unloaded.
		GameMode hopper = GameModes.Singleton.current;
		GameObject section = new GameObject("Section");
		section.transform.position = P.transform.position;
		// Generates sections until the taken orb is put back in use, at most 50 times.
		for (int i = 0; i < 50 && !taken.active; i++) hopper.OnGenerateTunnel(section);
		// Unloads every section in the tunnel tree; the reused orb must stay active through this.
		foreach (GameObject s in TunnelManager.Singleton.tree.nodes.Keys) hopper.OnUnloadTunnel(s);
		Assert.True(taken.active);
		Assert.True(HitOrb());
		Assert.StartsWith("PHASE 2: FIND THE PORTAL!", Text("MeterText"));
	}

	[Fact]
	public void HighScores_InsertsInOrder_ReplacesOnlyIfBetter_RanksTiesTogether() {
		Launch();
		// Each save sets the name, saves the score and waits 0.2 s for the table to redraw.
		Action<string, int> save = (name, score) => {
			Game.Singleton.playerName.Text = name;
			Game.Singleton.SaveScore(new securefloat(score));
			Run(0.2f);
		};
		Func<string> rows = () => Text("Name0") + Text("Speed0") + Text("Name1") + Text("Speed1") + Text("Name2");
		save("B", 200);
		save("A", 300);
		save("B", 150);
		// B's 150 is below its 200 and changes nothing; its 400 then replaces the 200 and moves B
		// above A.
		Assert.Equal("A300B200", rows());
		save("B", 400);
		Assert.Equal("B400A300", rows());
		// Rank is one plus the number of higher scores in 400, 300: 500 gets 1, 300 ties A at 2,
		// and 250 gets 3.
		Assert.Equal(1, HighScores.Singleton.GetRank(500));
		Assert.Equal(2, HighScores.Singleton.GetRank(300));
		Assert.Equal(3, HighScores.Singleton.GetRank(250));
	}

	[Fact]
	public void Challenge_FinalSpeedFlooredAndClampedTo1400_FiveSecondsNotRecorded() {
		Launch();
		GameModeChallenge c = (GameModeChallenge)GameModes.Singleton.current;
		Game.Singleton.playerName.Text = "ACE";
		// The second argument is the run's length in seconds. A 5 s run is not recorded, but 5.1 s
		// is, with 375 floored to 300; 1537 is stored as 1400 while the display still shows 1537.
		c.OnGameComplete(new securefloat(1537), 5);
		Assert.Equal("SCORE NOT RECORDED", P.speedIndicator.text);
		Assert.Equal(100, PlayerPrefs.GetInt("1-FastestSpeed"));
		c.OnGameComplete(new securefloat(375), 5.1f);
		Assert.Equal(300, PlayerPrefs.GetInt("1-FastestSpeed"));
		c.OnGameComplete(new securefloat(1537), 6);
		Assert.Equal(1400, PlayerPrefs.GetInt("1-FastestSpeed"));
		Assert.Equal("FINAL SPEED : 1537", P.speedIndicator.text);
		Run(0.2f);
	}
}


