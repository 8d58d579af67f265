/*
 * Base class for game modes. Its fields describe the mode for the selection menu and list the
 * tunnel themes it uses. Every hook is virtual with an empty default, so subclasses override only
 * what they need. GameModes calls OnStartup, OnSelected and OnDeselected, and Game calls
 * OnGameSetup and OnGameShutdown.
 */
using UnityEngine;

public class GameMode : MonoBehaviour {
	public string text;
	public string description;
	public Theme[] themes;
	public string prefix;
	public bool editorOnly;

	public enum HighScoreModes {DoNotUse=0, Ascending=1, Descending=2};
	/// <summary>
	/// DoNotUse hides the high score panel while this mode is selected.
	/// </summary>
	public virtual HighScoreModes HighScoreMode {get {return HighScoreModes.DoNotUse;}}
	public virtual string ModeID {get {return prefix;}}

	public virtual void OnStartup() {}
	public virtual void OnSelected() {}
	public virtual void OnDeselected() {}
	public virtual void OnGameSetup() {}
	public virtual void OnGameTick(float timePlayed) {}
	public virtual void OnGameComplete(securefloat finalSpeed, float timePlayed) {}
	public virtual void OnGameShutdown() {}
	public virtual bool OnCollision(GameObject with, Vector3 point) {return false;}
	public virtual void OnGenerateTunnel(GameObject section) {}
	public virtual void OnUnloadTunnel(GameObject section) {}
	public virtual void OnGenerateObstacle(GameObject obstacle) {}
	public virtual void OnUnloadObstacle(GameObject obstacle) {}
}
