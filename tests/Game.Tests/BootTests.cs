using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests
{
	// The game as the host starts it (host/Program.cs in a child process: GameManager creates the managers
	// once a process), against the server stand-in of the fixture, driven by the host's typed input.
	public class BootTests : IDisposable
	{
		static readonly string[] Boot = { "CheckForUpdate", "LoadGameData", "IAPInit", "IAPRestore", "SyncGameState", "SyncTournament", "LoadingGame", "MainMenu" };

		readonly ServerFixture f = new ServerFixture();
		readonly string data = Path.Combine(Path.GetTempPath(), "Game.Tests-host-" + Path.GetRandomFileName());

		public void Dispose()
		{
			f.Dispose();
			try { Directory.Delete(data, true); } catch (IOException) { }
		}

		[Fact]
		public void Boot_FreshGuestRegistersLoadsDataAndReachesMainMenu_ThenSignsInAgain()
		{
			using (var host = new HostRun(f.Server.Port, data))
			{
				host.Expect("[FSM] enter StartScreen");
				host.Click("btn_start");
				host.WaitState("MainMenu");
				host.Quit();
				Assert.Equal(new[] { "Init", "StartScreen" }.Concat(Boot), host.Entered());
			}
			using (var reader = new BinaryReader(File.OpenRead(Path.Combine(data, "gladiators.dat"))))
				Assert.Equal(f.Server.Data.ZipTag, reader.ReadString());
			object player = Assert.Single(Players());
			ulong id = (ulong)Field(player, "Id");
			Assert.Equal(id, StoredUserId());
			Assert.Equal(1, Field(player, "AccessCount"));

			using (var host = new HostRun(f.Server.Port, data))
			{
				host.Expect("[FSM] enter StartScreen");
				host.Click("btn_start");
				host.WaitState("MainMenu");
				host.Quit();
				Assert.Equal(new[] { "Init", "StartScreen" }.Concat(Boot), host.Entered());
			}
			player = Assert.Single(Players());
			Assert.Equal(id, (ulong)Field(player, "Id"));
			Assert.Equal(2, Field(player, "AccessCount"));
		}

		[Fact]
		public void Boot_BackButtonAsksBeforeQuitting()
		{
			using (var host = new HostRun(f.Server.Port, data))
			{
				host.Expect("[FSM] enter StartScreen");
				host.Send("key Escape");
				Assert.Equal(Quoted(TextManager.GetText("TXT_quit_application")), host.Shown("DialogAlert/Message"));
				host.Click("ibtn_cancel");
				host.Send("wait 0.5");
				host.Send("key Escape");
				Assert.Equal(Quoted(TextManager.GetText("TXT_quit_application")), host.Shown("DialogAlert/Message"));
				host.Click("ibtn_opt1");
				host.ExpectExit();
			}
		}

		[Fact]
		public void Boot_ServerDownShowsServiceNotAvailableAndItsOnlyButtonQuits()
		{
			f.Server.Stop();
			using (var host = new HostRun(f.Server.Port, data))
			{
				Assert.Equal(Quoted(TextManager.GetText("ERR_service_not_avail")), host.Shown("DialogAlert/Message"));
				Assert.Equal("[click] not reachable (inactive or input blocked): btn_start", host.Click("btn_start", false));
				host.Click("ibtn_cancel");
				host.ExpectExit();
				Assert.Equal(new[] { "Init", "StartScreen" }, host.Entered());
			}
		}

		[Fact]
		public void Boot_NewVersionDialogOpensTheStoreAndQuits()
		{
			using (HttpListener version = AnswerOnce(f.Server.Port, "/check_version", "{\"status\":500,\"error\":601}"))
			using (var host = new HostRun(f.Server.Port, data))
			{
				Assert.Equal(Quoted(TextManager.GetText("TXT_version_update")), host.Shown("DialogAlert/Message"));
				host.Click("ibtn_opt1");
				host.ExpectExit();
				Assert.Contains("Application.OpenURL: " + ClientConfig.GetStoreLink(), host.Lines());
			}
		}

		// A 600 reply (the server's data changed) during the boot: the dialog's button resets the session to
		// the Signin scene, and the same guest signs in again from there.
		[Fact]
		public void Boot_DataChangedResetsTheSessionAndTheGuestSignsInAgain()
		{
			using (HttpListener changed = AnswerOnce(f.Server.Port, "/tournament/status", "{\"status\":600}"))
			using (var host = new HostRun(f.Server.Port, data))
			{
				host.Expect("[FSM] enter StartScreen");
				host.Click("btn_start");
				Assert.Equal(Quoted(TextManager.GetText("ERR_data_changed")), host.Shown("DialogAlert/Message"));
				host.Click("ibtn_cancel");
				host.Expect("[FSM] enter Signin");
				host.Send("wait 0.5");
				host.Click("btn_start");
				host.WaitState("MainMenu");
				host.Quit();
				Assert.Equal(new[] { "Init", "StartScreen", "CheckForUpdate", "LoadGameData", "IAPInit", "IAPRestore", "SyncGameState",
					"SyncTournament", "Reset", "Signin" }.Concat(Boot), host.Entered());
			}
			object player = Assert.Single(Players());
			Assert.Equal(2, Field(player, "AccessCount"));
		}

		static string Quoted(string text)
		{
			return "\"" + text + "\"";
		}

		// The server's players (the stand-in keeps them in memory and offers no list).
		List<object> Players()
		{
			FieldInfo players = typeof(GameServer.Server).GetField("_players", BindingFlags.NonPublic | BindingFlags.Instance);
			return ((IEnumerable)players.GetValue(f.Server)).Cast<object>().ToList();
		}

		static object Field(object o, string name)
		{
			return o.GetType().GetField(name).GetValue(o);
		}

		// The user id of the profile the game keeps in its PlayerPrefs file.
		ulong StoredUserId()
		{
			var prefs = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));
			using (JsonDocument profile = JsonDocument.Parse(prefs["profile@gladiators"].Substring(2)))
				return profile.RootElement.GetProperty("user_id").GetUInt64();
		}

		// A listener in front of the server on one route: its first request gets the reply, later ones go to the server.
		static HttpListener AnswerOnce(int port, string route, string reply)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/" + ClientConfig.Instance.API_VERSION + route + "/");
			listener.Start();
			listener.GetContextAsync().ContinueWith(task =>
			{
				byte[] body = Encoding.UTF8.GetBytes(reply);
				task.Result.Response.ContentType = "application/json";
				task.Result.Response.OutputStream.Write(body, 0, body.Length);
				task.Result.Response.Close();
				listener.Stop();
			}, TaskContinuationOptions.OnlyOnRanToCompletion);
			return listener;
		}
	}

	// host/Program.cs in a child process: its typed input and its output lines; killed if still running at the end.
	sealed class HostRun : IDisposable
	{
		const int Seconds = 60;
		readonly Process _process;
		readonly List<string> _lines = new List<string>();
		int _read;

		public HostRun(int port, string data)
		{
			var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Host.dll"), "--port", port.ToString(), "--data", data })
				start.ArgumentList.Add(arg);
			_process = Process.Start(start);
			_process.OutputDataReceived += OnLine;
			_process.ErrorDataReceived += OnLine;
			_process.BeginOutputReadLine();
			_process.BeginErrorReadLine();
		}

		void OnLine(object sender, DataReceivedEventArgs e)
		{
			if (e.Data == null) return;
			lock (_lines)
			{
				_lines.Add(e.Data);
				Monitor.PulseAll(_lines);
			}
		}

		public List<string> Lines()
		{
			lock (_lines) return new List<string>(_lines);
		}

		public List<string> Entered()
		{
			return Lines().Where(line => line.StartsWith("[FSM] enter ")).Select(line => line.Substring(12)).ToList();
		}

		public void Send(string command)
		{
			_process.StandardInput.WriteLine(command);
			_process.StandardInput.Flush();
		}

		// The next unread line that holds the text; fails with the output after the timeout.
		public string Expect(string text, int seconds = Seconds, Action poll = null)
		{
			return Expect(line => line.Contains(text), "'" + text + "'", seconds, poll);
		}

		public string Expect(Func<string, bool> match, string what, int seconds = Seconds, Action poll = null)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(seconds), nextPoll = DateTime.UtcNow;
			while (true)
			{
				bool exited = _process.HasExited;
				if (exited) _process.WaitForExit();
				lock (_lines)
				{
					for (; _read < _lines.Count; _read++)
						if (match(_lines[_read])) return _lines[_read++];
					if (exited || DateTime.UtcNow > end)
						Assert.Fail("no line with " + what + " from the host:\n" + string.Join("\n", _lines));
					Monitor.Wait(_lines, 200);
				}
				if (poll != null && DateTime.UtcNow >= nextPoll)
				{
					poll();
					nextPoll = DateTime.UtcNow.AddMilliseconds(200);
				}
			}
		}

		// Clicks as NGUI delivers it, once the object is reachable (or once, if it need not be).
		public string Click(string path, bool reachable = true)
		{
			for (int i = 0; ; i++)
			{
				Send("click " + path);
				string line = Expect("[click]");
				if (!reachable || !line.Contains("not reachable")) return line;
				Assert.True(i < 200, line);
				Send("wait 0.1");
			}
		}

		public void WaitState(string state)
		{
			Send("wait " + state);
			string line = Expect("[wait]", 150);
			Assert.True(line == "[wait] reached " + state, line + " - the host's output:\n" + string.Join("\n", Lines()));
		}

		// The text of a label on screen, once it shows one: the rest of its `show` line.
		public string Shown(string path)
		{
			string line = Expect(l => l.Contains("/" + path + "  \"") && !l.EndsWith("\"\""), path, Seconds, () => Send("show"));
			return line.Substring(line.IndexOf("  \"", StringComparison.Ordinal) + 2);
		}

		public void Quit()
		{
			Send("quit");
			ExpectExit();
		}

		// The host quits in time, and the game logged no exception on the way.
		public void ExpectExit()
		{
			Assert.True(_process.WaitForExit(Seconds * 1000), "the host did not quit:\n" + string.Join("\n", Lines()));
			_process.WaitForExit();
			Assert.DoesNotContain(Lines(), line => line.StartsWith("Exception"));
		}

		public void Dispose()
		{
			if (!_process.HasExited)
			{
				_process.Kill(true);
				_process.WaitForExit();
			}
			_process.Dispose();
		}
	}
}
