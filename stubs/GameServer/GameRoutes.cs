// Stand-in for the game's server: challenge, betting, training, minigame, tournament and ranking routes.
using System;
using System.Collections.Generic;
using System.Linq;
using J = GameServer.Json;

namespace GameServer
{
	public partial class Server
	{
		void AddGameRoutes()
		{
			On("GET /challenges/matches/running", Running);
			On("GET /challenges/matches/new", NewMatches);
			On("POST /challenges/arena/start", ArenaStart);
			On("POST /challenges/arena/tutorial", TutorialChallenge);
			On("POST /challenges/match/start", MatchStart);
			On("POST /challenges/match/results", r => { StoreResult(r); return null; });
			On("POST /challenges/match/completed", MatchCompleted);
			On("POST /challenges/arena/completed", ArenaCompleted);
			On("POST /challenges/arena/quick_unlock", r => { var c = Find(r); Pay(r); c.UnlockDate = c.UnlockStart = DateTime.MinValue; return Bal(r.P); });
			On("POST /challenges/arena/quick_reduce", r => { var c = Find(r); c.UnlockDate = c.UnlockDate.AddSeconds(-r.Int("reduce_time")); return null; });
			On("POST /challenges/arena/change_match", ChangeMatch);
			On("GET /betting/activity", BettingActivity);
			On("GET /betting/new", r => J.Obj("daily_bets", Day(r.P, false).ToJson()));
			On("POST /betting/unlock", r => { Pay(r); return Bal(r.P, "daily_bets", Day(r.P, true).ToJson()); });
			On("POST /betting/reduce", r => { var d = Day(r.P, false); d.Unlock = d.Unlock.AddSeconds(-r.Int("reduce_time")); return null; });
			On("POST /betting/current/start", BetStart);
			On("POST /betting/current/results", BetResults);
			On("POST /betting/current/completed", BetCompleted);
			On("GET /trainings/status", r => r.P.Trainings.Select(t => (object)t.ToJson()).ToList());
			On("POST /trainings/*/*/start", TrainingStart);
			On("POST /trainings/*/*/consume", TrainingConsume);
			On("POST /trainings/*/*/quick", TrainingQuick);
			On("GET /minigames/status", r => MiniStatus(r.P));
			On("POST /minigames/*/start", MiniStart);
			On("POST /minigames/*/unlock", MiniUnlock);
			On("POST /minigames/*/completed", MiniCompleted);
			On("POST /minigames/*/skip", r => { MyBoxer(r, "character"); return null; });
			On("GET /tournament/status", r => TournamentJson(r.P));
			On("POST /tournament/join", TournamentJoin);
			On("GET /tournament/ranking", r => Ranking(r.P));
			On("POST /tournament/complete", TournamentComplete);
			On("POST /tournament/redeem", TournamentRedeem);
			On("GET /ranking/*/rank_and_leaders", Leaders);
		}

		// ---------------------------------------------------------------- challenges

		const int Active = 0x1, InProgress = 0x2, LostBit = 0x4, WonBit = 0x10, NewBit = 0x20, Available = 0x800;

		BoxerChallenges Chals(Player p, Boxer b)
		{
			BoxerChallenges bc;
			if (!p.Challenges.TryGetValue(b.Id, out bc)) p.Challenges[b.Id] = bc = new BoxerChallenges();
			return bc;
		}

		List<Challenge> MakeChallenges(Player p, Boxer b, string container)
		{
			var t = Data.Categories;
			var row = t.Rows.FirstOrDefault(x => x[0] == container);
			var list = new List<Challenge>();
			if (row == null) return list;
			int n = Math.Max(1, t.Int(row, "challenges", 1)), serial = ++p.Serial;
			for (int i = 1; i <= n; i++)
				list.Add(MakeChallenge(p, b, row, i, n, b.Id + "-" + container + "-" + serial + "-" + i));
			return list;
		}

