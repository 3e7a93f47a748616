/*
 * Holds per-round fight counters and outcome flags. Reset zeroes all of them, so one instance can
 * be reused between rounds.
 */
using UnityEngine;

public class RoundResults
{
	
	public float landedHitPoints;
	public int  landedHitCount;
	public int  damageReduced;
	public int  damageInflicted;
	public int  moves;
	public float movesTime;
	
	public int  nKOInficted;
	public int  nKORecovery;
	
	public bool won;
	public bool ko;
	
	public RoundResults()
	{
		// Sharing Reset keeps a new instance and a reused one at the same zeroed state.
		Reset();
	}
	
	
	public void Reset()
	{
		this.landedHitPoints = 0;
		this.landedHitCount = 0;
		this.damageReduced = 0;
		this.damageInflicted = 0;
		this.moves = 0;
		this.movesTime = 0;
		this.nKOInficted = 0;
		this.nKORecovery = 0;
		this.won = false;
		this.ko = false;
	}
}
