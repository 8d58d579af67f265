// Stand-in host (example): builds the flying side of the scene in code with blank placeholder art: the craft
// with its camera, sounds and HUD texts, the tunnel manager with its pool, the portal manager, and the tunnel
// section, obstacle, orb and portal prefabs that the game modes' themes draw from.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class SceneBuilder {
	static Mesh cubeMesh;
	static Material plainMaterial;

	// Prefabs: built under one holder, then made inactive so they stay out of Find and the frame loop.
	static Transform prefabRoot;
	static GameObject straight, turnLeft, turnRight, turnUp, turnDown, fork, gateway, portalGate;
	static GameObject wideStraight, wideTurnLeft, wideTurnRight, wideFork, wideGateway;
	static GameObject spinner, orb, portalPrefab;

	// Runs before the menu side, which calls BuildThemes for each mode.
	static void BuildWorld() {
		BuildPrefabs();

		// The craft starts just inside the first section, facing +x, the way the tunnel runs.
		Vector3 start = new Vector3(10, 0, 0);
		Quaternion ahead = Quaternion.LookRotation(Vector3.right, Vector3.up);
		GameObject reset = new GameObject("PlayerResetPosition");
		reset.transform.position = start;
		reset.transform.rotation = ahead;

		// On layer 2 ("Ignore Raycast"): the crash sweep (a Linecast from last frame's position) and the
		// escape check (lines through the craft) must not meet the craft's own box.
		GameObject craft = new GameObject("Player");
		craft.layer = 2;
		craft.transform.position = start;
		craft.transform.rotation = ahead;
		craft.AddComponent<Rigidbody>();
		craft.AddComponent<BoxCollider>().size = new Vector3(2, 1, 3);
		Player player = craft.AddComponent<Player>();
		// Speed as a fraction of maxSpeed over the run (the input is seconds / 500): steep at first.
		player.speedScaler = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.1f, 0.6f), new Keyframe(1, 1));
		player.soundEngine1 = Sound("SoundEngine1", craft.transform, 4);
		player.soundEngine2 = Sound("SoundEngine2", craft.transform, 4);
		player.soundProximity = Sound("SoundProximity", craft.transform, 2);
		player.soundCrash = Sound("SoundCrash", craft.transform, 3);
		player.soundBoom1 = Sound("SoundBoom1", craft.transform, 2);
		player.soundBoom2 = Sound("SoundBoom2", craft.transform, 2);
		player.soundBoomApproach = Sound("SoundBoomApproach", craft.transform, 2);
		craft.AddComponent<ProximityEffect>().lineMat = PlainMaterial();

		GameObject eye = Empty("PlayerCamera", craft.transform, Vector3.zero);
		eye.tag = "MainCamera";
		eye.AddComponent<Camera>();
		player.glowEffect = eye.AddComponent<GlowEffect>();
		player.glowEffect.enabled = false;
		player.blur = eye.AddComponent<RadialBlur>();

		GameObject trails = Empty("SpeedEffect", craft.transform, Vector3.zero);
		player.speedEffect = trails.AddComponent<SpeedEffectTrails>();
		player.speedEffect.baseTrail = Empty("Trail", trails.transform, new Vector3(0, 0, 50)).AddComponent<TrailRenderer>();

		// The HUD hangs 10 in front of the craft's camera, within its view (y -5.7..5.7).
		Transform hud = eye.transform;
		player.darkBackground = Cube("DarkBackground", hud, new Vector3(0, 0, 12), new Vector3(30, 20, 0.1f));
		player.darkBackground.renderer.enabled = false;
		player.darkBackgroundPause = Cube("DarkBackgroundPause", hud, new Vector3(0, 0, 11.9f), new Vector3(16, 4, 0.1f));
		player.darkBackgroundPause.renderer.enabled = false;
		player.speedIndicator = Text("SpeedIndicator", hud, new Vector3(0, -3, 10), "").GetComponent<TextMesh>();
		Text("Countdown", hud, new Vector3(0, 1.5f, 10), "").AddComponent<Countdown>();
		Text("LiveRank", hud, new Vector3(0, -1.5f, 10), "").AddComponent<LiveRank>();
		Text("Ranking", hud, new Vector3(0, -4.2f, 10), "").AddComponent<Ranking>();
		Text("DeathSpeed", hud, new Vector3(0, -5.2f, 10), "").AddComponent<DeathSpeed>();
		GameObject achievement = Text("Achievement", hud, new Vector3(0, 2.8f, 10), "");
		achievement.AddComponent<Achievement>().text = achievement.GetComponent<TextMesh>();
		GameObject meterObject = Empty("Meter", hud, new Vector3(0, 4.2f, 10));
		Meter meter = meterObject.AddComponent<Meter>();
		meter.textMesh = Text("MeterText", meterObject.transform, Vector3.zero, "").GetComponent<TextMesh>();
		meter.alphaCutoffObject = Cube("MeterBar", meterObject.transform, new Vector3(0, -0.8f, 0), new Vector3(8, 0.4f, 0.1f)).renderer;
		GameObject disco = Text("DiscoMode", hud, new Vector3(0, 5.2f, 10), "DISCO MODE");
		disco.renderer.enabled = false;
		new GameObject("EasterEggs").AddComponent<EasterEggs>().textDiscoMode = disco.GetComponent<TextMesh>();
		new GameObject("Mute").AddComponent<Mute>();

		// Left where the craft crashed. Active, since a clone keeps the original's flags; far below the
		// tunnels.
		player.deathMarker = Cube("DeathMarker", null, new Vector3(0, -10000, 0), new Vector3(3, 3, 3));

		GameObject manager = new GameObject("TunnelManager");
		TunnelManager tunnels = manager.AddComponent<TunnelManager>();
		// Moved to the entrance of each section entered; until then nowhere and switched off.
		GameObject reverser = Cube("Reverser", manager.transform, new Vector3(0, -10000, 0), new Vector3(1, 40, 40));
		reverser.AddComponent<EndPoint>().enabled = false;
		reverser.AddComponent<LinkToSection>();
		tunnels.reverser = reverser;
		tunnels.sectionIntro = new GameObject[] { straight };
		tunnels.tunnelContainer = Empty("Tunnels", manager.transform, Vector3.zero);
		// The pool is a child, so OnPause and OnUnpause sent down from TunnelManager reach pooled obstacles.
		tunnels.poolContainer = Empty("Pool", manager.transform, Vector3.zero);
		tunnels.poolContainer.AddComponent<ObjectPool>();
		tunnels.prefabPortal = portalPrefab;
		new GameObject("PortalManager").AddComponent<PortalManager>().prefabPortal = portalPrefab;
	}

	// At least two themes per mode (GenerateTunnel changes to another theme through the gateways).
	// Momentum scatters orbs up to 100 from a section's entrance, so its tunnels are 200 wide.
	static Theme[] BuildThemes(GameMode mode) {
		if (mode is GameModeMomentum momentum) {
			momentum.prefabOrb = orb;
			return new Theme[] {
				NewTheme(mode, "ThemeWideTurns", wideGateway, wideStraight, wideStraight, wideTurnLeft, wideTurnRight),
				NewTheme(mode, "ThemeWideForks", wideGateway, wideStraight, wideFork, wideTurnLeft, wideTurnRight)
			};
		}
		if (mode is GameModePortalHopper hopper) {
			hopper.prefabOrb = orb;
			return new Theme[] {
				NewTheme(mode, "ThemePortalsFlat", gateway, straight, portalGate, turnLeft, turnRight),
				NewTheme(mode, "ThemePortalsSteep", gateway, straight, portalGate, turnUp, turnDown, fork)
			};
		}
		return new Theme[] {
			NewTheme(mode, "ThemeFlat", gateway, straight, straight, turnLeft, turnRight, fork),
			NewTheme(mode, "ThemeSteep", gateway, straight, straight, turnUp, turnDown, fork)
		};
	}

	static Theme NewTheme(GameMode mode, string name, GameObject gate, params GameObject[] sections) {
		Theme theme = Empty(name, mode.transform, Vector3.zero).AddComponent<Theme>();
		theme.sections = new List<GameObject>(sections);
		theme.obstacles = new List<GameObject> { spinner };
		theme.gatewayEntry = gate;
		theme.gatewayExit = gate;
		theme.percentChangeOfExiting = 10;
		return theme;
	}

	static void BuildPrefabs() {
		prefabRoot = new GameObject("Prefabs").transform;
		// Names are the pool's keys, so each prefab has its own.
		straight = Section("Straight", 20, 400, "", false);
		turnLeft = Section("TurnLeft", 20, 150, "Z", false);
		turnRight = Section("TurnRight", 20, 150, "z", false);
		turnUp = Section("TurnUp", 20, 150, "Y", false);
		turnDown = Section("TurnDown", 20, 150, "y", false);
		fork = Section("Fork", 20, 150, "zZ", false);
		gateway = Section("Gateway", 20, 100, "", false);
		portalGate = Section("PortalGate", 20, 200, "", true);
		wideStraight = Section("WideStraight", 100, 400, "", false);
		wideTurnLeft = Section("WideTurnLeft", 100, 200, "Z", false);
		wideTurnRight = Section("WideTurnRight", 100, 200, "z", false);
		wideFork = Section("WideFork", 100, 200, "zZ", false);
		wideGateway = Section("WideGateway", 100, 100, "", false);

		// A hum that plays while the craft is inside a straight section.
		GameObject hum = Empty("Hum", straight.transform, new Vector3(200, 0, 0));
		hum.transform.localScale = new Vector3(400, 40, 40);
		hum.layer = 2;
		hum.AddComponent<BoxCollider>().isTrigger = true;
		hum.AddComponent<AudioSource>().clip = new AudioClip(5);
		hum.AddComponent<AmbientSound>();

		// Placed on a marker by the tunnel's side: a block that bobs along the marker's y and spins.
		spinner = Empty("Spinner", prefabRoot, Vector3.zero);
		spinner.AddComponent<Obstacle>();
		GameObject slide = Empty("Slide", spinner.transform, Vector3.zero);
		Oscillator oscillator = slide.AddComponent<Oscillator>();
		oscillator.time = 3;
		oscillator.rangeX = 8;
		GameObject block = Cube("Block", slide.transform, Vector3.zero, new Vector3(8, 8, 8));
		block.AddComponent<BoxCollider>();
		block.AddComponent<Rotator>().rotate = new Vector3(60, 90, 60);

		// The modes rename each clone "Orb" and know it by that name when the craft hits it.
		orb = Cube("Orb", prefabRoot, Vector3.zero, new Vector3(10, 10, 10));
		orb.AddComponent<BoxCollider>();
		orb.AddComponent<Rotator>().rotate = new Vector3(0, 90, 0);

		portalPrefab = Empty("Portal", prefabRoot, Vector3.zero);
		Portal portal = portalPrefab.AddComponent<Portal>();
		GameObject view = Empty("PortalCamera", portalPrefab.transform, Vector3.zero);
		view.tag = "PortalCamera";
		portal._camera = view.AddComponent<Camera>();
		portal._camera.enabled = false;
		typeof(Portal).GetField("_depthMask", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(portal, new Material());

		prefabRoot.gameObject.SetActiveRecursively(false);
	}

	// A section prefab: a hollow square tube 2h across inside, walled by boxes. TunnelManager sets a
	// section's rotation to the endpoint's and puts its entrance on the endpoint; it rebuilds round an
	// escaped craft from an endpoint whose +x is the craft's forward, checks for space along +x (BoxCast),
	// and turns the reverser to look along the entrance's forward with up flipped, so that its +x runs
	// back. So sections run along their local +x: the entrance sits unrotated at the origin and each exit's
	// +x points the way on. ways: where a junction after the first stretch leads (z, Z, y, Y: toward
	// -z, +z, -y, +y; two letters make a fork); empty: straight on.
	static GameObject Section(string name, float h, float length, string ways, bool alwaysPortal) {
		GameObject section = Empty(name, prefabRoot, Vector3.zero);
		Transform t = section.transform;
		SectionData data = section.AddComponent<SectionData>();
		data.entrances = new GameObject[] { Cube("Entrance", t, Vector3.zero, new Vector3(1, 2 * h, 2 * h)) };
		Room(t, new Vector3(0, -h, -h), new Vector3(length, h, h), "xX");
		List<GameObject> exits = new List<GameObject>();
		if (ways == "") {
			exits.Add(Exit(section, new Vector3(length, 0, 0), Vector3.right, Vector3.up, h, alwaysPortal));
		} else {
			float x0 = length, x1 = length + 2 * h, arm = 100;
			Room(t, new Vector3(x0, -h, -h), new Vector3(x1, h, h), "x" + ways);
			foreach (char way in ways) {
				switch (way) {
				case 'Z':
					Room(t, new Vector3(x0, -h, h), new Vector3(x1, h, h + arm), "zZ");
					exits.Add(Exit(section, new Vector3(x0 + h, 0, h + arm), Vector3.forward, Vector3.up, h, alwaysPortal));
					break;
				case 'z':
					Room(t, new Vector3(x0, -h, -h - arm), new Vector3(x1, h, -h), "zZ");
					exits.Add(Exit(section, new Vector3(x0 + h, 0, -h - arm), -Vector3.forward, Vector3.up, h, alwaysPortal));
					break;
				case 'Y':
					Room(t, new Vector3(x0, h, -h), new Vector3(x1, h + arm, h), "yY");
					exits.Add(Exit(section, new Vector3(x0 + h, h + arm, 0), Vector3.up, -Vector3.right, h, alwaysPortal));
					break;
				case 'y':
					Room(t, new Vector3(x0, -h - arm, -h), new Vector3(x1, -h, h), "yY");
					exits.Add(Exit(section, new Vector3(x0 + h, -h - arm, 0), -Vector3.up, Vector3.right, h, alwaysPortal));
					break;
				}
			}
		}
		data.exits = exits.ToArray();

		// Passed soon after the entrance, so the sections behind are pruned early. Deep enough that a fast
		// craft is inside it for at least one frame.
		float depth = Mathf.Min(80, length / 2);
		GameObject check = Cube("Checkpoint", t, new Vector3(20 + depth / 2, 0, 0), new Vector3(depth, 2 * h, 2 * h));
		check.tag = "Checkpoint";
		check.layer = 2;
		check.AddComponent<BoxCollider>().isTrigger = true;
		check.AddComponent<Checkpoint>().section = section;

		// Obstacles by the side walls, clear of the middle of the tube.
		if (length >= 150) {
			Cube("ObstacleMarkerA", t, new Vector3(length * 0.5f, 0, h - 6), new Vector3(2, 2, 2)).AddComponent<ObstacleMarker>();
			Cube("ObstacleMarkerB", t, new Vector3(length * 0.8f, 0, 6 - h), new Vector3(2, 2, 2)).AddComponent<ObstacleMarker>();
		}
		return section;
	}

	// Walls on the closed faces of the box min..max; open names the open faces (x y z the low sides, X Y Z
	// the high ones). Walls are 2 thick and overlap at the edges.
	static void Room(Transform section, Vector3 min, Vector3 max, string open) {
		Vector3 c = (min + max) / 2, s = max - min;
		for (int f = 0; f < 6; f++) {
			if (open.IndexOf("xyzXYZ"[f]) >= 0) continue;
			float side = f < 3 ? -1 : 1;
			Vector3 pos = c, size = new Vector3(s.x + 4, s.y + 4, s.z + 4);
			if (f % 3 == 0) { pos.x += side * (s.x + 2) / 2; size.x = 2; }
			if (f % 3 == 1) { pos.y += side * (s.y + 2) / 2; size.y = 2; }
			if (f % 3 == 2) { pos.z += side * (s.z + 2) / 2; size.z = 2; }
			Cube("Wall", section, pos, size).AddComponent<BoxCollider>();
		}
	}

	// An open end: the endpoint a new section is placed on, facing on with the given up. Its collider is a
	// trigger on layer 2 ("Ignore Raycast"), so the craft flies through it until it becomes a portal's
	// entrance (layer 20).
	static GameObject Exit(GameObject section, Vector3 pos, Vector3 on, Vector3 up, float h, bool alwaysPortal) {
		GameObject exit = Cube("Exit", section.transform, pos, new Vector3(1, 2 * h, 2 * h));
		exit.transform.localRotation = Facing(on, up);
		exit.layer = 2;
		exit.AddComponent<BoxCollider>().isTrigger = true;
		exit.AddComponent<EndPoint>().alwaysPortal = alwaysPortal;
		exit.AddComponent<LinkToSection>().section = section;
		return exit;
	}

	// The rotation that turns +x to on and +y to up.
	static Quaternion Facing(Vector3 on, Vector3 up) {
		Vector3 forward = new Vector3(on.y * up.z - on.z * up.y, on.z * up.x - on.x * up.z, on.x * up.y - on.y * up.x);
		return Quaternion.LookRotation(forward, up);
	}

	static AudioSource Sound(string name, Transform parent, float length) {
		AudioSource source = Empty(name, parent, Vector3.zero).AddComponent<AudioSource>();
		source.clip = new AudioClip(length);
		return source;
	}

	// A blank placeholder cube: the shared unit cube mesh and plain material, no collider.
	static GameObject Cube(string name, Transform parent, Vector3 localPos, Vector3 scale) {
		GameObject g = Empty(name, parent, localPos);
		g.transform.localScale = scale;
		g.AddComponent<MeshFilter>().sharedMesh = CubeMesh();
		g.AddComponent<MeshRenderer>().sharedMaterial = PlainMaterial();
		return g;
	}

	static GameObject Text(string name, Transform parent, Vector3 localPos, string text) {
		GameObject g = Empty(name, parent, localPos);
		g.AddComponent<TextMesh>().text = text;
		g.AddComponent<MeshRenderer>().sharedMaterial = PlainMaterial();
		return g;
	}

	static GameObject Empty(string name, Transform parent, Vector3 localPos) {
		GameObject g = new GameObject(name);
		g.transform.parent = parent;
		g.transform.localPosition = localPos;
		// Unrotated against its parent, as a child in a prefab (the craft faces +x, its camera with it).
		g.transform.localRotation = Quaternion.identity;
		return g;
	}

	static Material PlainMaterial() {
		if (plainMaterial == null) plainMaterial = new Material();
		return plainMaterial;
	}

	// 8 corners, 12 triangles.
	static Mesh CubeMesh() {
		if (cubeMesh != null) return cubeMesh;
		Vector3[] v = new Vector3[8];
		for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f);
		int[] quads = { 0, 4, 6, 2, 1, 3, 7, 5, 0, 1, 5, 4, 2, 6, 7, 3, 0, 2, 3, 1, 4, 5, 7, 6 };
		int[] triangles = new int[36];
		for (int q = 0; q < 6; q++) {
			int[] k = { 0, 1, 2, 0, 2, 3 };
			for (int j = 0; j < 6; j++) triangles[q * 6 + j] = quads[q * 4 + k[j]];
		}
		cubeMesh = new Mesh();
		cubeMesh.vertices = v;
		cubeMesh.triangles = triangles;
		return cubeMesh;
	}
}
