/*
 * Controls the menus and each round. On startup it loads saved settings into the player and the
 * option widgets, and each option change is written back to PlayerPrefs. Menu moves are sent to a
 * menu cube as named anchor objects. Starting a round runs a three-second countdown that ramps
 * speed, volume and fog before handing control to the player. After Reset, a seven-second delay or
 * a left click restores the menu, the tunnels and the player's position. It also keeps a random
 * session ID that secureint hashes depend on, plus a second hash used to check that ID.
 */
using UnityEngine;
using System.Collections;

public class Game : MonoBehaviour {
	
	public bool newVersionResetSettings;
	public Looper introLooper;
	public GUIInputBox playerName;
	public bool online;
	public string gameVersion = string.Empty;
	public GUITexture crosshair;
	public TextMesh textMouseSensitivity;
	public GUIRadioButton rbMouseInvertYOn;
	public GUIRadioButton rbMouseInvertYOff;
	public GUIRadioButton rbMouseMode0;
	public GUIRadioButton rbMouseMode1;
	/// <summary>
	/// Quality step from 1 to 6, mapped to a QualityLevel by SetQuality; Awake replaces this
	/// default with the saved value or 4.
	/// </summary>
	public int quality = 3;
	public GUIRadioButton rbImageEffects0;
	public GUIRadioButton rbImageEffects1;
	/// <summary>
	/// 1 means image effects on and 0 off; here it only drives the radio buttons and PlayerPrefs.
	/// </summary>
	public int imageEffects = 1;
	public TextMesh textQuality;
	public TextMesh textVersion;
	public GameObject scoreBackground;
	public GameObject menu;
	/// <summary>
	/// The menu is scaled to zero during play, so its scale is stored at round start and restored
	/// by ResetGame.
	/// </summary>
	private Vector3 menuLocalScale;
	public GUIMouse guiMouse;
	public TextMesh textInitialSpeed;
	/// <summary>
	/// Speed for the current round; GoStart copies firstSpeed into it.
	/// </summary>
	[System.NonSerialized]
	public securefloat initialSpeed = new securefloat(); //gets overridden
	/// <summary>
	/// Target speed of the countdown ramp; Start sets it to 100.
	/// </summary>
	public securefloat firstSpeed = new securefloat();
	
	/// <summary>
	/// Time after which Update ends the post-round screen; set by Reset.
	/// </summary>
	private float resetTime = 0;
	
	//Singleton
	private static Game p_Instance = null;
	/// <summary>
	/// Finds the Game in the scene on first use, or creates a new object with one if none exists,
	/// so the getter returns an instance even in an empty scene.
	/// </summary>
	public static Game Singleton {
		get {
			if(p_Instance == null) {
				p_Instance = (Game) FindObjectOfType(typeof(Game));
			}
			
			if (p_Instance == null) {
				GameObject obj = new GameObject("Game");
				p_Instance = obj.AddComponent<Game>();
				Debug.Log("Could not locate an Game object. Game was Generated Automatically.");
			}
			
			return p_Instance;
		}
	}
	
	void Start () {
		// Stays disabled until Reset, so Update only runs during the post-round screen.
		enabled = false;
		//initialize values
		firstSpeed = new securefloat(100);
		initialSpeed = new securefloat(100);
		
		// Snaps the menu cube to the reset anchor, then lets it animate to the main menu.
		SetMenuFast("MenuPosReset");
		SetMenu("MenuPosMain");
	}
	
	/// <summary>
	/// sessionIDHash holds sessionID's hash mixed with a constant, letting SessionIDValid detect a
	/// sessionID that changed without NewSessionID.
	/// </summary>
	private int sessionID;
	private int sessionIDHash;
	void Awake () {
		// The session ID must exist before any secureint is built, because their constructors read
		// it.
		NewSessionID();
		ResetFog();
		textVersion.text = gameVersion;
		// Must run before the settings below are read, because it may delete the saved
		// InitialSpeed.
		ClearValuesFromOldVersions();
		playerName.Text = PlayerPrefs.GetString("PlayerName", string.Empty);
		// A saved GUEST name is treated as no name.
		if (playerName.Text == "GUEST"){
			playerName.Text = string.Empty;
		}
		Player.Singleton.sensitivityX = PlayerPrefs.GetFloat("SensitivityX", Player.Singleton.sensitivityX);
		Player.Singleton.sensitivityY = PlayerPrefs.GetFloat("SensitivityY", Player.Singleton.sensitivityY);
		Player.Singleton.invertY = PlayerPrefs.GetFloat("InvertY", Player.Singleton.invertY);
		Player.Singleton.mouseMode = PlayerPrefs.GetInt("MouseMode", Player.Singleton.mouseMode);
		initialSpeed = PlayerPrefs.GetInt("InitialSpeed", (int)initialSpeed);
		imageEffects = PlayerPrefs.GetInt("ImageFX", imageEffects);
		// Defaults to 4 when nothing is saved, not to the field's initial 3.
		quality = PlayerPrefs.GetInt("Quality", 4);
		// These sync the radio buttons and labels with the loaded values; SetMouseMode and
		// SetImageEffects also write them back to PlayerPrefs.
		SetQuality();
		SetMouseInvert();
		SetMouseMode();
		SetImageEffects();
		textMouseSensitivity.text = Player.Singleton.sensitivityX.ToString();
		crosshair.enabled = false;
	}
	
