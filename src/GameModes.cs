/*
 * Holds the game modes and tracks the selected one. The selected mode's display object moves to
 * the visible anchor and every other to the hidden one. Selecting a mode deselects the previous
 * one, gives its themes to the tunnel manager, and shows or hides the high score panel. Next and
 * previous wrap around the list and skip editor-only modes outside the editor.
 */
using UnityEngine;

public class GameModes : MonoBehaviour {
	public GameMode[] modes;
	[System.NonSerialized]
	public GameMode current;
	[System.NonSerialized]
	public int mode;
	public TextMesh modeText;
	public TextMesh modeDescription;
	public GameObject posInvisible;
	public GameObject posVisible;
	public GameObject highScores;
	public GameObject posHighScoresInvisible;
	public GameObject posHighScoresVisible;

	private static GameModes _instance;

	public static GameModes Singleton {
		get {
			// Unity's object test means a destroyed instance is looked up again; returns null if
			// no GameModes exists.
			if (!_instance){
				_instance = FindObjectOfType(typeof(GameModes)) as GameModes;
			}
			return _instance;
		}
	}
	
	void Start () {
		// Mode 0 is selected before any mode's OnStartup runs.
		SetMode(0);
		for (int i=0; i<modes.Length; i++){
			modes[i].OnStartup();
		}
		HighScores.Singleton.RefreshScores();
	}
	
	void SetMode(int mode){
		for (int i=0; i<modes.Length; i++){
			if (i == mode){
				modes[i].transform.localPosition = posVisible.transform.localPosition;
				modeText.text = modes[i].text;
				// A caret in a description becomes a line break.
				modeDescription.text = modes[i].description.Replace("^", "\n");
			}else{
				modes[i].transform.localPosition = posInvisible.transform.localPosition;
			}
		}
		// current is null on the first call, so nothing is deselected then.
		if (current!=null){
			current.OnDeselected();
		}
		current = modes[mode];
		current.OnSelected();
		TunnelManager.Singleton.themes = current.themes;
		if (current.HighScoreMode != GameMode.HighScoreModes.DoNotUse){
			highScores.transform.position = posHighScoresVisible.transform.position;
			HighScores.Singleton.ChangeGameMode();
		}else{
			highScores.transform.position = posHighScoresInvisible.transform.position;
		}
	}
	
	public void GameModeNext(){
		do{
			// Wraps past the last mode to 0; with three modes where mode 1 is editor-only, Next
			// from 0 outside the editor lands on 2.
			mode = (mode+1) % modes.Length;
		}while(!Application.isEditor && modes[mode].editorOnly);
		SetMode(mode);
	}
	
	public void GameModePrev(){
		do{
			mode = mode - 1;
			if (mode < 0) mode = modes.Length - 1;
		}while(!Application.isEditor && modes[mode].editorOnly);
		SetMode(mode);
	}
}
