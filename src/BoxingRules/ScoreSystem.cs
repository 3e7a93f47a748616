/*
 * Loads the score multipliers and the gym power table from one CSV text, read in order through a
 * single shared importer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CsvHelper;

namespace BoxingRules
{
    public class ScoreSystem
    {

        public GymPowerTable gpTable;

        public Dictionary<String,ScoreParams> scoreMultipliers;

        public ScoreSystem()
        {
        }

        public void Load(String data)
        {
            gpTable = new GymPowerTable();
            scoreMultipliers = new Dictionary<string, ScoreParams>();

            
            var importer = new CSVImporter(data, false, true);

            // The first three rows become ScoreParams keyed by their first column, and a repeated
            // key makes Dictionary.Add throw. The rows that follow go to the gym power table, so
            // the data must keep this order.
            for (int i = 0; i < 3; i++)
            {
                var sP = importer.ParseRow<ScoreParams>();
                scoreMultipliers.Add(importer.GetString(0),sP);
            }

            gpTable.Load(importer);
        }



    }
}
