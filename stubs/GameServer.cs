// Stand-in for the game's server (it can't be had here): a plain HTTP server on 127.0.0.1 that stores what is posted, per user, and answers each load from what it stores.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

public class GameServer : IDisposable
{
	class UserStore
	{
		public bool SignedOut;
		public Dictionary<string, JsonObject> LessonRecords = new Dictionary<string, JsonObject>();
		public List<JsonObject> BookTests = new List<JsonObject>();
		public List<JsonObject> LessonTests = new List<JsonObject>();
		public List<JsonObject> DayStatistics = new List<JsonObject>();
	}

	readonly HttpListener listener = new HttpListener();
	readonly Dictionary<string, UserStore> users = new Dictionary<string, UserStore>();
	readonly Dictionary<string, int> memUsed = new Dictionary<string, int>();
	readonly Dictionary<string, JsonObject> ownMems = new Dictionary<string, JsonObject>();
	// Record ids, kept clear of the mnemonic type codes 1-4 that study.cs reads in UseMemId and of the session's mnemonic ids.
	int nextLogId = 10001;

	/// <summary>The address the pages are served at, ending in '/'.</summary>
	public readonly string Url;

	public GameServer()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Url = "http://127.0.0.1:" + port + "/";
		listener.Prefixes.Add(Url);
		listener.Start();
		Task.Run(Serve);
	}

	async Task Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = await listener.GetContextAsync();
			}
			catch (Exception)
			{
				return;
			}
			string path = context.Request.Url.AbsolutePath;
			byte[] reply = new byte[0];
			if (path.EndsWith(".php"))
			{
				string body = new StreamReader(context.Request.InputStream).ReadToEnd();
				lock (users)
				{
					reply = Encoding.UTF8.GetBytes(Answer(path.TrimStart('/'), JsonNode.Parse(body).AsObject()).ToJsonString());
				}
			}
			else if (!path.StartsWith("/mp3/"))
			{
				context.Response.StatusCode = 404;
			}
			// A voice file is a blank placeholder: the recordings are art that isn't here.
			context.Response.OutputStream.Write(reply, 0, reply.Length);
			context.Response.Close();
		}
	}

	static string Field(JsonObject request, string key)
	{
		return request.TryGetPropertyValue(key, out JsonNode v) ? v.ToString() : null;
	}

	/// <summary>The posted fields, but for act, id and pwd, with the URL-escaped ones unescaped.</summary>
	static JsonObject Record(JsonObject request)
	{
		JsonObject record = new JsonObject();
		foreach (KeyValuePair<string, JsonNode> p in request.Where(p => p.Key != "act" && p.Key != "id" && p.Key != "pwd"))
		{
			string value = p.Value.ToString();
			record[p.Key] = p.Key == "test_time" || p.Key == "word" || p.Key == "context" ? WebUtility.UrlDecode(value) : value;
		}
		return record;
	}

	static JsonObject Reply(int error, string key = null, JsonNode value = null)
	{
		JsonObject reply = new JsonObject { ["error"] = error };
		if (key != null)
		{
			reply[key] = value;
		}
		return reply;
	}

	static JsonArray List(IEnumerable<JsonObject> records)
	{
		return new JsonArray(records.Select(r => r.DeepClone()).ToArray());
	}

	JsonObject Answer(string page, JsonObject request)
	{
		string id = Field(request, "id");
		if (id == null || Field(request, "pwd") == null)
		{
			return Reply(-2);
		}
		if (!users.ContainsKey(id))
		{
			users[id] = new UserStore();
		}
		UserStore user = users[id];
		JsonObject record = Record(request);
		switch (page + " " + Field(request, "act"))
		{
			case "userinfo.php logout":
				user.SignedOut = true;
				return Reply(0);
			case "userinfo.php checkol":
				return Reply(0, "online", user.SignedOut ? 0 : 1);
			case "userstudy.php load":
				return Reply(0, "lesson_list", List(user.LessonRecords.Values.Where(r => Field(r, "book") == Field(request, "book"))));
			case "userstudy.php saverecord":
				user.LessonRecords[Field(record, "book") + ":" + Field(record, "lesson")] = record;
				return Reply(0);
			case "userstudy.php savestat":
				user.DayStatistics.Add(record);
				return Reply(0);
			case "userexam.php loadbook":
				return Reply(0, "book_list", List(user.BookTests));
			case "userexam.php loadlesson":
				return Reply(0, "lesson_list", List(user.LessonTests.Where(r => Field(r, "book_id") == Field(request, "book"))));
			case "userexam.php savebook":
				user.BookTests.Add(record);
				return Reply(0);
			case "userexam.php savelesson":
				user.LessonTests.Add(record);
				return Reply(0);
			case "wordmem.php add":
				memUsed[Field(record, "mem_id")] = memUsed.GetValueOrDefault(Field(record, "mem_id")) + 1;
				return Reply(0, "used", memUsed[Field(record, "mem_id")]);
			case "wordmem.php post":
				string key = id + ":" + Field(record, "word");
				record["log_id"] = ownMems.ContainsKey(key) ? Field(ownMems[key], "log_id") : (nextLogId++).ToString();
				ownMems[key] = record;
				return Reply(0, "log_id", Field(record, "log_id"));
		}
		return Reply(-2);
	}

	public void Dispose()
	{
		listener.Close();
	}
}
