/*
 * Names the attacks. AttackInfo pairs one attack with lists of defense and dodge entries, and is
 * marked Serializable so Unity can store it.
 */
using System;
using System.Collections.Generic;

public enum AttackID
{
	SWORD_SWING_HIGH_LEFT,
	SWORD_SWING_HIGH_RIGHT,
	SWORD_SWING_LOW_LEFT,
	SWORD_SWING_LOW_RIGHT,
	SWORD_SMASH,
	SWORD_THRUST_LOW,
	SWORD_THRUST_MID,
	SWORD_THRUST_HIGH,
	SHIELD_BLOW,
	MISS_SWING_LEFT,
	MISS_THRUST_RIGHT_UPPER
}

public enum DefenseID
{
}

public enum DodgeID
{
}

[Serializable]
public class AttackInfo
{
	public AttackID attack;
	public List<AttackDefenseInfo> defenses;
	public List<AttackDodgeInfo> dodges;
}
