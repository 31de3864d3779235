// Stand-in for the game's web API server (NetRequest's homebase): HTTP on 127.0.0.1, serving
// GET|POST /<module>/<installId>/<endpoint...> from files in a data folder.
//   dotnet run --project stubs/Server -- [--port 5080] [--data DIR] [--quiet]
// --port 0 takes a free port. The first stdout line is "listening on http://127.0.0.1:PORT/"; then, unless --quiet, one line
// per request: "<METHOD> <path> [<form keys>] <status>". The default data folder is stubs/Server/data, looked up upwards from the
// program's folder and from the working directory.
// Answers: the path without its install id names a file under the data folder (module and endpoint segments as subfolders; the
// install id is the first segment after the module part whose removal names an existing file): <path>.json is answered as
// {"payload": <file contents>}, an existing file <path> (e.g. image/logo.png) as its raw bytes; else 404.
// voucher/validate/<installId>/<code> always answers {"payload":{"valid":false}}.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace StandIn.Server
{
	public sealed class GameServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly string data;
		readonly bool quiet;
		public int Port { get; }
		public string DataDir => data;
		public string Url => "http://127.0.0.1:" + Port + "/";

		public GameServer(int port, string dataDir = null, bool quiet = false)
		{
			data = Path.GetFullPath(dataDir ?? FindData());
			if (!Directory.Exists(data)) throw new DirectoryNotFoundException("no data folder " + data + "; pass --data DIR");
			this.quiet = quiet;
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			listener.Prefixes.Add(Url);
			listener.Start();
			Task.Run(Serve);
		}

		static string FindData()
		{
			foreach (var start in new[] { AppContext.BaseDirectory, Environment.CurrentDirectory })
				for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					if (Directory.Exists(Path.Combine(d.FullName, "stubs", "Server", "data"))) return Path.Combine(d.FullName, "stubs", "Server", "data");
					if (File.Exists(Path.Combine(d.FullName, "Server.csproj"))) return Path.Combine(d.FullName, "data");
				}
			return "stubs/Server/data";
		}

		async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = await listener.GetContextAsync(); } catch { return; }
				_ = Task.Run(() => Answer(ctx));
			}
		}

		void Answer(HttpListenerContext ctx)
		{
			var req = ctx.Request;
			string path = req.RawUrl.Split('?')[0];
			string form = "";
			if (req.HasEntityBody)
				using (var r = new StreamReader(req.InputStream, Encoding.UTF8))
					form = string.Join(",", r.ReadToEnd().Split('&', StringSplitOptions.RemoveEmptyEntries).Select(f => WebUtility.UrlDecode(f.Split('=')[0])));
			byte[] body = null;
			string type = "application/json";
			var s = path.TrimStart('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
			if (s.Length >= 3 && s[0] == "voucher" && s[1] == "validate")
				body = Encoding.UTF8.GetBytes("{\"payload\":{\"valid\":false}}");
			else if (!s.Any(x => x.Contains("..") || x.IndexOfAny(new[] { '/', '\\' }) >= 0))
				for (int k = 1; k < s.Length && body == null; k++)
				{
					var rest = s.Take(k).Concat(s.Skip(k + 1)).Reverse().SkipWhile(x => x == "").Reverse().ToArray();
					if (rest.Length == 0) continue;
					string file = Path.Combine(data, Path.Combine(rest));
					if (File.Exists(file + ".json"))
						body = Encoding.UTF8.GetBytes("{\"payload\":" + File.ReadAllText(file + ".json").Trim() + "}");
					else if (File.Exists(file))
					{
						body = File.ReadAllBytes(file);
						type = file.EndsWith(".png") ? "image/png" : "application/octet-stream";
					}
				}
			var res = ctx.Response;
			res.StatusCode = body == null ? 404 : 200;
			body ??= Encoding.UTF8.GetBytes("{\"error\":\"not found\"}");
			res.ContentType = type;
			res.ContentLength64 = body.Length;
			try { res.OutputStream.Write(body); res.Close(); } catch (Exception) { }
			if (!quiet) Console.WriteLine($"{req.HttpMethod} {path} [{form}] {res.StatusCode}");
		}

		public void Dispose()
		{
			try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
		}

		public static int Main(string[] args)
		{
			int port = 5080;
			string dataDir = null;
			bool quiet = false;
			for (int i = 0; i < args.Length; i++)
				switch (args[i])
				{
					case "--port": port = int.Parse(args[++i]); break;
					case "--data": dataDir = args[++i]; break;
					case "--quiet": quiet = true; break;
					default: Console.Error.WriteLine("usage: Server [--port N] [--data DIR] [--quiet]"); return 2;
				}
			using var server = new GameServer(port, dataDir, quiet);
			Console.WriteLine("listening on " + server.Url);
			Console.Error.WriteLine("data " + server.DataDir);
			var stop = new ManualResetEventSlim();
			using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); });
			using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
			stop.Wait();
			return 0;
		}
	}
}