		Challenge MakeChallenge(Player p, Boxer b, string[] row, int i, int n, string id)
		{
			var t = Data.Categories;
			var rnd = Rand("challenge", p.Id, id);
			int level = Math.Max(1, t.Int(row, "minLevel", 1));
			var c = new Challenge
			{
				Id = id, Category = row[0], Matches = i, Stars = i, Limit = level, Seed = rnd.Next(), Weight = b.Weight, Tier = p.Tier ?? "",
				Energy = t.Int(row, "energy") * i, Xp = t.Int(row, "xp") * i, PrizeCoins = t.Int(row, "coins") * i,
				PrizeGems = i == n ? t.Int(row, "gems") : 0, Belt = i == n ? t.Get(row, "belt") : null, Bits = Available | NewBit
			};
			c.Cost[0] = t.Int(row, "cost");
			c.Quick[1] = t.Int(row, "quick");
			c.Change[0] = t.Int(row, "change");
			for (int m = 0; m < i; m++)
				c.Fights.Add(Opponent(b.Weight, level, id + "-o" + m, rnd));
			c.Rematch = new bool[i];
			return c;
		}

		object Running(Req r)
		{
			var list = new List<object>();
			foreach (var kv in r.P.Challenges)
				if (r.P.Boxer(kv.Key) != null)
					list.Add(J.Obj("boxer_id", kv.Key, "current", kv.Value.Current != null ? kv.Value.Current.ToJson() : null,
						"challenges", kv.Value.Offered.Select(c => (object)c.ToJson()).ToList()));
			return list;
		}

		object NewMatches(Req r)
		{
			var b = MyBoxer(r);
			var bc = Chals(r.P, b);
			string container = r.Arg("container_id");
			if (bc.Container != container || bc.Offered.Count == 0)
			{
				bc.Container = container;
				bc.Offered = MakeChallenges(r.P, b, container);
			}
			return J.Obj("boxer_id", b.Id, "challenges", bc.Offered.Select(c => (object)c.ToJson()).ToList());
		}

		Challenge Find(Req r)
		{
			var b = MyBoxer(r);
			var bc = Chals(r.P, b);
			string id = r.Arg("challenge_id");
			var c = bc.Current != null && bc.Current.Id == id ? bc.Current : bc.Offered.FirstOrDefault(x => x.Id == id);
			if (c == null) throw new Fail(2003);
			return c;
		}

		object ArenaStart(Req r)
		{
			var b = MyBoxer(r);
			var bc = Chals(r.P, b);
			var c = Find(r);
			if (bc.Current != null && bc.Current != c) throw new Fail(2003);
			if (c.UnlockDate > Now) throw new Fail(2006);
			int energy = r.Arg("energy") != null ? r.Int("energy") : Math.Min(Data.Mod("energy", c.Energy, c.Weight, c.Tier), Data.Conf("CAP_COST_ENERGY_CHALLENGE", 1000));
			UseEnergy(b, energy);
			Pay(r);
			bc.Current = c;
			c.Bits = Active;
			c.Current = c.Next = c.Victories = c.Score = 0;
			c.Won = c.Lost = false;
			c.MatchSeed = 0;
			c.Results.Clear();
			c.Seed = Rand("start", c.Id, Now.Ticks).Next();
			return Bal(r.P, "challenge_status", c.Status());
		}

		object TutorialChallenge(Req r)
		{
			var b = MyBoxer(r);
			var bc = Chals(r.P, b);
			var row = Data.Categories.Rows.FirstOrDefault(x => x[0].StartsWith("TUTORIAL"));
			if (row == null) throw new Fail(2003);
			var c = MakeChallenge(r.P, b, row, 1, 1, r.Arg("challenge_id") ?? "TUTORIAL_CHALLENGE");
			c.Bits = Active;
			bc.Current = c;
			return c.ToJson();
		}

		object MatchStart(Req r)
		{
			var c = Find(r);
			int m = r.Int("match_id", c.Next);
			c.Current = m;
			c.MatchSeed = Rand("match", c.Id, c.Seed, m, c.Results.Count).Next();
			c.Bits |= InProgress;
			return J.Obj("match_seed", c.MatchSeed);
		}

		Dictionary<string, object> StoreResult(Req r)
		{
			var c = Find(r);
			var res = J.Parse(r.Arg("match_results")) as Dictionary<string, object>;
			if (res == null) throw new Fail(500, 400);
			int m = r.Int("match_id", c.Current);
			res["match_id"] = m;
			while (c.Results.Count <= m) c.Results.Add(null);
			c.Results[m] = res;
			return res;
		}

