// Stand-in for the game's own servers, on 127.0.0.1 only: the CDN (net_info.json, the data sheets and
// patch files the title scene fetches) and the game's action API at /game/action/. A game's server in its
// plainest form: every answer comes from the plain JSON files under data/, nothing is computed.
//   data/cdn/<path>          files served by URL path, whatever the Host header says
//   data/defs/<action>.json  definition tables: the answer to that action, and <action>.data on the CDN
//   data/actions/<action>.json the answer fields of every other action
//   data/actions/<action>/<param>=<value>.json the answer when the request's parameter has that value
//   data/cipher.json         the AES key/IV strings the client encrypts requests and decrypts answers with
//   POST .../log               a crash or log report (the LogNCrash collector): taken, one line printed
// One placeholder rule: a string value "$request.<param>" in an answer file is replaced by that parameter of
// the request, as the request sent it (a number stays a number), so an answer names what the player picked.
// One memory: data/actions/<action>/after=<earlier>.json is the answer once this server has answered <earlier>
// for the same player (the request's "playerid"), so an answer follows what the player did before (a win); of
// several such files, the one whose <earlier> was answered last.
// Usage: GameServer --port 18080 [--data DIR]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using WELROFEN.Security;

public class GameServer
{
	readonly string _data;
	readonly JsonObject _cipher;
	readonly WebApplication _app;
	// The player|action pairs answered, the latest last.
	readonly List<string> _answered = new List<string>();

	/// <summary>Kestrel on 127.0.0.1 only; it answers whatever host name the request names.</summary>
	public GameServer(int port, string dataDir)
	{
		_data = dataDir;
		_cipher = JsonNode.Parse(File.ReadAllText(Path.Combine(_data, "cipher.json"))).AsObject();
		WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
		builder.Logging.ClearProviders();
		builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
		_app = builder.Build();
		_app.Run(async ctx =>
		{
			try { await Handle(ctx); }
			catch (Exception e)
			{
				Console.WriteLine("{0} {1} failed: {2}", ctx.Request.Method, ctx.Request.Path, e.Message);
				ctx.Response.StatusCode = 500;
			}
		});
	}

