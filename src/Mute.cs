using UnityEngine;

public class Mute : MonoBehaviour {

	private bool _muted;
	public bool Muted {
		get { return _muted; }
		set {
			_muted = value;
			SetAudioState();
			PlayerPrefs.SetInt("AudioMuted", (_muted ? 1 : 0));
			PlayerPrefs.Save();
		}
	}

	// For unmuting when the game ends, make it so the mute is still saved
    public bool MutedDontSave {
        set {
            _muted = value;
            SetAudioState();
        }
    }

    private static Mute _instance;

    public static Mute Singleton {
        get {
            if (!_instance) {
                _instance = FindObjectOfType(typeof(Mute)) as Mute;
            }
            return _instance;
        }
    }

    private void Start() {
        Muted = PlayerPrefs.GetInt("AudioMuted", 0) == 1;
    }

    private void Update() {
		// Don't toggle mute while a name is being typed
		if (Input.GetKeyDown("m") && !Game.Singleton.playerName.Focused) {
			Muted = !Muted;
		}
		
		// This re-applies the mute if anything else changed AudioListener.pause.
		if (Muted != AudioListener.pause) {
			SetAudioState();
		}
    }
	
	private void SetAudioState() {
        if (_muted) {
            AudioListener.pause = true;
            AudioListener.volume = 0;
        } else {
            AudioListener.pause = false;
            AudioListener.volume = 1;
        }
	}
}
