/*
 * Watches typed keys for one hidden sequence that toggles disco mode, and cycles the disco label's
 * colour while the player is not running.
 */
using UnityEngine;

public class EasterEggs : MonoBehaviour {

	public TextMesh textDiscoMode;
		
	private string egg = string.Empty;
	
	void Update () {
		if (Input.inputString!=string.Empty && !Game.Singleton.playerName.Focused){
			foreach (char c in Input.inputString){
				// Each key is stored as the hex of 255 minus its code, padded to two places with
				// X, and prepended, so the newest key comes first.
				egg = (255 - c).ToString("X").PadLeft(2, 'X') + egg;
			}
			// Keeps only the newest 20 characters, so the first-10 check below sees just the
			// latest keys.
			egg = egg.Substring(0, Mathf.Min(egg.Length, 20));
			if (egg.Length>9 && egg.Substring(0,10)=="909C8C969B"){
				Player.Singleton.discoMode = !Player.Singleton.discoMode;
				textDiscoMode.renderer.enabled = Player.Singleton.discoMode;
				Kongregate.SubmitStatistic("Disco mode", 1);
			}
		}
		if (Player.Singleton.discoMode && !Player.Singleton.running){
			Color c = new Color(
				0.5f+Mathf.Cos(Time.time*5.0f)/2.0f,
				0.5f+Mathf.Cos(Time.time*7.0f)/2.0f,
				0.5f+Mathf.Cos(Time.time*9.0f)/2.0f
			);
			textDiscoMode.renderer.material.SetColor("_Color", c);
		}
	}
}