	private void ClearValuesFromOldVersions(){
		// When the saved version differs from gameVersion, the saved speeds are dropped if
		// newVersionResetSettings is set, then the new version is stored, so this runs once per
		// version.
		string oldVersion = PlayerPrefs.GetString("Version");
		if (oldVersion != gameVersion){
			if (newVersionResetSettings){
				PlayerPrefs.DeleteKey("FastestSpeed");
				PlayerPrefs.DeleteKey("InitialSpeed");
			}
			PlayerPrefs.SetString("Version", gameVersion);
		}
	}
	
	void OnApplicationQuit() {
		p_Instance = null;
	}
	
	/// <summary>
	/// Sends the named anchor to MenuCube, which moves toward it; SetMenuFast sends a different
	/// message. A missing anchor only prints a message.
	/// </summary>
	public void SetMenu(string name){
		GameObject g = GameObject.Find(name);
		if (g){
			GameObject.Find("MenuCube").SendMessage("MessageSetDestination", g, SendMessageOptions.DontRequireReceiver);
		}else{
			print("Game.cs couldn't find object for SetMenu( "+name+")");
		}
	}

	public void SetMenuFast(string name){
		GameObject g = GameObject.Find(name);
		if (g){
			GameObject.Find("MenuCube").SendMessage("MessageSetDestinationFast", g, SendMessageOptions.DontRequireReceiver);
		}else{
			print("Game.cs couldn't find object for SetMenuFast( "+name+")");
		}
	}

	public void SaveScore(securefloat score){
		HighScores.Singleton.SaveScore(playerName.Text, score);
	}

	public void ButtonGo(){
		// In mouse mode 0 the cursor is locked and hidden for play; ResetGame releases it.
		if (Player.Singleton.mouseMode==0){
			Screen.lockCursor = true;
			Screen.showCursor = false;
		}
		HighScores.Singleton.ChangeGameMode();
		StartCoroutine("GoStart");
	}
	
	public void ButtonExit(){
		Application.Quit();
	}
	
	public void ButtonOptions(){
		playerName.Focused = false;
		// EasterEggs reads typed keys only while the name box is unfocused.
		Singleton.SetMenu("MenuPosOptions");
	}
	
	public void ButtonMainMenu(){
		playerName.Focused = true;
		Singleton.SetMenu("MenuPosMain");
	}
	
	public void ButtonMSDown(){
		// Steps sensitivity by 0.1, clamped to 0.1 to 11. Rounding to one decimal removes float
		// drift, for example 0.2000001 becomes 0.2. Both axes share the value, and both are saved.
		Player.Singleton.sensitivityX -= 0.1f;
		if (Player.Singleton.sensitivityX < 0.1f) Player.Singleton.sensitivityX = 0.1f;
		Player.Singleton.sensitivityX = Mathf.Round(Player.Singleton.sensitivityX * 10) / 10;
		Player.Singleton.sensitivityY = Player.Singleton.sensitivityX;
		textMouseSensitivity.text = Player.Singleton.sensitivityX.ToString();
		PlayerPrefs.SetFloat("SensitivityX", Player.Singleton.sensitivityX);
		PlayerPrefs.SetFloat("SensitivityY", Player.Singleton.sensitivityY);
	}
	
	public void ButtonMSUp(){
		Player.Singleton.sensitivityX += 0.1f;
		if (Player.Singleton.sensitivityX > 11.0f) Player.Singleton.sensitivityX = 11.0f;
		Player.Singleton.sensitivityX = Mathf.Round(Player.Singleton.sensitivityX * 10) / 10;
		Player.Singleton.sensitivityY = Player.Singleton.sensitivityX;
		textMouseSensitivity.text = Player.Singleton.sensitivityX.ToString();
		PlayerPrefs.SetFloat("SensitivityX", Player.Singleton.sensitivityX);
		PlayerPrefs.SetFloat("SensitivityY", Player.Singleton.sensitivityY);
	}

