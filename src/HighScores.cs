/*
 * Keeps a leaderboard table per game mode, keyed by the uppercased ModeID, fills the tables from
 * the tracker server and shows ten rows at a time starting at offset. Saving a score updates the
 * local table first, re-ranks and redraws, and then submits to the server. Refreshing replaces
 * tables from the server response and hands off to ChangeGameMode to display the current one.
 * personRank must be rebuilt from scores before ProcessRanksAndDisplayScores reads ranks from it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HighScores : MonoBehaviour
{
	public GameObject meshes;
	public TextMesh error;
	public GameObject firstLabel;
	public GameObject firstName;
	public GameObject firstSpeed;
	public TextMesh bestRank;
	private int offset = 0;
	private List<GameObject> labels = new List<GameObject>();
	private List<GameObject> names = new List<GameObject>();
	private List<GameObject> speeds = new List<GameObject>();
	private List<TextMesh> labelsMesh = new List<TextMesh>();
	private List<TextMesh> namesMesh = new List<TextMesh>();
	private List<TextMesh> speedsMesh = new List<TextMesh>();
	/// <summary>
	/// scores normally points at one of these lists, so edits made through it change the stored
	/// table.
	/// </summary>
	private Dictionary<string, List<HighScore>> allScores = new Dictionary<string, List<HighScore>>();
	private List<HighScore> scores = new List<HighScore>();

	private string prevRankName = string.Empty;
	public int prevRank = 0;

	private int myRank = 0;
	public bool cheat = false;

	/// <summary>
	/// The instance is found once and cached; while none exists it returns null and is searched for
	/// again on each access.
	/// </summary>
	private static HighScores p_Instance = null;
	public static HighScores Singleton
	{
		get
		{
			if (p_Instance == null)
			{
				p_Instance = FindObjectOfType(typeof(HighScores)) as HighScores;
			}
			
			return p_Instance;
		}
	}

	private string TrackerURL()
	{
		return gameTrackerURL;
	}
	
	private string secretKey = "YOUR_SECRET_KEY";
	private string gameID = "accel";
	public string gameTrackerURL = "http://203.0.113.10/games/track.9.php";

	private string[] highScoreLines = new string[0];
	public string playerID = string.Empty;

	/// <summary>
	/// Maps each player name to its zero-based index in scores.
	/// </summary>
	private Dictionary<string, int> personRank = new Dictionary<string, int>();

	void SetGameModeScoreTable()
	{
		string gameMode = GameModes.Singleton.current.ModeID.ToUpper();
		if (allScores.ContainsKey(gameMode))
		{
			scores = allScores[gameMode];
		}
		else
		{
			scores = new List<HighScore>();
			allScores.Add(gameMode, scores);
		}
	}

	/// <summary>
	/// Clones the first row nine times for ten rows in all. Each row is 0.95 the size of the one
	/// above, and the gap down to it also shrinks by 0.95: 1.8, then 1.71, then about 1.62. Later
	/// code indexes rows 0 to 9, so the count must stay ten.
	/// </summary>
	void Awake()
	{
		float yOffset = 1.8f;
		labels.Add(firstLabel);
		labelsMesh.Add(labels[0].GetComponent("TextMesh") as TextMesh);
		names.Add(firstName);
		namesMesh.Add(names[0].GetComponent("TextMesh") as TextMesh);
		speeds.Add(firstSpeed);
		speedsMesh.Add(speeds[0].GetComponent("TextMesh") as TextMesh);

		for (int i = 1; i < 10; i ++)
		{
			labels.Add(Instantiate(labels[i-1]) as GameObject);
			labels[i].name = "Label" + i;
			labels[i].transform.parent = labels[i-1].transform.parent;
			labels[i].transform.position = labels[i-1].transform.position + new Vector3(0, -yOffset, 0);
			labels[i].transform.localScale = labels[i-1].transform.localScale * 0.95f;
			labelsMesh.Add(labels[i].GetComponent("TextMesh") as TextMesh);
			
			names.Add(Instantiate(names[i-1]) as GameObject);
			names[i].name = "Name" + i;
			names[i].transform.parent = names[i-1].transform.parent;
			names[i].transform.position = names[i-1].transform.position + new Vector3(0, -yOffset, 0);
			names[i].transform.localScale = names[i-1].transform.localScale * 0.95f;
			namesMesh.Add(names[i].GetComponent("TextMesh") as TextMesh);
			
			speeds.Add(Instantiate(speeds[i-1]) as GameObject);
			speeds[i].name = "Speed" + i;
			speeds[i].transform.parent = speeds[i-1].transform.parent;
			speeds[i].transform.position = speeds[i-1].transform.position + new Vector3(0, -yOffset, 0);
			speeds[i].transform.localScale = speeds[i-1].transform.localScale * 0.95f;
			speedsMesh.Add(speeds[i].GetComponent("TextMesh") as TextMesh);
			
			yOffset = yOffset * 0.95f;
		}
	}
	
	public void SaveScore(string playerName, securefloat score1)
	{
		// Nothing is saved once a speed hack has been flagged or the mode does not keep scores.
		if (!cheat && GameModes.Singleton.current.HighScoreMode != GameMode.HighScoreModes.DoNotUse)
		{
			StartCoroutine(_SaveScore(playerName, score1));
		}
	}

	private IEnumerator _SaveScore(string playerName, securefloat score1)
	{
		bool canAdd = true;

		yield return new WaitForSeconds(0.1f);

		string mode = GameModes.Singleton.current.ModeID.ToUpper();
		string myName = Game.Singleton.playerName.Text.ToUpper();

		// Invalid or cheated scores are filed under the mode ID prefixed with ~.
		if (!score1.isValid() || cheat)
		{
			mode = "~" + mode;
		}

		HighScore newScore = new HighScore(-1, myName, ((int)score1).ToString(), mode);

		if (prevRankName != myName)
		{
			prevRankName = myName;
			prevRank = 0;
		}

		SetGameModeScoreTable();


		if (scores.Count == 0)
		{
			scores.Add(newScore);
		}
		else
		{
			// Each name appears once: a score that is not above the player's existing entry is
			// dropped, and a better one replaces it.
			for (int i = 0; i < scores.Count; i ++)
			{
				if (scores[i].name == myName)
				{
					if (score1 <= scores[i].scoreAsInt)
					{
						canAdd = false;
					}
					else
					{
						scores.RemoveAt(i);
					}
					break;
				}
			}

			if (canAdd)
			{
				// Inserts before the first lower score, keeping the list highest first: for 500,
				// 300, 200, a new 350 goes in at index 1. When no lower score exists, position
				// stays -1 and the score is appended.
				for (int i = 0; i < scores.Count; i ++)
				{
					if (score1 > scores[i].scoreAsInt)
					{
						newScore.position = i;
						scores.Insert(i, newScore);
						break;
					}
				}
				
				if (newScore.position == -1)
				{
					scores.Add(newScore);
				}
			}
			
			// Renumbers the 1-based positions after the insert or removal.
			for (int i = 0; i < scores.Count; i ++)
			{
				scores[i].position = i + 1;
			}
		}

		UpdatePersonRankDictionary();
		ProcessRanksAndDisplayScores();

		StartCoroutine("_SubmitScoreToServer", newScore);
	}

	/// <summary>
	/// An unseen mode gets an empty table drawn at once and then a server fetch; a known mode is
	/// re-ranked and redrawn from memory.
	/// </summary>
	public void ChangeGameMode()
	{
		string gameMode = GameModes.Singleton.current.ModeID.ToUpper();
		if (!allScores.ContainsKey(gameMode))
		{
			scores = new List<HighScore>();
			allScores.Add(gameMode, scores);
			DrawScores();
			RefreshScores();
		}
		else
		{
			SetGameModeScoreTable();
			UpdatePersonRankDictionary();
			ProcessRanksAndDisplayScores();
		}
	}

	private void UpdatePersonRankDictionary()
	{
		personRank = new Dictionary<string, int>();

		for (int i = 0; i < scores.Count; i ++)
		{
			// Dictionary.Add throws if a name appears twice in the table.
			personRank.Add(scores[i].name, i);
		}
	}

	private IEnumerator _SubmitScoreToServer(HighScore newScore)
	{
		// The hash covers the game ID, current mode, name, score, stored mode, version and secret
		// key, concatenated in that order.
		string hash = LanrevioUtils.MD5(gameID +
			GameModes.Singleton.current.ModeID.ToUpper() +
			newScore.name +
			newScore.score +
			newScore.mode +
			Game.Singleton.gameVersion +
			secretKey);
		WWW result = new WWW(TrackerURL() +
			"?gameid=" + gameID +
			"&mode=" + newScore.mode +
			"&action=save" +
			"&playername=" + WWW.EscapeURL(newScore.name) +
			"&score1=" + newScore.score +
			"&version=" + Game.Singleton.gameVersion +
			"&hash=" + hash +
			"&playerid=" + playerID);
		yield return result;
		// Any response without SUCCESS is shown verbatim as the error.
		if (!result.text.Contains("SUCCESS"))
		{
			error.text = result.text;
		}
		else
		{
			error.text = string.Empty;
		}
	}

	public void RefreshScores()
	{
		error.text = "...REFRESHING...";
		StartCoroutine(_RefreshScores());
	}

	private IEnumerator _RefreshScores()
	{
		string gameMode = GameModes.Singleton.current.ModeID.ToUpper();
		// Only Descending asks for DESC; every other mode, DoNotUse included, asks for ASC.
		string sort = (GameModes.Singleton.current.HighScoreMode == GameMode.HighScoreModes.Descending) ? "DESC" : "ASC";
		WWW result = new WWW(TrackerURL() +
			"?gameid=" + gameID +
			"&mode=" + gameMode +
			"&action=list" +
			"&sort=" + sort);
		yield return result;
		error.text = "...PROCESSING...";
		myRank = 0;
		// The game counts as offline unless the response proves valid below.
		Game.Singleton.online = false;

		// Only names and scores are blanked here; labels stay until the next DrawScores.
		for (int i = 0; i < 10; i ++)
		{
			namesMesh[i].text = string.Empty;
			speedsMesh[i].text = string.Empty;
		}

		if (result.error != null)
		{
			error.text = "COULD NOT CONNECT";
			yield break;
		}
		
		// Splitting on both CR and LF and dropping empty entries handles either line ending.
		highScoreLines = result.text.Split(new char[] {'\n', '\r'}, System.StringSplitOptions.RemoveEmptyEntries);
		if (highScoreLines.Length == 0)
		{
			error.text = "INVALID RESPONSE";
			yield break;
		}

		if (highScoreLines[0] != "SUCCESS")
		{
			error.text = highScoreLines[0];
			yield break;
		}
		
		error.text = string.Empty;
		Game.Singleton.online = true;

		List<HighScore> table = new List<HighScore>();
		
		// A #GAMEMODE line starts a fresh table for that mode and replaces any stored one. Other
		// two-field lines are name,score rows for the latest mode, and lines with any other field
		// count are skipped. Rows before the first #GAMEMODE go into a list that is never stored.
		for (int i = 1; i < highScoreLines.Length; i ++)
		{
			string[] resultParts = highScoreLines[i].Split(new char[] { ',' });
			if (resultParts.Length == 2)
			{
				if (resultParts[0] == "#GAMEMODE")
				{
					gameMode = resultParts[1].ToUpper();
					if (allScores.ContainsKey(gameMode))
					{
						allScores.Remove(gameMode);
					}
					table = new List<HighScore>();
					allScores.Add(gameMode, table);
				}
				else
				{
					HighScore score = new HighScore(i, resultParts[0], resultParts[1], gameMode);
					table.Add(score);
				}
			}

		}
		
		error.text = string.Empty;
		// If the response lacked the current mode, ChangeGameMode creates an empty table and
		// starts another refresh.
		ChangeGameMode();
	}

	public void ProcessRanksAndDisplayScores()
	{
		string playerScore = string.Empty;
		string playerName = Game.Singleton.playerName.Text.ToUpper();
		if (GameModes.Singleton.current == null) return;

		SetGameModeScoreTable();

		myRank = 0;

		if (personRank.ContainsKey(playerName))
		{
			int rank = personRank[playerName];
			playerScore = scores[rank].score;
			myRank = rank + 1;
		}

		// Jumps to the page holding the player: rank 23 gives offset 22, rounded down to 20, which
		// shows ranks 21 to 30.
		if (myRank > 0)
		{
			offset = myRank - 1;
			offset = offset - (offset % 10);
		}

		prevRank = myRank;
		if (myRank > 0)
		{
			// Stores the rank number, not the score.
			PlayerPrefs.SetString("HighestScore", myRank.ToString());
		}

		bestRank.text = string.Empty;
		if (playerScore != string.Empty)
		{
			bestRank.text = "YOUR BEST SCORE : " + playerScore + "  RANK : " + myRank;
		}
		else
		{
			bestRank.text = "YOU DO NOT APPEAR IN THIS LIST";
		}

		DrawScores();
	}

	private IEnumerator _ClearNewRank()
	{
		yield return new WaitForSeconds(4f);
		Ranking.Singleton.ranking = string.Empty;
	}
	
	/// <summary>
	/// Restarting the delayed coroutine means a burst of calls within 0.1 seconds triggers a single
	/// re-rank.
	/// </summary>
	private void OnTextChange()
	{
		StopCoroutine("_OnTextChange");
		StartCoroutine("_OnTextChange");
	}
	
	private IEnumerator _OnTextChange()
	{
		yield return new WaitForSeconds(0.1f);
		prevRank = 0;
		ProcessRanksAndDisplayScores();
	}

	private void DrawScores()
	{
		// An offset past the last entry falls back to the first page; with an empty table, 0 > -1
		// also resets the offset to 0.
		if (offset > scores.Count - 1)
		{
			offset = 0;
		}

		Color myColor;

		int i;
		for (i = 0; i < 10 && i + offset < scores.Count; i ++)
		{
			labelsMesh[i].text = (i + offset + 1).ToString() + ".";
			namesMesh[i].text = scores[i + offset].name;
			speedsMesh[i].text = scores[i + offset].score;
			if (i + offset + 1 == myRank)
			{
				myColor = Color.green;
			}
			else
			{
				myColor = Color.white;
			}
			labelsMesh[i].renderer.material.color =
				namesMesh[i].renderer.material.color =
					speedsMesh[i].renderer.material.color = myColor;
		}
		for (; i < 10; i ++)
		{
			labelsMesh[i].text = string.Empty;
			namesMesh[i].text = string.Empty;
			speedsMesh[i].text = string.Empty;
		}
	}

	/// <summary>
	/// Scans from the lowest entry upward and returns one past the lowest entry that beats score.
	/// For 500, 300, 200: a score of 250 gives 3, a tie at 300 gives 2, and 600 gives 1.
	/// </summary>
	public int GetRank(int score)
	{
		for (int i = scores.Count - 1; i >= 0; i --)
		{
			if (scores[i].scoreAsInt > score)
			{
				return i + 2;
			}
		}
		return 1;
	}

	public void PageFirst()
	{
		offset = 0;
		DrawScores();
	}

	public void PagePrev()
	{
		offset = Mathf.Max(0, offset - 10);
		DrawScores();
	}

	/// <summary>
	/// Stays on the current page if the next one would start past the end.
	/// </summary>
	public void PageNext()
	{
		offset = offset + 10;
		if (offset >= scores.Count)
		{
			offset = offset - 10;
		}
		DrawScores();
	}

	public void PageLast()
	{
		// Finds the start of the last page: 25 entries give 24, rounded down to 20. An empty table
		// gives -1 - (-1 % 10) = 0, because C# remainders keep the dividend's sign.
		offset = scores.Count - 1;
		offset = offset - (offset % 10);
		DrawScores();
	}

	public void PageFind()
	{
		ProcessRanksAndDisplayScores();
	}

	/// <summary>
	/// Setting cheat stops SaveScore from submitting; the cached tables are discarded before
	/// refetching.
	/// </summary>
	public void OnSpeedHackDetected()
	{
		cheat = true;
		allScores = new Dictionary<string, List<HighScore>>();
		scores = new List<HighScore>();
		RefreshScores();
	}
}
