// Stand-in for the game's server: the state it keeps for each player (profile, balance, boxers, sales, challenges, bets, ...).
using System;
using System.Collections.Generic;
using System.Linq;
using J = GameServer.Json;

namespace GameServer
{
	public class Boxer
	{
		public string Id, Name, Alias, Nation = "NAT_Italy", Weight, Model, Gender = "M", Template;
		public Player Owner;
		public int LevelXp, TrainingXp, Energy, MaxItemsSlot = 1;
		public int[] Stats = new int[GameData.StatNames.Length];
		public long RegenStart;
		public bool OnSale;
		public DateTime Created;
		public List<string> FightItems = new List<string>();
		public Dictionary<string, List<string>> Boosts = new Dictionary<string, List<string>>();
		public string Injury;
		public DateTime InjuryStart, InjuryEnd;
		public string[] Visual = new string[6];
		public Dictionary<string, int> Career = new Dictionary<string, int>();
		public List<string> Belts = new List<string>();

		public Boxer Copy(string id)
		{
			var b = (Boxer)MemberwiseClone();
			b.Id = id;
			b.Stats = (int[])Stats.Clone();
			b.FightItems = new List<string>();
			b.Boosts = new Dictionary<string, List<string>>();
			b.Visual = new string[6];
			b.Career = new Dictionary<string, int>();
			b.Belts = new List<string>();
			b.OnSale = false;
			b.Injury = null;
			return b;
		}

		// Energy regained since regenStart, on the same rule as the client's RestorableEnergy.
		public void Recharge(long now, int max, int rate)
		{
			if (Energy >= max) { RegenStart = 0; return; }
			if (RegenStart <= 0 || rate <= 0) return;
			long n = (now - RegenStart) / rate;
			if (n <= 0) return;
			RegenStart += n * rate;
			Energy = (int)Math.Min(max, Energy + n);
			if (Energy >= max) RegenStart = 0;
		}

		public Dictionary<string, object> ToJson(bool withLevels)
		{
			var names = GameData.StatNames.Cast<object>().ToList();
			var xps = Stats.Cast<object>().ToList();
			var visual = Visual.Where(v => !string.IsNullOrEmpty(v)).ToList();
			var d = J.Obj("id", Id, "created", J.Time(Created), "name", Name, "alias", Alias, "nation", Nation,
				"weight", Weight, "user", Owner != null ? Owner.Id.ToString() : "", "user_name", Owner != null ? Owner.Name : null,
				"max_items_slot", MaxItemsSlot, "on_sale", OnSale, "energy", Energy, "regenStart", RegenStart,
				"level.xp", LevelXp, "training.xp", TrainingXp, "model", Model, "gender", Gender, "stats.name", names, "stats.xp", xps,
				"career", J.Obj("stats", new Dictionary<string, int>(Career), "belts", Belts.ToList()),
				"fight_items", FightItems.ToList(),
				"training_boosts", Boosts.ToDictionary(kv => kv.Key, kv => (object)J.Obj("items", kv.Value.ToList())),
				"visual_items", visual);
			if (withLevels)
				d["visual_levels"] = visual.Select(v => (object)(Owner != null ? Owner.ItemLevel(v) : 0)).ToList();
			if (Injury != null)
				d["injury"] = J.Obj("severity", Injury, "start", J.Time(InjuryStart), "end", J.Time(InjuryEnd));
			return d;
		}
	}

	public class Sale
	{
		public string Id, Promotion;
		public Boxer Boxer;
		public Player Seller;
		public int Coins, Gems;
		public DateTime Start, End;
		public bool Sold, Collected;

		public Dictionary<string, object> ToJson()
		{
			return J.Obj("id", Id, "characterId", Boxer.Id, "coins", Coins, "gems", Gems, "promoCode", Promotion,
				"startDate", J.Time(Start), "endDate", J.Time(End), "sold", Sold);
		}

		public Dictionary<string, object> ToMarketJson()
		{
			var d = ToJson();
			d["sellerID"] = Seller != null ? Seller.Id.ToString() : "0";
			d["hired"] = Sold;
			d["character"] = Boxer.ToJson(true);
			return d;
		}
	}

	public class Challenge
	{
		public string Id, Category, Belt, Weight, Tier;
		public int Matches, Energy, Stars, Limit, Xp, PrizeCoins, PrizeGems, Bits = 0x801;
		public int[] Cost = new int[2], Quick = new int[2], Change = new int[2];
		public long Seed, MatchSeed;
		public int Current, Next, Victories, Score;
		public bool[] Rematch;
		public bool Won, Lost;
		public List<object> Results = new List<object>();
		public DateTime UnlockDate, UnlockStart;
		public List<Boxer> Fights = new List<Boxer>();

		public Dictionary<string, object> Status()
		{
			return J.Obj("challengeSeed", Seed, "matchSeed", MatchSeed, "current_match", Current, "next_match", Next,
				"numVictories", Victories, "rematch", (Rematch ?? new bool[Fights.Count]).Cast<object>().ToList());
		}

		public Dictionary<string, object> ToJson()
		{
			var data = J.Obj("challenge_id", Id, "id", Category.StartsWith("TUTORIAL") ? "CH_TUTORIAL" : "CH_" + Matches, "category", Category,
				"num_matches", Matches, "limit_level", Limit, "stars", Stars, "quickSkipAds", 1, "weight", Weight, "tier", Tier,
				"energy", Energy, "prizes", new List<object> { J.Obj("coins", PrizeCoins, "gems", PrizeGems) },
				"cost", Price(Cost), "quick", Price(Quick), "quickChangeMatch", Price(Change));
			return J.Obj("data", data, "bits", Bits, "status", Status(), "results", Results,
				"unlock_date", J.Time(UnlockDate), "unlock_start", J.Time(UnlockStart),
				"fights", Fights.Select(f => (object)J.Write(f.ToJson(true))).ToList());
		}

