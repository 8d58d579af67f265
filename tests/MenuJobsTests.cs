/*
 * Plays the menu through the scene Launch builds. It covers camera moves between menu positions,
 * the name box, the options buttons and the values they save to PlayerPrefs, the mode choice, the
 * challenge start speed, mute, the page's name call and Exit. Restart and Relaunch reuse the same
 * prefs file on a reset engine, so a setting saved in one launch is read back in the next. Options
 * opens the panel, clicks the given buttons, goes back and waits out both camera moves. Go types a
 * name, clicks GO and waits out the countdown.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// J01-J10, J28, J30, J36: the menu, its options and settings, played through the example's scene.
public class MenuJobsTests : GameTest {
	/// <summary>
	/// Read on each use, so it follows the player built by the latest launch.
	/// </summary>
	static Player P { get { return Player.Singleton; } }

	// The game started again on the same settings file.
	void Restart() {
		// Writes the settings to the file and checks the current launch for errors before Reset
		// starts a new engine.
		PlayerPrefs.Save();
		Assert.Equal(0, Engine.ErrorCount);
		// The same steps as the EngineTest constructor, but on the existing prefsPath, so saved
		// settings carry over.
		Engine.Reset();
		Engine.PrefsPath = prefsPath;
		Engine.Seed(1);
	}

	void Relaunch() {
		Restart();
		Launch();
	}

	static GameObject Find(string name) {
		return GameObject.Find(name);
	}

	static Vector3 At(string name) {
		return Find(name).transform.position;
	}

	static bool Radio(string name) {
		return Find(name).GetComponent<GUIRadioButton>().Value;
	}

	static bool GoEnabled() {
		return Find("ButtonGo").GetComponent<GUIButton>().Enabled;
	}

	static void Options(params string[] clicks) {
		Host.Click("ButtonOptions");
		// Long enough for the camera to finish easing to the options position; the second wait
		// covers the move back.
		Run(1.5f);
		foreach (string c in clicks) Host.Click(c);
		Host.Click("ButtonBack");
		Run(1.5f);
	}

	// A name, GO, and the countdown flown through.
	static void Go() {
		// Lower-case input; the name box turns it to upper case.
		Host.Type("ace");
		Host.Click("ButtonGo");
		Run(4, 0.05f);
	}

	[Fact]
	public void J01_Launch_MenuWithSavedSettings() {
		// Saved before Restart so the new launch reads them: sensitivity 2.5, inverted Y, relative
		// mouse mode, image effects off, and quality 2, which shows as FAST.
		PlayerPrefs.SetString("PlayerName", "ACE");
		PlayerPrefs.SetFloat("SensitivityX", 2.5f);
		PlayerPrefs.SetFloat("InvertY", -1);
		PlayerPrefs.SetInt("MouseMode", 1);
		PlayerPrefs.SetInt("ImageFX", 0);
		PlayerPrefs.SetInt("Quality", 2);
		using (LineServer s = new LineServer(q => "SUCCESS")) {
			Restart();
			SceneBuilder.Build(s.Url);
			// After one frame the camera is still at MenuPosReset; it eases toward MenuPosMain
			// over about 1.5 s.
			Engine.Step(0.02f);
			Transform cam = Host.GuiCamera.transform;
			Assert.Equal(At("MenuPosReset"), cam.position);
			Run(0.5f);
			// Half a second in, the camera lies between the two positions with at least a unit to
			// spare on each side.
			Assert.InRange(cam.position.z, At("MenuPosReset").z + 1, At("MenuPosMain").z - 1);
			Run(1);
			Assert.Equal(At("MenuPosMain"), cam.position);
			// The table is asked for mode 0's scores.
			Jobs.Until(() => s.Queries.Exists(q => q.Contains("mode=1-100&action=list")));
		}
		Assert.Equal("1.0 ACE 2.5 FAST CHALLENGE", Text("TextVersion") + " " + Game.Singleton.playerName.Text + " " +
			Text("TextSensitivity") + " " + Text("TextQuality") + " " + Text("TextModeName"));
		Assert.True(Radio("ButtonMInvOn") && Radio("ButtonMModeRel") && Radio("ButtonImageEffectsOff"));
		Assert.True(ObjectPool.Singleton.Free > 0);
	}

	[Fact]
	public void J02_NameEntry_EmptyNameWarnsAndGoDoesNothing() {
		Launch();
		// The '!' is dropped and the letters upper-cased, so the box holds ABC.
		Host.Type("ab!c");
		TextMesh box = Game.Singleton.playerName.GetComponentInChildren<TextMesh>();
		string shown = box.text;
		Run(0.5f);
		Assert.Equal("ABC", Game.Singleton.playerName.Text);
		// The shown text blinks a caret: of the two samples taken half a second apart, the longer
		// one is ABC|.
		Assert.Equal("ABC|", shown.Length > box.text.Length ? shown : box.text);
		Assert.NotEqual(shown, box.text);
		// Three backspaces empty the name, which brings up the TextNoName warning.
		Host.Type("\b\b\b");
		Assert.True(Find("TextNoName").renderer.enabled);
		Host.Click("ButtonGo");
		Run(1);
		Assert.False(P.running);
	}

	[Fact]
	public void J03_Options_CameraEasesThereAndBack() {
		Launch();
		Host.Click("ButtonOptions");
		Run(0.5f);
		// Half a second after the click, the camera is between the main and options positions with
		// a unit to spare on each side.
		Assert.InRange(Host.GuiCamera.transform.position.x, At("MenuPosMain").x + 1, At("MenuPosOptions").x - 1);
		Run(1);
		Assert.Equal(At("MenuPosOptions"), Host.GuiCamera.transform.position);
		Host.Click("ButtonBack");
		Run(1.5f);
		Assert.Equal(At("MenuPosMain"), Host.GuiCamera.transform.position);
	}

	[Fact]
	public void J04_MouseSensitivity_StepsWithinRange_Saved() {
		Launch();
		// One step up from 1.0 gives 1.1, which is saved and also applied to the Y sensitivity.
		Options("ButtonMSUp");
		Assert.Equal("1.1", Text("TextSensitivity"));
		Assert.Equal(1.1f, PlayerPrefs.GetFloat("SensitivityX"));
		Assert.Equal(1.1f, P.sensitivityY);
		// Twelve steps down from 1.1 would pass zero, but the value stops at 0.1.
		Options(Enumerable.Repeat("ButtonMSDown", 12).ToArray());
		Assert.Equal("0.1", Text("TextSensitivity"));
	}

	[Fact]
	public void J05_InvertY_Saved_SteeringInverted() {
		Launch();
		Options("ButtonMInvOn");
		Assert.True(Radio("ButtonMInvOn") && !Radio("ButtonMInvOff"));
		Assert.Equal(-1f, PlayerPrefs.GetFloat("InvertY"));
		Go();
		// Mouse Y held at 1 for 0.2 s once controls are live.
		Engine.SetAxis("Mouse Y", 1);
		Run(0.2f, 0.05f);
		// Mouse up turns the nose down.
		Assert.True(P.transform.forward.y < 0);
	}

	[Fact]
	public void J06_MouseMode_Saved_AbsoluteLocksCursorAtGo() {
		Launch();
		Options("ButtonMModeRel");
		Assert.True(Radio("ButtonMModeRel") && !Radio("ButtonMModeAbs"));
		Assert.Equal(1, PlayerPrefs.GetInt("MouseMode"));
		Options("ButtonMModeAbs");
		Assert.Equal(0, PlayerPrefs.GetInt("MouseMode"));
		Go();
		// In absolute mode the cursor is locked and hidden as the run starts.
		Assert.True(Screen.lockCursor && !Screen.showCursor);
	}

	[Fact]
	public void J07_Quality_LabelsWithinOneToSix_Saved() {
		Launch();
		// Levels run 1 to 6 and start at 4, so one step down is SIMPLE (3). Three more steps stop
		// at FASTEST (1), and six steps up from there stop at FANTASTIC (6).
		Options("ButtonQualityDown");
		Assert.Equal("SIMPLE", Text("TextQuality"));
		Assert.Equal(QualityLevel.Simple, QualitySettings.currentLevel);
		Options("ButtonQualityDown", "ButtonQualityDown", "ButtonQualityDown");
		Assert.Equal("FASTEST", Text("TextQuality"));
		Options("ButtonQualityUp", "ButtonQualityUp", "ButtonQualityUp", "ButtonQualityUp", "ButtonQualityUp", "ButtonQualityUp");
		Assert.Equal("FANTASTIC", Text("TextQuality"));
		Assert.Equal(6, PlayerPrefs.GetInt("Quality"));
	}

	[Fact]
	public void J08_ImageEffectsOff_Saved_NoGlowNorFieldOfView() {
		Launch();
		Options("ButtonImageEffectsOff");
		Assert.Equal(0, PlayerPrefs.GetInt("ImageFX"));
		Go();
		Assert.False(P.glowEffect.enabled);
		// 60 is the field of view the camera keeps when effects are off.
		Assert.Equal(60, Camera.main.fieldOfView);
	}

	[Fact]
	public void ImageEffectsOn_GlowAndFieldOfViewFollowSpeed() {
		Launch();
		Go();
		// Just past a hundred: the glow is on and the view widened.
		Assert.True(P.glowEffect.enabled);
		Assert.True(Camera.main.fieldOfView > 60);
	}

	[Fact]
	public void J09_GameModeChoice_PanelsFollow_EditorOnlySkipped() {
		Launch();
		Vector3 shown = At("PosHighScoresVisible");
		// Next from CHALLENGE shows PRACTICE: its panel slides into view and the score table
		// slides out.
		Host.Click("ButtonModeNext");
		Assert.Equal("PRACTICE", Text("TextModeName"));
		Assert.Equal("CHOOSE YOUR SPEED.\nNO SCORES ARE KEPT.", Text("TextModeDescription"));
		Assert.Equal(At("PosModeVisible"), At("ModePRACTICE"));
		Assert.Equal(At("PosHighScoresInvisible"), At("HighScores"));
		Host.Click("ButtonModeNext");
		// Three Next clicks bring CHALLENGE back, so outside the editor the cycle is challenge,
		// practice, momentum.
		Host.Click("ButtonModeNext");
		Assert.Equal("CHALLENGE", Text("TextModeName"));
		Assert.Equal(shown, At("HighScores"));
		Host.Click("ButtonModePrev");
		Assert.Equal("MOMENTUM", Text("TextModeName"));
		// With IsEditor set, the editor-only PORTAL HOPPER follows MOMENTUM instead of being
		// skipped.
		Engine.IsEditor = true;
		Host.Click("ButtonModeNext");
		Assert.Equal("PORTAL HOPPER", Text("TextModeName"));
	}

	[Fact]
	public void J10_ChallengeStartSpeed_LockedAbove_SavedWithHash() {
		Launch();
		// A start speed of 200 is above the saved fastest speed, so it shows as locked and GO is
		// disabled.
		Host.Click("ChallengeSpeedUp");
		Assert.Equal("200", Text("ChallengeSpeedText"));
		Assert.True(Find("ChallengeTierLocked") && !Find("ChallengeTierUnlocked"));
		Assert.False(GoEnabled());
		// The chosen 200 itself survives a restart.
		Relaunch();
		Assert.Equal("200", Text("ChallengeSpeedText"));
		// An edited save fails its hash.
		PlayerPrefs.SetInt("1-FastestSpeed", 1400);
		Relaunch();
		// The failed check puts the stored fastest speed back to 100, and the choice falls back to
		// 100, where GO works again.
		Assert.Equal("100", Text("ChallengeSpeedText"));
		Assert.Equal(100, PlayerPrefs.GetInt("1-FastestSpeed"));
		Assert.True(GoEnabled());
	}

	[Fact]
	public void J28_Mute_KeyM_Saved_KeptThroughPause() {
		Launch();
		// Not while the name is typed.
		Host.Key("m");
		Assert.False(AudioListener.pause);
		Go();
		// M mutes; pausing and unpausing with P leaves the mute on, and it is read back after a
		// relaunch.
		Host.Key("m");
		Host.Key("p");
		Host.Key("p");
		Assert.True(AudioListener.pause);
		Relaunch();
		Assert.True(AudioListener.pause);
	}

	[Fact]
	public void J30_PageName_FillsOnlyAnEmptyNameBox() {
		Launch();
		// The page's call on the Game object, carrying the name KONG, into an empty box.
		Host.Do("page Game SetExternalPlayerName KONG");
		Assert.Equal("KONG", Game.Singleton.playerName.Text);
		Assert.False(Find("TextNoName").renderer.enabled);
		// A second call is ignored once the box holds a name.
		Host.Do("page Game SetExternalPlayerName OTHER");
		Assert.Equal("KONG", Game.Singleton.playerName.Text);
	}

	[Fact]
	public void J36_Exit_ProgramEnds() {
		Launch();
		Host.Click("ButtonExit");
		Assert.True(Engine.QuitRequested);
	}
}
