/*
 * Tests the high-score table against two kinds of local server: a ScoreServer on a free port,
 * filled through its save query, or a LineServer that answers every request with one line and
 * records each query. Each test launches the scene with that server's address, then waits with
 * Jobs.Until. Jobs.Until steps the engine by real elapsed time, because replies arrive on other
 * threads. The tests check row order and colours, the rank line, paging over 24 saved scores, the
 * error text for a missing, empty or refusing server, and the query and hash of the score sent
 * after a run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Web;
using UnityEngine;
using Xunit;

// J24-J26: the high-score table, its pages and the score sent after a run, against a score server.
public class HighScoreJobsTests : GameTest {
	/// <summary>
	/// Blocks until the server answers, so the score is stored before the scene asks for its list.
	/// Name and score go into the query unescaped, so callers pass plain letters and digits.
	/// </summary>
	static void Save(string url, string name, int score, string mode = "1-100") {
		new HttpClient().GetStringAsync(url + "?action=save&mode=" + mode + "&playername=" + name + "&score1=" + score).Wait();
	}

	/// <summary>
	/// Starts a ScoreServer on a port reported free and returns the base URL that both the game and
	/// Save use. The caller stops it when done.
	/// </summary>
	static ScoreServer Server(out string url) {
		int port = ScoreServer.FreePort();
		ScoreServer s = new ScoreServer(port);
		s.Start();
		url = "http://127.0.0.1:" + port + "/";
		return s;
	}

	[Fact]
	public void J24_HighScoreTable_RowsInOrder_OwnBestGreen() {
		string url;
		ScoreServer s = Server(out url);
		Save(url, "BOB", 200);
		Save(url, "ANN", 300);
		// CAT goes to the 1-200 table, so the default 1-100 table holds ANN 300 then BOB 200.
		Save(url, "CAT", 50, "1-200");
		// Set before Launch so the game takes BOB as its own name, colours BOB's row green and
		// reports rank 2.
		PlayerPrefs.SetString("PlayerName", "BOB");
		Launch(url);
		Jobs.Until(() => Text("Name1") != "");
		Assert.Equal("ANN 300 BOB 200", Text("Name0") + " " + Text("Speed0") + " " + Text("Name1") + " " + Text("Speed1"));
		Assert.Equal(Color.white, GameObject.Find("Name0").renderer.sharedMaterial.color);
		Assert.Equal(Color.green, GameObject.Find("Speed1").renderer.sharedMaterial.color);
		Assert.Equal("YOUR BEST SCORE : 200  RANK : 2", Text("TextBestRank"));
		// Each challenge start speed has its own table.
		Host.Click("ChallengeSpeedUp");
		Jobs.Until(() => Text("Name0") == "CAT");
		Assert.Equal("", Text("Name1"));
		Assert.Equal("YOU DO NOT APPEAR IN THIS LIST", Text("TextBestRank"));
		s.Stop();
	}

	/// <summary>
	/// A null reply means no server at all: the scene gets a port where nothing listens. Every
	/// other reply comes from a LineServer that answers each query with it.
	/// </summary>
	[Theory]
	[InlineData(null, "COULD NOT CONNECT")]
	[InlineData("", "INVALID RESPONSE")]
	[InlineData("NO SUCH GAME\n", "NO SUCH GAME")]
	public void HighScores_FailedListShown(string reply, string shown) {
		using (LineServer s = new LineServer(q => reply)) {
			Launch(reply == null ? "http://127.0.0.1:1/" : s.Url);
			Jobs.Until(() => Text("TextHighScoresError") == shown);
		}
	}

	[Fact]
	public void J25_Paging_TenRowsAPage() {
		string url;
		ScoreServer s = Server(out url);
		// P1 to P23 score 10 to 230. ME at 65 sits between P6 (60) and P7 (70); 17 players score
		// more, so ME ranks 18th and its page starts at rank 11.
		for (int i = 1; i <= 23; i++) Save(url, "P" + i, i * 10);
		Save(url, "ME", 65);
		PlayerPrefs.SetString("PlayerName", "ME");
		Launch(url);
		// The player's page first: rank 18 of 24.
		Jobs.Until(() => Text("Label0") == "11.");
		// The server is stopped after the first list arrives, so the page clicks below are checked
		// with the server gone.
		s.Stop();
		string[] clicks = { "Next", "Next", "First", "Prev", "Last", "Find" };
		// Next from 11 goes to 21, and a second Next stays on the last page (21 to 24). First goes
		// to 1, Prev on the first page stays there, Last goes to 21, and Find returns to the
		// player's page at 11, where ME is the eighth row.
		string[] firsts = { "21.", "21.", "1.", "1.", "21.", "11." };
		for (int i = 0; i < clicks.Length; i++) {
			Host.Click("ButtonPage" + clicks[i]);
			Assert.Equal(firsts[i], Text("Label0"));
		}
		Assert.Equal("ME", Text("Name7"));
		Host.Click("ButtonPageLast");
		// The last page holds ranks 21 to 24, so its fourth row is the lowest score, P1 with 10,
		// and its fifth row is empty.
		Assert.Equal("P1", Text("Name3"));
		Assert.Equal("", Text("Name4"));
	}

	[Fact]
	public void J26_ScoreSubmission_SentWithHash_RejectionShown() {
		// Every save query is answered SCORE REJECTED, while all other queries, the list among
		// them, get SUCCESS.
		using (LineServer s = new LineServer(q => q.Contains("action=save") ? "SCORE REJECTED" : "SUCCESS")) {
			Launch(s.Url);
			Host.Type("ace");
			Host.Click("ButtonGo");
			// Up to 800 frames of 0.05 s, 40 s of game time, for the run to end on its own.
			for (int i = 0; i < 800 && Text("Countdown") != "GAME OVER"; i++) Engine.Step(0.05f);
			Jobs.Until(() => Text("TextHighScoresError") == "SCORE REJECTED");
			string query = s.Queries.Find(q => q.Contains("action=save"));
			var v = HttpUtility.ParseQueryString(query);
			Assert.Equal("ACE", v["playername"]);
			Assert.Equal("FINAL SPEED : " + v["score1"], Text("SpeedIndicator"));
			// Recomputed from the name and score the query carried, placed between fixed text, so
			// a change to either value or to that text changes the expected hash.
			Assert.Equal(LanrevioUtils.MD5("accel1-100ACE" + v["score1"] + "1-1001.0YOUR_SECRET_KEY"), v["hash"]);
		}
	}
}

static class Jobs {
	// Frames until done, game time following real time (a reply from a server comes in real time).
	public static void Until(Func<bool> done) {
		Stopwatch clock = Stopwatch.StartNew();
		double last = 0;
		while (clock.Elapsed.TotalSeconds < 20 && !done()) {
			Thread.Sleep(10);
			double now = clock.Elapsed.TotalSeconds;
			// Each frame's dt is the real time since the previous frame, so a timeout the game
			// counts in game time passes as fast as the wall clock.
			Engine.Step((float)(now - last));
			last = now;
		}
		// Checked once more after the loop, so a condition that became true on the last frame
		// before the 20 s limit still passes.
		Assert.True(done());
	}
}

// A server that answers each request with the line reply(query) gives and keeps the queries.
sealed class LineServer : IDisposable {
	/// <summary>
	/// Ends in a slash, as HttpListener prefixes require; tests pass it to the scene as the score
	/// server address.
	/// </summary>
	public readonly string Url = "http://127.0.0.1:" + ScoreServer.FreePort() + "/";
	public readonly List<string> Queries = new List<string>();
	readonly HttpListener listener = new HttpListener();

	public LineServer(Func<string, string> reply) {
		listener.Prefixes.Add(Url);
		listener.Start();
		// Requests are served one at a time on a background thread, so a thread blocked waiting in
		// GetContext does not keep the test process alive.
		new Thread(() => {
			try {
				while (true) {
					// Throws once Dispose closes the listener, which ends the loop through the
					// empty catch.
					HttpListenerContext c = listener.GetContext();
					string q = c.Request.Url.Query;
					lock (Queries) Queries.Add(q);
					byte[] body = Encoding.UTF8.GetBytes(reply(q));
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}
			} catch (Exception) {
			}
		}) { IsBackground = true }.Start();
	}

	public void Dispose() {
		// Closing the listener makes the serving thread's pending GetContext throw, which ends
		// that thread.
		listener.Close();
	}
}