		object MatchCompleted(Req r)
		{
			var p = r.P;
			var b = MyBoxer(r);
			var c = Find(r);
			var res = StoreResult(r);
			int m = r.Int("match_id", c.Current);
			bool won = J.Int(res, "winner", -1) == 0, ko = J.Bool(res, "ko");
			var rounds = res.ContainsKey("roundResults") ? res["roundResults"] as List<object> : null;
			c.Score += J.Int(res, "matchScore");
			if (won) { c.Victories++; c.Next = m + 1; }
			if (c.Rematch != null && m < c.Rematch.Length) c.Rematch[m] = !won;
			c.Won = won && c.Next >= c.Matches;
			c.Lost = !won;
			c.Bits = Active | (c.Won ? WonBit : 0) | (c.Lost ? LostBit : 0);
			b.FightItems.Clear();
			foreach (var d in new[] { p.Stats, b.Career })
			{
				p.Add(d, won ? "totalWins" : "totalLosses", 1);
				if (ko) p.Add(d, won ? "totalWinsKO" : "totalLossesKO", 1);
				p.Add(d, "totalRounds", rounds != null ? rounds.Count : 0);
			}
			p.Add(p.Stats, "totalMatchArena", 1);
			if (won && !c.Category.StartsWith("TUTORIAL")) p.Add(p.Stats, "totalArenaWins", 1);
			return J.Obj("next_match", c.Next, "challenge_lost", c.Lost, "challenge_won", c.Won);
		}

		object ArenaCompleted(Req r)
		{
			var p = r.P;
			var b = MyBoxer(r);
			var bc = Chals(p, b);
			var c = Find(r);
			int coins = c.Won ? Data.Mod("prize", c.PrizeCoins, c.Weight, c.Tier) : 0, gems = c.Won ? Data.Mod("prize", c.PrizeGems, c.Weight, c.Tier) : 0;
			int xp = c.Won ? c.Xp : c.Xp / 4;
			Earn(p, coins, gems);
			b.Career["totalCoins"] = (b.Career.ContainsKey("totalCoins") ? b.Career["totalCoins"] : 0) + coins;
			b.Career["totalGems"] = (b.Career.ContainsKey("totalGems") ? b.Career["totalGems"] : 0) + gems;
			int before = Data.LevelOf(b.Weight, b.LevelXp);
			b.LevelXp += xp;
			int after = Data.LevelOf(b.Weight, b.LevelXp);
			if (after > before) p.GymPower += GymPowerIncrement(b.Weight, after);
			var belts = new List<object>();
			if (c.Won && c.Belt != null && !b.Belts.Contains(c.Belt))
			{
				b.Belts.Add(c.Belt);
				belts.Add(c.Belt);
				var beltRow = Data.Belts.Rows.FirstOrDefault(x => x[0] == c.Belt);
				if (beltRow != null) b.MaxItemsSlot = Math.Min(4, b.MaxItemsSlot + Math.Max(0, Data.Belts.Int(beltRow, "inc_slot")));
				p.Add(p.Stats, "totalBelts", 1);
			}
			if (c.Won)
			{
				p.Add(p.Scores, "GLOBAL", c.Score);
				p.Add(p.Scores, b.Weight, c.Score);
				if (p.Tournament != null && p.Tournament.End > Now) p.Points += c.Score;
			}
			object injury = null;
			int hurt = c.Results.OfType<Dictionary<string, object>>().Sum(x => J.Int(x, "flags"));
			if (hurt > 0)
			{
				b.Injury = hurt == 1 ? "minor" : hurt == 2 ? "average" : "severe";
				b.InjuryStart = Now;
				b.InjuryEnd = Now.AddSeconds(Data.Conf("INJURY_" + b.Injury.ToUpperInvariant(), 600));
				injury = J.Obj("severity", b.Injury, "start", J.Time(b.InjuryStart), "end", J.Time(b.InjuryEnd));
			}
			bc.Current = null;
			bool newSet = false;
			if (c.Category.StartsWith("TUTORIAL")) p.TutorialDone = true;
			if (c.Category.StartsWith("TUTORIAL")) bc.Offered.Remove(c);
			else if (c.Won) c.Bits = c.Bits & ~Active | NewBit;
			else
			{
				c.Bits = Available;
				c.UnlockStart = Now;
				c.UnlockDate = Now.AddSeconds(Data.Conf("CHALLENGE_LOCK", 600));
			}
			if (after > before || bc.Offered.Count == 0)
			{
				newSet = bc.Container != null;
				bc.Offered.Clear();
				bc.Container = null;
			}
			var d = Bal(p, "scores", new Dictionary<string, int>(p.Scores), "earn_belts", belts, "earnedXp", xp,
				"new_challenge_set", newSet, "rewards", J.Obj("coins", coins, "gems", gems));
			if (injury != null) d["injury"] = injury;
			if (!c.Won && bc.Offered.Contains(c)) d["next_challenge"] = c.ToJson();
			return d;
		}

