// Stand-in host (example): builds the menu side of the scene in code with blank placeholder art: the GUI
// camera (MenuCube) and its menu positions, the menu panels with their buttons, the name box, the high-score
// table, the game modes and the Game object with every inspector reference the scripts read.
using UnityEngine;

public static partial class SceneBuilder {
	// The menu sits far from the tunnels (which stay within 20000 of the origin), so the GUI camera
	// sees no tunnel and its raycasts meet only menu colliders.
	static readonly Vector3 MenuOrigin = new Vector3(0, 50000, 0);
	// Each panel is seen from 20 units in front of it: with a 60 degree view the camera sees about
	// x -15..15 and y -11..11 of the panel.
	static readonly Vector3 OptionsPanel = new Vector3(40, 0, 0);

	public static void Build(string trackerUrl) {
		Engine.BeginScene();
		BuildWorld();
		BuildMenu(trackerUrl);
		Engine.EndScene();
	}

	static void BuildMenu(string trackerUrl) {
		MenuPos("MenuPosReset", new Vector3(0, 0, -60));
		MenuPos("MenuPosMain", new Vector3(0, 0, -20));
		MenuPos("MenuPosOptions", OptionsPanel + new Vector3(0, 0, -20));

		GameObject background = Cube("MenuBackground", null, MenuOrigin + new Vector3(20, 0, 60), new Vector3(200, 120, 1));
		GameObject menuCube = new GameObject("MenuCube");
		// Game.Start snaps it to MenuPosReset and eases it to MenuPosMain.
		menuCube.transform.position = MenuOrigin + new Vector3(0, 0, -20);
		Camera guiCamera = menuCube.AddComponent<Camera>();
		guiCamera.depth = 1;
		// A short depth range keeps its rays exact this far from the origin.
		guiCamera.nearClipPlane = 1;
		guiCamera.farClipPlane = 200;
		menuCube.AddComponent<MenuRotator>().background = background;
		GUIMouse guiMouse = menuCube.AddComponent<GUIMouse>();
		GameObject scoreBackground = Cube("ScoreBackground", menuCube.transform, new Vector3(0, 0, 12), new Vector3(16, 6, 0.1f));
		scoreBackground.renderer.enabled = false;
		GameObject crosshair = new GameObject("Crosshair");
		crosshair.AddComponent<GUITexture>();

		GameObject menu = new GameObject("Menu");
		menu.transform.position = MenuOrigin;
		Transform m = menu.transform;

		// Awake runs in creation order, and Game's Awake fills the name box and sets the radio buttons,
		// so every widget is made before the Game object. The name box notifies this object.
		GameObject hsObject = new GameObject("HighScores");
		hsObject.transform.parent = m;
		hsObject.transform.localPosition = new Vector3(8.5f, 0, 0);

		// Main panel.
		Text("TextName", m, new Vector3(-13, 7.5f, 0), "NAME :");
		GameObject nameBox = new GameObject("NameBox");
		nameBox.transform.parent = m;
		nameBox.transform.localPosition = new Vector3(-6, 7.5f, 0);
		Text("Text", nameBox.transform, Vector3.zero, "");
		GUIInputBox nameInput = nameBox.AddComponent<GUIInputBox>();
		nameInput.notifier = hsObject;
		nameInput.Default = string.Empty;
		nameInput.DefaultFocused = true;
		GameObject noName = Text("TextNoName", m, new Vector3(-6, 6, 0), "PLEASE ENTER YOUR NAME");

		// Buttons for Game get their target when the Game object is made, last.
		GameObject gameObj = null;
		GameObject modesObj = new GameObject("GameModes");
		MenuButton("ButtonModePrev", m, new Vector3(-13, 3.5f, 0), 1.6f, "<", modesObj, "GameModePrev");
		TextMesh modeText = Text("TextModeName", m, new Vector3(-7, 3.5f, 0), "").GetComponent<TextMesh>();
		MenuButton("ButtonModeNext", m, new Vector3(-1, 3.5f, 0), 1.6f, ">", modesObj, "GameModeNext");
		TextMesh modeDescription = Text("TextModeDescription", m, new Vector3(-7, 1.8f, 0), "").GetComponent<TextMesh>();

		GUIButton go = MenuButton("ButtonGo", m, new Vector3(-12, -8, 0), 4, "GO", gameObj, "ButtonGo");
		MenuButton("ButtonOptions", m, new Vector3(-6.5f, -8, 0), 5, "OPTIONS", gameObj, "ButtonOptions");
		MenuButton("ButtonExit", m, new Vector3(-1, -8, 0), 4, "EXIT", gameObj, "ButtonExit");
		TextMesh version = Text("TextVersion", m, new Vector3(-14, -10.5f, 0), "").GetComponent<TextMesh>();

		// The intro loop: two blocks drift behind the panel and the logo blinks.
		GameObject intro = new GameObject("Intro");
		intro.transform.parent = m;
		intro.transform.localPosition = new Vector3(-6, 0, 30);
		Looper looper = intro.AddComponent<Looper>();
		looper.obj1 = Cube("IntroBlock1", intro.transform, Vector3.zero, new Vector3(6, 6, 2));
		looper.obj2 = Cube("IntroBlock2", intro.transform, new Vector3(0, 0, -5), new Vector3(6, 6, 2));
		looper.logo = Cube("IntroLogo", m, new Vector3(-6, 10.2f, 1), new Vector3(8, 1.2f, 0.1f));

		// Shown only on desktop players and in the editor.
		GameObject desktopNote = Text("TextDesktopOnly", m, new Vector3(-6, -10.5f, 0), "DESKTOP VERSION");
		Cube("DesktopOnlyUnderline", desktopNote.transform, new Vector3(0, -0.8f, 0), new Vector3(6, 0.1f, 0.1f));
		OSDependantDisabler disabler = desktopNote.AddComponent<OSDependantDisabler>();
		disabler.enableOnWindowsWebPlayer = false;
		disabler.enableOnOSXWebPlayer = false;

		// High-score table; HighScores.Awake copies the first row nine times downwards.
		GameObject rows = new GameObject("HighScoreRows");
		rows.transform.parent = hsObject.transform;
		rows.transform.localPosition = Vector3.zero;
		Text("TextHighScoresTitle", hsObject.transform, new Vector3(0, 9.5f, 0), "HIGH SCORES");
		HighScores hs = hsObject.AddComponent<HighScores>();
		hs.gameTrackerURL = trackerUrl;
		hs.meshes = rows;
		hs.error = Text("TextHighScoresError", hsObject.transform, new Vector3(0, 8.3f, 0), "").GetComponent<TextMesh>();
		hs.firstLabel = Text("Label0", rows.transform, new Vector3(-5, 7, 0), "");
		hs.firstName = Text("Name0", rows.transform, new Vector3(-2, 7, 0), "");
		hs.firstSpeed = Text("Speed0", rows.transform, new Vector3(4, 7, 0), "");
		hs.bestRank = Text("TextBestRank", hsObject.transform, new Vector3(0, -7.2f, 0), "").GetComponent<TextMesh>();
		string[] pages = { "PageFirst", "PagePrev", "PageNext", "PageLast", "PageFind" };
		string[] pageTexts = { "FIRST", "PREV", "NEXT", "LAST", "FIND" };
		for (int i = 0; i < pages.Length; i++)
			MenuButton("Button" + pages[i], hsObject.transform, new Vector3(-4.6f + 2.3f * i, -9, 0), 2, pageTexts[i], hsObject, pages[i]);
		NameEntryHandler names = hsObject.AddComponent<NameEntryHandler>();
		names.noNameWarning = noName.GetComponent<TextMesh>();
		names.startButton = go;
		hsObject.AddComponent<SpeedHackDetector>();

		// Options panel.
		Transform o = new GameObject("OptionsPanel").transform;
		o.parent = m;
		o.localPosition = OptionsPanel;
		Text("TextOptionsTitle", o, new Vector3(0, 9, 0), "OPTIONS");
		Text("TextSensitivityLabel", o, new Vector3(-11, 6, 0), "MOUSE SENSITIVITY");
		MenuButton("ButtonMSDown", o, new Vector3(-2, 6, 0), 1.6f, "-", gameObj, "ButtonMSDown");
		TextMesh sensitivity = Text("TextSensitivity", o, new Vector3(1, 6, 0), "").GetComponent<TextMesh>();
		MenuButton("ButtonMSUp", o, new Vector3(4, 6, 0), 1.6f, "+", gameObj, "ButtonMSUp");
		Text("TextInvertLabel", o, new Vector3(-11, 3, 0), "INVERT Y");
		GUIRadioButton invOn = MenuRadio("ButtonMInvOn", o, new Vector3(-1, 3, 0), 3, "ON", gameObj, "ButtonMInvOn");
		GUIRadioButton invOff = MenuRadio("ButtonMInvOff", o, new Vector3(3, 3, 0), 3, "OFF", gameObj, "ButtonMInvOff");
		Text("TextMouseModeLabel", o, new Vector3(-11, 0, 0), "MOUSE MODE");
		GUIRadioButton modeAbs = MenuRadio("ButtonMModeAbs", o, new Vector3(-1.5f, 0, 0), 4, "ABSOLUTE", gameObj, "ButtonMModeAbs");
		GUIRadioButton modeRel = MenuRadio("ButtonMModeRel", o, new Vector3(3.5f, 0, 0), 4, "RELATIVE", gameObj, "ButtonMModeRel");
		Text("TextQualityLabel", o, new Vector3(-11, -3, 0), "QUALITY");
		MenuButton("ButtonQualityDown", o, new Vector3(-2, -3, 0), 1.6f, "-", gameObj, "ButtonQualityDown");
		TextMesh quality = Text("TextQuality", o, new Vector3(1, -3, 0), "").GetComponent<TextMesh>();
		MenuButton("ButtonQualityUp", o, new Vector3(4, -3, 0), 1.6f, "+", gameObj, "ButtonQualityUp");
		Text("TextImageEffectsLabel", o, new Vector3(-11, -6, 0), "IMAGE EFFECTS");
		GUIRadioButton fxOn = MenuRadio("ButtonImageEffectsOn", o, new Vector3(-1, -6, 0), 3, "ON", gameObj, "ButtonImageEffectsOn");
		GUIRadioButton fxOff = MenuRadio("ButtonImageEffectsOff", o, new Vector3(3, -6, 0), 3, "OFF", gameObj, "ButtonImageEffectsOff");
		MenuButton("ButtonBack", o, new Vector3(0, -9.5f, 0), 4, "BACK", gameObj, "ButtonMainMenu");

		// Game modes: each mode object is its own panel, slid between PosVisible and PosInvisible.
		modesObj.transform.parent = m;
		modesObj.transform.localPosition = new Vector3(-7, -3, 0);
		GameObject posVisible = new GameObject("PosModeVisible");
		posVisible.transform.parent = modesObj.transform;
		posVisible.transform.localPosition = Vector3.zero;
		GameObject posInvisible = new GameObject("PosModeInvisible");
		posInvisible.transform.parent = modesObj.transform;
		posInvisible.transform.localPosition = new Vector3(0, -80, 0);
		Transform t;

		GameModeChallenge challenge = Mode<GameModeChallenge>(modesObj, posInvisible, "CHALLENGE",
			"THE SPEED KEEPS RISING.^HOW FAST CAN YOU GO?", "1", out t);
		Text("TextChallengeSpeedLabel", t, new Vector3(-5, 1.2f, 0), "START SPEED");
		MenuButton("ChallengeSpeedDown", t, new Vector3(-5, -0.5f, 0), 1.6f, "-", challenge.gameObject, "ButtonStartSpeedDown");
		challenge.textInitialSpeed = Text("ChallengeSpeedText", t, new Vector3(-2.5f, -0.5f, 0), "").GetComponent<TextMesh>();
		MenuButton("ChallengeSpeedUp", t, new Vector3(0, -0.5f, 0), 1.6f, "+", challenge.gameObject, "ButtonStartSpeedUp");
		challenge.textUnlocked = Text("ChallengeUnlockedText", t, new Vector3(2, 1.2f, 0), "NEW SPEED UNLOCKED!").GetComponent<TextMesh>();
		challenge.textUnlocked.renderer.enabled = false;
		challenge.tierLocked = Text("ChallengeTierLocked", t, new Vector3(4, -0.5f, 0), "LOCKED");
		challenge.tierUnlocked = Text("ChallengeTierUnlocked", t, new Vector3(4, -0.5f, 0), "UNLOCKED");
		challenge.guiStartButton = go;
		challenge.guiName = nameInput;

		GameModePractice practice = Mode<GameModePractice>(modesObj, posInvisible, "PRACTICE",
			"CHOOSE YOUR SPEED.^NO SCORES ARE KEPT.", "2", out t);
		Text("TextPracticeSpeedLabel", t, new Vector3(-5, 1.2f, 0), "START SPEED");
		MenuButton("PracticeSpeedDown", t, new Vector3(-5, -0.5f, 0), 1.6f, "-", practice.gameObject, "ButtonStartSpeedDown");
		practice.textInitialSpeed = Text("PracticeSpeedText", t, new Vector3(-2.5f, -0.5f, 0), "").GetComponent<TextMesh>();
		MenuButton("PracticeSpeedUp", t, new Vector3(0, -0.5f, 0), 1.6f, "+", practice.gameObject, "ButtonStartSpeedUp");
		Text("TextPracticeAccelLabel", t, new Vector3(-5, -2.2f, 0), "ACCELERATE");
		practice.rbAccelOn = MenuRadio("PracticeAccelOn", t, new Vector3(-1.5f, -2.2f, 0), 2.4f, "ON", practice.gameObject, "ButtonAccelOn");
		practice.rbAccelOff = MenuRadio("PracticeAccelOff", t, new Vector3(1.5f, -2.2f, 0), 2.4f, "OFF", practice.gameObject, "ButtonAccelOff");

		GameModeMomentum momentum = Mode<GameModeMomentum>(modesObj, posInvisible, "MOMENTUM",
			"FUEL RUNS OUT.^HIT THE ORBS TO KEEP GOING.", "3", out t);

		// Editor only: the menu skips it outside the editor.
		GameModePortalHopper hopper = Mode<GameModePortalHopper>(modesObj, posInvisible, "PORTAL HOPPER",
			"COLLECT THE ORBS,^THEN FIND THE PORTAL.", "4", out t);
		hopper.editorOnly = true;
		hopper.guiStartButton = go;
		hopper.guiName = nameInput;

		GameModes modes = modesObj.AddComponent<GameModes>();
		modes.modes = new GameMode[] { challenge, practice, momentum, hopper };
		modes.modeText = modeText;
		modes.modeDescription = modeDescription;
		modes.posVisible = posVisible;
		modes.posInvisible = posInvisible;
		modes.highScores = hsObject;
		modes.posHighScoresVisible = MenuPos("PosHighScoresVisible", new Vector3(8.5f, 0, 0));
		modes.posHighScoresInvisible = MenuPos("PosHighScoresInvisible", new Vector3(8.5f, 80, 0));

		// The Game object last, so the widgets it sets in Awake are awake already.
		gameObj = new GameObject("Game");
		foreach (GUIClick c in menu.GetComponentsInChildren<GUIClick>(true))
			if (c.commandTarget == null) c.commandTarget = gameObj;
		Game game = gameObj.AddComponent<Game>();
		game.gameVersion = "1.0";
		game.introLooper = looper;
		game.playerName = nameInput;
		game.crosshair = crosshair.GetComponent<GUITexture>();
		game.textMouseSensitivity = sensitivity;
		game.rbMouseInvertYOn = invOn;
		game.rbMouseInvertYOff = invOff;
		game.rbMouseMode0 = modeAbs;
		game.rbMouseMode1 = modeRel;
		game.rbImageEffects0 = fxOff;
		game.rbImageEffects1 = fxOn;
		game.textQuality = quality;
		game.textVersion = version;
		game.scoreBackground = scoreBackground;
		game.menu = menu;
		game.guiMouse = guiMouse;
		game.textInitialSpeed = challenge.textInitialSpeed;

		new GameObject("CursorManager").AddComponent<CursorManager>();

		// Scenery merged at launch, two blocks of one material and one of another.
		GameObject scenery = new GameObject("MenuScenery");
		scenery.transform.position = MenuOrigin + new Vector3(-22, -6, 20);
		scenery.AddComponent<MeshOptimiseOnStartup>();
		Material matA = new Material(), matB = new Material();
		Cube("SceneryBlockA1", scenery.transform, new Vector3(0, 0, 0), new Vector3(2, 2, 2)).renderer.sharedMaterial = matA;
		Cube("SceneryBlockA2", scenery.transform, new Vector3(3, 0, 0), new Vector3(2, 2, 2)).renderer.sharedMaterial = matA;
		Cube("SceneryBlockB", scenery.transform, new Vector3(0, 3, 0), new Vector3(2, 2, 2)).renderer.sharedMaterial = matB;

		// A portal made at launch, away from the tunnels.
		GameObject portal = Cube("InstantPortal", null, new Vector3(0, -3000, 0), new Vector3(40, 40, 1));
		portal.AddComponent<InstantPortal>().destination =
			Cube("InstantPortalDestination", null, new Vector3(0, -3000, 400), new Vector3(40, 40, 1));
	}