	public void ButtonMInvOff(){
		Player.Singleton.invertY = 1f;
		PlayerPrefs.SetFloat("InvertY", 1f);
		SetMouseInvert();
	}
	
	public void ButtonMInvOn(){
		Player.Singleton.invertY = -1f;
		PlayerPrefs.SetFloat("InvertY", -1f);
		SetMouseInvert();
	}
	
	/// <summary>
	/// invertY is -1 when inverted and 1 otherwise; any value other than -1 shows as off.
	/// </summary>
	public void SetMouseInvert(){
		rbMouseInvertYOn.Value = (Player.Singleton.invertY == -1f);
		rbMouseInvertYOff.Value = !(Player.Singleton.invertY == -1f);
	}

	public void ButtonQualityDown(){
		quality--;
		// Clamped to 1 to 6 to match the cases in SetQuality.
		if (quality<1) quality = 1;
		SetQuality();
		PlayerPrefs.SetInt("Quality", quality);
	}
	
	public void ButtonQualityUp(){
		quality++;
		if (quality>6) quality = 6;
		SetQuality();
		PlayerPrefs.SetInt("Quality", quality);
	}

	public void ButtonMModeAbs(){
		Player.Singleton.mouseMode = 0;
		SetMouseMode();
	}
	
	public void ButtonMModeRel(){
		Player.Singleton.mouseMode = 1;
		SetMouseMode();
	}
	
	/// <summary>
	/// Any non-zero mode shows as mode 1. Saving here means the load in Awake writes the same value
	/// back.
	/// </summary>
	public void SetMouseMode(){
		rbMouseMode0.Value = (Player.Singleton.mouseMode == 0);
		rbMouseMode1.Value = !(Player.Singleton.mouseMode == 0);
		PlayerPrefs.SetInt("MouseMode", Player.Singleton.mouseMode);
	}
	
	public void ButtonImageEffectsOn(){
		imageEffects = 1;
		SetImageEffects();
	}
	
	public void ButtonImageEffectsOff(){
		imageEffects = 0;
		SetImageEffects();
	}
	
	public void SetImageEffects(){
		rbImageEffects0.Value = (imageEffects == 0);
		rbImageEffects1.Value = !(imageEffects == 0);
		PlayerPrefs.SetInt("ImageFX", imageEffects);
	}

	/// <summary>
	/// Maps steps 1 to 6 to the Fastest through Fantastic levels. Any other value leaves the
	/// current level unchanged, and the label always shows the level in effect.
	/// </summary>
	public void SetQuality(){
		switch(quality){
		case 1:
			QualitySettings.currentLevel = QualityLevel.Fastest;
			break;
		case 2:
			QualitySettings.currentLevel = QualityLevel.Fast;
			break;
		case 3:
			QualitySettings.currentLevel = QualityLevel.Simple;
			break;
		case 4:
			QualitySettings.currentLevel = QualityLevel.Good;
			break;
		case 5:
			QualitySettings.currentLevel = QualityLevel.Beautiful;
			break;
		case 6:
			QualitySettings.currentLevel = QualityLevel.Fantastic;
			break;
		}
		textQuality.text = QualitySettings.currentLevel.ToString().ToUpper();
	}
	
	/// <summary>
	/// Counts down from 3 in steps of 0.1 seconds. Each step moves lerper from 0 toward 1, ramping
	/// speed from 50 to firstSpeed, volume from 0 to 1 unless muted, and fog end from 200 to 1300.
	/// At time 1.5, lerper is 0.5, the count shows 2, and speed is 75 when firstSpeed is 100.
	/// </summary>
	IEnumerator GoStart(){
		// Each round gets a new session ID, so secureints hashed under the previous ID stop
		// passing isValid.
		NewSessionID();
		GameModes.Singleton.current.OnGameSetup();
		if (!Mute.Singleton.Muted){
			// Silences audio so the countdown can fade it in; a muted game is left alone.
			AudioListener.volume = 0;
		}
		PlayerPrefs.SetString("PlayerName", playerName.Text);
		PlayerPrefs.Save();
		initialSpeed = (int)firstSpeed;
		TunnelManager.Singleton.StartTunnels();
		// Stored before GO scales the menu to zero.
		menuLocalScale = menu.transform.localScale;
		guiMouse.enabled = false;
		introLooper.enabled = false;
		float baseSpeed = 50;
		float time = 3.0f;
		playerName.Focused = false;
		Player.Singleton.running = true;
		// Time falls in float steps of 0.1 and the last step may stop short of lerper 1, so the
		// speeds are set exactly after the loop.
		while(time >= 0){
			float lerper = 1-time/3.0f;
			Countdown.Singleton.countdown = Mathf.CeilToInt(time).ToString();
			if (!Mute.Singleton.Muted){
				AudioListener.volume = lerper;
			}
			Player.Singleton.speed =
				Mathf.Lerp(baseSpeed, (float)firstSpeed, lerper);
			Player.Singleton.destSpeed = (float)Player.Singleton.speed;
			RenderSettings.fogEndDistance = Mathf.Lerp(FOG_START_DISTANCE, FOG_END_DISTANCE, lerper);
			time -= 0.10f;
			yield return new WaitForSeconds(0.10f);
		}
		Player.Singleton.destSpeed = (float)firstSpeed;
		Player.Singleton.speed = (float)firstSpeed;
		Player.Singleton.speedIndicator.renderer.enabled = true;
		Player.Singleton.ControlsEnabled = true;
		Countdown.Singleton.countdown = "GO";
		// Hides the menu during play by scaling it to zero.
		menu.transform.localScale = Vector3.zero;
		Player.Singleton.timeSpeedStart = Time.time;
		crosshair.enabled = true;
		yield return new WaitForSeconds(1f);
		Countdown.Singleton.countdown = string.Empty;
	}
	
