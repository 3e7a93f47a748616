/*
 * Turns the server's challenge JSON into status, description and per-boxer challenge lists.
 * ChallengeDescription reads base energy, prizes and prices and passes each through
 * ChallengeModifiers.Apply, which scales by the weight row, then by the tier row, then caps
 * energy. While the modifier table is empty, values pass through unchanged. BoxerChallenges fills
 * an id lookup and an ordered list, then resolves the running challenge against that lookup.
 */
using System.Collections.Generic;
using BC_Json;

public class ChallengePrize
{
	public int coins;
	public int gems;
}

/// <summary>
/// Per-challenge progress sent by the server: seeds, match indexes, rematch flags, wins.
/// </summary>
public class ChallengeStatus
{
	public long challengeSeed;
	public long matchSeed;
	public int current_match;
	public int next_match;
	public bool[] rematch;
	public int numVictories;

	public void ParseFromJSON(JsonObject json)
	{
		// Resetting first means a null json or a missing field leaves zeros and a null rematch,
		// not values from an earlier parse.
		Reset();
		if (json == null)
			return;
		challengeSeed = json.ParseLong("challengeSeed", 0L);
		matchSeed = json.ParseLong("matchSeed", 0L);
		current_match = json.ParseInt("current_match", 0);
		next_match = json.ParseInt("next_match", 0);
		numVictories = json.ParseInt("numVictories", 0);
		JsonList flags = json.GetList("rematch");
		if (flags != null)
		{
			rematch = new bool[flags.Count];
			for (int i = 0; i < flags.Count; i++)
				rematch[i] = utils.ParseInt(flags[i]) != 0;
		}
	}

	public void Reset()
	{
		challengeSeed = 0;
		matchSeed = 0;
		current_match = 0;
		next_match = 0;
		numVictories = 0;
		rematch = null;
	}
}

/// <summary>
/// The challenge's "data" object. The base energy, prizes and prices it holds become the real*
/// values through GameDatabase.Modifiers for the challenge's weight and tournament tier.
/// </summary>
public class ChallengeDescription
{
	public string id;
	public string category;
	public int num_matches;
	public int limit_level;
	public int stars;
	public int quickSkipAds;
	public List<ChallengePrize> realPrizes = new List<ChallengePrize>();
	public int realEnergy;
	public VirtualCurrency.Credits realQuick;
	public VirtualCurrency.Credits realQuickChangeMatch;
	public VirtualCurrency.Credits realCost;

	public void ParseFromJSON(JsonObject data)
	{
		// Falls back to challenge_id when id is absent.
		id = data.ParseString("id", null) ?? data.ParseString("challenge_id", null);
		category = data.ParseString("category", null);
		// A missing count defaults to one match.
		num_matches = data.ParseInt("num_matches", 1);
		limit_level = data.ParseInt("limit_level", 0);
		stars = data.ParseInt("stars", 0);
		quickSkipAds = data.ParseInt("quickSkipAds", 0);

		string weight = data.ParseString("weight", null);
		string tier = data.ParseString("tier", null);
		// With no tier in the data, the tournament manager's current tier is used if a manager
		// exists; otherwise only the weight row applies.
		if (tier == null && Singleton<TournamentManager>.Instance != null)
			tier = Singleton<TournamentManager>.Instance.currentTier;
		ChallengeModifiers mods = Singleton<GameDatabase>.Instance.Modifiers;

		realPrizes.Clear();
		JsonList prizes = data.GetList("prizes");
		if (prizes != null)
		{
			foreach (object item in prizes)
			{
				JsonObject p = item as JsonObject;
				ChallengePrize prize = new ChallengePrize();
				// Coins and gems of a prize both use the PRIZE column; for example 200 coins with
				// a weight percent of 150 and a tier percent of 50 gives 200*150/100 = 300, then
				// 300*50/100 = 150.
				prize.coins = mods.Apply(ChallengeModifiers.PRIZE, p.ParseInt(VirtualCurrency.COINS, 0), weight, tier);
				prize.gems = mods.Apply(ChallengeModifiers.PRIZE, p.ParseInt(VirtualCurrency.GEMS, 0), weight, tier);
				realPrizes.Add(prize);
			}
		}
		// A missing or empty prize list still yields one zero prize, so realPrizes[0] can always
		// be read.
		if (realPrizes.Count == 0)
			realPrizes.Add(new ChallengePrize());

		realEnergy = mods.Apply(ChallengeModifiers.ENERGY, data.ParseInt("energy", 0), weight, tier);
		realCost = ReadPrice(data, "cost", ChallengeModifiers.COST, weight, tier);
		realQuick = ReadPrice(data, "quick", ChallengeModifiers.QUICK, weight, tier);
		realQuickChangeMatch = ReadPrice(data, "quickChangeMatch", ChallengeModifiers.QUICK_CHANGE, weight, tier);
	}

