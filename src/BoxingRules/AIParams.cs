/*
 * AIParams holds one row of AI tuning values, read by column position, and turns them into fight
 * decisions. These are the chance of an instant attack from the difference in attack counts, super
 * attack and defense chances interpolated from the fighter's current energy, and a move time
 * interpolated within a band chosen by the opponent's attack energy. StrategyAI keeps every parsed
 * row in a list and picks one by level. FromCSV must run before GetAIParams, or the list is null.
 */
using System;
using System.Collections.Generic;

namespace BoxingRules
{
    public class AIParams : CSVImport
    {
        public int AI_MIN_TIME_THR1;
        public int AI_MIN_TIME_THR2;
        public int AI_MIN_TIME_THR3;
        public float AI_MIN_TIME_THR1_MIN;
        public float AI_MIN_TIME_THR1_MAX;
        public float AI_MIN_TIME_THR2_MIN;
        public float AI_MIN_TIME_THR2_MAX;
        public float AI_MIN_TIME_THR3_MIN;
        public float AI_MIN_TIME_THR3_MAX;
        public float AI_MIN_TIME_THR4_MIN;
        public float AI_MIN_TIME_THR4_MAX;

        public int AI_InstantAttackMul;
        public float AI_InstantAttackTime;
        public int AI_InstantAttackCap;

        public int AI_BaseDefenseProb;
        public int AI_MissDefenseMul;

        public float AI_SEQ_MIN_ATTACK_TIME;
        public float AI_SEQ_MAX_ATTACK_TIME;
        public int AI_MIN_ATT_SEQ;
        public int AI_MAX_ATT_SEQ;

        public float AI_HandUP_CoolDownMin;
        public float AI_HandUP_CoolDownMax;
        public int AI_HandUP_Prob;

        public int AI_SuperDefHpLoProb;
        public int AI_SuperDefHpHiProb;
        public int AI_SuperDefHpLo;
        public int AI_SuperDefHpHi;

        public int AI_SuperAttHpLoProb;
        public int AI_SuperAttHpHiProb;
        public int AI_SuperAttHpLo;
        public int AI_SuperAttHpHi;

        public int AI_MissMinCap;
        public int AI_MissMaxCap;

        public void FromCSV(CSVImporter csv)
        {
            // Because idx is pre-incremented from 0, the first value comes from column 1 and
            // column 0 is never read. The reads follow column order, not declaration order: the
            // sequence counts are read before the sequence times.
            int idx = 0;
            AI_MIN_TIME_THR1 = csv.GetInt(++idx);
            AI_MIN_TIME_THR2 = csv.GetInt(++idx);
            AI_MIN_TIME_THR3 = csv.GetInt(++idx);

            AI_MIN_TIME_THR1_MIN = csv.GetFloat(++idx);
            AI_MIN_TIME_THR1_MAX = csv.GetFloat(++idx);
            AI_MIN_TIME_THR2_MIN = csv.GetFloat(++idx);
            AI_MIN_TIME_THR2_MAX = csv.GetFloat(++idx);
            AI_MIN_TIME_THR3_MIN = csv.GetFloat(++idx);
            AI_MIN_TIME_THR3_MAX = csv.GetFloat(++idx);
            AI_MIN_TIME_THR4_MIN = csv.GetFloat(++idx);
            AI_MIN_TIME_THR4_MAX = csv.GetFloat(++idx);

            AI_InstantAttackMul = csv.GetInt(++idx);
            AI_InstantAttackTime = csv.GetFloat(++idx);
            AI_InstantAttackCap = csv.GetInt(++idx);

            AI_BaseDefenseProb = csv.GetInt(++idx);
            AI_MissDefenseMul = csv.GetInt(++idx);

            AI_MIN_ATT_SEQ = csv.GetInt(++idx);
            AI_MAX_ATT_SEQ = csv.GetInt(++idx);

            AI_SEQ_MIN_ATTACK_TIME = csv.GetFloat(++idx);
            AI_SEQ_MAX_ATTACK_TIME = csv.GetFloat(++idx);

            AI_HandUP_CoolDownMin = csv.GetFloat(++idx);
            AI_HandUP_CoolDownMax = csv.GetFloat(++idx);
            AI_HandUP_Prob = csv.GetInt(++idx);

            AI_SuperDefHpLoProb = csv.GetInt(++idx);
            AI_SuperDefHpHiProb = csv.GetInt(++idx);
            AI_SuperDefHpLo = csv.GetInt(++idx);
            AI_SuperDefHpHi = csv.GetInt(++idx);

            AI_SuperAttHpLoProb = csv.GetInt(++idx);
            AI_SuperAttHpHiProb = csv.GetInt(++idx);
            AI_SuperAttHpLo = csv.GetInt(++idx);
            AI_SuperAttHpHi = csv.GetInt(++idx);

            AI_MissMinCap = csv.GetInt(++idx);
            AI_MissMaxCap = csv.GetInt(++idx);
        }

