/*
 * Lets the player pick a starting speed in steps of 100 between 100 and 1400, and choose whether
 * speed rises on its own. Both choices persist in PlayerPrefs under the mode's prefix, and
 * OnStartup restores them. With acceleration off, the mouse buttons steer a desired speed that the
 * player's speed chases each tick.
 */
using UnityEngine;

public class GameModePractice : GameMode
{
	public TextMesh textInitialSpeed;
	public GUIRadioButton rbAccelOn;
	public GUIRadioButton rbAccelOff;

	private bool accelerate = true;
	private securefloat _initialSpeed = new securefloat();
	private float desiredSpeed = 100f;

	public void ButtonStartSpeedDown()
	{
		_initialSpeed.Add(-100f);
		if (_initialSpeed < 100)
		{
			_initialSpeed = 100;
		}

		SetInitialSpeed();
	}

	public void ButtonStartSpeedUp()
	{
		_initialSpeed.Add(100f);
		// A step past the 1400 cap is undone, so the speed stays where it was.
		if (_initialSpeed > 1400)
		{
			_initialSpeed -= 100;
		}

		SetInitialSpeed();
	}

	public void SetInitialSpeed()
	{
		// Truncates to a multiple of 100, so 1250 becomes 1200, and then clamps to 100..1400.
		// ChangeGameMode at the end reloads the score table.
		if (((int)_initialSpeed % 100) != 0)
		{
			_initialSpeed = (int)_initialSpeed - ((int)_initialSpeed % 100);
		}

		if (_initialSpeed > 1400)
		{
			_initialSpeed = 1400;
		}

		if (_initialSpeed < 100)
		{
			_initialSpeed = 100;
		}

		textInitialSpeed.text = ((int)_initialSpeed).ToString();
		SaveSettings();

		HighScores.Singleton.ChangeGameMode();
	}

	public void ButtonAccelOff()
	{
		accelerate = false;
		SetAccelerationMode();
	}

	public void ButtonAccelOn()
	{
		accelerate = true;
		SetAccelerationMode();
	}

	public void SetAccelerationMode()
	{
		rbAccelOn.Value = accelerate;
		rbAccelOff.Value = !accelerate;

		SaveSettings();
	}

	private void SaveSettings()
	{
		PlayerPrefs.SetInt(prefix + "-InitialSpeed", (int)_initialSpeed);
		PlayerPrefs.SetInt(prefix + "-Accelerate", accelerate ? 1 : 0);
		PlayerPrefs.Save();
	}

	public override string ModeID
	{
	    get { return "2"; }
	}

	public override void OnStartup()
	{
		// A stored value may be out of range; SetInitialSpeed below snaps and clamps it before it
		// is shown.
		_initialSpeed = PlayerPrefs.GetInt(prefix + "-InitialSpeed", (int)_initialSpeed);
		desiredSpeed = (float)_initialSpeed;
		accelerate = (PlayerPrefs.GetInt(prefix + "-Accelerate", 1) == 1);

		SetInitialSpeed();
		SetAccelerationMode();
	}

	public override void OnGameSetup()
	{
		Game.Singleton.firstSpeed = _initialSpeed;
		desiredSpeed = (float)_initialSpeed;
	}

	public override void OnGameTick(float timePlayed)
	{
		if (accelerate)
		{
			// After 250 seconds the curve is sampled at 0.5 plus the offset, and the result is
			// scaled by maxSpeed.
			Player.Singleton.speed = Player.Singleton.speedScaler.Evaluate(timePlayed / 500.0f + Player.Singleton.speedCurveOffset) * Player.Singleton.maxSpeed;
		}
		else
		{
			Player.Singleton.speed = Mathf.MoveTowards((float)Player.Singleton.speed, desiredSpeed, 200f * Time.deltaTime);

			// The left button raises the desired speed by 50 per second up to 1400, and the right
			// button lowers it by 200 per second down to 100. When both are held, the left button
			// wins.
			if (Input.GetMouseButton(0))
			{
				desiredSpeed = Mathf.Min(desiredSpeed + 50f * Time.deltaTime, 1400f);
			}
			else if (Input.GetMouseButton(1))
			{
				desiredSpeed = Mathf.Max(desiredSpeed - 200f * Time.deltaTime, 100f);
			}
		}
	}
}
