/*
 * Loads combat tables from text assets through GameDatabase: two move lists parsed from CSV, with
 * probabilities computed and then sorted, derived-stat formulas keyed by stat name, and one stat
 * table per strategy. The constructor only creates empty collections, so Load must run before the
 * choose, best and worst queries, which otherwise return null. Random move selection walks a
 * sorted move list and subtracts each probability from a draw. Static helpers read an integer
 * table by level and interpolate toward the next entry by the XP fraction.
 */
using System;
using System.Collections.Generic;
using BoxingRules;
using UnityEngine;

namespace BoxingRules
{
	public class CombatTables
	{
		public Dictionary<Strategy, AbstractStrategy> 	strategies;

		private Dictionary<string, DerivateStat> 	derivateStats;

		// Table of all the required offensive movements.
		private List<BoxerMove> offensiveMovements;

		// Table of all the required defensive movements.
		private List<BoxerMove> defensiveMovements;

		public CombatTables()
		{
			derivateStats = new Dictionary<string, DerivateStat>(20);
			offensiveMovements = new List<BoxerMove>(5);
			defensiveMovements = new List<BoxerMove>(5);
			strategies = new Dictionary<Strategy, AbstractStrategy>(5);
		}

		/// <summary>
		/// The out parameter replaces the caller's field with the parsed list. Probabilities are
		/// computed before sorting with BoxerMove.SortByFreq, and RandomSelectMove walks the list
		/// in that order.
		/// </summary>
		public void	LoadMovements(string tableName, out List<BoxerMove> list)
		{
			CSVImporter	csvTable = new CSVImporter(GameDatabase.Instance.LoadText(tableName), false, false);
			list = csvTable.Parse<BoxerMove>();

			BoxerMove.ComputeProbabilities((list));
			list.Sort(BoxerMove.SortByFreq);
		}

		public void LoadDerivateStats(string tableName)
		{
			CsvHelper.CsvStreamReader table = new CsvHelper.CsvStreamReader(GameDatabase.Instance.LoadText(tableName));

			string[]	varNames;
			// Column 0 names the key variable and each later column i uses formulas[i-1]; for
			// names {"Level","Attack","Defense"} the key is "level", Attack gets formulas[0] and
			// Defense gets formulas[1].
			Formula<int>[] formulas = TabularFormula.LoadFormulas(table, out varNames);

			string keyVarName = varNames[0].ToLower();

			for (int i = 1; i < varNames.Length ; ++i)
			{
				DerivateStat	derivateStat;
				if (!derivateStats.TryGetValue(varNames[i], out derivateStat))
				{
					derivateStats.Add(varNames[i], new DerivateStat(varNames[i], keyVarName, formulas[i-1]));	
				}
				else
				{
					// A name that appears in a later table keeps its first DerivateStat and key
					// variable, and only its formula is replaced.
					derivateStat.formula = formulas[i-1];
				}
			}

		}

		public void 	LoadStrategy(Strategy strategy, string tableName)
		{
			AbstractStrategy newStrategy;
			// An existing strategy object is reused, so loading the same strategy again calls
			// LoadStats on that object.
			if (!strategies.TryGetValue(strategy, out newStrategy))
			{
				newStrategy = new AbstractStrategy();
				strategies.Add(strategy, newStrategy);	
			}
			
			newStrategy.LoadStats(GameDatabase.Instance.LoadText(tableName));
		}