	public static void Main(string[] args)
	{
		int port = 0;
		string data = Path.Combine(AppContext.BaseDirectory, "data");
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--port") port = int.Parse(args[i + 1]);
			else if (args[i] == "--data") data = args[i + 1];
		}
		if (port <= 0)
		{
			Console.Error.WriteLine("usage: GameServer --port PORT [--data DIR]");
			Environment.Exit(2);
		}
		GameServer server = new GameServer(port, data);
		server.Start();
		Console.WriteLine("GameServer on http://127.0.0.1:{0}/ data {1}", port, data);
		server._app.WaitForShutdown();
	}

	public void Start()
	{
		_app.StartAsync().Wait();
	}

	public void Stop()
	{
		_app.StopAsync().Wait();
	}

	async Task Handle(HttpContext ctx)
	{
		string method = ctx.Request.Method;
		string path = ctx.Request.Path.Value ?? "/";
		if (method == "POST" && path.EndsWith("/log", StringComparison.Ordinal))
		{
			// A crash and log report (the LogNCrash collector): taken and printed as one line.
			string report;
			using (StreamReader r = new StreamReader(ctx.Request.Body, Encoding.UTF8)) report = await r.ReadToEndAsync();
			string line;
			try
			{
				JsonObject log = JsonNode.Parse(report).AsObject();
				line = (string)log["logLevel"] + " " + ((string)log["body"] ?? "").Replace('\n', ' ');
			}
			catch (Exception)
			{
				line = report.Length + " bytes";
			}
			Console.WriteLine("{0} {1} {2}", method, path, line);
			await Write(ctx, 200, Encoding.UTF8.GetBytes("{\"header\":{\"isSuccessful\":true}}"));
			return;
		}
		if (path.StartsWith("/game/action", StringComparison.Ordinal))
		{
			string body;
			using (StreamReader r = new StreamReader(ctx.Request.Body, Encoding.UTF8)) body = await r.ReadToEndAsync();
			string names;
			string answer = Actions(body, out names);
			Console.WriteLine("{0} {1} {2}", method, path, names);
			await Write(ctx, 200, Encoding.UTF8.GetBytes(answer));
			return;
		}

		byte[] bytes = null;
		string name = Path.GetFileName(path);
		if (name == "sha1.json")
			bytes = Encoding.UTF8.GetBytes(SheetList());
		else if (name.EndsWith(".data", StringComparison.Ordinal))
			bytes = ReadIfExists(Path.Combine(_data, "defs", Path.GetFileNameWithoutExtension(name) + ".json"));
		else
			bytes = ReadIfExists(Path.Combine(_data, "cdn", path.TrimStart('/')));

		// A patch list or a movie that data/ does not hold is an empty one: nothing to download.
		if (bytes == null && (name.EndsWith(".mul", StringComparison.Ordinal) || name.EndsWith(".mp4", StringComparison.Ordinal)))
			bytes = new byte[0];

		Console.WriteLine("{0} {1} {2}", method, path, bytes == null ? 404 : 200);
		await Write(ctx, bytes == null ? 404 : 200, bytes ?? new byte[0]);
	}

	static async Task Write(HttpContext ctx, int status, byte[] bytes)
	{
		ctx.Response.StatusCode = status;
		ctx.Response.ContentLength = bytes.Length;
		await ctx.Response.Body.WriteAsync(bytes, 0, bytes.Length);
	}

	static byte[] ReadIfExists(string file)
	{
		return File.Exists(file) ? File.ReadAllBytes(file) : null;
	}

	/// <summary>
	/// The data sheet list: each definition action with the CRC-32 (hex) of its .data file, the hash the
	/// client compares with its cached copy.
	/// </summary>
	string SheetList()
	{
		JsonObject list = new JsonObject();
		foreach (string file in Directory.GetFiles(Path.Combine(_data, "defs"), "*.json").OrderBy(f => f, StringComparer.Ordinal))
			list[Path.GetFileNameWithoutExtension(file)] = Crc32Hex(File.ReadAllBytes(file));
		return list.ToJsonString();
	}

	/// <summary>
	/// Reads the posted action group (form field "data": the game's AES text), answers each action from its
	/// data file and returns the answer group encrypted the way the client decrypts it.
	/// </summary>
	string Actions(string body, out string names)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		foreach (string pair in body.Split('&'))
		{
			int eq = pair.IndexOf('=');
			if (eq > 0) form[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
		}

		// The client pads with PKCS7 and the game's decryptor leaves padding in place: it is cut here.
		string text = Cryptography.Inst.AESDecrypt256(form["data"], (string)_cipher["request_key"], (string)_cipher["request_iv"]);
		JsonObject request = JsonNode.Parse(text.TrimEnd(Enumerable.Range(1, 16).Select(c => (char)c).ToArray())).AsObject();

		JsonArray answers = new JsonArray();
		List<string> seen = new List<string>();
		foreach (JsonNode action in request["actions"].AsArray())
		{
			string name = (string)action["action"];
			JsonObject answer = new JsonObject { ["action"] = name, ["id"] = (string)action["id"] };
			JsonObject fields = LoadAnswer(name, action["params"] as JsonObject);
			if (fields == null)
			{
				// An action this server has no file for: a logic error the client shows nothing for.
				answer["status"] = "error";
				answer["error"] = new JsonObject { ["id"] = "DO_NOTHING", ["refresh_db"] = new JsonArray() };
				seen.Add(name + "(unknown)");
			}
			else
			{
				answer["status"] = "success";
				foreach (KeyValuePair<string, JsonNode> f in fields) answer[f.Key] = f.Value == null ? null : f.Value.DeepClone();
				seen.Add(name);
				string key = Player(action["params"] as JsonObject) + "|" + name;
				lock (_answered) { _answered.Remove(key); _answered.Add(key); }
			}
			answers.Add(answer);
		}
		names = string.Join(", ", seen);

		return Encrypt(new JsonObject { ["actions"] = answers }.ToJsonString());
	}

	/// <summary>
	/// The answer file of the action: data/actions/&lt;action&gt;/after=&lt;earlier&gt;.json once the player's &lt;earlier&gt;
	/// action was answered (of several, the one whose earlier action was answered last), else &lt;action&gt;/&lt;param&gt;=&lt;value&gt;.json when the request names that parameter value
	/// (an answer about one thing, such as one mail), else &lt;action&gt;.json.
	/// </summary>
	JsonObject LoadAnswer(string action, JsonObject parameters)
	{
		string dirOfAction = Path.Combine(_data, "actions", action);
		if (Directory.Exists(dirOfAction))
		{
			string latest = null;
			int latestAt = -1;
			foreach (string file in Directory.GetFiles(dirOfAction, "after=*.json").OrderBy(f => f, StringComparer.Ordinal))
			{
				string earlier = Path.GetFileNameWithoutExtension(file).Substring(6);
				int at;
				lock (_answered) at = _answered.IndexOf(Player(parameters) + "|" + earlier);
				if (at > latestAt) { latest = file; latestAt = at; }
			}
			if (latest != null) return Fill(JsonNode.Parse(File.ReadAllText(latest)), parameters).AsObject();
		}
		if (parameters != null)
		{
			foreach (KeyValuePair<string, JsonNode> p in parameters)
			{
				if (!(p.Value is JsonValue)) continue;
				string file = Path.Combine(_data, "actions", action, p.Key + "=" + p.Value.ToString() + ".json");
				if (File.Exists(file)) return Fill(JsonNode.Parse(File.ReadAllText(file)), parameters).AsObject();
			}
		}
		foreach (string dir in new[] { "actions", "defs" })
		{
			string file = Path.Combine(_data, dir, action + ".json");
			if (File.Exists(file)) return Fill(JsonNode.Parse(File.ReadAllText(file)), parameters).AsObject();
		}
		return null;
	}

	static string Player(JsonObject parameters)
	{
		return parameters != null && parameters["playerid"] is JsonValue id ? id.ToString() : "";
	}

	/// <summary>The placeholder rule: "$request.&lt;param&gt;" takes the request's value of that parameter.</summary>
	static JsonNode Fill(JsonNode node, JsonObject parameters)
	{
		if (node is JsonObject obj)
			foreach (string key in obj.Select(p => p.Key).ToList()) Replace(obj[key], parameters, v => obj[key] = v);
		else if (node is JsonArray arr)
			for (int i = 0; i < arr.Count; i++) { int at = i; Replace(arr[i], parameters, v => arr[at] = v); }
		return node;
	}

	static void Replace(JsonNode node, JsonObject parameters, Action<JsonNode> set)
	{
		if (node is JsonValue v && v.TryGetValue(out string s) && s.StartsWith("$request.", StringComparison.Ordinal)
			&& parameters != null && parameters.TryGetPropertyValue(s.Substring(9), out JsonNode value))
			set(value?.DeepClone());
		else
			Fill(node, parameters);
	}

	/// <summary>
	/// The client decrypts without removing padding and then parses the text as JSON, so the answer is
	/// padded with spaces to whole blocks. The game's encryptor always appends a PKCS7 block after them;
	/// in CBC the blocks before it do not depend on it, so dropping it leaves the unpadded cipher text.
	/// </summary>
	string Encrypt(string json)
	{
		byte[] plain = Encoding.UTF8.GetBytes(json);
		Array.Resize(ref plain, (plain.Length + 15) / 16 * 16);
		for (int i = Encoding.UTF8.GetByteCount(json); i < plain.Length; i++) plain[i] = (byte)' ';
		byte[] cipher = Cryptography.Inst.AESEncrypt256(plain, (string)_cipher["response_key"], (string)_cipher["response_iv"]);
		return Convert.ToBase64String(cipher, 0, plain.Length);
	}

	static string Crc32Hex(byte[] data)
	{
		uint crc = 0xFFFFFFFF;
		foreach (byte b in data)
		{
			crc ^= b;
			for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
		}
		return (~crc).ToString("x8");
	}
}
