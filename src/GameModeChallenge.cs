/*
 * Runs the challenge mode, where the player picks a starting speed in steps of 100 between 100 and
 * 1400 and may only start at speeds up to the fastest speed reached so far. The speed buttons
 * change the initial speed and call SetInitialSpeed, which normalises it, saves it to PlayerPrefs,
 * tells HighScores and refreshes the locked or unlocked display through SetLocked. During play
 * OnGameTick raises the fastest speed as the player accelerates, and OnGameComplete records and
 * saves it. A salted MD5 of the fastest speed is stored beside it and checked on startup.
 */
using UnityEngine;

public class GameModeChallenge : GameMode
{
  public TextMesh     textInitialSpeed;
  public TextMesh     textUnlocked;

  public GameObject   tierLocked;
  public GameObject   tierUnlocked;

  public GUIButton    guiStartButton;
  public GUIInputBox  guiName;

  private securefloat _fastestSpeed = new securefloat();
  private securefloat _initialSpeed = new securefloat();

  public void ButtonStartSpeedDown()
  {
    // Going below 100 snaps back to 100, so repeated presses at the bottom stay at 100.
    _initialSpeed.Add(-100);
    if (_initialSpeed < 100)
    {
      _initialSpeed = 100;
    }

    SetInitialSpeed();
  }

  public void ButtonStartSpeedUp()
  {
    _initialSpeed.Add(100);
    // Past 1400 the step is undone, leaving the speed at its previous value rather than wrapping.
    if (_initialSpeed > 1400)
    {
      _initialSpeed = _initialSpeed - 100;
    }

    // Hides the unlock notice once the chosen speed has caught up with the fastest unlocked speed.
    if (_initialSpeed >= _fastestSpeed)
    {
      textUnlocked.renderer.enabled = false;
    }

    SetInitialSpeed();
  }

  public void SetInitialSpeed()
  {
    if (_fastestSpeed < 100)
    {
      _fastestSpeed = 100;
    }

    // The top is clamped first, then the value is floored, then the bottom is clamped: 1450
    // becomes 1400, 1250 floors to 1200, and 50 floors to 0 and is then raised to 100.
    if (_initialSpeed > 1400)
    {
      _initialSpeed = 1400;
    }

    // Floor to nearest 100 (12345 - (12345 % 100)) -> (12345 - 45)
    if ((int)_initialSpeed != ((int)_initialSpeed - ((int)_initialSpeed % 100)))
    {
      _initialSpeed = (int)_initialSpeed - ((int)_initialSpeed % 100);
    }

    if (_initialSpeed < 100)
    {
      _initialSpeed = 100;
    }

    textInitialSpeed.text = ((int)_initialSpeed).ToString();

    // Every change is saved at once, along with a fresh hash of the fastest speed.
    SaveSettings();

    HighScores.Singleton.ChangeGameMode();

    SetLocked();
  }

  private void SaveSettings()
  {
    // The hash covers only the fastest speed, and OnStartup recomputes it the same way, so the
    // salt text and number formatting must match in both places.
    string hashVal = LanrevioUtils.MD5("HASH_SALT_PLACEHOLDER " + this._fastestSpeed.ToString());

    PlayerPrefs.SetInt   (prefix+"-InitialSpeed", (int)this._initialSpeed);
    PlayerPrefs.SetInt   (prefix+"-FastestSpeed", (int)this._fastestSpeed);
    PlayerPrefs.SetString(prefix+"-Hash", hashVal);
    PlayerPrefs.Save();
  }

  private void SetLocked()
  {
    // Locked when the chosen start speed exceeds anything reached so far; an equal speed counts as
    // unlocked.
    if (_initialSpeed > _fastestSpeed)
    {
      tierLocked.SetActiveRecursively  (true);
      tierUnlocked.SetActiveRecursively(false);
    }
    else
    {
      tierLocked.SetActiveRecursively  (false);
      tierUnlocked.SetActiveRecursively(true);
    }

    guiStartButton.Enabled = _initialSpeed <= _fastestSpeed;
    // The name box takes focus only while starting is allowed.
    guiName.Focused = guiStartButton.Enabled;
  }

  public override string ModeID
  {
    get {
      // Appends the initial speed, so each starting speed gets its own mode ID.
      return prefix + "-" + _initialSpeed;
    }
  }

  public override GameMode.HighScoreModes HighScoreMode
  {
    get {
      return GameMode.HighScoreModes.Descending;
    }
  }

