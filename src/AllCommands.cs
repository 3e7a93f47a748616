/*
 * Builds the client's server requests for betting, arena challenges, marketplace sales, minigames,
 * shop purchases and training. Each command class passes an HTTP verb to its base class, sets a
 * path either through the base constructor or by assigning Path afterwards, and attaches named
 * arguments with SetArg. ChallengeCompletedStatus works the other way: it reads a JSON response
 * object into public fields. Missing numeric and boolean keys in that response fall back to 0 and
 * false.
 */
#region GetBettingActivity
public class GetBettingActivity : ChallengeCommand
{
	public GetBettingActivity() :
		base (HttpVerb.Get, "/betting/activity")
	{
	}
	
}
#endregion

#region CompleteBet
public class CompleteBet : ChallengeCommand
{
	public CompleteBet() :
		base( HttpVerb.Post )
	{
		Path = string.Format("/betting/current/completed");
	}
	
}
#endregion
#region UnlockBetting
public class UnlockBetting : ChallengeCommand
{
	public UnlockBetting() :
		base (HttpVerb.Post, "/betting/unlock")
	{
	}	
}
#endregion
#region NewDailyBetting
public class NewDailyBetting : ChallengeCommand
{
	public NewDailyBetting() :
		base (HttpVerb.Get, "/betting/new")
	{
	}	
}
#endregion
#region BettingSetResults
public class BettingSetResults : ChallengeCommand
{
	public BettingSetResults(string jsonData) :
		base( HttpVerb.Post, "/betting/current/results")
	{
		// The match results arrive already serialized and are sent as a single string under
		// match_results.
		SetArg("match_results", jsonData);
	}

}
#endregion

#region ChallengeStart
public class ChallengeStart : ChallengeCommand
{
	/// <summary>
	/// Keeps the Challenge this request was built from, so whoever handles the response can read it
	/// back.
	/// </summary>
	public Challenge descriptor;

	public ChallengeStart(Challenge challenge) :
		base( HttpVerb.Post, "/challenges/arena/start")
	{
		descriptor = challenge;

		SetArg("category_id", challenge.CategoryId);
		SetArg("challenge_id", challenge.ChallengeId);
		// challenge.CurrentCharacter must be set before construction, because its id is read here.
		SetArg("character_id", challenge.CurrentCharacter.id);
	}
}
#endregion

#region ChallengeCompleted
public class ChallengeCompleted : ChallengeCommand
{
	public ChallengeCompleted(string challenge_id, string character_id) :
		base( HttpVerb.Post )
	{
		Path = "/challenges/arena/completed";

		SetArg("challenge_id", challenge_id );
		SetArg("character_id", character_id );
	}
}
#endregion

#region ChallengeQuickUnlock
internal class ChallengeQuickUnlock : ChallengeCommand
{
	public Challenge descriptor;

	public ChallengeQuickUnlock(Challenge challenge) :
		base( HttpVerb.Post )
	{
		descriptor = challenge;

		Path = "/challenges/arena/quick_unlock";
		SetArg("challenge_id", descriptor.ChallengeId );
		SetArg("character_id", challenge.CurrentCharacter.id );
	}
}
#endregion

#region ChallengeSetResults
public class ChallengeSetResults : ChallengeCommand
{
    public ChallengeSetResults(string challenge_id, string character_id, int match_id,
            string results) :
		base(HttpVerb.Post)
	{
		Path = string.Format("/challenges/match/results");
		SetArg("challenge_id", challenge_id);
		SetArg("character_id", character_id);
		SetArg("match_id", match_id);
		SetArg("match_results", results);
	}
}
#endregion

#region ChallengeCompletedStatus
public class ChallengeCompletedStatus : JsonParsable
{
	public BC_Json.JsonObject scores;
	public string[] earnBelts;
	public int earnedXp;
	public BC_Json.JsonObject next_challenge;
	public bool new_challege_set;
	public VirtualCurrency.Credits rewards;
	public BC_Json.JsonObject injury;
	
	public void ParseFromJSON(object data)
	{
		// The data is cast with as, so input that is not a JsonObject leaves chal null, and the
		// indexer on the next line then throws.
		BC_Json.JsonObject chal = data as BC_Json.JsonObject;
		scores = chal["scores"] as BC_Json.JsonObject;
		earnBelts = chal.ParseStringArray("earn_belts");
		earnedXp = chal.ParseInt("earnedXp", 0);
		next_challenge = chal.GetObject("next_challenge");
		new_challege_set = chal.ParseBool ("new_challenge_set", false);
		rewards.ParseFromJSON(chal.GetObject("rewards"));
		injury = chal.GetObject("injury");
	}
}
#endregion

