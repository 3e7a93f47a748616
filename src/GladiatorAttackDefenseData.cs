using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AttackDefenseInfo
{
	public DefenseID defense;
	public float attackStartFrame = 0.0f;	// the number of frame, in the attack cycle, that must be played, by the attacker to start a defense
	public float startDelay = 0.0f;
	public float cycleOffset = 0.0f;		// defender displacement in 'attacker attack cycles'
}

[Serializable]
public class AttackDodgeInfo
{
	public DodgeID dodge;
	public float attackStartFrame = 0.0f;	// the number of frame, in the attack cycle, that must be played, by the attacker to start a defense
	public float startDelay = 0.0f;
	public float cycleOffset = 0.0f;		// defender displacement in 'attacker attack cycles'
	public Vector3 moveOffset;				// fighter displacement while dodging
}

[CreateAssetMenu]
public class GladiatorAttackDefenseData : ScriptableObject
{
	public AttackInfo[] attacks;
	
	public GladiatorAttackDefenseData()
	{
		// Slot i holds AttackID i, so GetAttack can index by the enum value; this only holds while
		// AttackID values run 0..n-1 with no gaps.
		Array attarray = Enum.GetValues(typeof(AttackID));
		attacks = new AttackInfo[attarray.Length];
		for(int i = 0; i < attarray.Length; ++i)
		{
			attacks[i] = new AttackInfo();
			attacks[i].attack = (AttackID)i;
			attacks[i].defenses = new List<AttackDefenseInfo>();
			attacks[i].dodges = new List<AttackDodgeInfo>();
		}
	}
	
	public AttackInfo GetAttack(AttackID attack)
	{
		// No bounds check: an AttackID outside the array throws IndexOutOfRangeException.
		return attacks[(int)attack];	
	}
	
	/// <summary>
	/// Picks one configured defense uniformly at random, or returns null when the list is null or
	/// empty, so callers must handle null.
	/// </summary>
	public AttackDefenseInfo ChooseDefense(AttackID attack)
	{
		AttackInfo ainfo = GetAttack(attack);
		if(ainfo.defenses != null && ainfo.defenses.Count > 0)
		{
			return ainfo.defenses[UnityEngine.Random.Range(0, ainfo.defenses.Count)];
		}
		
		return null;
	}
	
	public AttackDodgeInfo ChooseDodge(AttackID attack)
	{
		AttackInfo ainfo = GetAttack(attack);
		if(ainfo.dodges != null && ainfo.dodges.Count > 0)
		{
			return ainfo.dodges[UnityEngine.Random.Range(0, ainfo.dodges.Count)];
		}
		
		return null;
	}
	
	public static int SelectHit(AttackID attackID)
	{
		return 1;
	}
	
	public static int SelectKoHit(AttackID attackID)
	{
		// Returns 1 or 2 with roughly even odds.
		return UnityEngine.Random.value > 0.5f ? 1 : 2;
	}
	
	public static int SelectStunnedHit(AttackID attackID)
	{
		// The integer Random.Range excludes its upper bound, so this returns 2, 3 or 4.
		return UnityEngine.Random.Range(2, 5);
	}
}