	// An empty object marking a place relative to the menu.
	static GameObject MenuPos(string name, Vector3 offset) {
		GameObject g = new GameObject(name);
		g.transform.position = MenuOrigin + offset;
		return g;
	}

	// A mode object with its GameMode script; its panel widgets go under t.
	static T Mode<T>(GameObject modes, GameObject posInvisible, string text, string description, string prefix, out Transform t) where T : GameMode {
		GameObject g = new GameObject("Mode" + text.Replace(" ", ""));
		t = g.transform;
		t.parent = modes.transform;
		t.localPosition = posInvisible.transform.localPosition;
		T mode = g.AddComponent<T>();
		mode.text = text;
		mode.description = description;
		mode.prefix = prefix;
		mode.themes = BuildThemes(mode);
		return mode;
	}

	static GUIButton MenuButton(string name, Transform parent, Vector3 pos, float width, string text, GameObject target, string command) {
		GUIButton b = Clickable(name, parent, pos, width, target, command).AddComponent<GUIButton>();
		b.defaultText = text;
		return b;
	}

	static GUIRadioButton MenuRadio(string name, Transform parent, Vector3 pos, float width, string text, GameObject target, string command) {
		GUIRadioButton b = Clickable(name, parent, pos, width, target, command).AddComponent<GUIRadioButton>();
		b.defaultText = text;
		return b;
	}

	// A clickable box 1.4 high: Fill (shown on hover or when selected), Outline, a text and the collider
	// GUIMouse's ray hits.
	static GameObject Clickable(string name, Transform parent, Vector3 pos, float width, GameObject target, string command) {
		GameObject g = new GameObject(name);
		g.transform.parent = parent;
		g.transform.localPosition = pos;
		g.AddComponent<BoxCollider>().size = new Vector3(width, 1.4f, 0.2f);
		Cube("Fill", g.transform, Vector3.zero, new Vector3(width, 1.4f, 0.05f)).renderer.enabled = false;
		Cube("Outline", g.transform, new Vector3(0, 0, 0.05f), new Vector3(width + 0.1f, 1.5f, 0.02f));
		Text("Text", g.transform, new Vector3(0, 0, -0.1f), "");
		GUIClick click = g.AddComponent<GUIClick>();
		click.commandTarget = target;
		click.command = command;
		return g;
	}
}