		static Dictionary<string, object> Price(int[] p)
		{
			return J.Obj("coins", p[0], "gems", p[1]);
		}
	}

	public class BoxerChallenges
	{
		public string Container;
		public Challenge Current;
		public List<Challenge> Offered = new List<Challenge>();
	}

	public class BetMatch
	{
		public string Id;
		public Boxer F1, F2;
		public double Q1, Q2;
		public long Seed;
		public string Fighter, Winner;
		public int Bet, Gain;
		public bool Seen, Done;

		public Dictionary<string, object> ToJson()
		{
			return J.Obj("matchId", Id, "quoteFighter1", Q1, "quoteFighter2", Q2, "fighter1", F1.ToJson(true), "fighter2", F2.ToJson(true));
		}

		public Dictionary<string, object> Activity()
		{
			return J.Obj("matchId", Id, "fighter", Fighter, "winner", Winner, "matchSeen", Seen, "matchSkip", false,
				"matchSeed", Seed, "bet", Bet, "gain", Gain, "matchData", J.Obj("fighter1", F1.ToJson(true), "fighter2", F2.ToJson(true)));
		}

		public Dictionary<string, object> Result()
		{
			return J.Obj("matchId", Id, "gain", Gain, "winner", Winner);
		}
	}

	public class BetDay
	{
		public List<BetMatch> Matches = new List<BetMatch>();
		public BetMatch Current;
		public DateTime Completed, Unlock;
		public int Serial;

		public Dictionary<string, object> ToJson()
		{
			return J.Obj("matches", Matches.Select(m => (object)m.ToJson()).ToList(), "completed", J.Time(Completed),
				"unlockDate", J.Time(Unlock), "results", Matches.Where(m => m.Done).Select(m => (object)m.Result()).ToList());
		}
	}

	public class Training
	{
		public string Id, Character;
		public DateTime Start, End;
		public bool Completed;

		public Dictionary<string, object> ToJson()
		{
			return J.Obj("id", Id, "character", Character, "start", J.Time(Start), "end", J.Time(End), "completed", Completed);
		}
	}

	public class Participant
	{
		public string UserId, Name, FbId = "";
		public int Points;
		public bool IsPlayer;
	}

	public class Tournament
	{
		public string Tier;
		public DateTime Start, End;
		public int FinalGroup = -1, Condition = -1;
		public List<Participant> Bots = new List<Participant>();
		public bool Redeemed;
	}

	public class Player
	{
		public ulong Id;
		public string Nonce, Name, Token, FbUser, InvitedBy, Uuid;
		public DateTime Created, Updated;
		public int AccessCount, Coins, Gems, ConsCoins, ConsGems, EarnCoins, EarnGems, GymSlots, Points, Serial;
		public double GymPower = 1;
		public string Tier;
		public Dictionary<string, int> Stats = new Dictionary<string, int>();
		public Dictionary<string, int> Scores = new Dictionary<string, int>();
		public Dictionary<string, int> Trophies = new Dictionary<string, int>();
		public Dictionary<string, int> Missions = new Dictionary<string, int>();
		public Dictionary<string, int> Inventory = new Dictionary<string, int>();
		public List<string> Offers = new List<string>();
		public List<string> Orders = new List<string>();
		public List<string> Viewed = new List<string>();
		public List<Boxer> Boxers = new List<Boxer>();
		public List<Sale> Sales = new List<Sale>();
		public Dictionary<string, BoxerChallenges> Challenges = new Dictionary<string, BoxerChallenges>();
		public BetDay Betting;
		public List<Training> Trainings = new List<Training>();
		public Dictionary<string, Dictionary<string, int[]>> Minis = new Dictionary<string, Dictionary<string, int[]>>();
		public Dictionary<string, DateTime> MiniUnlock = new Dictionary<string, DateTime>();
		public Tournament Tournament;
		public DateTime LastDaily;
		public int DailyChain = -1, FriendLevel;
		public bool InstallPending, TutorialDone;

		public int ItemLevel(string id)
		{
			int l;
			return Inventory.TryGetValue(id, out l) ? l : 0;
		}

		public Boxer Boxer(string id)
		{
			return Boxers.FirstOrDefault(b => b.Id == id);
		}

		public int Stat(string key)
		{
			int v;
			return Stats.TryGetValue(key, out v) ? v : 0;
		}

		public void Add(Dictionary<string, int> d, string key, int n)
		{
			int v;
			d.TryGetValue(key, out v);
			d[key] = v + n;
		}

		public Dictionary<string, object> Balance()
		{
			var b = J.Obj("coins", Coins, "gems", Gems, "conv_coins", 0, "conv_gems", 0,
				"cons_coins", ConsCoins, "cons_gems", ConsGems, "earn_coins", EarnCoins, "earn_gems", EarnGems);
			ConsCoins = ConsGems = EarnCoins = EarnGems = 0;
			return b;
		}

		public Dictionary<string, object> Profile()
		{
			return J.Obj("username", Name, "user_id", Id, "nonce", Nonce, "fb_user", FbUser, "invited_by", InvitedBy,
				"access_count", AccessCount, "created", J.Time(Created), "updated", J.Time(Updated), "segments", new List<object>());
		}
	}
}
