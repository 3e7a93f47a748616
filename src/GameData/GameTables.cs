using System;

/// <summary>
/// A reward of coins and gems, read from JSON or from the coins/gems columns of a table row.
/// </summary>
public class GenericReward : JsonParsable, CSVImport
{
	public int coins;
	public int gems;

	public void ParseFromJSON(object data)
	{
		BC_Json.JsonObject json = data as BC_Json.JsonObject;
		coins = json != null ? json.ParseInt(VirtualCurrency.COINS, 0) : 0;
		gems = json != null ? json.ParseInt(VirtualCurrency.GEMS, 0) : 0;
	}

	public void FromCSV(CSVImporter importer)
	{
		coins = importer.TryGetInt(VirtualCurrency.COINS);
		gems = importer.TryGetInt(VirtualCurrency.GEMS);
	}
}

/// <summary>
/// A tournament tier; index is its row position in DB_TournamentTiers.
/// </summary>
public class TournamentCategory : BaseItemWithIcon
{
	public string iconLocked;
	public int index;

	public override void FromCSV(CSVImporter importer)
	{
		base.FromCSV(importer);
		iconLocked = importer.TryGetString("iconLocked");
	}
}

/// <summary>
/// A career belt: earned after wins tournament match wins; inc_slot fight-item slots come with it.
/// </summary>
public class ChallengeBelt : BaseItemWithIcon
{
	public int wins;
	public int inc_slot;

	public override void FromCSV(CSVImporter importer)
	{
		base.FromCSV(importer);
		wins = importer.TryGetInt("wins");
		inc_slot = importer.TryGetInt("inc_slot");
	}
}

/// <summary>
/// A toast text set; context is what it is shown for ("trainings", "missions", "injuries").
/// </summary>
public class ToastMessage : CSVImport
{
	public string context;
	public string title;
	public string message;
	public float duration;

	public ToastMessage()
	{
	}

	public ToastMessage(string title, string text, string link, float duration)
	{
		this.title = title;
		message = text;
		context = link;
		this.duration = duration;
	}

	public void FromCSV(CSVImporter importer)
	{
		context = importer.GetString(0);
		title = importer.TryGetString("title");
		message = importer.TryGetString("message");
		duration = importer.TryGetFloat("duration");
	}
}

/// <summary>
/// A mission: complete numSteps of its kind to redeem reward. param1 and param2 narrow the kind
/// (belt type and weight, shop category, training stat key or boxer weight).
/// </summary>
public class MissionDesc : BaseItemWithIcon
{
	public enum Kind
	{
		BELT_WON,
		MATCH_CAREER,
		WIN_BETTING,
		SELL_BOXER,
		BUY_ITEM_CAT,
		DO_TRAINING,
		BUY_BOXER_CAT,
	}

	public Kind kind;
	public int numSteps;
	public string param1;
	public string param2;
	public GenericReward reward = new GenericReward();

	public override void FromCSV(CSVImporter importer)
	{
		base.FromCSV(importer);
		kind = (Kind)Enum.Parse(typeof(Kind), importer.GetString("kind"));
		numSteps = importer.TryGetInt("numSteps");
		param1 = importer.TryGetString("param1");
		param2 = importer.TryGetString("param2");
		reward.FromCSV(importer);
	}
}

public class Mission
{
	public MissionDesc desc;
	public int index;
	public MissionStatus status;

	public Mission(MissionDesc desc, int index)
	{
		this.desc = desc;
		this.index = index;
		status = MissionStatus.RUNNING;
	}
}

public class QTEData
{
}
