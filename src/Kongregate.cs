using UnityEngine;

/// <summary>
/// Hands statistics to the page that hosts the game.
/// </summary>
public class Kongregate {
	public static void SubmitStatistic(string name, int value) {
		Application.ExternalCall("kongregate.stats.submit", name, value);
	}
}
