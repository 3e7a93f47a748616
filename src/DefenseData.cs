/// <summary>
/// Holds the records of one defence and of a restore. DefenseData creates one SuperMove, one Dodge
/// and one KORecoveryEvent in its constructor and clears them with its own fields in Reset, so one
/// instance can be reused from action to action. CriticalHit follows the same reset pattern, and
/// RestoreEvent keeps the fighter and the hit points it got back.
/// </summary>
public class SuperMove
{
	public int baseRoll;
	public int rollBonus;
	public int roll;
	public int dice;
	public int bonus;
	public int energyCostMult;

	public void Reset()
	{
		baseRoll = 0;
		rollBonus = 0;
		roll = 0;
		dice = 0;
		bonus = 0;
		// Resets to 100 rather than 0, as in CriticalHit; DefenseData's own energyCostMult resets
		// to 0 instead.
		energyCostMult = 100;
	}
}

public class CriticalHit
{
	public int baseRoll;
	public int criticalBonus;
	public int efficency;
	public int superAttackMul;
	public int roll;
	public int dice;
	public int hpThreshold;
	public int energyCostMult;
	public int itemSlot;

	public void Reset()
	{
		baseRoll = 0;
		criticalBonus = 0;
		efficency = 0;
		superAttackMul = 0;
		roll = 0;
		dice = 0;
		hpThreshold = 0;
		energyCostMult = 100;
		// Resets to -1 rather than 0, so after Reset it holds no valid array index.
		itemSlot = -1;
	}
}

public class KORecoveryEvent
{
	public int baseRoll;
	public int itemBonus;
	public int staminaBonus;
	public int strengthMalus;
	public int koReduction;
	public int roll;
	public int dice;
	public int hpRestored;
	public int energyRestored;
	public int itemSlot;
	public float recoveryTime;

	public void Reset()
	{
		baseRoll = 0;
		itemBonus = 0;
		staminaBonus = 0;
		strengthMalus = 0;
		koReduction = 0;
		roll = 0;
		dice = 0;
		hpRestored = 0;
		energyRestored = 0;
		itemSlot = -1;
		recoveryTime = 0;
	}
}

/// <summary>
/// Reusable record of one defence, the sibling of AttackData; type stays null when no defence move
/// was picked.
/// </summary>
public class DefenseData : SimAction
{
	public class Dodge
	{
		public bool dodged;
		public int hpThreshold;
		public int baseRoll;
		public int dodgeBonus;
		public int efficency;
		public int roll;
		public int dice;
		public int energyCost;
	}

	public string type;
	public int baseGuarding;
	public int typeMul;
	public int baseCost;
	public int classMul;
	public int totalDefense;
	public int totalDefenseBonus;
	public int energyCostMult;
	public int efficency;
	public int totalCost;
	public int damage;
	public bool computed;

	public SuperMove superDefense;
	public Dodge dodge;
	public KORecoveryEvent koRecovery;

	public DefenseData()
	{
		superDefense = new SuperMove();
		dodge = new Dodge();
		koRecovery = new KORecoveryEvent();
		// Reset must run after the three sub-records exist, because it calls their Reset methods
		// and writes dodge.dodged; called earlier it would throw NullReferenceException.
		Reset();
	}

	public void Reset()
	{
		type = null;
		baseGuarding = 0;
		typeMul = 0;
		baseCost = 0;
		classMul = 0;
		totalDefense = 0;
		totalDefenseBonus = 0;
		energyCostMult = 0;
		efficency = 0;
		totalCost = 0;
		damage = 0;
		computed = false;
		// Only the dodged flag of Dodge is cleared; its other fields keep the values of the
		// previous defence.
		dodge.dodged = false;
		superDefense.Reset();
		koRecovery.Reset();
	}
}

/// <summary>
/// Hit points a fighter got back at the end of a round. The time argument is not stored.
/// </summary>
public class RestoreEvent : SimAction
{
	public Fighter fighter;
	public int hitPoints;

	/// <summary>
	/// The energy argument is not stored either.
	/// </summary>
	public RestoreEvent(float time, Fighter current, int energy, int hpRestored)
	{
		fighter = current;
		hitPoints = hpRestored;
	}
}