		public void	Load()
		{
			LoadMovements("CR_OffensiveMovements.txt", out offensiveMovements);
			LoadMovements("CR_DefensiveMovements.txt", out defensiveMovements);

			LoadDerivateStats("CR_Attack.txt");
			LoadDerivateStats("CR_Defense.txt");
			LoadDerivateStats("CR_Agility.txt");
			LoadDerivateStats("CR_Stamina.txt");
			LoadDerivateStats("CR_Strength.txt");
			LoadDerivateStats("CR_Level.txt");
			LoadDerivateStats("CR_Energy.txt");
			LoadDerivateStats("CR_Injuries.txt");

			LoadStrategy(Strategy.Attack1, "CR_Attack1.txt");
			LoadStrategy(Strategy.Attack2, "CR_Attack2.txt");
			LoadStrategy(Strategy.None, "CR_Balanced.txt");
			LoadStrategy(Strategy.Defense1, "CR_Defense1.txt");
			LoadStrategy(Strategy.Defense2, "CR_Defense2.txt");

		}

		public BoxerMove ChooseDefenseType(float prob)
		{
			return RandomSelectMove(prob, defensiveMovements);
		}

		public BoxerMove ChooseAttackType(float prob)
		{
			return RandomSelectMove(prob, offensiveMovements);
		}

		public DerivateStat GetDerivateStat(string stat)
		{
			return derivateStats[stat];
		}

		/// <summary>
		/// With probabilities 0.5, 0.3 and 0.2 and prob 0.6, the first subtraction leaves 0.1 and
		/// the second leaves -0.2, so the second move is chosen. An empty table, or a prob at or
		/// above the total, returns null because the test is strictly below zero.
		/// </summary>
		private BoxerMove RandomSelectMove(float prob, List<BoxerMove> table)
		{
			BoxerMove movement = null;
			foreach (BoxerMove move in table)
			{
				prob -= move.Probability;
				if (prob < 0)
				{
					movement = move;
					break;
				}
			}
			return movement;
		}

		public BoxerMove BestAttack()
		{
			BoxerMove best = null;
			foreach (BoxerMove move in offensiveMovements)
			{
				// The first move seeds the result and the strict comparison keeps the earliest
				// move on ties; an empty list returns null.
				if (best == null)
				{
					best = move;
				}
				else if (move.Power > best.Power)
				{
					best = move;
				}
			}
			return best;
		}

		public BoxerMove WorstAttack()
		{
			BoxerMove worst = null;
			foreach (BoxerMove move in offensiveMovements)
			{
				if (worst == null)
				{
					worst = move;
				}
				else if (move.Power < worst.Power)
				{
					worst = move;
				}
			}
			return worst;
		}

		public BoxerMove BestDefense()
		{
			BoxerMove best = null;
			foreach (BoxerMove move in defensiveMovements)
			{
				if (best == null)
				{
					best = move;
				}
				else if (move.Power > best.Power)
				{
					best = move;
				}
			}
			return best;
		}

		public BoxerMove WorstDefense()
		{
			BoxerMove worst = null;
			foreach (BoxerMove move in defensiveMovements)
			{
				if (worst == null)
				{
					worst = move;
				}
				else if (move.Power < worst.Power)
				{
					worst = move;
				}
			}
			return worst;
		}

		/// <summary>
		/// Treats lvl as an index and clamps it: at or past the last index it returns the last
		/// entry. Example with {10,20,30}: lvl 0 and perc 0.5 gives floor(15) = 15; lvl 2 gives 30;
		/// a perc of 0 or below returns table[lvl].
		/// </summary>
		public static int Lerp(List<int> table, int lvl, float perc)
		{			
			int	max = table.Count - 1;
			if (lvl< max)
			{
				if (perc > 0)
					return Mathf.FloorToInt(Mathf.Lerp(table[lvl], table[lvl+1], perc));
				return table[lvl];
			}

			return table[max];
		}


		/// <summary>
		/// The stat's level is the table index and its XP residual is the fraction toward the next
		/// entry.
		/// </summary>
		public static int GetInterpolatedValue(Fighter fighter, string statName, List<int> table)
		{
			XpBasedAttribute stat = fighter.GetStat(statName);
			int overallLevel = stat.value;
			float lvlPerc = stat.GetXpResidual();

			return Lerp(table, overallLevel, lvlPerc);
		}
	}
}
