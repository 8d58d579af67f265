/*
 * Holds one leaderboard row: the name is uppercased and the score is kept both as text and as an
 * int. Score text that is not an integer makes int.Parse throw.
 */
using System;
using UnityEngine;

public class HighScore
{
	public int position;
	public string name;
	public string score;
	public string mode;
	public int scoreAsInt;

	public HighScore(int p_position, string p_name, string p_score, string p_mode)
	{
		position = p_position;
		name = p_name.ToUpper();
		score = p_score;
		scoreAsInt = int.Parse(p_score);
		mode = p_mode;
	}
}
