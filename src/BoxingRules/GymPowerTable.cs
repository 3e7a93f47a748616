/*
 * Holds three one-dimensional formulas, one per weight class, loaded from CSV rows. They are
 * evaluated at a boxer level to give a gym power increment. Load must be called before
 * GetIncrement, since only Load allocates the formulas.
 */
using System;
using UnityEngine;

namespace BoxingRules
{
    public class GymPowerTable
    {
        public const int LIGHT_IDX = 0;
        public const int MIDDLE_IDX = 1;
        public const int HEAVY_IDX = 2;

        private Formula1d[] mFormulas;

    
        public GymPowerTable()
        {
        }

        /// <summary>
        /// The weight must be exactly "LIGHT", "MIDDLE" or "HEAVY", matched case-sensitively; any
        /// other string, including null, returns 0.
        /// </summary>
        public float GetIncrement(String weight, int boxerLevel)
        {
            if (weight == "LIGHT")
                return mFormulas[LIGHT_IDX].eval(boxerLevel);

            if (weight == "MIDDLE")
                return mFormulas[MIDDLE_IDX].eval(boxerLevel);

            if (weight == "HEAVY")
                return mFormulas[HEAVY_IDX].eval(boxerLevel);

            return 0;
        }




        public void Load(CSVImporter importer)
        {
            var reader = importer.Reader;

            /* Saltamos la primera linea */
            reader.ReadRecord();

            /* Saltamos la siguiente línea */
            reader.ReadRecord();

            mFormulas = new Formula1d[3];
            for (int i = 0; i < 3; i++)
            {
                mFormulas[i] = new Formula1d(50);
            }

            /* Procesamos cada tabla */
            while (reader.ReadRecord())
            {
                // Columns 1 to 3 feed the light, middle and heavy formulas, and column 0 is never
                // read. Parsing with the invariant culture expects '.' as the decimal separator.
                for (int i = 0; i < 3; i++)
                    mFormulas[i].AddValue(float.Parse(reader.Fields[i+1], System.Globalization.CultureInfo.InvariantCulture));
            }


        }
    }
}
