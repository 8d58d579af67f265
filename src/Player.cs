/*
 * Flies a ship forward each frame and handles one run of play. While running, it keeps a
 * ten-second trail of poses, toggles pause, detects hits by a line cast from last frame's
 * position, steers from the mouse or keys, and sets engine and boom sounds from the speed. Setting
 * running to true resets the run and starts the rank, escape-check and image-effect coroutines.
 * Setting it false stops the engine sounds and every coroutine. A crash, or quitting from pause,
 * goes through TurnEverythingOff, which disables controls and turns the collider into a trigger,
 * so a new run must set running again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Player : MonoBehaviour {
	public float maxSpeed = 1500.0f;
	
	/// <summary>
	/// speed drives the velocity each frame; destSpeed is the value speed eases towards while
	/// controls are off.
	/// </summary>
	[System.NonSerialized] public securefloat speed = new securefloat();
	[System.NonSerialized] public securefloat destSpeed = new securefloat();
	[System.NonSerialized] public float sensitivityX = 1.0f;
	[System.NonSerialized] public float sensitivityY = 1.0f;
	[System.NonSerialized] public float invertY = 1.0f;
	[System.NonSerialized] public bool discoMode;
	[System.NonSerialized] public int mouseMode;
	[System.NonSerialized] public float timeSpeedStart;

	[System.NonSerialized] private bool _running = true;
	[System.NonSerialized] public bool alive;
	[System.NonSerialized] public bool _paused;

	public SpeedEffectTrails speedEffect;
	public TextMesh speedIndicator;
	public AnimationCurve speedScaler;
	public float speedCurveOffset;

	[System.NonSerialized] public Vector3 prevPos = Vector3.zero;
	Vector3 pausedVel = Vector3.zero;
	[System.NonSerialized]
	public GameObject instantiatedDeathMarker;

	Color glowColour = Color.white;
	LinkedList<History> history = new LinkedList<History>();

	// Sounds
	public AudioSource soundEngine1;
	public AudioSource soundEngine2;
	public AudioSource soundProximity;
	public AudioSource soundCrash;
	public AudioSource soundBoom1;
	public AudioSource soundBoom2;
	public AudioSource soundBoomApproach;

	public RadialBlur blur;
	public GlowEffect glowEffect;
	public GameObject darkBackground;
	public GameObject darkBackgroundPause;

	public GameObject deathMarker;

	/// <summary>
	/// Looks up the first Player in the scene on first use and caches it for later calls.
	/// </summary>
	public static Player Singleton {
		get {
			if (p_Instance == null) {
				p_Instance = FindObjectOfType(typeof(Player)) as Player;
			}
			return p_Instance;
		}
	}

	public bool ControlsEnabled {
		get { return _controlsEnabled; }
		set {
			_controlsEnabled = value;
			// Passes destSpeed as a fraction of maxSpeed, e.g. 750 / 1500 = 0.5, together with the
			// curve.
			if (value) speedCurveOffset = LanrevioUtils.FindCurveValue(speedScaler, (float)destSpeed / maxSpeed);
		}
	}

	public bool running { 
		get { return _running; } 
		set {
			// Assigning the current value does nothing, so the start-up work runs only on a real
			// change and coroutines are never started twice.
			if (_running == value) return;
			_running = value; 
			if (_running) {
				history = new LinkedList<History>();
				// Starting from the current spot keeps the first line cast from spanning a jump
				// since the last run.
				prevPos = transform.position;
				soundEngine1.Play();
				soundEngine2.Play();
				StartCoroutine(RankUpdater());
				StartCoroutine(DetectEscape());
				StartImageEffects();
				// TurnEverythingOff leaves the collider as a trigger; it is made solid again so
				// OnCollisionEnter fires during play.
				collider.isTrigger = false;
				playTime = 0;
				cheatTime = 0;
				alive = true;
			} else {
				soundEngine1.Stop();
				soundEngine2.Stop();
				StopAllCoroutines();
			}
		}
	}

	bool _controlsEnabled;

	void Start () {
		speed = new securefloat(0.0f);
		destSpeed = new securefloat(0.0f);
		// _running begins true, so this assignment passes the setter's guard and stops sounds and
		// coroutines at start-up.
		running = false;
	}

	float pausedTime = 0;
	float cheatTime = 0;
	float playTime;

	void Update () {
		if (! running) return;

		// At most one entry older than ten seconds is dropped per frame, so the trail shrinks
		// gradually rather than all at once.
		if (history.Count > 0 && history.First.Value.timestamp < Time.time - 10) history.RemoveFirst();
		history.AddLast(new History(Time.time, transform.position, transform.rotation));

		if (_controlsEnabled && (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.P) || Input.GetKeyDown(KeyCode.Escape))) {
			_paused = !_paused;
			if (_paused) {
				pausedTime = Time.time;
				// Velocity is saved and zeroed so the ship freezes, then restored on unpause.
				pausedVel = rigidbody.velocity;

				// The mute state is remembered and forced on without saving; it is restored on
				// unpause or on quitting from pause.
				pausedMute = Mute.Singleton.Muted;
				Mute.Singleton.MutedDontSave = true;
				Mute.Singleton.enabled = false;

				rigidbody.velocity = Vector3.zero;
				TunnelManager.Singleton.BroadcastMessage("OnPause", SendMessageOptions.DontRequireReceiver);
				Countdown.Singleton.countdown = "PAUSED";
				darkBackground.renderer.enabled = true;
				darkBackgroundPause.renderer.enabled = true;
				Screen.lockCursor = false;
				Screen.showCursor = true;
				LiveRank.Singleton.liveRank = "R - RESTART   |   X - MENU";
			} else {
				// Shifts timeSpeedStart forward by the paused span so paused time is not counted.
				timeSpeedStart += Time.time - pausedTime;
				TunnelManager.Singleton.BroadcastMessage("OnUnpause", SendMessageOptions.DontRequireReceiver);
				rigidbody.velocity = pausedVel;

				Mute.Singleton.MutedDontSave = pausedMute;
				Mute.Singleton.enabled = true;

				if (mouseMode == 0) {
					Screen.lockCursor = true;
					Screen.showCursor = false;
				}
				Countdown.Singleton.countdown = string.Empty;
				LiveRank.Singleton.liveRank = string.Empty;
				darkBackgroundPause.renderer.enabled = false;
				darkBackground.renderer.enabled = false;
			}
		} else if (Input.GetMouseButtonDown(0) && mouseMode == 0) {
			Screen.lockCursor = true;
			Screen.showCursor = false;
		}

		if (_paused) {
			// X or R ends the run and resets the game; R then also calls ButtonGo.
			if (Input.GetKeyDown(KeyCode.X) || Input.GetKeyDown(KeyCode.R)) { 
				Mute.Singleton.Muted = pausedMute;
				speed = 0;
				running = false;
				TurnEverythingOff();
				Game.Singleton.ResetGame();
			}
			// Hack for backwards compatibility with Kong.
			if (Input.GetKeyDown(KeyCode.R)) { 
				Game.Singleton.ButtonGo();
			}
			// While paused, the collision check, steering and sound updates below are all skipped.
			return;
		}

		if (_controlsEnabled) {
			playTime += Time.deltaTime;
			RaycastHit hit;
			// Casting from last frame's position catches surfaces passed between frames at high
			// speed; returning leaves prevPos at the pre-hit spot.
			if (Physics.Linecast(prevPos, transform.position, out hit)) {
				CollidedWith(hit.transform.gameObject, hit.point);
				return;
			}
		}
		prevPos = transform.position;
		rigidbody.velocity = transform.forward * (float)speed;

		if (_controlsEnabled) {
			GameModes.Singleton.current.OnGameTick(playTime);
			float yaw;
			float pitch;
			if (mouseMode == 0) {
				pitch = invertY * sensitivityY * (Input.GetAxis("Mouse Y") + Input.GetAxis("Vertical")); 
				yaw = sensitivityX * (Input.GetAxis("Mouse X") + Input.GetAxis("Horizontal"));
			} else {
				Vector3 pos = Input.mousePosition;
				// Centres the cursor to -0.5..0.5, so pitch and yaw range over -2..2; e.g. a
				// cursor at the right edge gives yaw 2 every frame.
				pos.x = pos.x / Screen.width - 0.5f;
				pos.y = pos.y / Screen.height - 0.5f;
				pitch = pos.y * 4;
				yaw = pos.x * 4;
			}
			float roll = Input.GetAxis("Roll") + Input.GetAxis("Mouse ScrollWheel") * 100.0f;

			// Barrel roll: press Roll (step 1), release (step 2), then press the same direction
			// within 0.2 s of the first press to start a 1.5 s roll.
			if (barrelRollStep == 0) {
				if (Input.GetAxisRaw("Roll") != 0) {
					barrelRollDirection = Input.GetAxisRaw("Roll");
					barrelRollStep = 1;
					barrelRollKeyTime = Time.time;
				}
			} else {
				if (Time.time - barrelRollKeyTime > 0.2f) barrelRollStep = 0;
				else if (barrelRollStep == 1 && Input.GetAxisRaw("Roll") == 0) barrelRollStep = 2;
				else if (barrelRollStep == 2 && Input.GetAxisRaw("Roll") == barrelRollDirection) {
					barrelRollStep = 0;
					barrelRollTime = 1.5f;
					Kongregate.SubmitStatistic("Do a barrel roll", 1);
				}
			}
			if (barrelRollTime > 0) {
				// Turns 360 / 1.5 = 240 degrees per second in the chosen direction, about one full
				// turn over the roll's time.
				transform.rotation *= Quaternion.Euler(0, 0, 360.0f * Time.deltaTime * barrelRollDirection / 1.5f);
				barrelRollTime -= Time.deltaTime;
			}

			Quaternion rotation = Quaternion.Euler(-pitch, yaw, -roll);
			transform.rotation = transform.rotation * rotation;

			// Booms play when speed passes a multiple of 100, e.g. 1298 then 1302; from 81 to 99
			// above the hundred, the approach volume rises, e.g. 1290 gives 10 / 80 = 0.125.
			if ((int)prevSpeed % 100 > 50 && (int)speed % 100 < 50) {
				// Starting new cycle.
				soundBoomApproach.volume = 0.0f;
				soundBoom1.Play();
				soundBoom2.Play();
			} else if ((int)speed % 100 > 80) {
				soundBoomApproach.volume = ((int)speed % 100 - 80) / 80.0f;
			}
		} else {
			// Eases at 25 per second; after a crash sets speed to -30 and destSpeed to 0, it takes
			// 1.2 s to reach zero.
			speed = Mathf.MoveTowards((float)speed, (float)destSpeed, 25 * Time.deltaTime);
		}

		prevSpeed = (float)speed;

		string newSpeed = ((int)speed).ToString();
		// Only while alive, so the indicator keeps its value after a crash.
		if (alive && newSpeed != speedIndicator.text) {
			speedIndicator.text = newSpeed;
		}

		// The two engine voices run on 200-unit cycles offset by 100. Pitch spans 0.5..2.5 and
		// volume peaks at 0.5 mid-cycle. For example, at 1350, f is 0.75, giving pitch 2.0; the
		// second voice's f is 0.25, giving pitch 1.0.
		float f = (int)speed % 200 / 200f;
		soundEngine1.pitch = 0.5f + f * 2;
		soundEngine1.volume = Mathf.Sin(f * Mathf.PI) / 2;
		f = ((int)speed + 100) % 200 / 200f;
		soundEngine2.pitch = 0.5f + f * 2;
		soundEngine2.volume = Mathf.Sin(f * Mathf.PI) / 2;
	}
	
	/// <summary>
	/// Shows the rank for the current speed, plus the best rank when prevRank is above zero.
	/// </summary>
	void UpdateRank() {
		if (_controlsEnabled) {
			int rank = HighScores.Singleton.GetRank((int)speed);
			if (HighScores.Singleton.prevRank > 0) {
				LiveRank.Singleton.liveRank = "RANK : " + rank + "      BEST : " + HighScores.Singleton.prevRank;
			} else {
				LiveRank.Singleton.liveRank = "RANK : " + rank;
			}
		}
	}

	IEnumerator RankUpdater() {
		while (true) {
			// Updates once a second, but only after eight seconds of play and not while paused.
			if (!_paused && playTime > 8) UpdateRank();
			yield return new WaitForSeconds(1);
		}
	}

	/// <summary>
	/// Once a second it casts 20000-unit lines through the ship along its up, right and forward
	/// axes. If fewer than two hit something, that counts as an outside second. From the second
	/// such second in a row, tunnels are repositioned each second until two lines hit again.
	/// </summary>
	IEnumerator DetectEscape() {
		while (true) {
			yield return new WaitForSeconds(1);
			if (_controlsEnabled) {
				int surrounded = 0;
				Transform t = transform;
				Vector3 tp = t.position;
				surrounded += Physics.Linecast(tp - t.up * 10000, tp + t.up * 10000) ? 1 : 0;
				surrounded += Physics.Linecast(tp - t.right * 10000, tp + t.right * 10000) ? 1 : 0;
				surrounded += Physics.Linecast(tp - t.forward * 10000, tp + t.forward * 10000) ? 1 : 0;
				if (surrounded < 2) {
					cheatTime++;
					if (cheatTime > 1) TunnelManager.Singleton.RepositionTunnels();
				} else {
					cheatTime = 0;
				}
			}
		}
	}

	void OnTriggerExit(Collider other) {
		if (other && other.tag == "Checkpoint") {
			other.SendMessage("Activate", SendMessageOptions.DontRequireReceiver);
		}
	}

	void OnCollisionEnter(Collision collision) {
		if (_controlsEnabled) {
			// Only with controls on; the closest point on the other collider's bounds stands in
			// for the contact point.
			CollidedWith(collision.collider.gameObject, collision.collider.ClosestPointOnBounds(transform.position));
		}
	}

	void CollidedWith(GameObject what, Vector3 point) {
		if (what != null && what.tag == "PortalEntrance"){
			// Portal.
			PortalEntrance entrance = what.GetComponent<PortalEntrance>();
			// After teleporting, prevPos moves to the new spot so the next line cast does not
			// sweep back through the portal.
			entrance.portal.Teleport(gameObject);
			prevPos = transform.position;
		} else {
			// A true result from the game mode cancels the crash.
			if (GameModes.Singleton.current.OnCollision(what, point)) return;
			
			// Crash
			alive = false;
			StopAllCoroutines();
			// A null object takes the escape branch, with no marker or final score.
			if (what != null) { 
				instantiatedDeathMarker = Instantiate(deathMarker, point, transform.rotation) as GameObject;
				instantiatedDeathMarker.transform.parent = what.transform;
				Countdown.Singleton.countdown = "GAME OVER";
				GameModes.Singleton.current.OnGameComplete(speed, playTime);
			} else {
				Countdown.Singleton.countdown = "NO ESCAPING!";
				Kongregate.SubmitStatistic("Deaths By Escaping", 1);
				speedIndicator.text = string.Empty;
				LiveRank.Singleton.liveRank = string.Empty;
			}
			
			soundCrash.Play();
			TurnEverythingOff();
			destSpeed = 0;
			rigidbody.velocity = Vector3.zero;
			speed = -30;
			Game.Singleton.Reset();
		}
	}

	void StartImageEffects() {
		// Runs only when image effects are on and the shader level is at least 20.
		if (Game.Singleton.imageEffects != 0 && SystemInfo.graphicsShaderLevel >= 20) {
			StartCoroutine(UpdateImageEffects());
		}
	}

	IEnumerator UpdateImageEffects() {
		bool newGlow = true;
		float glowRatio = 0;
		float discoMax = 1f;

		while (true) {
			if (discoMode) {
				yield return new WaitForSeconds(0.05f);
				// Roughly every five seconds a new pulse period between 0.1 and 1 is drawn.
				if (Time.time % 5f < 0.1f) discoMax = Random.Range(0.1f, 1f);
			} else {
				yield return new WaitForSeconds(0.1f);
			}

			// Works on speed modulo 100: trails switch on at the wrap from 90+ to below 10 and off
			// once past 10.
			float speedBound = (int) speed % 100;

			if (speedBound < 10 && lastSpeedBound >= 90) {
				speedEffect.Enable();
			} else if (speedBound >= 10 && lastSpeedBound < 10) {
				speedEffect.Disable();
			}

			if (discoMode) {
				float t = Time.time % discoMax;
				glowRatio = (1 - t) * 2;
				newGlow = t < 0.1f;
				glowEffect.glowTint = Color.Lerp(Color.black, glowColour, glowRatio);
				if (!glowEffect.enabled) glowEffect.enabled = true;
			} else if (speedBound <= 15 || speedBound >= 80) {
				newGlow = false;
				// Near the wrap the glow brightens and field of view widens, e.g. speedBound 5
				// gives FOV 65 and ratio 10 / 15 ≈ 0.67, while 90 gives ratio 0.1.
				if (speedBound < 15) {
				Camera.main.fieldOfView = 60.0f + (15 - speedBound) / 2;
					glowRatio = (15 - speedBound) / 15;
				} else {
					glowRatio = (speedBound - 80) / 100;
				}
				glowEffect.glowTint = Color.Lerp(Color.black, glowColour, glowRatio);
				if (!glowEffect.enabled) glowEffect.enabled = true;
			} else {
				newGlow = true;
			}

			// In the middle band the glow turns off and one of seven colours is picked for the
			// next glow; Random.Range with ints excludes 7.
			if (glowEffect.enabled && newGlow) {
				glowEffect.enabled = false;
				speedEffect.Disable();
				
				int i = Random.Range(0, 7);
				switch (i) {
				case 0:
					glowColour = Color.white;
					break;
				case 1:
					glowColour = Color.red;
					break;
				case 2:
					glowColour = Color.cyan;
					break;
				case 3:
					glowColour = Color.blue;
					break;
				case 4:
					glowColour = Color.magenta;
					break;
				case 5:
					glowColour = Color.yellow;
					break;
				case 6:
					glowColour = Color.green;
					break;
				}
			}
			
			lastSpeedBound = speedBound;
		}
	}
	
	IEnumerator TimeRewinder() {
		// Plays the trail back newest-first, one pose per frame, emptying it.
		while (history.Count > 0) {
			transform.position = history.Last.Value.position;
			transform.rotation = history.Last.Value.rotation;
			history.RemoveLast();
			yield return null;
		}
	}

	void TurnEverythingOff() {
		darkBackgroundPause.renderer.enabled = false;
		darkBackground.renderer.enabled = false;

		speedEffect.Disable();

		_paused = false;
		collider.isTrigger = true;
		rigidbody.velocity = Vector3.zero;
		destSpeed = 0;
		// Sets the field directly, so the property's curve-offset update does not run.
		_controlsEnabled = false;
		glowEffect.enabled = false;
		
		soundBoomApproach.volume = 0.0f;
		
		barrelRollStep = 0;
		barrelRollTime = 0;
	}

	public void ClearFinalData() {
		speedIndicator.text = string.Empty;
		LiveRank.Singleton.liveRank = string.Empty;
	}

	float barrelRollKeyTime;
	float barrelRollTime;
	int barrelRollStep;
	float barrelRollDirection;
	float lastSpeedBound;
	float prevSpeed;
	bool pausedMute;
	static Player p_Instance = null;
}
