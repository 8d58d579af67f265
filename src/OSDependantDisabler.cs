/*
 * Deactivates its GameObject at Start on platforms whose flag is cleared in the Inspector. Every
 * flag defaults to true, and the Windows and macOS editors always count as enabled, whatever the
 * flags say.
 */
using UnityEngine;

public class OSDependantDisabler : MonoBehaviour 
{
	public bool enableOnOSXPlayer = true;
	public bool enableOnWindowsPlayer = true;
	public bool enableOnOSXWebPlayer = true;
	public bool enableOnOSXDashboardPlayer = true;
	public bool enableOnWindowsWebPlayer = true;
	public bool enableOnWiiPlayer = true;
	public bool enableOnIPhonePlayer = true;
	public bool enableOnXBOX360 = true;
	public bool enableOnPS3 = true;
	public bool enableOnAndroid = true;
	void Start () 
	{
		bool enabled = false;
		RuntimePlatform platform = Application.platform;
		// A platform not named here always gives false, so the object is deactivated there.
		enabled = (enableOnOSXPlayer && platform == RuntimePlatform.OSXPlayer) || 
				  (enableOnWindowsPlayer && platform == RuntimePlatform.WindowsPlayer) ||
				  (enableOnOSXWebPlayer && platform == RuntimePlatform.OSXWebPlayer) || 
				  (enableOnOSXDashboardPlayer && platform == RuntimePlatform.OSXDashboardPlayer) ||
				  (enableOnWindowsWebPlayer && platform == RuntimePlatform.WindowsWebPlayer) ||
				  (enableOnWiiPlayer && platform == RuntimePlatform.WiiPlayer) ||
				  (enableOnIPhonePlayer && platform == RuntimePlatform.IPhonePlayer) ||
				  (enableOnXBOX360 && platform == RuntimePlatform.XBOX360) ||
				  (enableOnPS3 && platform == RuntimePlatform.PS3) ||
				  (enableOnAndroid && platform == RuntimePlatform.Android) ||
				  platform == RuntimePlatform.WindowsEditor ||
				  platform == RuntimePlatform.OSXEditor;
		if (!enabled)
		{
			// SetActiveRecursively also deactivates every child object.
			gameObject.SetActiveRecursively(false);
		}
	}
}