	/// <summary>
	/// Shows the score panel and enables Update, which returns to the menu after 7 seconds or on a
	/// left click.
	/// </summary>
	public void Reset(){
		scoreBackground.renderer.enabled = true;
		crosshair.enabled = false;
		resetTime = Time.time + 7;
		enabled = true;
	}
	
	void Update () {
		if (Time.time > resetTime || Input.GetMouseButtonDown(0)){
			// Disabling first makes ResetGame run once per Reset.
			enabled = false;
			ResetGame();
		}
	}

	/// <summary>
	/// Fog end distance at rest and at the end of the countdown; GoStart interpolates between them.
	/// </summary>
	private const float FOG_START_DISTANCE = 200;
	private const float FOG_END_DISTANCE = 1300;
	
	/// <summary>
	/// Undoes a round: notifies the mode, removes any death marker, and restores the menu, score
	/// panel and cursor. It also resets the tunnels and puts the player at the PlayerResetPosition
	/// object with zero velocity and speed.
	/// </summary>
	public void ResetGame(){
		GameModes.Singleton.current.OnGameShutdown();
		if (Player.Singleton.instantiatedDeathMarker){
			Destroy(Player.Singleton.instantiatedDeathMarker);
		}
		menu.transform.localScale = menuLocalScale;
		scoreBackground.renderer.enabled = false;
		crosshair.enabled = false;
		Countdown.Singleton.countdown = string.Empty;
		Screen.lockCursor = false;
		Screen.showCursor = true;
		// Snaps to the reset anchor before moving to the main menu, as Start does.
		Singleton.SetMenuFast("MenuPosReset");
		TunnelManager.Singleton.Start();
		Singleton.SetMenu("MenuPosMain");
		playerName.Focused = true;
		Transform resetPosition = GameObject.Find("PlayerResetPosition").transform;
		introLooper.enabled = true;
		Player.Singleton.running = false;
		Player.Singleton.transform.position = resetPosition.position;
		Player.Singleton.transform.rotation = resetPosition.rotation;
		Player.Singleton.rigidbody.velocity = Vector3.zero;
		Player.Singleton.rigidbody.angularVelocity = Vector3.zero;
		Player.Singleton.speed = 0;
		guiMouse.enabled = true;
		ResetFog();
		Player.Singleton.ClearFinalData();
	}
	
	private void ResetFog(){
		RenderSettings.fogEndDistance = FOG_START_DISTANCE;
	}
	
	public void SetExternalPlayerName(string name){
		//Don't overwrite existing input until change
		if (playerName.Text == string.Empty){
			playerName.Text = name;
		}
		// The ID is updated even when the typed name is kept.
		HighScores.Singleton.playerID = name;
	}
	
	/// <summary>
	/// XORs a random int from 0 below int.MaxValue with the current millisecond, 0 to 999, so the
	/// result stays non-negative. It then stores the mixed hash that SessionIDValid compares
	/// against.
	/// </summary>
	public int NewSessionID(){
		sessionID = UnityEngine.Random.Range(0, int.MaxValue) ^ System.DateTime.Now.Millisecond;
		sessionIDHash = sessionID.GetHashCode() ^ 422065990;
		Debug.Log("SessionID: "+sessionID.ToString("X"));
		return sessionID;
	}
	
	public int SessionID(){
		return sessionID;
	}
	
	/// <summary>
	/// True while sessionID still matches the hash stored with it; secureint.isValid requires this
	/// as well.
	/// </summary>
	public bool SessionIDValid(){
		return (sessionIDHash == (sessionID.GetHashCode() ^ 422065990));
	}
}
