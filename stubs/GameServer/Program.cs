// Stands in for the game's server (the endpoints reply, the development scenes' server list and the game server that ServerManager posts to),
// on 127.0.0.1 only. The transport lives here; the account and the commands are in Commands.cs.
//   dotnet run --project stubs/GameServer -- [--port=8787] [--account=path/to/account.json] [--data=path/to/data]
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class Program
{
	public static int Main(string[] args)
	{
		int port = 8787;
		string accountPath = Path.Combine(AppContext.BaseDirectory, "account.json"), data = null;
		foreach (string arg in args)
		{
			if (arg.StartsWith("--port=")) port = int.Parse(arg.Substring("--port=".Length));
			else if (arg.StartsWith("--account=")) accountPath = arg.Substring("--account=".Length);
			else if (arg.StartsWith("--data=")) data = arg.Substring("--data=".Length);
		}
		data = data ?? FindData();
		Func<string, JObject> table = name => JObject.Parse(File.ReadAllText(Path.Combine(data, "tables", name + ".json")));

		var commands = new Commands(JObject.Parse(File.ReadAllText(accountPath)), table("BattleDB"), table("CraftingDB"),
			name => JToken.Parse(File.ReadAllText(Path.Combine(data, "tables", name + ".json"))));
		string root = "http://127.0.0.1:" + port + "/";
		var listener = new HttpListener();
		listener.Prefixes.Add(root);
		listener.Start();
		Console.WriteLine("listening on " + root);

		while (true)
		{
			HttpListenerContext context = listener.GetContext();
			try
			{
				Serve(context, commands, root);
			}
			catch (Exception e)
			{
				Console.WriteLine("error: " + e);
				try { Send(context.Response, 200, "{\"success\":false,\"error\":\"server error\"}"); } catch (Exception) { }
			}
		}
	}

	static void Serve(HttpListenerContext context, Commands commands, string root)
	{
		HttpListenerRequest request = context.Request;
		string path = request.Url.AbsolutePath.TrimEnd('/');
		var endpoints = new JObject
		{
			["gameServer"] = root + "game",
			["assetBundleLocation"] = root + "bundles/",
			["jsonLocation"] = root + "json/",
			["enviroment"] = "dev",
			["analyticsServer"] = root + "analytics",
		};
		if (request.HttpMethod == "GET" && path == "/endpoints")
		{
			Console.WriteLine("endpoints");
			Send(context.Response, 200, endpoints.ToString(Formatting.None));
			return;
		}
		if (request.HttpMethod == "GET" && path == "/serverlist") // the development scenes' server list: this server, by name
		{
			Console.WriteLine("serverlist");
			Send(context.Response, 200, new JObject { ["standin"] = endpoints }.ToString(Formatting.None));
			return;
		}
		if (request.HttpMethod != "POST" || path != "/game")
		{
			Console.WriteLine("not found: " + request.HttpMethod + " " + request.Url.AbsolutePath);
			Send(context.Response, 404, "not found");
			return;
		}

		string body;
		using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
		string field = FormField(body, "json");
		string iv = request.Headers["ivBase64"];
		string json = iv != null ? ServerManager.BouncyCastleDecrypt(field, iv) : field;
		JObject message = JObject.Parse(json);
		string cmd = (string)message["cmd"];
		Console.WriteLine("cmd: " + cmd);

		JObject reply = commands.Answer(cmd, message, out string sessionId);
		if (sessionId != null) context.Response.AddHeader("X-LDM-SESSIONID", sessionId);
		Send(context.Response, 200, reply.ToString(Formatting.None));
	}

	// the repository's data/: in the folder above the program that holds data/ and Assembly-CSharp.csproj, as the player finds it
	static string FindData()
	{
		for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
		{
			if (Directory.Exists(Path.Combine(d.FullName, "data")) && File.Exists(Path.Combine(d.FullName, "Assembly-CSharp.csproj")))
				return Path.Combine(d.FullName, "data");
		}
		throw new DirectoryNotFoundException("no data/ above " + AppContext.BaseDirectory + ": give --data=");
	}

	// The value of one field of an application/x-www-form-urlencoded body.
	static string FormField(string body, string name)
	{
		foreach (string pair in body.Split('&'))
		{
			int eq = pair.IndexOf('=');
			if (eq > 0 && Uri.UnescapeDataString(pair.Substring(0, eq)) == name)
				return Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' ')).Replace(' ', '+'); // base64 has no spaces
		}
		throw new InvalidDataException("no form field " + name);
	}

	// Replies go out as plain text (no ivBase64 header), so the client does not decrypt them.
	static void Send(HttpListenerResponse response, int status, string text)
	{
		byte[] data = Encoding.UTF8.GetBytes(text);
		response.StatusCode = status;
		response.ContentType = "application/json; charset=utf-8";
		response.ContentLength64 = data.Length;
		response.OutputStream.Write(data, 0, data.Length);
		response.OutputStream.Close();
	}
}
