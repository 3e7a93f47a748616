// Stand-in for the game's server: the HTTP endpoint on 127.0.0.1 (URL scheme, form arguments, session token, reply envelope).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace GameServer
{
	// A refused request: status 500 carries an error number, any other status an optional result.
	public class Fail : Exception
	{
		public int Status, Error;
		public object Result;

		public Fail(int status, int error = 0, object result = null)
		{
			Status = status;
			Error = error;
			Result = result;
		}
	}

	public class Req
	{
		public string Method, Path;
		public string[] Seg;
		public Dictionary<string, string> Args = new Dictionary<string, string>();
		public Player P;
		public string Token;

		public string Arg(string k)
		{
			string v;
			return Args.TryGetValue(k, out v) ? v : null;
		}

		public int Int(string k, int def = 0)
		{
			double d;
			string v = Arg(k);
			return v != null && double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : def;
		}
	}

	public partial class Server
	{
		public readonly GameData Data;
		public TimeSpan TimeShift;
		public int Port { get; private set; }
		public int Requests;

		HttpListener _listener;
		Thread _thread;
		readonly object _lock = new object();
		readonly List<KeyValuePair<string, Func<Req, object>>> _routes = new List<KeyValuePair<string, Func<Req, object>>>();
		readonly Dictionary<string, Player> _sessions = new Dictionary<string, Player>();
		readonly List<Player> _players = new List<Player>();
		ulong _nextUser = 1001;
		int _nextId = 1;

		public Server(string dataFolder)
		{
			Data = new GameData(dataFolder);
			AddRoutes();
		}

		public void Start(int port)
		{
			Port = port;
			_listener = new HttpListener();
			_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			_listener.Start();
			_thread = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
			_thread.Start();
		}

		public void Stop()
		{
			if (_listener == null) return;
			try { _listener.Stop(); _listener.Close(); } catch (Exception) { }
			_listener = null;
		}

		public DateTime Now
		{
			get
			{
				var t = DateTime.UtcNow + TimeShift;
				return new DateTime(t.Ticks - t.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
			}
		}

		public long Seconds(DateTime t)
		{
			return (long)(t - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}

		void Loop()
		{
			var listener = _listener;
			while (listener != null && listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = listener.GetContext(); }
				catch (Exception) { break; }
				ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
			}
		}

		void On(string route, Func<Req, object> handler)
		{
			_routes.Add(new KeyValuePair<string, Func<Req, object>>(route, handler));
		}

		void Serve(HttpListenerContext ctx)
		{
			var rq = ctx.Request;
			var rs = ctx.Response;
			try
			{
				var r = new Req { Method = rq.HttpMethod };
				string raw = rq.RawUrl ?? "/";
				int q = raw.IndexOf('?');
				string path = q >= 0 ? raw.Substring(0, q) : raw;
				ParseForm(q >= 0 ? raw.Substring(q + 1) : "", r.Args);
				if (rq.HttpMethod == "POST")
					using (var sr = new StreamReader(rq.InputStream, Encoding.UTF8))
						ParseForm(sr.ReadToEnd(), r.Args);
				// The first segment is the API version, whatever the client's settings name it.
				var parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(WebUtility.UrlDecode).ToList();
				if (parts.Count > 0) parts.RemoveAt(0);
				r.Path = "/" + string.Join("/", parts);
				r.Token = rq.Headers["X-Session-Token"];

				rs.Headers["Date"] = Now.ToString("r", CultureInfo.InvariantCulture);
				rs.Headers["Cache-Control"] = "no-cache";
				byte[] body;
				lock (_lock)
				{
					Requests++;
					if (r.Path == "/ping") body = new byte[0];
					else if (r.Path == "/app_data/db.dat") body = DataFile(r, rs);
					else body = Encoding.UTF8.GetBytes(Json.Write(Dispatch(r, rs)));
				}
				rs.StatusCode = 200;
				rs.ContentType = r.Path == "/app_data/db.dat" ? "application/octet-stream" : "application/json";
				rs.ContentLength64 = body.Length;
				rs.OutputStream.Write(body, 0, body.Length);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("GameServer: " + e);
				try { rs.StatusCode = 500; } catch (Exception) { }
			}
			finally
			{
				try { rs.Close(); } catch (Exception) { }
			}
		}

		byte[] DataFile(Req r, HttpListenerResponse rs)
		{
			if (r.Arg("etag") == Data.ZipTag) return new byte[0];
			rs.Headers["X_FILETAG"] = Data.ZipTag;
			return Data.Zip;
		}

		Dictionary<string, object> Dispatch(Req r, HttpListenerResponse rs)
		{
			string[] seg = r.Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var route in _routes)
			{
				string[] pat = route.Key.Split(' ');
				if (pat[0] != r.Method) continue;
				string[] p = pat[1].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				if (p.Length != seg.Length) continue;
				bool match = true;
				for (int i = 0; i < p.Length && match; i++) match = p[i] == "*" || p[i] == seg[i];
				if (!match) continue;
				r.Seg = seg;
				try
				{
					if (!pat[1].StartsWith("/account/") && pat[1] != "/check_version")
					{
						Player p0;
						if (r.Token == null || !_sessions.TryGetValue(r.Token, out p0)) throw new Fail(500, 401);
						r.P = p0;
					}
					object result = route.Value(r);
					if (r.P != null && r.P.Token != null && pat[1].StartsWith("/account/"))
						rs.Headers["X-Session-Token"] = r.P.Token;
					return Json.Obj("status", 0, "result", result);
				}
				catch (Fail f)
				{
					return f.Status == 500 ? Json.Obj("status", 500, "error", f.Error) : Json.Obj("status", f.Status, "result", f.Result);
				}
			}
			return Json.Obj("status", 500, "error", 404);
		}

		static void ParseForm(string s, Dictionary<string, string> into)
		{
			foreach (string pair in s.Split('&'))
			{
				if (pair.Length == 0) continue;
				int e = pair.IndexOf('=');
				string k = e >= 0 ? pair.Substring(0, e) : pair;
				into[k] = e >= 0 ? WebUtility.UrlDecode(pair.Substring(e + 1)) : "";
			}
		}

		string NewId(string prefix)
		{
			return prefix + (_nextId++);
		}

		// A fixed sequence per key, so the same request state always draws the same values.
		public static Random Rand(params object[] key)
		{
			uint h = 2166136261;
			foreach (char c in string.Join("|", key))
				h = (h ^ c) * 16777619;
			return new Random((int)(h & 0x7fffffff));
		}
	}
}
