/*
 * SimAction is an empty base type for simulation records. AttackData holds one attack's computed
 * figures together with its critical-hit and super-move parts. UseItemEvent records which fighter
 * used which item and how much energy it restores.
 */
using UnityEngine;

public class SimAction 
{
	
}

public class AttackData : SimAction
{
	public string punchClass;
	public AttackID attackId;
	public int roll;
	public int basePower;
	public int baseCost;
	public int typeMul;
	public int totalAttack;
	public int totalAttackBonus;
	public int efficency;
	public int energyCostMult;
	public int classMul;
	public int totalCost;
	
	public bool missed;
	
	public bool hitComputed;
	
	public CriticalHit critical;
	
	public SuperMove superAttack;
	
	/// <summary>
	/// Both parts must be created before Reset, because Reset calls Reset on each of them.
	/// </summary>
	public AttackData(){
		critical	= new CriticalHit();
		superAttack = new SuperMove();
		Reset();
	}
	public void Reset(){
		// A reset record carries the attack id SWORD_SWING_HIGH_LEFT, so the id alone cannot mark
		// a record as empty.
		attackId = AttackID.SWORD_SWING_HIGH_LEFT;
		punchClass = null;
		roll = 0;
		basePower = 0;
		baseCost = 0;
		totalAttack = 0;
		typeMul = 0;
		totalAttackBonus = 0;
		energyCostMult = 0;
		efficency = 0;
		classMul = 0;
		totalCost = 0;
		missed = false;
		hitComputed = false;
		critical.Reset();
		superAttack.Reset();
	}
}

public class UseItemEvent:SimAction{
	
	public Fighter fighter;
	public string itemId;
	public int energyRestored;
	public bool koRestoreType;
	
	public UseItemEvent(float time, Fighter current, string item, int energyRecovered, bool koRestore){
		
		fighter			= current;
		itemId			= item;
		energyRestored	= energyRecovered;
		koRestoreType	= koRestore;
	}
}
