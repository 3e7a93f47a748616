/// <summary>
/// Equipment slots, in the order of the per-slot arrays; FIRST is the shield slot.
/// </summary>
public enum EquipmentClass
{
	FIRST = 0,
	HELMET,
	WEAPON,
	ARMOUR,
	GAUNTLET,
	GREAVE,
	/// <summary>
	/// LAST is 6, one past GREAVE (5), so NUMCLASSES and MAX give the count of the six slots from
	/// FIRST to GREAVE.
	/// </summary>
	LAST,
	NUMCLASSES = LAST,
	MAX = LAST,
}

public enum ShopItemClass
{
	Unknown,
	InstantEnergy,
	/// <summary>
	/// Energy is another name for InstantEnergy and has the same value, 1.
	/// </summary>
	Energy = InstantEnergy,
	InstantTraining,
	CollectFightingBoost,
	CollectEnergyRestore,
	CollectStatsBoost,
	CollectKORestore,
	Medikit,
}

public enum ShopItemType
{
	Instant,
	Equipment,
	/// <summary>
	/// Cosmetic is another name for Equipment and has the same value, 1.
	/// </summary>
	Cosmetic = Equipment,
	Consumable,
}

public enum QTERank
{
	Null,
	Bad,
	Normal,
	Good,
	Perfect,
}

public enum MissionStatus
{
	RUNNING,
	COMPLETED,
	REDEEMED,
}

public enum GameFeature
{
	/// <summary>
	/// LockedFeatures reads each feature from the server's locks object under this member's name,
	/// so renaming a member changes the key it looks for.
	/// </summary>
	MARKET,
	BETTING,
}

public enum InAppPurchaseResult
{
	IAP_UNKNOWN_RESULT,
	IAP_SUCCESS,
	IAP_CANCELLED,
	IAP_ERROR,
	IAP_NORECEPIT,
	NOT_VALIDATED,
	NOT_CONSUMED,
	ALREADY_PROVISIONED,
	INVALID_PURCHASE,
}
