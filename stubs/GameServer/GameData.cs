// Stand-in for the game's server: its data, read from the game's data tables, and the data zip it serves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace GameServer
{
	public class Table
	{
		public List<string> Headers = new List<string>();
		public List<string[]> Rows = new List<string[]>();

		public static Table Read(string text, bool typeRow)
		{
			var t = new Table();
			if (text == null) return t;
			var records = Records(text);
			if (records.Count == 0) return t;
			t.Headers = records[0];
			for (int i = typeRow ? 2 : 1; i < records.Count; i++)
				t.Rows.Add(records[i].ToArray());
			return t;
		}

		// Same rules as the client's reader: ';' separates, '"' toggles quoting, line breaks end a record.
		static List<List<string>> Records(string text)
		{
			var all = new List<List<string>>();
			var cur = new List<string>();
			var sb = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '"') quoted = !quoted;
				else if (quoted) { if (c != '\r' && c != '\n') sb.Append(c); }
				else if (c == ';') { cur.Add(sb.ToString()); sb.Length = 0; }
				else if (c == '\r' || c == '\n')
				{
					if (cur.Count > 0 || sb.Length > 0) { cur.Add(sb.ToString()); all.Add(cur); }
					cur = new List<string>();
					sb.Length = 0;
				}
				else sb.Append(c);
			}
			if (sb.Length > 0 || cur.Count > 0) { cur.Add(sb.ToString()); all.Add(cur); }
			return all;
		}

		public int Col(string name)
		{
			return Headers.IndexOf(name);
		}

		public string Get(string[] row, string col)
		{
			int i = Col(col);
			return i >= 0 && i < row.Length && row[i].Length > 0 ? row[i] : null;
		}

		public int Int(string[] row, string col, int def = 0)
		{
			double d;
			string v = Get(row, col);
			return v != null && double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : def;
		}

		public string[] Find(string col, string value)
		{
			return Rows.FirstOrDefault(r => Get(r, col) == value);
		}
	}

	public class GameData
	{
		public static readonly string[] Weights = { "LIGHT", "MIDDLE", "HEAVY" };
		public static readonly string[] StatNames = { "strength", "stamina", "agility", "attack", "defense" };

		public readonly string Folder;
		public byte[] Zip;
		public string ZipTag;
		public Dictionary<string, string> Config = new Dictionary<string, string>();
		public Dictionary<string, string> ServerConfig = new Dictionary<string, string>();
		public Dictionary<string, List<int>> Charts = new Dictionary<string, List<int>>();
		public Table Items, Categories, Templates, Groups, Tiers, Minigames, Trainings, Missions, Credits, Offers,
			Daily, Friends, Slots, Promotions, Placements, Actions, Belts, ModWeight, ModTier, ScoreSystem;
		public string[] MaleNames = new string[0], FemaleNames = new string[0];

		public GameData(string folder)
		{
			Folder = folder;
			ReadKeyValues(Text("DB_GameConfiguration.txt"), Config);
			ReadKeyValues(Text("Server/DB_ServerConfig.txt"), ServerConfig);
			ReadCharts(Text("DB_XpTable.txt"));
			ReadCharts(Text("DB_BoxerLevels.txt"));
			Items = Table.Read(Text("DB_Items.txt"), true);
			Categories = Table.Read(Text("DB_ChallengeCategories.txt"), true);
			Templates = Table.Read(Text("Server/DB_BoxerTemplates.txt"), true);
			Groups = Table.Read(Text("Server/DB_TournamentGroups.txt"), true);
			Tiers = Table.Read(Text("DB_TournamentTiers.txt"), true);
			Minigames = Table.Read(Text("DB_Minigames.txt"), true);
			Trainings = Table.Read(Text("DB_Training.txt"), true);
			Missions = Table.Read(Text("DB_Missions.txt"), true);
			Credits = Table.Read(Text("DB_CreditsShop.txt"), true);
			Offers = Table.Read(Text("DB_Offers.txt"), true);
			Daily = Table.Read(Text("DB_DailyBonus.txt"), true);
			Friends = Table.Read(Text("DB_FriendsBonus.txt"), true);
			Slots = Table.Read(Text("DB_BoxerSlots.txt"), true);
			Promotions = Table.Read(Text("DB_SellPromotions.txt"), true);
			Placements = Table.Read(Text("Server/DB_Placements.txt"), true);
			Actions = Table.Read(Text("DB_Actions.txt"), true);
			Belts = Table.Read(Text("DB_ChallengeBelts.txt"), true);
			ModWeight = Table.Read(Text("DB_ChallengesMod_WEIGHT.txt"), true);
			ModTier = Table.Read(Text("DB_ChallengesMod_TOURNAMENT.txt"), true);
			ScoreSystem = Table.Read(Text("DB_ScoreSystem.txt"), true);
			ReadNames(Text("Misc/NameDatabase.json"));
			BuildZip();
		}

		public string Text(string name)
		{
			string path = Path.Combine(Folder, name);
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		static void ReadKeyValues(string text, Dictionary<string, string> into)
		{
			foreach (var row in Table.Read(text, true).Rows)
				if (row.Length > 1) into[row[0]] = row[1];
		}

		void ReadCharts(string text)
		{
			var t = Table.Read(text, true);
			for (int c = 1; c < t.Headers.Count; c++)
			{
				var chart = new List<int>();
				foreach (var row in t.Rows)
					if (c < row.Length && row[c].Length > 0) chart.Add(int.Parse(row[c], CultureInfo.InvariantCulture));
				Charts[t.Headers[c]] = chart;
			}
		}

		void ReadNames(string text)
		{
			var d = Json.Parse(text) as Dictionary<string, object>;
			if (d == null) return;
			object m, f;
			if (d.TryGetValue("maleData", out m) && m is List<object>) MaleNames = ((List<object>)m).Select(o => (string)o).ToArray();
			if (d.TryGetValue("femalData", out f) && f is List<object>) FemaleNames = ((List<object>)f).Select(o => (string)o).ToArray();
		}

		public int Conf(string key, int def)
		{
			string v;
			double d;
			if ((ServerConfig.TryGetValue(key, out v) || Config.TryGetValue(key, out v))
				&& double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				return (int)d;
			return def;
		}

		// A challenge value scaled by the percentages of the weight and tier modifier rows, as the client's ChallengeModifiers do.
		public int Mod(string field, int value, string weight, string tier)
		{
			foreach (var kv in new[] { new KeyValuePair<Table, string>(ModWeight, weight), new KeyValuePair<Table, string>(ModTier, tier) })
			{
				var row = kv.Value == null ? null : kv.Key.Rows.LastOrDefault(r => r[0] == kv.Value);
				if (row != null) value = value * kv.Key.Int(row, field, 100) / 100;
			}
			return value;
		}

		// Per-stat percentages an item's actions give (DB_Actions marks the stats an action sets).
		public Dictionary<string, int> StatBoosts(string[] item)
		{
			var d = new Dictionary<string, int>();
			for (int a = 1; a <= 2; a++)
			{
				var action = Actions.Find(Actions.Headers.FirstOrDefault() ?? "id", Items.Get(item, "action" + a));
				if (action == null) continue;
				int v = Items.Int(item, "action" + a + "value.0");
				foreach (string s in StatNames)
					if (Actions.Get(action, s) != null) d[s] = Math.Max(v, d.ContainsKey(s) ? d[s] : 0);
			}
			return d;
		}

		// Xp needed for a level on a chart (levels start at 1).
		public int XpFor(string chart, int level)
		{
			List<int> c;
			if (!Charts.TryGetValue(chart, out c) || c.Count == 0) return 0;
			return c[Math.Max(0, Math.Min(level, c.Count) - 1)];
		}

		public int LevelOf(string chart, int xp)
		{
			List<int> c;
			if (!Charts.TryGetValue(chart, out c) || c.Count == 0) return 1;
			int level = 1;
			for (int i = 0; i < c.Count; i++) if (xp >= c[i]) level = i + 1;
			return level;
		}

		// Every table and text the client looks up by file name, at the root of the zip.
		void BuildZip()
		{
			var files = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
			foreach (string dir in new[] { Folder, Path.Combine(Folder, "Texts") })
			{
				if (!Directory.Exists(dir)) continue;
				foreach (string f in Directory.GetFiles(dir, "*.txt"))
					files[Path.GetFileName(f)] = File.ReadAllBytes(f);
			}
			var ms = new MemoryStream();
			using (var zip = new ZipOutputStream(ms))
			{
				zip.IsStreamOwner = false;
				foreach (var kv in files)
				{
					var entry = new ZipEntry(kv.Key) { DateTime = new DateTime(2016, 1, 1), Size = kv.Value.Length };
					zip.PutNextEntry(entry);
					zip.Write(kv.Value, 0, kv.Value.Length);
					zip.CloseEntry();
				}
				zip.Finish();
			}
			Zip = ms.ToArray();
			using (var sha = SHA1.Create())
				ZipTag = string.Concat(sha.ComputeHash(Zip).Take(8).Select(b => b.ToString("x2")));
		}
	}
}
