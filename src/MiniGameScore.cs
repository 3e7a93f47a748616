/*
 * Tallies hits, misses and points for one minigame round and turns them into ranks and stat gains.
 * ComputeHitRank ranks a response time against thresholds in hundredths of a second, and AddPoints
 * converts that rank into points and counts it. MeanRank compares the average points per target
 * with the completion percentages. InitParameters replaces the defaults with server values and
 * derives the per-rank points from them. WriteResults and ComputeXpAndGains copy the outcome into
 * a MiniResults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MiniGameScore
{
    private int targetPerfectHit;

    private int targetGoodHit;

    private int targetNormalHit;

    private int targetPoorHit;

    private int totalPoint;

    private int targetHit;

    private int targetMiss;

    /// <summary>
    /// Cutoffs on mean points per target, used by MeanRank.
    /// </summary>
    public int gameCompletedNormal = 25;

    public int gameCompletedGood = 50;

    public int gameCompletedPerfect = 75;

    /// <summary>
    /// Inclusive upper bounds in hundredths of a second, checked from Perfect down, so they need to
    /// ascend.
    /// </summary>
    public int threshold_Perfect = 90;

    public int threshold_Good = 120;

    public int threshold_Normal = 150;

    public int threshold_Poor = 175;

    /// <summary>
    /// Defaults, replaced in InitParameters.
    /// </summary>
    private int perfectHitPoint = 100;

    private int goodHitPoint = 80;

    private int normalHitPoint = 60;

    private int poorHitPoint = 30;

    public int PerfectHit
    {
        get
        {
            return targetPerfectHit;
        }
    }

    public int GoodHit
    {
        get
        {
            return targetGoodHit;
        }
    }

    public int NormalHit
    {
        get
        {
            return targetNormalHit;
        }
    }

    public int PoorHit
    {
        get
        {
            return targetPoorHit;
        }
    }

    public int Points
    {
        get
        {
            return totalPoint;
        }
    }

    public int Hits
    {
        get
        {
            return targetHit;
        }
    }

    public int Misses
    {
        get
        {
            return targetMiss;
        }
    }

    /// <summary>
    /// Counts every AddPoints call, since each one adds either a hit or a miss.
    /// </summary>
    public int Total
    {
        get
        {
            return targetHit + targetMiss;
        }
    }

    /// <summary>
    /// Clears only the counters; thresholds and points per rank keep their values.
    /// </summary>
    public void Reset()
    {
        targetPerfectHit = 0;
        targetGoodHit = 0;
        targetNormalHit = 0;
        targetPoorHit = 0;
        targetHit = 0;
        totalPoint = 0;
        targetMiss = 0;
    }

    public float MeanRankValue()
    {
        int targets = targetHit + targetMiss;
        if (targets > 0)
        {
            // Gives the mean points per target divided by 100: 240 points over 3 targets gives
            // 0.8.
            return (float)totalPoint * 0.01f / (float)targets;
        }
        return 0f;
    }

    public void InitParameters(MiniGameParameters parameters)
    {
        threshold_Perfect = parameters.thr_perfect;
        threshold_Good = parameters.thr_good;
        threshold_Normal = parameters.thr_normal;
        threshold_Poor = parameters.thr_bad;
        gameCompletedPerfect = parameters.percent_perfect;
        gameCompletedGood = parameters.percent_good;
        gameCompletedNormal = parameters.perc_normal;
        // Each rank's points fall midway between its percentage and the next higher one: with 75,
        // 50 and 25 this gives 87, 62, 37 and 18 (25*3/4) in integer math.
        perfectHitPoint = (100 + parameters.percent_perfect) / 2;
        goodHitPoint = (parameters.percent_perfect + parameters.percent_good) / 2;
        normalHitPoint = (parameters.percent_good + parameters.perc_normal) / 2;
        poorHitPoint = parameters.perc_normal * 3 / 4;
    }

    public QTERank MeanRank()
    {
        int targets = targetHit + targetMiss;
        if (targets > 0)
        {
            // Integer division with misses in the denominator: hits of 87 and 62 plus one miss
            // give 149/3 = 49, which is Normal with cutoffs 25, 50 and 75.
            int meanPoints = totalPoint / targets;
            if (meanPoints < gameCompletedNormal)
            {
                return QTERank.Bad;
            }
            if (meanPoints < gameCompletedGood)
            {
                return QTERank.Normal;
            }
            if (meanPoints < gameCompletedPerfect)
            {
                return QTERank.Good;
            }
            return QTERank.Perfect;
        }
        return QTERank.Null;
    }

    public QTERank ComputeHitRank(float responseTime)
    {
        // Floors to hundredths: 0.905 s becomes 90, which is Perfect at the default threshold;
        // anything past threshold_Poor gives Null.
        int hundredths = Mathf.FloorToInt(responseTime * 100f);
        if (hundredths <= threshold_Perfect)
        {
            return QTERank.Perfect;
        }
        if (hundredths <= threshold_Good)
        {
            return QTERank.Good;
        }
        if (hundredths <= threshold_Normal)
        {
            return QTERank.Normal;
        }
        if (hundredths <= threshold_Poor)
        {
            return QTERank.Bad;
        }
        return QTERank.Null;
    }

    public int AddPoints(QTERank rank)
    {
        int points = 0;
        switch (rank)
        {
            case QTERank.Perfect:
                targetPerfectHit++;
                points = perfectHitPoint;
                break;
            case QTERank.Good:
                targetGoodHit++;
                points = goodHitPoint;
                break;
            case QTERank.Normal:
                targetNormalHit++;
                points = normalHitPoint;
                break;
            case QTERank.Bad:
                targetPoorHit++;
                points = poorHitPoint;
                break;
        }
        // Null counts as a miss and scores 0; every other rank counts as a hit.
        if (rank != QTERank.Null)
        {
            targetHit++;
        }
        else
        {
            targetMiss++;
        }
        totalPoint += points;
        return points;
    }

    public int UpdateScore(float responseTime)
    {
        QTERank rank = ComputeHitRank(responseTime);
        return AddPoints(rank);
    }

    public void ComputeXpAndGains(MiniResults results, TrainingActivity gameInfo)
    {
        QTERank rank = MeanRank();
        // Acts as a percentage, 100 plus the rank's multiplier; a Null mean rank leaves it at 0,
        // so every gain becomes 0.
        int rankFactor = 0;
        switch (rank)
        {
            case QTERank.Bad:
                rankFactor = 100 + gameInfo.miniParams.poorMultiplier;
                break;
            case QTERank.Normal:
                rankFactor = 100 + gameInfo.miniParams.normalMultiplier;
                break;
            case QTERank.Good:
                rankFactor = 100 + gameInfo.miniParams.goodMultiplier;
                break;
            case QTERank.Perfect:
                rankFactor = 100 + gameInfo.miniParams.perfectMultiplier;
                break;
            default:
                rankFactor = 0;
                break;
        }
        Character character = CharacterManager.CurrentCharacter();
        // When there are no training multipliers, statsGains is left untouched.
        if (Singleton<GameDatabase>.Instance.TrainingMultipliers != null)
        {
            int gainMultiplier = Singleton<GameDatabase>.Instance.TrainingMultipliers.GetGainMultiplier(character.Weight, character.trainingLevel);
            foreach (KeyValuePair<string, int> gain in gameInfo.gains)
            {
                // Integer math truncates: a gain of 20 with multiplier 100 and rankFactor 150
                // gives 20*100*150/10000 = 30.
                int val = gain.Value * gainMultiplier * rankFactor / 10000;
                results.statsGains[gain.Key] = val;
            }
        }
    }

    public void WriteResults(MiniResults results)
    {
        results.perfectShots = targetPerfectHit;
        results.goodShots = targetGoodHit;
        results.poorShots = targetPoorHit;
        results.hits = targetHit;
        results.misses = targetMiss;
        results.energyRestored = 0;
        results.performance = MeanRank();
    }
}
