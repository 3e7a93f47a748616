/*
 * Simulates a two-fighter boxing match in integer percentages. Init takes the battle's random
 * generator, the shared combat tables and score system and the fighter pair, and Restart resets
 * all round state. In each exchange, StartNewAttack fills the attacker's AttackData and
 * StartNewDefense fills the defender's DefenseData. DamageAndKo then turns them into damage, KO
 * state, round statistics and energy costs. A match runs InitNewRound, AdvanceTime until
 * CheckRoundCompleted, EndRound, and finally ComputeMatchResults. Index 0 is treated as the player
 * and index 1 as the adversary, each finding the other by index ^ 1, and the koHit, ko and
 * fighterKO flags carry KO checks into scoring and statistics.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Boxing.Common;

namespace BoxingRules
{
	#region Battle Logic

	/// <summary>
	/// Battle system class.
	/// </summary>
	public class BattleLogic
	{
		#region private fields

		/// <summary>
		/// Boxer category.
		/// </summary>
		string category;

		/// <summary>
		/// Random number generator.
		/// </summary>
		IRandomGenerator rng;
		
		/// <summary>
		/// Match results
		/// </summary>
		ChallengeMatchResults matchResults;

		/// <summary>
		/// Round results
		/// </summary>
		RoundResults[] roundResults;

		/// <summary>
		/// The fighters.
		/// </summary>
		Fighter[] fighters;

		/// <summary>
		/// Difference between fighter levels
		/// </summary>
		int deltaLvl;

		/// <summary>
		/// The current event damage.
		/// </summary>
		int currentEventDamage;

		#endregion

		#region public fields

		/// <summary>
		/// Game constants.
		/// </summary>
		public SimulationParams consts;

		/// <summary>
		/// Combat tables.
		/// </summary>
		public CombatTables combatTables;

		/// <summary>
		/// Score system.
		/// </summary>
		public ScoreSystem scoreSystem;

		/// <summary>
		/// The restore item logic.
		/// </summary>
		public RestoreItemLogic fightItems;

		/// <summary>
		/// The fighter actions.
		/// </summary>
		public List<SimAction> figtherActions;

		/// <summary>
		/// Flag to check if current round is started
		/// </summary>
		public bool roundStarted;

		/// <summary>
		/// If true, current round has been skipped
		/// </summary>
		public bool skipped;

		/// <summary>
		/// If true, current round is interactive
		/// </summary>
		public bool interactiveSim;

		/// <summary>
		/// If true the match is in simulation.
		/// </summary>
		public bool simulated;

		/// <summary>
		/// Flag to indicate betting opponent match
		/// </summary>
		public bool bettingMode;

		/// <summary>
		/// Flag to indicate tutorial match
		/// </summary>
		public bool tutorialMode;

		/// <summary>
		/// Flag to check if current round is completed
		/// </summary>
		public bool canAdvanceTime;

		/// <summary>
		/// Flag to check in a round ends with a KO
		/// </summary>
		public bool ko;

		/// <summary>
		/// Flag to check if a fighter has been hit by a KO attack
		/// </summary>
		public bool koHit;

		/// <summary>
		/// fighter resulting from last KO hit result
		/// </summary>
		public Fighter fighterKO;
		
		/// <summary>
		/// Handed to each fighter's InitCombatAttributes whenever Restart runs.
		/// </summary>
		public StrategyAI strategyAI;
		

		/// <summary>
		/// Current Round Number
		/// </summary>
		public int roundNo;

		/// <summary>
		/// Round elapsed time
		/// </summary>
		public float roundTime;

		/// <summary>
		/// When true, StartNewAttack marks every attack by a non-human fighter as missed without
		/// rolling.
		/// </summary>
		public bool forceMissAttackAI;

		#endregion

		#region constructors

		/// <summary>
		/// Inizializes a new instance of the <see cref="BattleLogic"/> class.
		/// </summary>
		public BattleLogic()
		{
			fightItems = new RestoreItemLogic();
			strategyAI = new StrategyAI();
			// Holds the events logged during play, such as the RestoreEvent added by
			// HpRecoveryEndRound; the list starts with room for five.
			figtherActions = new List<SimAction>(5);
			// Starts true so AdvanceTime moves the clock until a caller clears the flag.
			canAdvanceTime = true;
		}

		#endregion
		
		#region methods

		/// <summary>
		/// Init the boxing match.
		/// </summary>
		/// <param name="battle">Battle setup.</param>
		/// <param name="simParams">Game constants.</param>
		public void Init(ChallengeBattle battle, SimulationParams simParams)
		{
			//Game Setup
			rng = battle.generator;
			// Every later lookup of a derived or strategy stat reads these tables, so Init must
			// run before any other method.
			consts = simParams;
			combatTables = Singleton<GameDatabase>.Instance.CombatTables;
			scoreSystem = Singleton<GameDatabase>.Instance.ScoreSystem;

			//Match Setup
			category = battle.fighter1.Weight;
			matchResults = battle.results;
			roundResults = new RoundResults[] { new RoundResults(), new RoundResults() };

			// Array order fixes the indices: fighter1 is 0 (the player side in EndRound) and
			// fighter2 is 1.
			fighters = new Fighter[2];

			fighters[0] = battle.fighter1;
			fighters[1] = battle.fighter2;


			// Restart needs the fighters, round results, combat tables and constants assigned
			// above, because it resets the results and initialises both fighters' combat
			// attributes.
			Restart();

			#region deltaLevel / damageInfo
			// Positive when fighter 0 is the higher level; for example, levels 12 and 9 give 3.
			deltaLvl = fighters[0].level - fighters[1].level;
		
			// ComputeDamageInfos reads deltaLvl, so the difference has to be set first.
			ComputeDamageInfos(fighters[0]);
			ComputeDamageInfos(fighters[1]);
			
			#endregion
		}

		/// <summary>
		/// Only 0 and 1 are valid indices; any other value throws IndexOutOfRangeException.
		/// </summary>
		public Fighter GetFighter(int index)
		{
			return fighters[index];
		}

		#region combatTables accessors

		public float simTime
		{
			get { return this.roundTime; }
		}

		public int round
		{
			get { return this.roundNo; }
		}

		public Dictionary<Strategy, AbstractStrategy> strategies
		{
			get { return combatTables.strategies; }
		}
		
		public bool CanUseFreeKoRestore
		{
			// Stays true until the restore item logic records that the free KO restore was used.
			get { return !fightItems.usedFreeKoRestore; }
		}

		public string GetDerivateStatPrimary(string stat)
		{
			return combatTables.GetDerivateStat(stat).primary;
		}

		/// <summary>
		/// Each overload evaluates the same named derived stat, either on a whole fighter, on a
		/// restorable attribute's current value, or on a raw integer.
		/// </summary>
		public int GetDerivateStatValue(string stat, Fighter fighter)
		{
			DerivateStat derivate = combatTables.GetDerivateStat(stat);
			return derivate.value(fighter);
		}

		public int GetDerivateStatValue(string stat, RestorableAttribute value)
		{
			DerivateStat derivate = combatTables.GetDerivateStat(stat);
			return derivate.value(value.current);
		}

		public int GetDerivateStatValue(string stat, int value)
		{
			DerivateStat derivate = combatTables.GetDerivateStat(stat);
			return derivate.value(value);
		}

		/// <summary>
		/// The stat comes from whichever strategy the fighter currently has in attack (or in
		/// defense for the method below), so the result changes when the AI switches strategy.
		/// </summary>
		public int GetAttackStrategyStatValue(string stat, Fighter fighter)
		{
			DerivateStat derivate = combatTables.strategies[fighter.attack].GetStat(stat);
			return derivate.value(fighter);
		}

		public int GetDefenseStrategyStatValue(string stat, Fighter fighter)
		{
			DerivateStat derivate = combatTables.strategies[fighter.defense].GetStat(stat);
			return derivate.value(fighter);
		}

		#endregion

		#region utility functions (multiplication / random)

		/// <summary>
		/// Treats each multiplier as a percent and returns baseValue times their product divided by
		/// 100 per factor, using long arithmetic for the intermediate product. Factors equal to 100
		/// are skipped so they do not enlarge the divisor, and the loop stops once the product is
		/// zero. For example, (50, 150, 80) gives 600000 / 10000 = 60. With no factors, baseValue
		/// is returned unchanged.
		/// </summary>
		public static int MultiplyValues(int baseValue, params int[] multPerc)
		{
			long rb = baseValue;
			long d = 1;
			for(int i = 0; i < multPerc.Length && rb != 0; i++)
			{
				if(multPerc[i] != 100)
				{
					rb *= multPerc[i];
					d *= 100;
				}

			}

			if(rb != 0)
			{
				long remainder;
				long div = Math.DivRem(rb, d, out remainder);
				// Rounds up only when the remainder is strictly above half. For example, (3, 50)
				// gives 150 / 100 = 1 remainder 50, which stays 1. Negative products give negative
				// remainders and are left truncated.
				if(remainder > d/2)
					div++;
				return (int) div;
			}
			
			return 0;
		}
		
		public int D100()
		{
			return rng.Range(1, 100);
		}

		public IRandomGenerator Rng
		{
			get { return rng; }
		}

		/// <summary>
		/// Succeeds when the die is not above success; the die is returned through dice so callers
		/// can store it with their roll data.
		/// </summary>
		public bool D100Check(int success, out int dice)
		{
			dice = D100();
			return dice <= success;
		}

		#endregion

		#region Round flow control

		/// <summary>
		/// Restart the match
		/// </summary>
		public void Restart()
		{
			//reset round status
			roundNo = 0;
			// Setting roundNo to 0 makes the first InitNewRound produce round 1.
			roundStarted = false;
			skipped = false;
			ko = false;
			koHit = false;
			roundNo = 0;
			roundTime = 0;
			fighterKO = null;

			roundResults[0].Reset();
			roundResults[1].Reset();

			// Fight items are collected and used for both fighters before their combat attributes
			// are initialised.
			fightItems.CollectAndUseFightItems(fighters[0]);
			fightItems.CollectAndUseFightItems(fighters[1]);

			fighters[0].InitCombatAttributes(combatTables, consts, strategyAI);
			fighters[1].InitCombatAttributes(combatTables, consts, strategyAI);
		}

		/// <summary>
		/// Starts a round: roundNo counts from 1, and the per-round results are cleared. The ko and
		/// koHit flags are left as they are; only Restart clears them.
		/// </summary>
		public void InitNewRound()
		{
			//reset round status
			roundNo++;
			roundTime = 0;
			fighterKO = null;

			roundResults[0].Reset();
			roundResults[1].Reset();

			roundStarted = true;

			// Outside the tutorial, attack counters reset each round only when the constant asks
			// for it. In the tutorial, numAttacks keeps growing across rounds, which feeds the
			// TUTORIAL_ATT_BEFORE_CRIT checks.
			if(!tutorialMode && consts.RESET_INSTANT_ROUND_START)
			{
				fighters[0].numAttacks = 0;
				fighters[1].numAttacks = 0;
				fighters[0].numInstantAttacks = 0;
				fighters[1].numInstantAttacks = 0;
			}
		}

		public void EndRound()
		{
			//compute round points
			ComputeScores(roundResults);

			// ComputeScores has just set the won flags, so the winner read below depends on
			// running it first.
			ChallengeRoundResults roundResult = new ChallengeRoundResults();
			roundResult.playerKO = roundResults[0].ko;
			roundResult.adversaryKO = roundResults[1].ko;
			roundResult.winner = roundResults[0].won ? 0 : 1;
			matchResults.roundResults.Add(roundResult);

			// The adversary's KO is checked first, so if both KO flags are set in the same round,
			// the player is recorded as the winner.
			if (roundResult.adversaryKO)
			{
				matchResults.ko = true;
				matchResults.winner = 0;	//player won the match
			}
			else if (roundResult.playerKO)
			{
				matchResults.ko = true;
				matchResults.winner = 1;	//player lost the match
			}
			
			// Only fighter 0's KOs inflicted, damage dealt and damage reduced accumulate into the
			// match totals.
			matchResults.numKO += roundResults[0].nKOInficted;
			matchResults.attackBonus += roundResults[0].damageInflicted;
			matchResults.defenseBonus += roundResults[0].damageReduced;			

			roundStarted = false;
		}

		/// <summary>
		/// A fighter using Attack1 never misses through this path. Any other attack uses the Miss
		/// stat derived from that strategy's energy pool.
		/// </summary>
		public int GetMissProb(Fighter attackFighter)
		{
			if(attackFighter.attack == Strategy.Attack1)
				return 0;

			return GetDerivateStatValue("Miss", attackFighter.GetEnergy(attackFighter.attack));
		}

		public bool IsStrategyAvailable(Fighter f, Strategy s)
		{
			// A strategy is available once the fighter's energy pool for it reaches the strategy's
			// Activation stat.
			int nrg_needed = combatTables.strategies[s].GetStatValue("Activation", f);

			return (f.GetEnergy(s) >= nrg_needed);
		}

		public float MoveBoxers(Fighter fighter, Fighter opponent)
		{
			// A generator value normalised with a normal distribution becomes the interpolation
			// factor for the timings below.
			float rndValue = (float) URandom.NormalDistribution.Normalize(this.rng.Random(), 3f);
			if(!tutorialMode || bettingMode)
			{
				float t = fighter.aiParams.GetMoveTime(rndValue, opponent.att2Energy.current);
				// In betting mode, times above 1 are shortened; for example, 2.0 becomes 1.3.
				if(bettingMode && t > 1)
					t *= 0.65f;

				return t;
			}
			else
				return Mathf.Lerp (5, 8, rndValue);
		}

		/// <summary>
		/// Counts the player's round wins, decides the winner on rounds only when EndRound recorded
		/// no KO, forces a player win in the tutorial, and then computes the match score. For
		/// example, with NUM_ROUNDS_TO_WIN at 2, winning rounds 1 and 3 gives winner 0.
		/// </summary>
		public void ComputeMatchResults()
		{
			matchResults.numRoundsWon = 0;

			for (int i = 0; i < matchResults.roundResults.Count; i++)
			{
				if (matchResults.roundResults[i].winner == 0)
					matchResults.numRoundsWon++;
			}

			if (!matchResults.ko)
			{
				// if no one got KO in any round
				if (matchResults.numRoundsWon >= consts.NUM_ROUNDS_TO_WIN)
					matchResults.winner = 0;
				else
					matchResults.winner = 1;
			}

			if (tutorialMode)
				matchResults.winner = 0;

			ComputeMatchScore(matchResults, consts);
		}

		#endregion

		#region Time & Energy management

		public bool CheckRoundCompleted()
		{
			// AdvanceTime clamps roundTime to ROUND_TIME, so this becomes true exactly at the
			// limit.
			return roundTime >= consts.ROUND_TIME ? true : false;
		}

		/// <summary>
		/// Advances the time.
		/// </summary>
		/// <param name="dt">DT.</param>
		public void AdvanceTime (float dt)
		{
			if(canAdvanceTime)
				roundTime = Mathf.Min(roundTime + dt, consts.ROUND_TIME);
		}
		
		/// <summary>
		/// Restores the HpRecovery amount at the end of a round and logs it when an action list
		/// exists. Automatic KO restore items apply to AI fighters, and to everyone when the sim is
		/// not interactive; a human fighter in an interactive sim does not get them here.
		/// </summary>
		public void HpRecoveryEndRound(Fighter fighter)
		{
			int hpRestored = GetDerivateStatValue("HpRecovery", fighter);
			fighter.hp.Restore(hpRestored);
			if(this.figtherActions != null)
				this.figtherActions.Add(new RestoreEvent(roundTime, fighter, 0, hpRestored));			

			if(!interactiveSim || !fighter.IsHuman)
			{
				fightItems.UseKORestoreItemsAuto(roundTime, fighter, figtherActions);
			}
		}

		public int GetAttackEff(Fighter fighter)
		{
			// Attack1 uses SuperAttackEff on att1Energy; every other attack value, None included,
			// uses AttackEff on att2Energy. GetDefenseEff below splits the same way.
			if(fighter.attack == Strategy.Attack1)
				return GetDerivateStatValue("SuperAttackEff", fighter.att1Energy);
			else
				return GetDerivateStatValue("AttackEff", fighter.att2Energy);
		}

		public int GetDefenseEff(Fighter fighter)
		{
			if (fighter.defense == Strategy.Defense1)
					return GetDerivateStatValue("SuperDefenseEff", fighter.def1Energy);
			else
					return GetDerivateStatValue("DefenseEff", fighter.def2Energy);
		}

		/// <summary>
		/// Regeneration amounts come from the current attack strategy, and all four energy pools
		/// are restored, not just the one in use. RestoreEnergyInDefense does the same with the
		/// defense strategy.
		/// </summary>
		public void RestoreEnergyInAttack(Fighter fighter)
		{
			int restorationDef1 = GetAttackStrategyStatValue("Defense1Regen", fighter);
			int restorationDef2 = GetAttackStrategyStatValue("Defense2Regen", fighter);
			int restorationAtt1= GetAttackStrategyStatValue("Attack1Regen", fighter);
			int restorationAtt2 = GetAttackStrategyStatValue("Attack2Regen", fighter);
			
			fighter.att1Energy.Restore(restorationAtt1);
			fighter.def1Energy.Restore(restorationDef1);
			
			fighter.att2Energy.Restore(restorationAtt2);
			fighter.def2Energy.Restore(restorationDef2);
		}

		public void RestoreEnergyInDefense(Fighter fighter)
		{
			int restorationDef1 = GetDefenseStrategyStatValue("Defense1Regen", fighter);
			int restorationDef2 = GetDefenseStrategyStatValue("Defense2Regen", fighter);
			int restorationAtt1 = GetDefenseStrategyStatValue("Attack1Regen", fighter);
			int restorationAtt2 = GetDefenseStrategyStatValue("Attack2Regen", fighter);
			
			fighter.att1Energy.Restore(restorationAtt1);
			fighter.def1Energy.Restore(restorationDef1);
			
			fighter.att2Energy.Restore(restorationAtt2);
			fighter.def2Energy.Restore(restorationDef2);
		}

		#endregion

		#region KO / Health recovery

		/// <summary>
		/// Applies the hpRestored value that HpRecoveryAfterAttack or HpRecoveryAfterDefense stored
		/// during DamageAndKo, then clears it so it applies once.
		/// </summary>
		public void RestoreKo(Fighter fighter)
		{
			fighter.hp.Restore(fighter.hpRestored);
			fighter.hpRestored = 0;
		}

		public void HpRecoveryAfterKO(Fighter fighter)
		{
			// This is the amount the last successful KORecovery stored in this fighter's defense
			// data.
			int hpRestored = fighter.defenseData.koRecovery.hpRestored;
			if(hpRestored > 0)
				fighter.hp.Restore (hpRestored);
		}

		/// <summary>
		/// Enabled when the current attack strategy has a nonzero HpRegen stat. The HpRecovery
		/// amount is scaled by attack efficiency; for example, 20 at 80% gives 16. Each call
		/// overwrites hpRestored, so only the latest action's value waits for RestoreKo.
		/// </summary>
		void HpRecoveryAfterAttack(Fighter fighter)
		{
			AbstractStrategy strat = combatTables.strategies[fighter.attack];
			if( strat.GetStatValue("HpRegen", fighter) != 0)
			{
				fighter.hpRestored = GetDerivateStatValue("HpRecovery", fighter);
				int efficency = GetAttackEff(fighter);
				fighter.hpRestored = MultiplyValues(fighter.hpRestored, efficency);
			}
			else
				fighter.hpRestored = 0;
		}

		void HpRecoveryAfterDefense(Fighter fighter)
		{
			AbstractStrategy strat = combatTables.strategies[fighter.defense];
			if( strat.GetStatValue("HpRegen", fighter) != 0)
			{
				fighter.hpRestored = GetDerivateStatValue("HpRecovery", fighter);
				int efficency = GetDefenseEff(fighter);
				fighter.hpRestored = MultiplyValues(fighter.hpRestored, efficency);
			}
			else
				fighter.hpRestored = 0;
		}

		#endregion

		#region Attack functions

		/// <summary>
		/// Precomputes the fighter's damage and guard ranges. Efficiency tables are evaluated at
		/// energy 0 and 100, and the level bonus uses maxLevel + deltaLvl for fighter 0 and
		/// maxLevel - deltaLvl for fighter 1, matching ComputeTotalAttack.
		/// </summary>
		void ComputeDamageInfos(Fighter f)
		{
			int maxBase = GetDerivateStatValue("DamageBaseMax", f);
			int	minBase = GetDerivateStatValue("DamageBaseMin", f);
			int guardBase = GetDerivateStatValue("GuardingBase", f);
			int bonusLvl = GetDerivateStatValue("BonusDiffLevel", f.index == 0 ? f.maxLevel + deltaLvl : f.maxLevel - deltaLvl);

			int attSuperBonus = GetDerivateStatValue("SuperAttBonus", f);
			int defSuperBonus = GetDerivateStatValue("SuperDefBonus", f);

			int attaEffMax = GetDerivateStatValue ("AttackEff", 100);
			int attEffMin = GetDerivateStatValue ("AttackEff", 0);
			int attsEffMax = GetDerivateStatValue ("SuperAttackEff", 100);
			int attsEffMin = GetDerivateStatValue ("SuperAttackEff", 0);

			int defEffMax = GetDerivateStatValue ("DefenseEff", 100);
			int defEffMin = GetDerivateStatValue ("DefenseEff", 0);
			int defsEffMax = GetDerivateStatValue ("SuperDefenseEff", 100);
			int defsEffMin = GetDerivateStatValue ("SuperDefenseEff", 0);
			
			BoxerMove highestAttack = combatTables.BestAttack();
			BoxerMove lowestAttack = combatTables.WorstAttack();

			BoxerMove highestDefense = combatTables.BestAttack();
			BoxerMove lowestDefense = combatTables.WorstAttack();

			// For example, a maxBase of 40, power 150 and efficiency 100 with a level bonus of 10
			// give 40 × 150 × 110 / 10000 = 66.
			f.damageInfo.maxAttack = MultiplyValues(maxBase, highestAttack.Power, attaEffMax + bonusLvl);
			f.damageInfo.minAttack = MultiplyValues(minBase, lowestAttack.Power, attEffMin + bonusLvl);

			f.damageInfo.maxDefense = MultiplyValues(guardBase, highestDefense.Power, defEffMax + bonusLvl);
			f.damageInfo.minDefense = MultiplyValues(guardBase, lowestDefense.Power, defEffMin + bonusLvl);

			f.damageInfo.maxSuperAttack = MultiplyValues(maxBase, highestAttack.Power, 100 + attSuperBonus, attsEffMax + bonusLvl);
			f.damageInfo.minSuperAttack = MultiplyValues(minBase, lowestAttack.Power, 100 + attSuperBonus, attsEffMin + bonusLvl);

			f.damageInfo.maxSuperDefense = MultiplyValues(guardBase, highestDefense.Power, 100 + defSuperBonus, defsEffMax + bonusLvl);
			f.damageInfo.minSuperDefense = MultiplyValues(guardBase, lowestDefense.Power, 100 + defSuperBonus, defsEffMin + bonusLvl);
		}

		/// <summary>
		/// Raises the fighter's missDefProb by AI_MissDefenseMul, capped at AI_MissMaxCap;
		/// DecMissDefProb lowers it and floors it at AI_MissMinCap.
		/// </summary>
		void IncMissDefProb(Fighter fighter)
		{
			fighter.missDefProb += fighter.aiParams.AI_MissDefenseMul;
			if(fighter.missDefProb > fighter.aiParams.AI_MissMaxCap)
				fighter.missDefProb = fighter.aiParams.AI_MissMaxCap;
		}

		void DecMissDefProb(Fighter fighter)
		{
			fighter.missDefProb -= fighter.aiParams.AI_MissDefenseMul;
			if(fighter.missDefProb < fighter.aiParams.AI_MissMinCap)
				fighter.missDefProb = fighter.aiParams.AI_MissMinCap;
		}

		/// <summary>
		/// Resolves one exchange from the AttackData and DefenseData prepared by StartNewAttack and
		/// StartNewDefense: it applies damage, checks injuries and KO, records statistics, then
		/// applies HP recovery and energy costs to both fighters.
		/// </summary>
		public int DamageAndKo(Fighter defenseFighter, AttackData attackData, DefenseData defenseData)
		{
			defenseFighter.numInstantAttacks = 0;

			int totalDamage = 0;
			Fighter attackFighter = fighters[defenseFighter.index ^ 1];

			if (!defenseData.dodge.dodged && !attackData.missed)
			{
				// This writes the doubled bonus into attackData, so the statistics below also see
				// the doubled value.
				if(tutorialMode && bettingMode && defenseFighter.index  == 1)
					attackData.totalAttackBonus *= 2;

				// Defense is a percent taken off the attack; for example, 60 against 25 gives 60 ×
				// 75 / 100 = 45. A defense of 100 or more would give zero or less, which the
				// MIN_DAMAGE floor raises.
				totalDamage = MultiplyValues(attackData.totalAttackBonus, 100 - defenseData.totalDefenseBonus);
 				if (totalDamage < consts.MIN_DAMAGE)
				    totalDamage = consts.MIN_DAMAGE;
				    
				// Landing on an unguarded or zero-defense fighter makes the attacker's defense
				// misses likelier and the defender's less likely.
				if (defenseData.totalDefenseBonus == 0 || defenseFighter.defense == Strategy.None)
				{
					IncMissDefProb(attackFighter);
					DecMissDefProb(defenseFighter);
				}
			}
			else
				totalDamage = 0;

			defenseFighter.ApplyDamage(totalDamage);

			if (totalDamage > 0)
				CheckInjuries(defenseFighter, totalDamage);

			// Stats run for misses as well as hits, as long as the defender did not dodge; a miss
			// deals zero damage here and knocks nobody down, so the KO check runs only for a hit.
			if (!defenseData.dodge.dodged)
			{
				if (!attackData.missed)
					KOCheck(defenseFighter, defenseData, attackData, totalDamage);

				//RecordStats
				UpdateStats(attackData.totalAttackBonus, totalDamage, defenseFighter.index);
			}

			defenseData.damage = totalDamage;
			defenseData.computed = true;

			// Recovery reads efficiency from the current energy before the costs consume it.
			// Attack costs also read critical.energyCostMult, which CheckCriticalHit sets during
			// KOCheck above.
			HpRecoveryAfterAttack(attackFighter);

			ApplyAttackCosts(attackData, attackFighter);

			HpRecoveryAfterDefense(defenseFighter);

			ApplyDefenseCosts(defenseData, defenseFighter);

			return totalDamage;
		}		
		#endregion

		#region scores

		/// <summary>
		/// Adds the category's score for the damage class, plus KoScore when the last check set
		/// koHit and BonusKO when it set ko, so it reads the flags left by DamageAndKo.
		/// </summary>
		public void UpdateScore(Fighter fighter, int damageClass)
		{
			ScoreParams scores = scoreSystem.scoreMultipliers[category];

			fighter.score += scores.damageScores[damageClass];
			// If attack was KO take the KO bonus
			if (koHit)
			{
				fighter.score += scores.KoScore;
			}
			// If thie round ends with a KO- give the bonus for KO
			if (ko)
			{
				fighter.score += scores.BonusKO;
			}
		}

		public void ComputeScores(RoundResults[] roundResults)
		{
			ScoreParams scores = scoreSystem.scoreMultipliers[category];

			// Give round won bonus based on the total score of each boxer
			if (fighters[0].score > fighters[1].score)
			{
				roundResults[0].won = true;
				fighters[0].numRoundWon++;
			}
			else
			{
				roundResults[1].won = true;
				fighters[1].numRoundWon++;
			}

			// A KO awards the winner RoundScore for each round left after this one. Example:
			// NUM_ROUNDS 5 and round 2 give 3 rounds of points.
			if (roundResults[1].ko)
				fighters[0].score += ((consts.NUM_ROUNDS -  round) * scores.RoundScore);
			if (roundResults[0].ko)
				fighters[1].score += ((consts.NUM_ROUNDS -  round) * scores.RoundScore);

		}

		/// <summary>
		/// The consts parameter hides the field of the same name. The player's base score is kept
		/// only on a win and is scaled by gymPower.current when a PlayerData instance exists; for
		/// example, 1200 at 1.5 gives 1800. On a loss, every bonus and score field is zeroed.
		/// </summary>
		public void ComputeMatchScore(ChallengeMatchResults results, SimulationParams consts)
		{
			ScoreParams scores = scoreSystem.scoreMultipliers[category];

			if(results.winner == 0)
			{
				results.playerScoreBase = fighters[0].score;
				if(Singleton<PlayerData>.Instance != null)
					results.playerScore = Mathf.RoundToInt(results.playerScoreBase * Singleton<PlayerData>.Instance.gymPower.current);
			}
			else
			{
				results.koBonus = 0;
				results.roundWinScore = 0;
				results.attackBonus = 0;
				results.defenseBonus = 0;
				results.playerScoreBase = 0;
				results.playerScore = 0;
			}
		}

		#endregion

		#region compute attacks

		public void StartNewAttack(Fighter fighter)
		{
			AttackData attackData = fighter.attackData;
			fighter.numAttacks++;
			// An attacking fighter has no guard, which DamageAndKo treats as unguarded if this
			// fighter is hit.
			fighter.defense = Strategy.None;

			// The miss flag must be set before ComputeAttackMove, which picks a miss animation
			// from it. With a miss chance of 15, rolls up to 15 miss.
			if(!fighter.IsHuman && forceMissAttackAI)
				attackData.missed = true;
			else
			{
				int missProb = GetMissProb(fighter);
				if(missProb > 0)
					attackData.missed = D100() <= missProb;
				else
					attackData.missed = false;
			}
			
			ComputeAttackMove(fighter, attackData);
			// The super attack check has to come before ComputeTotalAttack, which reads its bonus.
			CheckForSuperAttack(attackData, fighter);		
			ComputeTotalAttack(attackData, fighter);
		}

		public float SequenceAttackTime(Fighter fighter)
		{
			// The same normalised random factor as in MoveBoxers, here placed between the AI's
			// minimum and maximum sequence attack times.
			float rndValue = (float) URandom.NormalDistribution.Normalize(this.rng.Random(), 3f);
			return Mathf.Lerp(fighter.aiParams.AI_SEQ_MIN_ATTACK_TIME, fighter.aiParams.AI_SEQ_MAX_ATTACK_TIME, rndValue);
		}

		public void SelectRandomAIAttack(Fighter fighter, Fighter opponent)
		{
			// In the tutorial, fighter 1 always uses Attack2. Otherwise Attack1 is chosen with the
			// AI's super attack chance, but only when its energy is available.
			if(tutorialMode && fighter.index == 1)
				fighter.attack = Strategy.Attack2;
			else if( IsStrategyAvailable(fighter, Strategy.Attack1) )
			{
				int mulSuperRoll = fighter.aiParams.GetSuperAttackProb(fighter);
				
				if( D100() <= mulSuperRoll )
					fighter.attack = Strategy.Attack1;
				else
					fighter.attack = Strategy.Attack2;
			}
			else					
				fighter.attack = Strategy.Attack2;
		}

		AttackID ChooseMissPunch()
		{
			// Picks an AttackID between the two named miss values; the cast range depends on the
			// miss ids being consecutive in the enum.
			return (AttackID) rng.Range((int) AttackID.MISS_SWING_LEFT, (int) AttackID.MISS_THRUST_RIGHT_UPPER + 1);
		}

		/// <summary>
		/// Maps a move name to its AttackID; any unlisted name falls back to SHIELD_BLOW.
		/// </summary>
		AttackID ChoosePunchType(string type)
		{
			switch(type)
			{
			case "HIGH_LEFT":
				return AttackID.SWORD_SWING_HIGH_LEFT;
			case "HIGH_RIGHT":
				return AttackID.SWORD_SWING_HIGH_RIGHT;
			case "LOW_LEFT":
				return AttackID.SWORD_SWING_LOW_LEFT;
			case "LOW_RIGHT":
				return AttackID.SWORD_SWING_LOW_RIGHT;
			case "SMASH":
				return AttackID.SWORD_SMASH;
			case "THRUST_LOW":
				return AttackID.SWORD_THRUST_LOW;
			case "THRUST_MID":
				return AttackID.SWORD_THRUST_MID;
			case "THRUST_HIGH":
				return AttackID.SWORD_THRUST_HIGH;
			case "SHIELD_BLOW":
				return AttackID.SHIELD_BLOW;
			default:
				return AttackID.SHIELD_BLOW;
			}
		}

		void ComputeAttackMove(Fighter fighter, AttackData punchData)
		{
			// The move type comes from the combat table using a uniform generator value.
			BoxerMove type = combatTables.ChooseAttackType(rng.Random());
			DerivateStat baseMax = combatTables.GetDerivateStat("DamageBaseMax");
			DerivateStat baseMin = combatTables.GetDerivateStat("DamageBaseMin");

			punchData.roll = D100();
			// Base power is placed between the min and max base damage by the d100 roll and
			// rounded up; for example, min 10, max 30 and roll 33 give 16.6, which becomes 17.
			punchData.basePower = Mathf.CeilToInt( Mathf.Lerp((float)baseMin.value(fighter), (float)baseMax.value(fighter), punchData.roll * 0.01f));
				
			punchData.punchClass = type.Name;
			if (punchData.missed)
				punchData.attackId = ChooseMissPunch();
			else
				punchData.attackId = ChoosePunchType(type.Name);

			punchData.typeMul = type.Power;
			punchData.baseCost = type.EnergyCost;
			punchData.totalAttack = 0;
			punchData.totalAttackBonus = 0;
			// A class multiplier of 100 is neutral in MultiplyValues.
			punchData.classMul = 100;
			punchData.energyCostMult = GetAttackStrategyStatValue("EnergyCostMult", fighter);
		}

		void ApplyAttackCosts(AttackData attack, Fighter fighter)
		{
			// Each multiplier is a percent, so 100 leaves the cost unchanged; for example, a base
			// of 10 with 150, 100 and 80 gives 12.
			attack.totalCost = MultiplyValues(attack.baseCost, attack.superAttack.energyCostMult, attack.critical.energyCostMult, attack.energyCostMult);
			fighter.ConsumeAttack(attack.totalCost);
		}

		/// <summary>
		/// The super attack chance is the derived base plus the strategy bonus. Failure sets the
		/// bonus to 0 and the cost multiplier to 100, both neutral later.
		/// </summary>
		void CheckForSuperAttack(AttackData attack, Fighter attackFighter)
		{
			attack.superAttack.baseRoll = GetDerivateStatValue("SuperAttack", attackFighter);
			attack.superAttack.rollBonus = GetAttackStrategyStatValue("SuperAttack", attackFighter);
			attack.superAttack.roll = attack.superAttack.baseRoll + attack.superAttack.rollBonus;

			if(D100Check(attack.superAttack.roll, out attack.superAttack.dice))
			{
				attack.superAttack.bonus = GetDerivateStatValue("SuperAttBonus", attackFighter);
				attack.superAttack.energyCostMult = GetDerivateStatValue("SuperAttackCost", attackFighter);
			}
			else
			{
				attack.superAttack.bonus = 0;
				attack.superAttack.energyCostMult = 100;
			}
		}
		
		/// <summary>
		/// Efficiency plus the level bonus scales the attack. For example, basePower 20 and typeMul
		/// 150 give 30, and a super bonus of 50 with efficiency 110 gives 495000 / 10000 = 49
		/// remainder 5000, which stays 49.
		/// </summary>
		void ComputeTotalAttack(AttackData attack, Fighter fighter)
		{
			attack.efficency = GetAttackEff(fighter);
			if(fighter.index == 0)
				attack.efficency += GetDerivateStatValue("BonusDiffLevel", fighter.maxLevel + deltaLvl);
			else
				attack.efficency += GetDerivateStatValue("BonusDiffLevel", fighter.maxLevel - deltaLvl);

			attack.totalAttack = MultiplyValues(attack.basePower, attack.typeMul, attack.classMul);

			if(attack.superAttack.bonus > 0)
				attack.totalAttackBonus = MultiplyValues(attack.totalAttack, 100 + attack.superAttack.bonus, attack.efficency);
			else
				attack.totalAttackBonus = MultiplyValues(attack.totalAttack, attack.efficency);
		}

		/// <summary>
		/// HP at or below zero is a KO outright. Outside the tutorial, a critical hit is a KO
		/// unless KORecovery succeeds; in the tutorial, only fighter 1 can be knocked out by a
		/// critical hit, with no recovery roll.
		/// </summary>
		void KOCheck(Fighter defenseFighter, DefenseData defenseData, AttackData attackData, int damage)
		{
			if (defenseFighter.hp.current <= 0)			
				KO(defenseFighter);
			else if(!tutorialMode)
			{
				if( CheckCriticalHit(attackData, defenseFighter) && !KORecovery(defenseFighter, defenseData, damage))
					KO(defenseFighter);
			}
			else if(defenseFighter.index == 1 && CheckCriticalHit(attackData, defenseFighter))
				KO(defenseFighter);
		}

		void ComputeKORoll(AttackData attackData, Fighter attackFighter, Fighter defenseFighter)
		{
			// In the tutorial, the player is guaranteed a critical hit after a super attack or
			// after enough attacks.
			if(tutorialMode && attackFighter.index == 0 && (attackData.superAttack.bonus > 0 || attackFighter.numAttacks >= consts.TUTORIAL_ATT_BEFORE_CRIT))
				attackData.critical.roll = 100;
			else
			{
				attackData.critical.baseRoll = GetDerivateStatValue("CriticalHit", attackFighter);
				attackData.critical.criticalBonus = GetAttackStrategyStatValue("CriticalHit", attackFighter);
				attackData.critical.efficency = GetAttackEff(attackFighter);

				if( attackData.superAttack.bonus > 0 )
				{
					attackData.critical.superAttackMul = 100 + attackData.superAttack.roll;
					// For example, a base of 10, a bonus of 5, a super roll of 30 and efficiency
					// 100 give 15 × 130 × 100 / 10000 = 19 remainder 5000, which stays 19.
					attackData.critical.roll = MultiplyValues(attackData.critical.baseRoll + attackData.critical.criticalBonus, attackData.critical.superAttackMul, attackData.critical.efficency);
				}
				else
				{
					attackData.critical.superAttackMul = 100;
					attackData.critical.roll = MultiplyValues(attackData.critical.baseRoll + attackData.critical.criticalBonus, attackData.critical.efficency);
				}
				
				// The fighting technique's CriticalHit value is added after scaling, so efficiency
				// does not affect it.
				attackData.critical.roll += attackFighter.GetFightingTecnique("CriticalHit");
			}
		}

		bool CheckCriticalHit(AttackData attackData, Fighter defenseFighter)
		{
			Fighter attackFighter = fighters[defenseFighter.index ^ 1];
			attackData.critical.hpThreshold = GetDerivateStatValue("KoHpThreshold", defenseFighter);

			// In the tutorial, fighter 1's threshold is at least 80 percent and the player's is 0.
			if(tutorialMode)
			{
				if(defenseFighter.index == 1)
					attackData.critical.hpThreshold = Mathf.Max(attackData.critical.hpThreshold, 80);
				else
					attackData.critical.hpThreshold = 0;
			}

			// A roll is made only below the HP threshold, or in the tutorial once enough attacks
			// are counted. The method returns the shared koHit flag, which it changes only when a
			// roll is made.
			if (defenseFighter.hp.percentace < attackData.critical.hpThreshold || (tutorialMode && attackFighter.numAttacks >= consts.TUTORIAL_ATT_BEFORE_CRIT))
			{
				ComputeKORoll(attackData, attackFighter, defenseFighter);

				if (D100Check(attackData.critical.roll, out attackData.critical.dice))
				{
					koHit = true;
					attackData.critical.energyCostMult = GetDerivateStatValue("CriticalHitCost", attackFighter);

					// A CriticalHit technique is consumed only on a successful critical hit, and
					// its slot is recorded in the attack data.
					if(attackFighter.GetFightingTecnique("CriticalHit") != 0)
						attackData.critical.itemSlot = attackFighter.ConsumeFightingTechnique("CriticalHit");
				}
				else
				{
					attackData.critical.energyCostMult = 100;
					koHit = false;
				}
			}
			
			return koHit;
		}

		#endregion

		#region compute defense

		/// <summary>
		/// Clears the fighter's attack, picks a defense move, and tries a super defense only when
		/// no dodge happened. ComputeTotalDefense runs in both cases.
		/// </summary>
		public void StartNewDefense(Fighter fighter)
		{
			DefenseData defenseData = fighter.defenseData;
			fighter.attack = Strategy.None;

			ComputeDefenseMove(fighter, defenseData);

			if (!CheckDodge(defenseData, fighter))
			{
				CheckForSuperDefense(defenseData, fighter);
			}

			ComputeTotalDefense(defenseData, fighter);
		}

		public void SelectRandomAIDefense(Fighter fighter, Fighter opponent)
		{
			// Defense1 is chosen with the AI's super defense chance, but only when its energy is
			// available; otherwise Defense2.
			if( IsStrategyAvailable(fighter, Strategy.Defense1) )
			{
				int mulSuperRoll = fighter.aiParams.GetSuperDefenseProb(fighter);

				if( D100() <= mulSuperRoll )
					fighter.defense = Strategy.Defense1;
				else
					fighter.defense = Strategy.Defense2;
			}
			else					
				fighter.defense = Strategy.Defense2;
		}

		void ComputeDefenseMove(Fighter fighter, DefenseData punchData)
		{
			BoxerMove type = combatTables.ChooseDefenseType(rng.Random());

			// Totals are zeroed here, so ComputeTotalDefense's early return leaves the defense at
			// zero.
			punchData.baseGuarding = GetDerivateStatValue("GuardingBase", fighter);
			punchData.type = type.Name;
			punchData.typeMul = type.Power;
			punchData.baseCost = type.EnergyCost;
			punchData.classMul = 100;
			punchData.totalDefense = 0;
			punchData.totalDefenseBonus = 0;
			punchData.energyCostMult = GetDefenseStrategyStatValue("EnergyCostMult", fighter);
		}

		/// <summary>
		/// There is no dodge in the tutorial. Otherwise a dodge can only happen at or above the
		/// DodgeHpThreshold percent. The chance is (base + strategy bonus) scaled by efficiency;
		/// for example, 20 + 10 at 80% gives 24. The dodge cost is set only on a successful dodge.
		/// </summary>
		bool CheckDodge(DefenseData defense, Fighter defenseFighter)
		{
			if(tutorialMode)
			{
				defense.dodge.dodged = false;
			}
			else
			{
				defense.dodge.hpThreshold = GetDerivateStatValue("DodgeHpThreshold", defenseFighter);
				if(defenseFighter.hp.percentace >= defense.dodge.hpThreshold)
				{
					defense.dodge.baseRoll = GetDerivateStatValue("Dodge", defenseFighter);
					defense.dodge.dodgeBonus = GetDefenseStrategyStatValue("Dodge", defenseFighter);
					defense.dodge.efficency = GetDefenseEff(defenseFighter);

					defense.dodge.roll = MultiplyValues(defense.dodge.baseRoll + defense.dodge.dodgeBonus, defense.dodge.efficency);
					defense.dodge.dodged = D100Check(defense.dodge.roll, out defense.dodge.dice);
				}
				else
					defense.dodge.dodged = false;		
			}
			if(defense.dodge.dodged)
				defense.dodge.energyCost = GetDerivateStatValue("DodgeCost", defenseFighter);

			return defense.dodge.dodged;
		}

		void CheckForSuperDefense(DefenseData defense, Fighter defenseFighter)
		{
			defense.superDefense.baseRoll = GetDerivateStatValue("SuperDefense", defenseFighter);
			defense.superDefense.rollBonus = GetDefenseStrategyStatValue("SuperDefense", defenseFighter);
			defense.superDefense.roll = defense.superDefense.baseRoll + defense.superDefense.rollBonus;
			
			if(D100Check(defense.superDefense.roll, out defense.superDefense.dice))
			{
				defense.superDefense.bonus = GetDerivateStatValue("SuperDefBonus", defenseFighter);
				defense.superDefense.energyCostMult = GetDerivateStatValue("SuperDefenseCost", defenseFighter);
			}
			else
			{
				defense.superDefense.bonus = 0;
				defense.superDefense.energyCostMult = 100;
			}
		}

		/// <summary>
		/// The result is a percent that DamageAndKo subtracts from 100, built the same way as
		/// ComputeTotalAttack.
		/// </summary>
		void ComputeTotalDefense(DefenseData defense, Fighter fighter)
		{
			if (defense.type == null)
				return;

			defense.efficency = GetDefenseEff(fighter);
			if(fighter.index == 0)
				defense.efficency += GetDerivateStatValue("BonusDiffLevel", fighter.maxLevel + deltaLvl);
			else
				defense.efficency += GetDerivateStatValue("BonusDiffLevel", fighter.maxLevel - deltaLvl);

			defense.totalDefense = MultiplyValues(defense.baseGuarding, defense.typeMul, defense.classMul);

			if(defense.superDefense.bonus > 0)
				defense.totalDefenseBonus = MultiplyValues(defense.totalDefense,  100 + defense.superDefense.bonus, defense.efficency);
			else
				defense.totalDefenseBonus = MultiplyValues(defense.totalDefense,  defense.efficency);
		}

		void ApplyDefenseCosts(DefenseData defense, Fighter fighter)
		{
			// A dodge's cost replaces the move's base cost and is scaled only by the strategy
			// multiplier.
			if (defense.dodge.dodged)
				defense.totalCost = MultiplyValues(defense.dodge.energyCost, defense.energyCostMult);
			else
				defense.totalCost = MultiplyValues(defense.baseCost, defense.superDefense.energyCostMult, defense.energyCostMult);
				
			fighter.ConsumeDefense(defense.totalCost);
		}

		#endregion

		#region KO Recovery logic

		bool CheckInjuries(Fighter defenseFighter, int damage)
		{
			int threshold = defenseFighter.InjuryThreshold;
			int addThresh = GetDefenseStrategyStatValue("InjuryResistance", defenseFighter);
			int boost = defenseFighter.GetFightingTecnique("Chance");
			// The Chance technique value shifts the injury chance; for example, a chance of 30
			// with a boost of 10 gives 33 - 10 = 23, and a boost of 0 leaves 30.
			int totalInjuryChance = (defenseFighter.InjuryChance * (100 + boost)) / 100 - boost;

			threshold += addThresh;

			// Only human fighters are counted; each qualifying hit adds one to the match's
			// injuryFlags.
			if(defenseFighter.IsHuman && damage >= threshold && D100() <= totalInjuryChance)
			{
				matchResults.injuryFlags ++;
			}

			return false;
		}

		bool KORecovery(Fighter defenseFighter, DefenseData defenseData, int damage)
		{
			Fighter attackFighter = fighters[defenseFighter.index ^ 1];
			
			// The flags are set before rolling, so a failed roll followed by KO() ends with ko
			// true, and a success leaves it false.
			koHit = true;
			ko = false;
			fighterKO = defenseFighter;

			defenseData.koRecovery.baseRoll = GetDerivateStatValue("KoRecovery", defenseFighter);
			defenseData.koRecovery.itemBonus = defenseFighter.GetFightingTecnique("KoRecovery");
			defenseData.koRecovery.staminaBonus = Mathf.CeilToInt(defenseFighter.GetStat("stamina").GetRealValue() * defenseFighter.hp.relative * consts.KOREC_K1);
			defenseData.koRecovery.strengthMalus = Mathf.CeilToInt(attackFighter.GetStat("strength").GetRealValue() * attackFighter.hp.relative * consts.KOREC_K1);
			defenseData.koRecovery.koReduction = Mathf.CeilToInt(consts.KOREC_K2 * defenseFighter.KoCount);

			// The roll is base plus the defender's stamina bonus, minus the attacker's strength
			// malus, plus the KO-count term. Each side's term is its stat times its hp.relative
			// times KOREC_K1, rounded up.
			defenseData.koRecovery.roll = defenseData.koRecovery.baseRoll + defenseData.koRecovery.staminaBonus - defenseData.koRecovery.strengthMalus + defenseData.koRecovery.koReduction;
			defenseData.koRecovery.roll += defenseData.koRecovery.itemBonus;

			bool success = D100Check(defenseData.koRecovery.roll, out defenseData.koRecovery.dice);
			if (success)
			{
				// The stored HP is applied later by HpRecoveryAfterKO. In simulated matches, the
				// recovery time is also spent on the clock.
				defenseData.koRecovery.hpRestored = GetDerivateStatValue("HpRecoveryAfterKO", defenseFighter);
				defenseData.koRecovery.energyRestored = 0;
				defenseData.koRecovery.recoveryTime = consts.MAX_KO_RECOVERY;

				if(defenseData.koRecovery.itemBonus > 0)
					defenseData.koRecovery.itemSlot = defenseFighter.ConsumeFightingTechnique("KoRecovery");

				if(simulated)
					AdvanceTime(defenseData.koRecovery.recoveryTime);
			}

			// When the constant is set, both fighters' attack counters reset after every recovery
			// roll, whatever the outcome.
			if(consts.RESET_INSTANT_AFTER_KO)
			{
				fighters[0].numAttacks = 0;
				fighters[1].numAttacks = 0;
			}

			return success;
		}

		void KO(Fighter defenseFighter)
		{
			koHit = true;
			ko = true;
			fighterKO = defenseFighter;
			// In simulated matches, KO_TIMEOUT is added to the clock, clamped at ROUND_TIME by
			// AdvanceTime.
			if(simulated)
				AdvanceTime(consts.KO_TIMEOUT);
		}

		float ComputeRecoveryTime(float hpPercent, int damage)
		{
			// Higher HP and lower damage push the factor toward MIN_KO_RECOVERY; for example,
			// hpPercent 0.5 and damage 0 give about 0.71, and Lerp clamps factors above 1.
			float t = hpPercent / Mathf.Sqrt(0.5f + damage);
			return Mathf.Lerp(consts.MAX_KO_RECOVERY, consts.MIN_KO_RECOVERY, t);
		}
		
		/// <summary>
		/// Here totalDamage is the attack bonus before defense, so their difference is what the
		/// defense absorbed; for example, 60 and 45 add 15. The running total is floored at zero.
		/// </summary>
		private void UpdateStats(int totalDamage, int realDamage, int defenseFighterIndex)
		{
			roundResults[defenseFighterIndex].damageReduced += totalDamage - realDamage;
			if (roundResults[defenseFighterIndex].damageReduced < 0)
				roundResults[defenseFighterIndex].damageReduced = 0;

			int attackFighterIndex = defenseFighterIndex ^ 1;


			roundResults[attackFighterIndex].damageInflicted += realDamage;

			if(realDamage > 0)
			{
				roundResults[attackFighterIndex].landedHitCount ++;
				roundResults[attackFighterIndex].landedHitPoints += realDamage;
			}

			// On a KO hit, the defender's round KO flag takes the current ko value, a recovery is
			// counted when ko is false, and the attacker is credited with a KO inflicted.
			if(koHit)
			{
				roundResults[defenseFighterIndex].ko = ko;
				
				if(!ko)
					roundResults[defenseFighterIndex].nKORecovery++;

				roundResults[attackFighterIndex].nKOInficted++;
			}
		}
		
		#endregion

		#endregion
	}


	#endregion
}
