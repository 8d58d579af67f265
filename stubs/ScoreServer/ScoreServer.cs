// Stand-in for the game's high-score server: answers HighScores' list and save requests from memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

public class ScoreServer {
	private readonly HttpListener listener = new HttpListener();
	private readonly Dictionary<string, List<KeyValuePair<string, int>>> saves = new Dictionary<string, List<KeyValuePair<string, int>>>();
	private Thread thread;

	public ScoreServer(int port) {
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
	}

	public static int FreePort() {
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	public void Start() {
		listener.Start();
		thread = new Thread(Serve);
		thread.IsBackground = true;
		thread.Start();
	}

	public void Stop() {
		listener.Close();
		thread.Join();
	}

	private void Serve() {
		while (true) {
			HttpListenerContext context;
			try {
				context = listener.GetContext();
			} catch (Exception) {
				return;
			}
			try {
				byte[] body = Encoding.UTF8.GetBytes(Answer(HttpUtility.ParseQueryString(context.Request.Url.Query)));
				context.Response.ContentType = "text/plain; charset=utf-8";
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			} catch (Exception) {
				context.Response.Abort();
			}
		}
	}

	private string Answer(NameValueCollection query) {
		string mode = query["mode"];
		switch (query["action"]) {
		case "list":
			string sort = query["sort"];
			if (string.IsNullOrEmpty(mode)) return "ERROR: missing mode\n";
			if (!Plain(mode)) return "ERROR: bad mode\n";
			if (sort != "DESC" && sort != "ASC") return "ERROR: sort must be DESC or ASC\n";
			return List(mode, sort == "DESC");
		case "save":
			string name = query["playername"];
			int score;
			if (string.IsNullOrEmpty(mode)) return "ERROR: missing mode\n";
			if (!Plain(mode)) return "ERROR: bad mode\n";
			if (string.IsNullOrEmpty(name)) return "ERROR: missing playername\n";
			if (!Plain(name)) return "ERROR: bad playername\n";
			if (!int.TryParse(query["score1"], out score)) return "ERROR: missing or bad score1\n";
			lock (saves) {
				if (!saves.ContainsKey(mode)) saves[mode] = new List<KeyValuePair<string, int>>();
				saves[mode].Add(new KeyValuePair<string, int>(name, score));
			}
			return "SUCCESS\n";
		case null:
			return "ERROR: missing action\n";
		default:
			return "ERROR: unknown action\n";
		}
	}

	private string List(string mode, bool descending) {
		StringBuilder reply = new StringBuilder("SUCCESS\n#GAMEMODE," + mode + "\n");
		lock (saves) {
			if (!saves.ContainsKey(mode)) return reply.ToString();
			IEnumerable<KeyValuePair<string, int>> best = saves[mode]
				.GroupBy(s => s.Key)
				.Select(g => new KeyValuePair<string, int>(g.Key, descending ? g.Max(s => s.Value) : g.Min(s => s.Value)));
			best = descending ? best.OrderByDescending(s => s.Value) : best.OrderBy(s => s.Value);
			foreach (KeyValuePair<string, int> s in best) {
				reply.Append(s.Key + "," + s.Value + "\n");
			}
		}
		return reply.ToString();
	}

	// The game splits replies on newlines and rows on commas, so neither may appear in a name or mode.
	private static bool Plain(string value) {
		return value.IndexOfAny(new char[] { ',', '\n', '\r' }) < 0;
	}

	private static int Main(string[] args) {
		int port;
		if (args.Length != 1 || !int.TryParse(args[0], out port)) {
			Console.Error.WriteLine("usage: dotnet run --project stubs/ScoreServer -- PORT");
			return 1;
		}
		new ScoreServer(port).Start();
		Console.WriteLine("ScoreServer listening on http://127.0.0.1:" + port + "/");
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}
}
