/*
 * Builds a table of derived fighter stats from CSV text and evaluates them by name for a given
 * fighter. LoadStats must run before GetStat or GetStatValue, because only LoadStats allocates the
 * stat array. The availability flag is independent of the stats and starts true.
 */
using System;
using UnityEngine;
using CsvHelper;

namespace BoxingRules
{
    public class AbstractStrategy 
    {

        private DerivateStat[] stats;

        private bool available;

        public AbstractStrategy()
        {
            available = true;
        }

        public void LoadStats(String data)
        {
            CsvStreamReader reader = new CsvStreamReader(data);
            String[] statNames;
             // LoadFormulas also fills statNames from the header. Entry 0 names the fighter kind
             // and the later entries name the stats, so formula i is paired with statNames[i + 1].
             Formula<int>[] formulas = TabularFormula.LoadFormulas(reader, out statNames);

            String kindOfFighter = statNames[0].ToLower();

            stats = new DerivateStat[formulas.Length];

            for (int i = 0; i < statNames.Length - 1; i++)
            {
                stats[i] = new DerivateStat(statNames[i + 1], kindOfFighter, formulas[i]);
            }
        }

        public DerivateStat GetStat(String stat)
        {
            // The match is exact and case-sensitive, and the first hit is returned; Array.Find
            // yields null when no name matches.
            return Array.Find(stats, obj => obj.name == stat);
        }

        public int GetStatValue(String stat, Fighter fighter)
        {
            var s = GetStat(stat);
            return s.value(fighter);
        }

        public bool IsAvailable
        {
            get { return available; }
            set { available = value; }
        }
    }
}