#region ChallengeBattleCompleted
public class ChallengeBattleCompleted : ChallengeCommand
{
	public ChallengeBattleCompleted(string challenge_id, string character_id) : 
		base(HttpVerb.Post, "/challenges/match/completed")
	{
		SetArg("challenge_id", challenge_id);
		SetArg("character_id", character_id);
	}
}
#endregion

#region CharacterSell

public class CharacterSellCommand : ChallengeCommand
{
	public CharacterSellCommand(CharacterOnSale onSale, CharacterSaleOptions options) 
		: 
		base(HttpVerb.Post, "/marketplace/sales/sell")
	{
		SetArg("character", onSale.character.id);
		// The promotion id and coin amount come from the chosen sale options, while the character
		// id comes from the sale entry.
		SetArg("promotion", options.promotion.id);
		SetArg("coins", options.coins);
	}
}

public class CharacterSellCompleteTransaction : ChallengeCommand
{
	public CharacterSellCompleteTransaction(CharacterOnSale onSale) 
		: 
		base(HttpVerb.Post, "/marketplace/sales/complete")
	{
		// Completing a sale, and restoring one in CharacterPutBack, identify it only by saleId.
		SetArg("sale_id", onSale.saleId);	
	}
}
#endregion

public class CharacterPutBack : ChallengeCommand
{
	
	public CharacterPutBack(CharacterOnSale onSale) 
		: 
		base(HttpVerb.Post, "/marketplace/sales/restore")
	{
		SetArg("sale_id", onSale.saleId);	
	}
}
	

#region MinigameStatus
public class GetMiniGameStatus : ChallengeCommand 
{
	public GetMiniGameStatus() : 
		base( HttpVerb.Get, "/minigames/status")
	{
		
	}
}
#endregion
#region MinigameCompleted
public class MiniGameCompleted : ChallengeCommand
{
	public MiniGameCompleted(TrainingActivity info, MiniResults miniResults, Character character) : 
		base(HttpVerb.Post)
	{
		// The minigame's id is part of the path, not an argument.
		Path = string.Format("/minigames/{0}/completed", info.id);

		System.Text.StringBuilder statsGainsStr = new System.Text.StringBuilder();

		// Flattens the gains into alternating key and value entries. For example, gains of
		// strength 3 and speed 1 become "strength,3,speed,1," before the trailing comma is
		// trimmed.
		foreach( var kvp in miniResults.statsGains)
		{
			statsGainsStr.Append(kvp.Key);
			statsGainsStr.Append(',');
			statsGainsStr.Append(kvp.Value);
			statsGainsStr.Append(',');
		}

		// Skipped when there are no gains, so an empty dictionary sends an empty string and Remove
		// is never called with index -1.
		if (statsGainsStr.Length > 0)
			statsGainsStr.Remove(statsGainsStr.Length - 1, 1);

		SetArg("character", character.id);
		SetArg("performance", miniResults.performance.ToString());
		SetArg("stats", statsGainsStr.ToString());
	}
}
#endregion

#region ShopItemBuy
public class ShopItemBuy : ChallengeCommand
{
	private ShopProductProxy product;

	public ShopItemBuy(ShopProductProxy prod) : 
		base(HttpVerb.Post)
	{
		product = prod;
		// The path is fixed once, at construction, from the product's details at that time.
		MakePath();
	}
	
	public ShopProductProxy Product	{ get { return product; } }

	private void MakePath()
	{
		// itemClass is tested before type, so an Energy or InstantTraining item uses its own path
		// whatever its type. If no branch matches, Path stays as the base constructor left it.
		if (product.Details.itemClass == ShopItemClass.Energy)
		{
			Path = "/shop/items/energy/" + product.ID;
		}
		else if (product.Details.itemClass == ShopItemClass.InstantTraining)
		{
			Path = "/shop/items/boosts/" + product.ID;
		}
		else if (product.Details.type == ShopItemType.Consumable )
		{
			// there are no more consumables right now so we use it for instant victory items
			Path = "/shop/items/fight/" + product.ID;
		}
		else if (product.Details.type == ShopItemType.Cosmetic)
		{
			Path = "/shop/items/visual/" + product.ID;
		}
	}
}
#endregion

#region TrainingStart
public class TrainingStart : ActivityCommand
{
	public TrainingStart(TrainingTask task) : base( task, HttpVerb.Post )
	{
		// The task goes to the ActivityCommand base, and the path embeds the sub-activity id and
		// the character id.
		Path = string.Format("/trainings/{0}/{1}/start", task.subActivity.id, task.character.id);
	}
}
#endregion