	static VirtualCurrency.Credits ReadPrice(JsonObject data, string key, string field, string weight, string tier)
	{
		// A missing price object returns VirtualCurrency.Zero unchanged.
		VirtualCurrency.Credits price = VirtualCurrency.Zero;
		JsonObject json = data.GetObject(key);
		if (json != null)
		{
			ChallengeModifiers mods = Singleton<GameDatabase>.Instance.Modifiers;
			price.coins = mods.Apply(field, json.ParseInt(VirtualCurrency.COINS, 0), weight, tier);
			price.gems = mods.Apply(field, json.ParseInt(VirtualCurrency.GEMS, 0), weight, tier);
		}
		return price;
	}
}

/// <summary>
/// Percentages applied to challenge values, one row per weight class or tournament tier id, one
/// column per value; the energy after them is capped.
/// </summary>
public class ChallengeModifiers
{
	public const string COST = "cost";
	public const string PRIZE = "prize";
	public const string ENERGY = "energy";
	public const string QUICK = "quick";
	public const string QUICK_CHANGE = "quickChange";

	Dictionary<string, Dictionary<string, int>> mods = new Dictionary<string, Dictionary<string, int>>();
	int energyCap = int.MaxValue;

	public void Clear()
	{
		mods.Clear();
		energyCap = int.MaxValue;
	}

	/// <summary>
	/// Reads every remaining row of the importer; a later row for the same id replaces it.
	/// </summary>
	public void FromCSV(CSVImporter importer)
	{
		List<string> headers = importer.Reader.Headers;
		while (importer.MoveNext())
		{
			Dictionary<string, int> row = new Dictionary<string, int>();
			// Column 0 is the row id; each other column is keyed by its header, and a cell read
			// with the default 100 leaves the value unchanged in Scale.
			for (int i = 1; i < headers.Count; i++)
				row[headers[i]] = importer.GetInt(i, 100);
			mods[importer.GetString(0)] = row;
		}
	}

	/// <summary>
	/// A cap of 0 or less means no cap.
	/// </summary>
	public void SetEnergyCap(int cap)
	{
		energyCap = cap > 0 ? cap : int.MaxValue;
	}

	public int Apply(string field, int value, string weight, string tier)
	{
		// Weight scaling comes before tier scaling, each one truncating, and energy is capped only
		// after both.
		value = Scale(field, value, weight);
		value = Scale(field, value, tier);
		if (field == ENERGY && value > energyCap)
			value = energyCap;
		return value;
	}

	int Scale(string field, int value, string id)
	{
		Dictionary<string, int> row;
		int percent;
		if (id != null && mods.TryGetValue(id, out row) && row.TryGetValue(field, out percent))
			return value * percent / 100;
		// No id, no row for the id or no column for the field leaves the value as it is.
		return value;
	}
}

/// <summary>
/// One boxer's challenges: the list offered and the running one.
/// </summary>
public class BoxerChallenges
{
	Character boxer;
	public Challenge current;
	public Dictionary<string, Challenge> challengeLockup = new Dictionary<string, Challenge>();
	public List<Challenge> orderdedChallenge = new List<Challenge>();

	public BoxerChallenges(Character boxer)
	{
		this.boxer = boxer;
	}

	public void Reset()
	{
		current = null;
		challengeLockup.Clear();
		orderdedChallenge.Clear();
	}

	/// <summary>
	/// Takes {current: Challenge JSON or null, challenges: [Challenge JSON]}.
	/// </summary>
	public void ParseFromJSON(JsonObject json)
	{
		Reset();
		JsonList list = json.GetList("challenges");
		if (list != null)
		{
			foreach (object item in list)
				AddChallenge(Parse(item));
		}
		JsonObject running = json.GetObject("current");
		if (running != null)
		{
			Challenge challenge;
			// The running challenge is found in the list by the challenge_id of its data object,
			// so current is the same instance as the list entry; when it is not listed, a separate
			// Challenge is parsed from it.
			challengeLockup.TryGetValue(running.GetObject("data").ParseString("challenge_id"), out challenge);
			current = challenge ?? Parse(running);
		}
	}

	Challenge Parse(object json)
	{
		Challenge challenge = new Challenge(boxer);
		challenge.ParseFromJSON(json);
		return challenge;
	}

	public void AddChallenge(Challenge challenge)
	{
		// A repeated id replaces the lookup entry, while the ordered list keeps both challenges.
		challengeLockup[challenge.ChallengeId] = challenge;
		orderdedChallenge.Add(challenge);
	}
}

public class MatchCompletedResult : JsonParsable
{
	public int next_match;
	public bool challenge_lost;
	public bool challenge_won;

	public void ParseFromJSON(object data)
	{
		JsonObject json = data as JsonObject;
		// Data that is not a JSON object leaves every field at its default.
		if (json == null)
			return;
		next_match = json.ParseInt("next_match", 0);
		challenge_lost = json.ParseBool("challenge_lost", false);
		challenge_won = json.ParseBool("challenge_won", false);
	}
}