        /// <summary>
        /// The result is negative when this fighter has attacked more. For example, my 2 and other
        /// 5 with a multiplier of 10 gives 30.
        /// </summary>
        public int InstantProb(int myAttacks, int otherAttacks)
        {
            var diff = (otherAttacks - myAttacks);
            return diff * AI_InstantAttackMul;
        }

        /// <summary>
        /// A roll at or below the probability from InstantProb triggers the attack, so a
        /// probability of 30 accepts rolls up to 30.
        /// </summary>
        public bool InstantAttack(int myAttacks, int otherAttacks, int d100)
        {
            if (d100 <= InstantProb(myAttacks, otherAttacks))
                return true;
            return false;
        }

        /// <summary>
        /// Between the low and high energy marks the chance is interpolated linearly with integer
        /// division, which truncates. For example, Lo=20, Hi=80, LoProb=10, HiProb=70 and hp=50
        /// gives 10 + 60*30/60 = 40.
        /// </summary>
        public int GetSuperAttackProb(Fighter fighter)
        {
            int hp = fighter.att1Energy.current;
            if (hp <= AI_SuperAttHpLo)
                return AI_SuperAttHpLoProb;
            if (hp >= AI_SuperAttHpHi)
                return AI_SuperAttHpHiProb;

            int denom = AI_SuperAttHpHi - AI_SuperAttHpLo;
            if (denom > 0)
            {
                return AI_SuperAttHpLoProb + ((AI_SuperAttHpHiProb - AI_SuperAttHpLoProb) * (hp - AI_SuperAttHpLo) / denom);
            }
            return AI_SuperAttHpLoProb;
        }

        /// <summary>
        /// Works the same way as GetSuperAttackProb, but with def1Energy and the SuperDef values.
        /// </summary>
        public int GetSuperDefenseProb(Fighter fighter)
        {
            int hp = fighter.def1Energy.current;
            if (hp <= AI_SuperDefHpLo)
                return AI_SuperDefHpLoProb;
            if (hp >= AI_SuperDefHpHi)
                return AI_SuperDefHpHiProb;

            int denom = AI_SuperDefHpHi - AI_SuperDefHpLo;
            if (denom > 0)
            {
                return AI_SuperDefHpLoProb + ((AI_SuperDefHpHiProb - AI_SuperDefHpLoProb) * (hp - AI_SuperDefHpLo) / denom);
            }
            return AI_SuperDefHpLoProb;
        }

        /// <summary>
        /// Bands are tested from THR1 down, with strict comparisons, so an energy equal to a
        /// threshold falls into the next band. For example, with THR1=80, THR2=50 and THR3=20, an
        /// energy of 60 selects band 2. Mathf.Lerp clamps val to [0,1], so val 0.5 with min 1 and
        /// max 3 gives 2.
        /// </summary>
        public float GetMoveTime(float val, int opponentAttEnergy)
        {
            float min, max;
            if (opponentAttEnergy > AI_MIN_TIME_THR1)
            {
                min = AI_MIN_TIME_THR1_MIN; max = AI_MIN_TIME_THR1_MAX;
            }
            else if (opponentAttEnergy > AI_MIN_TIME_THR2)
            {
                min = AI_MIN_TIME_THR2_MIN; max = AI_MIN_TIME_THR2_MAX;
            }
            else if (opponentAttEnergy > AI_MIN_TIME_THR3)
            {
                min = AI_MIN_TIME_THR3_MIN; max = AI_MIN_TIME_THR3_MAX;
            }
            else
            {
                min = AI_MIN_TIME_THR4_MIN; max = AI_MIN_TIME_THR4_MAX;
            }
            return UnityEngine.Mathf.Lerp(min, max, val);
        }
    }

    public class StrategyAI
    {
        /// <summary>
        /// Holds one entry per parsed row. Index 0 serves level 1.
        /// </summary>
        List<AIParams> aiParams;

        public void FromCSV(string data)
        {
            CSVImporter csv = new CSVImporter(data, false);
            aiParams = csv.Parse<AIParams>();
        }

        /// <summary>
        /// Level n maps to index n-1, any level below 1 maps to 0, and levels past the end map to
        /// the last row. With 5 rows, level 3 gives index 2 and level 7 gives index 4. An empty
        /// list makes the indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public AIParams GetAIParams(int level)
        {
            if (level >= aiParams.Count)
            {
                level = aiParams.Count - 1;
            }
            else if (level >= 1)
            {
                level--;
            }
            else
            {
                level = 0;
            }
            return aiParams[level];
        }
    }
}
