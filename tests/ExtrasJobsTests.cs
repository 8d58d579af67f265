using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Xunit;
using static ModeJobsTests;

// J27, J29, J30, J32: speed-hack detection, disco mode, statistics for the page, scenery.
public class ExtrasJobsTests : GameTest {
	[Fact]
	public void J27_SpeedHack_SlowGameTimeClearsAndRefreshesScores_StopsSaving() {
		Launch();
		Game.Singleton.playerName.Text = "ACE";
		Game.Singleton.SaveScore(new securefloat(300));
		// The second frame's check is quick, which resets the detector's count.
		Run(0.2f, 0.1f);
		Assert.Equal("ACE", Text("Name0"));
		// Now 0.1 s of game time takes about 0.13 s: the 51st slow check in a row reports.
		int checks = 0;
		while (Text("TextHighScoresError") != "...REFRESHING..." && checks++ < 60) {
			Thread.Sleep(130);
			Engine.Step(0.1f);
		}
		Assert.Equal(51, checks);
		Jobs.Until(() => Text("TextHighScoresError") == "COULD NOT CONNECT");
		Assert.Equal("", Text("Name0"));
		Game.Singleton.SaveScore(new securefloat(400));
		Run(0.2f);
		Assert.Equal("", Text("Name0"));
	}

	[Fact]
	public void J29_DiscoMode_OtherTypingLeavesItOff_LabelCyclesInMenu_GlowPulsesInRun() {
		Launch();
		Host.Type("ACE");
		Renderer label = GameObject.Find("DiscoMode").renderer;
		P.discoMode = true;
		Color before = label.material.color;
		Run(0.1f);
		Assert.NotEqual(before, label.material.color);
		P.discoMode = false;

		// In a run the name box has no focus, so typing reaches EasterEggs.
		Go();
		Host.Type("hello world 123");
		Assert.False(P.discoMode || label.enabled);
		P.discoMode = true;
		// From 2 s to 4 s into the run the speed stays between x15 and x80, where the glow would hold still.
		Run(2, 0.05f);
		HashSet<Color> tints = new HashSet<Color>();
		Until(() => { tints.Add(P.glowEffect.glowTint); return false; }, 2);
		Assert.True(tints.Count > 5);
	}

	[Fact]
	public void J30_RecordedChallengeRun_HandsStatisticsToThePage() {
		Launch();
		Host.Type("ACE");
		Go();
		Run(5.5f, 0.05f);
		Engine.SetAxis("Horizontal", 1);
		Assert.True(Until(() => !P.alive, 5));
		string calls = string.Join("\n", Engine.ExternalCalls);
		Assert.Contains("kongregate.stats.submit(\"Games Played\", 1)", calls);
		Assert.Contains("kongregate.stats.submit(\"Played a game at CHALLENGE-100\", 1)", calls);
		Assert.Contains("kongregate.stats.submit(\"Fastest speed CHALLENGE-100\", " + P.speedIndicator.text.Substring(14) + ")", calls);
	}

	[Fact]
	public void J32_Scenery_LooperCycles_ObstaclesFreezeOnPause_TrailsPastAHundred_AchievementClears() {
		Launch();
		Transform block1 = GameObject.Find("IntroBlock1").transform;
		Renderer logo = GameObject.Find("IntroLogo").renderer;
		Vector3 start = block1.localPosition;
		Assert.True(logo.enabled);
		Run(2.5f, 0.1f);
		Assert.False(logo.enabled);
		Assert.NotEqual(start, block1.localPosition);
		Run(2.5f, 0.1f);
		Assert.True(logo.enabled);
		Assert.True((start - block1.localPosition).magnitude < 0.01f);

		Host.Type("ACE");
		Go();
		Run(1, 0.05f);
		Oscillator slide = (Oscillator)Object.FindObjectOfType(typeof(Oscillator));
		Transform block = slide.transform.FindChild("Block");
		Host.Key("space");
		Vector3 p = slide.transform.localPosition;
		Quaternion r = block.rotation;
		// Half the oscillator's 3 s period: resuming out of phase would show the other side.
		Run(1.5f, 0.1f);
		Assert.Equal(p, slide.transform.localPosition);
		Assert.Equal(r, block.rotation);
		Host.Key("space");
		Assert.True((p - slide.transform.localPosition).magnitude < 0.5f);
		Run(0.1f, 0.05f);
		Assert.NotEqual(r, block.rotation);

		Assert.True(Until(() => (float)P.speed > 195, 20, 0.1f));
		Assert.False(P.speedEffect.enabled);
		Assert.True(Until(() => Text("Achievement") != ""));
		Run(0.3f, 0.05f);
		Assert.Contains(P.speedEffect.GetComponentsInChildren<TrailRenderer>(), t => t.enabled);
		Run(1.6f, 0.05f);
		Assert.Equal("UNLOCKED SPEED 200!", Text("Achievement"));
		Run(0.2f, 0.05f);
		Assert.Equal("", Text("Achievement"));
	}
}