  public override void OnStartup()
  {
    string hashLoad  = PlayerPrefs.GetString(prefix+"-Hash");

    _fastestSpeed = PlayerPrefs.GetInt(prefix+"-FastestSpeed", (int)_fastestSpeed);
    // The current field values act as defaults when nothing has been saved yet.
    _initialSpeed = PlayerPrefs.GetInt(prefix+"-InitialSpeed", (int)_initialSpeed);

    // Make sure save data is correct.
    string hashCheck = LanrevioUtils.MD5("HASH_SALT_PLACEHOLDER " + this._fastestSpeed.ToString() );
    // When a hash was stored but does not match the loaded fastest speed, both speeds reset to
    // 100; when no hash exists yet, the loaded values are kept.
    if (hashLoad != string.Empty && hashCheck != hashLoad)
    {
      _fastestSpeed = 100;
      _initialSpeed = 100;
    }

    // Saving straight away stores a hash that matches whatever values survived the check.
    SaveSettings();
    SetInitialSpeed();
    SetLocked();
  }

  public override void OnSelected()
  {
    guiStartButton.Enabled = this._initialSpeed <= this._fastestSpeed;
    SetLocked();
  }

  public override void OnDeselected()
  {
    // Leaving this mode re-enables the shared start button that SetLocked may have disabled.
    guiStartButton.Enabled = true;
  }

  public override void OnGameSetup()
  {
    Game.Singleton.firstSpeed = (float)_initialSpeed;
  }

  public override void OnGameTick(float timePlayed)
  {
    // Speed follows the player's curve sampled at timePlayed/500 plus an offset and scaled by
    // maxSpeed; after 250 seconds the curve is read at 0.5 plus the offset.
    Player.Singleton.speed = Player.Singleton.speedScaler.Evaluate(timePlayed/500f+Player.Singleton.speedCurveOffset) * Player.Singleton.maxSpeed;

    int flooredScore = (int)Player.Singleton.speed;
    // Floored to a multiple of 100, e.g. 1234 becomes 1200, so unlocks come in the same steps as
    // the speed buttons.
    flooredScore = flooredScore - (flooredScore % 100);

    // For letting user know they unlocked something.
    if (flooredScore > _fastestSpeed)
    {
      // Raised in memory only; the SaveSettings at the end of OnGameComplete stores it.
      _fastestSpeed  = flooredScore;

      textUnlocked.renderer.enabled = true;
      Achievement.Singleton.Display("UNLOCKED SPEED " + _fastestSpeed + "!");
    }
  }

  public override void OnGameComplete(securefloat finalSpeed, float timePlayed)
  {
    int flooredScore = (int)finalSpeed;
    flooredScore = flooredScore - (flooredScore % 100);

    // Prevent supporting negative speeds.
    if (flooredScore < 100)
    {
      flooredScore = 100;
    }

    // Prevent supporting over 1400.
    if (flooredScore > 1400)
    {
      flooredScore = 1400;
    }

    // Runs of 5 seconds or less submit no statistics and save no score, though speeds unlocked by
    // OnGameTick during them are still stored by the final SaveSettings.
    if (timePlayed > 5)
    {
      // Statistics go out only when finalSpeed passes its own validity check and HighScores has no
      // cheat flag set.
      if (finalSpeed.isValid() && !HighScores.Singleton.cheat) {
        Kongregate.SubmitStatistic("Fastest speed", (int)finalSpeed);
        Kongregate.SubmitStatistic("Fastest speed " + text, (int)finalSpeed);
        Kongregate.SubmitStatistic("Fastest speed " + text + "-" + (int)_initialSpeed, (int)finalSpeed);
        Kongregate.SubmitStatistic("Played a game at " + text + "-" + (int)_initialSpeed, 1);
        Kongregate.SubmitStatistic("Games Played", 1);
      }

      // Record fastest speed achieved
      if (flooredScore > _fastestSpeed)
      {
        _fastestSpeed = flooredScore;
        SaveSettings();
      }

      Game.Singleton.SaveScore(finalSpeed);

      Player.Singleton.speedIndicator.text = "FINAL SPEED : " + (int)finalSpeed;
      LiveRank.Singleton.liveRank = "FINAL RANK : " + HighScores.Singleton.GetRank((int)finalSpeed);
    }
    else
    {
      Player.Singleton.speedIndicator.text = "SCORE NOT RECORDED";
      LiveRank.Singleton.liveRank          = "STAY ALIVE FOR MORE THAN 5 SECONDS!";
    }

    SaveSettings();
  }
}