		float GymPowerIncrement(string weight, int level)
		{
			// DB_ScoreSystem.txt: header, type row, three score rows, two more rows, then one row per level.
			var rows = Data.ScoreSystem.Rows.Skip(5).ToList();
			int w = Array.IndexOf(GameData.Weights, weight);
			if (rows.Count == 0 || w < 0) return 0;
			var row = rows[Math.Min(level, rows.Count - 1)];
			float v;
			return w + 1 < row.Length && float.TryParse(row[w + 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : 0;
		}

		object ChangeMatch(Req r)
		{
			var b = MyBoxer(r);
			var c = Find(r);
			int m = r.Int("match_id", c.Next);
			if (m < 0 || m >= c.Fights.Count) throw new Fail(2003);
			Pay(r);
			var rnd = Rand("change", c.Id, m, r.P.Serial++);
			c.Fights[m] = Opponent(b.Weight, c.Limit, c.Id + "-o" + m + "-" + r.P.Serial, rnd);
			if (c.Rematch != null && m < c.Rematch.Length) c.Rematch[m] = false;
			return Bal(r.P, "data", J.Write(c.Fights[m].ToJson(true)));
		}

		// ---------------------------------------------------------------- betting

		BetDay Day(Player p, bool fresh)
		{
			var d = p.Betting;
			if (d != null && !fresh && (d.Completed == DateTime.MinValue || d.Unlock > Now)) return d;
			int serial = d != null ? d.Serial + 1 : 1;
			d = p.Betting = new BetDay { Serial = serial };
			for (int i = 0; i < Data.Conf("BETTING_MATCHES", 3); i++)
			{
				var rnd = Rand("bet", p.Id, serial, i);
				string w = GameData.Weights[i % GameData.Weights.Length];
				int l1 = 1 + rnd.Next(5), l2 = 1 + rnd.Next(5);
				var m = new BetMatch
				{
					Id = "bet" + serial + "-" + i, Seed = rnd.Next(),
					F1 = Opponent(w, l1, "fighter1", rnd), F2 = Opponent(w, l2, "fighter2", rnd)
				};
				m.Q1 = Math.Round(1.2 + 0.3 * Math.Max(0, l2 - l1 + 1), 1);
				m.Q2 = Math.Round(1.2 + 0.3 * Math.Max(0, l1 - l2 + 1), 1);
				d.Matches.Add(m);
			}
			return d;
		}

		object BettingActivity(Req r)
		{
			var d = Day(r.P, false);
			var o = J.Obj("betting", d.ToJson());
			if (d.Current != null) o["current"] = d.Current.Activity();
			return o;
		}

		object BetStart(Req r)
		{
			var d = Day(r.P, false);
			string id = r.Arg("match_id");
			var m = d.Matches.FirstOrDefault(x => x.Id == id);
			if (m == null || m.Done || d.Current != null) throw new Fail(2003);
			string fighter = r.Arg("fighter");
			int bet = r.Int("coins", r.Int("cost.coins"));
			if (r.Arg("cost.coins") == null) r.Args["cost.coins"] = bet.ToString();
			Pay(r);
			m.Fighter = fighter == "fighter2" ? "fighter2" : "fighter1";
			m.Bet = bet;
			m.Seen = false;
			d.Current = m;
			r.P.Add(r.P.Stats, "totalBetting", 1);
			return Bal(r.P, "bet", m.Activity());
		}

		object BetResults(Req r)
		{
			var d = Day(r.P, false);
			var m = d.Current;
			if (m == null) throw new Fail(2003);
			var res = J.Parse(r.Arg("match_results")) as Dictionary<string, object>;
			bool won = res != null && J.Int(res, "winner", -1) == 0;
			m.Winner = won ? m.Fighter : m.Fighter == "fighter1" ? "fighter2" : "fighter1";
			m.Gain = won ? (int)Math.Round(m.Bet * (m.Fighter == "fighter1" ? m.Q1 : m.Q2)) : 0;
			m.Seen = true;
			return m.Result();
		}

		object BetCompleted(Req r)
		{
			var p = r.P;
			var d = Day(p, false);
			var m = d.Current;
			if (m == null) throw new Fail(2003);
			if (m.Winner == null)
			{
				var rnd = Rand("bet-skip", m.Seed);
				bool won = rnd.Next(2) == 0;
				m.Winner = won ? m.Fighter : m.Fighter == "fighter1" ? "fighter2" : "fighter1";
				m.Gain = won ? (int)Math.Round(m.Bet * (m.Fighter == "fighter1" ? m.Q1 : m.Q2)) : 0;
			}
			m.Done = true;
			d.Current = null;
			Earn(p, m.Gain, 0);
			if (m.Gain > 0) p.Add(p.Stats, "totalBettingWins", 1);
			int done = d.Matches.Count(x => x.Done);
			if (done == d.Matches.Count)
			{
				d.Completed = Now;
				d.Unlock = Now.AddSeconds(Data.Conf("BETTING_SECONDS", 86400));
			}
			return Bal(p, "num_completed", done, "completed", J.Time(d.Completed), "unlock_date", J.Time(d.Unlock), "results", m.Result());
		}

		// ---------------------------------------------------------------- trainings

		string[] TrainingRow(string id)
		{
			return Data.Trainings.Rows.FirstOrDefault(x => x[0] == id) ?? Data.Minigames.Rows.FirstOrDefault(x => x[0] == id);
		}

		object TrainingStart(Req r)
		{
			var p = r.P;
			var b = p.Boxer(r.Seg[2]);
			var row = TrainingRow(r.Seg[1]);
			if (b == null || row == null) throw new Fail(2003);
			if (p.Trainings.Any(t => t.Character == b.Id && !t.Completed)) throw new Fail(2003);
			UseEnergy(b, r.Int("cost.energy", r.Int("energy")));
			Pay(r);
			var tbl = Data.Trainings.Rows.Contains(row) ? Data.Trainings : Data.Minigames;
			var tr = new Training { Id = r.Seg[1], Character = b.Id, Start = Now, End = Now.AddSeconds(tbl.Int(row, "duration")) };
			p.Trainings.Add(tr);
			p.Add(p.Stats, "totalTrainingStarted", 1);
			return Bal(p, "training", tr.ToJson());
		}

		Training MyTraining(Req r)
		{
			var t = r.P.Trainings.FirstOrDefault(x => x.Id == r.Seg[1] && x.Character == r.Seg[2]);
			if (t == null) throw new Fail(2003);
			return t;
		}

		object TrainingConsume(Req r)
		{
			var t = MyTraining(r);
			if (t.End > Now) throw new Fail(2006);
			return Finish(r, t);
		}

		object TrainingQuick(Req r)
		{
			var t = MyTraining(r);
			Pay(r);
			t.End = Now;
			return Bal(r.P, "training", t.ToJson());
		}

		object Finish(Req r, Training t)
		{
			var p = r.P;
			var b = p.Boxer(t.Character);
			t.Completed = true;
			p.Trainings.Remove(t);
			var row = TrainingRow(t.Id);
			var tbl = Data.Trainings.Rows.Contains(row) ? Data.Trainings : Data.Minigames;
			if (b != null && row != null)
			{
				var boosts = new Dictionary<string, int>();
				List<string> items;
				if (b.Boosts.TryGetValue(t.Id, out items))
					foreach (var kv in items.Select(Item).Where(x => x != null).SelectMany(Data.StatBoosts))
						boosts[kv.Key] = Math.Max(kv.Value, boosts.ContainsKey(kv.Key) ? boosts[kv.Key] : 0);
				b.Boosts.Remove(t.Id);
				for (int i = 0; i < GameData.StatNames.Length; i++)
				{
					string stat = GameData.StatNames[i];
					int gain = tbl.Int(row, "gains." + stat) * (100 + (boosts.ContainsKey(stat) ? boosts[stat] : 0)) / 100;
					b.Stats[i] += gain;
					b.TrainingXp += gain;
				}
				p.Add(p.Stats, "totalTrainings", 1);
				p.Add(p.Stats, tbl.Get(row, "category") ?? t.Id, 1);
			}
			return Bal(p, "training", t.ToJson(), "character", b != null ? b.ToJson(false) : null);
		}

		// ---------------------------------------------------------------- minigames

		List<object> MiniStatus(Player p)
		{
			return p.Minis.Select(kv => (object)J.Obj("character", kv.Key, "minis", kv.Value.ToDictionary(m => m.Key, m =>
			{
				DateTime next;
				p.MiniUnlock.TryGetValue(kv.Key + "/" + m.Key, out next);
				return (object)J.Obj("counter", m.Value[0], "nextAvailableDate", J.Time(next));
			}))).ToList();
		}

		object MiniStart(Req r)
		{
			var p = r.P;
			var b = MyBoxer(r, "character");
			var row = Data.Minigames.Rows.FirstOrDefault(x => x[0] == r.Seg[1]);
			if (row == null) throw new Fail(2003);
			DateTime next;
			string key = b.Id + "/" + r.Seg[1];
			if (p.MiniUnlock.TryGetValue(key, out next) && next > Now) throw new Fail(2006);
			UseEnergy(b, r.Int("cost.energy"));
			Pay(r);
			if (!p.Minis.ContainsKey(b.Id)) p.Minis[b.Id] = new Dictionary<string, int[]>();
			int[] counter;
			if (!p.Minis[b.Id].TryGetValue(r.Seg[1], out counter)) p.Minis[b.Id][r.Seg[1]] = counter = new int[1];
			if (next != DateTime.MinValue && next <= Now) { counter[0] = 0; p.MiniUnlock.Remove(key); }
			counter[0]++;
			int limit = Data.Minigames.Int(row, "limit_counter", Data.Minigames.Int(row, "miniParams.limit_counter"));
			if (limit > 0 && counter[0] >= limit)
				p.MiniUnlock[key] = Now.AddSeconds(Data.Minigames.Int(row, "recovery_time", Data.Minigames.Int(row, "miniParams.recovery_time")));
			p.Add(p.Stats, "totalTrainings", 1);
			return Bal(p);
		}

		object MiniUnlock(Req r)
		{
			var b = MyBoxer(r, "character");
			Pay(r);
			r.P.MiniUnlock.Remove(b.Id + "/" + r.Seg[1]);
			Dictionary<string, int[]> minis;
			if (r.P.Minis.TryGetValue(b.Id, out minis) && minis.ContainsKey(r.Seg[1])) minis[r.Seg[1]][0] = 0;
			return Bal(r.P);
		}

		object MiniCompleted(Req r)
		{
			var b = MyBoxer(r, "character");
			string[] parts = (r.Arg("stats") ?? "").Split(',');
			for (int i = 0; i + 1 < parts.Length; i += 2)
			{
				int s = Array.IndexOf(GameData.StatNames, parts[i]), gain;
				if (s >= 0 && int.TryParse(parts[i + 1], out gain) && gain > 0) { b.Stats[s] += gain; b.TrainingXp += gain; }
			}
			return J.Obj("character", b.ToJson(false));
		}

		// ---------------------------------------------------------------- tournament

		List<Participant> Participants(Player p)
		{
			var t = p.Tournament;
			var all = t.Bots.ToList();
			all.Add(new Participant { UserId = p.Id.ToString(), Name = p.Name, FbId = p.FbUser ?? "", Points = p.Points, IsPlayer = true });
			return all.OrderByDescending(x => x.Points).ThenBy(x => x.IsPlayer ? 0 : 1).ToList();
		}

		List<object> Ranking(Player p)
		{
			if (p.Tournament == null) return new List<object>();
			int rank = 0;
			return Participants(p).Select(x => (object)J.Obj("userId", x.UserId, "name", x.Name, "fbId", x.FbId, "points", x.Points,
				"rank", ++rank, "isPlayer", x.IsPlayer, "bits", x.IsPlayer ? 8 : 0)).ToList();
		}

		List<object> GroupsJson(Tournament t)
		{
			int tier = Math.Max(0, Data.Tiers.Rows.FindIndex(x => x[0] == t.Tier)) + 1;
			return Data.Groups.Rows.Select(g => (object)J.Obj("id", g[0], "minBoardPosition", Data.Groups.Int(g, "min"),
				"maxBoardPosition", Data.Groups.Int(g, "max"), "promoteToNextCategory", Data.Groups.Get(g, "promote") == "1",
				"reward", J.Obj("coins", Data.Groups.Int(g, "coins") * tier, "gems", Data.Groups.Int(g, "gems") * tier))).ToList();
		}

		object TournamentJson(Player p)
		{
			var t = p.Tournament;
			if (t == null) return null;
			var d = J.Obj("tier", t.Tier, "startDate", J.Time(t.Start), "endDate", J.Time(t.End), "groups", GroupsJson(t),
				"finalGroup", t.FinalGroup, "bits", t.End > Now ? 1 : 2, "participants", Ranking(p));
			if (t.Condition >= 0) d["condition"] = t.Condition;
			return d;
		}

		object TournamentJoin(Req r)
		{
			var p = r.P;
			if (p.Tournament == null)
			{
				if (Data.Tiers.Rows.Count == 0) throw new Fail(2003);
				string tier = p.Tier != null && Data.Tiers.Rows.Any(x => x[0] == p.Tier) ? p.Tier : Data.Tiers.Rows[0][0];
				var t = new Tournament { Tier = tier, Start = Now, End = Now.AddSeconds(Data.Conf("TOURNAMENT_SECONDS", 604800)) };
				var rnd = Rand("tournament", p.Id, tier, Seconds(Now) / 86400);
				int bots = Data.Conf("TOURNAMENT_BOTS", 9), tierIndex = Data.Tiers.Rows.FindIndex(x => x[0] == tier) + 1;
				for (int i = 0; i < bots; i++)
				{
					var b = Opponent(GameData.Weights[i % GameData.Weights.Length], tierIndex, "bot", rnd);
					t.Bots.Add(new Participant { UserId = (900000 + 100 * tierIndex + i).ToString(), Name = b.Name, Points = rnd.Next(20 * tierIndex, 200 * tierIndex) });
				}
				p.Tournament = t;
				p.Tier = tier;
				p.Points = 0;
				p.Add(p.Stats, "totalTournaments", 1);
			}
			return TournamentJson(p);
		}

		int PlayerGroup(Player p)
		{
			int rank = Participants(p).FindIndex(x => x.IsPlayer) + 1;
			int g = Data.Groups.Rows.FindIndex(x => Data.Groups.Int(x, "min") <= rank && rank <= Data.Groups.Int(x, "max"));
			return g < 0 ? Data.Groups.Rows.Count - 1 : g;
		}

		object TournamentComplete(Req r)
		{
			var t = r.P.Tournament;
			if (t == null || t.End > Now) return new Dictionary<string, object>();
			t.FinalGroup = PlayerGroup(r.P);
			return J.Obj("finalGroup", t.FinalGroup, "participants", Ranking(r.P));
		}

		object TournamentRedeem(Req r)
		{
			var p = r.P;
			var t = p.Tournament;
			if (t == null || t.End > Now) throw new Fail(2003);
			int g = t.FinalGroup >= 0 ? t.FinalGroup : PlayerGroup(p);
			var row = Data.Groups.Rows[g];
			var reward = (Dictionary<string, object>)((Dictionary<string, object>)GroupsJson(t)[g])["reward"];
			Earn(p, J.Int(reward, "coins"), J.Int(reward, "gems"));
			int condition = Data.Groups.Int(row, "condition", 2), tier = Data.Tiers.Rows.FindIndex(x => x[0] == t.Tier);
			if (g == 0)
			{
				p.Add(p.Trophies, t.Tier, 1);
				p.Add(p.Stats, "tournamentsWon", 1);
			}
			if (condition == 0 && tier + 1 < Data.Tiers.Rows.Count) p.Tier = Data.Tiers.Rows[tier + 1][0];
			if (condition == 1 && tier > 0) p.Tier = Data.Tiers.Rows[tier - 1][0];
			if (condition == 1)
				foreach (var b in p.Boxers) { b.Belts.Clear(); b.MaxItemsSlot = 1; }
			p.Tournament = null;
			p.Points = 0;
			return Bal(p, "condition", condition, "trophies", new Dictionary<string, int>(p.Trophies), "tier", p.Tier);
		}

		object Leaders(Req r)
		{
			string cat = r.Seg[1];
			int count = Math.Max(1, r.Int("count", 25));
			Func<Player, int> score = x => { int v; return x.Scores.TryGetValue(cat, out v) ? v : 0; };
			var ranked = _players.OrderByDescending(score).ThenBy(x => x.Id).ToList();
			int rank = 0;
			var leaders = ranked.Take(count).Select(x => (object)J.Obj("userId", x.Id.ToString(), "name", x.Name, "fbId", x.FbUser ?? "",
				"points", score(x), "rank", ++rank, "isPlayer", x == r.P)).ToList();
			return J.Obj("leaders", leaders, "rank", ranked.IndexOf(r.P) + 1, "points", score(r.P));
		}
	}
}
