/*
 * Wraps the GameAnalytics SDK behind static helpers, so nothing needs an instance. Design events
 * are named by joining a base name and its arguments with ':' in one shared StringBuilder. Before
 * most design, business and first-time events, three custom dimensions are refreshed from
 * PlayerData: gym power, total spent gems and arena match count, each turned into a bucket string.
 * A bucket is sent to the SDK only when it differs from the last one sent. Resource and
 * progression events go straight to the SDK and leave the dimensions as they were. The shared
 * static state is the builder, the set used by SendOptionalEvent and the three last-sent bucket
 * strings.
 */
using GameAnalyticsSDK;
using System;
using System.Text;
using System.Collections.Generic;

public class Analytics
{
    /// <summary>
    /// Reused by every BuildEventName call and cleared at the start of each one, so names are built
    /// one at a time.
    /// </summary>
    static StringBuilder                        builder = new StringBuilder(1024);
    static public string                        fbSigninArea = null;
	/// <summary>
	/// Args already recorded by SendOptionalEvent. Nothing in this class removes them.
	/// </summary>
	static HashSet<string>                      onceOnly = new HashSet<string>();

    static public string[]                      MATCHES = { "Match1", "Match2", "Match3", "Match4", "Match5" };
    static public string[]                      UPGRADES = { "Upgrade1", "Upgrade2", "Upgrade3", "Upgrade4", "Upgrade5" };
    static public string[]                      ROUNDS = { "Round1", "Round2", "Round3", "Round4", "Round5" };

    /// <summary>
    /// Last bucket sent for dimensions 01 to 03. They start as null, so the first bucket computed
    /// always differs and is sent.
    /// </summary>
    static string                               lastCustom01;
    static string                               lastCustom02;
    static string                               lastCustom03;

    static public void RegisterDebugMenu()
    {
    }

    static public void StartFirstSession(ulong user_id)
    {
    }
    /// <summary>
    /// The match is exact and case-sensitive. Any other input, null included, gives "Global", so
    /// "light" maps to "Global".
    /// </summary>
    static public string RankingCategory(string cat)
    {
        if(cat == "LIGHT")
        {
            return "Light";
        }
        if(cat == "MIDDLE")
        {
            return "Middle";
        }
        if(cat == "HEAVY")
        {
            return "Heavy";
        }
        return "Global";
    }

    /// <summary>
    /// Matches on prefix only, so "minigame12" also gives "MiniTrainer". Unknown ids return the
    /// text "null", not a null reference. A null miniId throws.
    /// </summary>
    static public string MiniName(string miniId)
    {
        if(miniId.StartsWith("minigame1"))
        {
            return "MiniTrainer";
        }
        if(miniId.StartsWith("minigame2"))
        {
            return "MiniBag";
        }
        if(miniId.StartsWith("minigame3"))
        {
            return "MiniRythm";
        }
        return "null";
    }

    static public string GetLoginPlatform()
    {
        return "Android";
    }

    public enum EventArea
    {
        GP,
        NULL,
    }

    /// <summary>
    /// Each test is an exclusive upper bound, checked in rising order. Buckets are tenths up to 2,
    /// then wider ranges. For example, 1.25 gives "1.2", 2.3 gives "2.1-2.5" and 9.99 gives
    /// "8-9.9". Anything under 1.1, including values below 1, gives "1".
    /// </summary>
    static string QuantizeGP(float gp)
    {
        if(gp < 1.1f)
        {
            return "1";
        }
        if(gp < 1.2f)
        {
            return "1.1";
        }
        if(gp < 1.3f)
        {
            return "1.2";
        }
        if(gp < 1.4f)
        {
            return "1.3";
        }
        if(gp < 1.5f)
        {
            return "1.4";
        }
        if(gp < 1.6f)
        {
            return "1.5";
        }
        if(gp < 1.7f)
        {
            return "1.6";
        }
        if(gp < 1.8f)
        {
            return "1.7";
        }
        if(gp < 1.9f)
        {
            return "1.8";
        }
        if (gp < 2f)
        {
            return "1.9";
        }
        if(gp < 2.1f)
        {
            return "2";
        }
        if(gp < 2.6f)
        {
            return "2.1-2.5";
        }
        if(gp < 3.1f)
        {
            return "2.6-3";
        }
        if(gp < 3.6f)
        {
            return "3.1-3.5";
        }
        if (gp < 4.1f)
        {
            return "3.6-4";
        }
        if(gp < 5f)
        {
            return "4.1-4.9";
        }
        if(gp < 6f)
        {
            return "5-5.9";
        }
        if(gp < 8f)
        {
            return "6-7.9";
        }
        if(gp < 10f)
        {
            return "8-9.9";
        }
        return  "10+";
    }

    /// <summary>
    /// Upper bounds are inclusive. Only exactly 0 gives "0", so a negative count falls into "1-10".
    /// For example, 55 gives "51-100" and 1000 gives "801-1000".
    /// </summary>
    static string QuantizeBucks(int bucks)
    {
        if(bucks == 0)
        {
            return "0";
        }
        if(bucks <= 10)
        {
            return "1-10";
        }
        if(bucks <= 20)
        {
            return "11-20";
        }
        if(bucks <= 30)
        {
            return "21-30";
        }
        if(bucks <= 40)
        {
            return "31-40";
        }
        if(bucks <= 50)
        {
            return "41-50";
        }
        if(bucks <= 100)
        {
            return "51-100";
        }
        if(bucks <= 150)
        {
            return "101-150";
        }
        if (bucks <= 200)
        {
            return "151-200";
        }
        if (bucks <= 250)
        {
            return "201-250";
        }
        if (bucks <= 300)
        {
            return "251-300";
        }
        if (bucks <= 350)
        {
            return "301-350";
        }
        if (bucks <= 400)
        {
            return "351-400";
        }
        if (bucks <= 450)
        {
            return "401-450";
        }
        if (bucks <= 500)
        {
            return "451-500";
        }
        if (bucks <= 600)
        {
            return "501-600";
        }
        if (bucks <= 700)
        {
            return "601-700";
        }
        if (bucks <= 800)
        {
            return "701-800";
        }
        if (bucks <= 1000)
        {
            return "801-1000";
        }
        return "1001+";
    }

    /// <summary>
    /// Counts up to 10 come back as their own digits, negatives included, so -3 gives "-3". Above
    /// that come ranges: 12 gives "11-15" and 301 gives "301+".
    /// </summary>
    static string QuantizeChallenges(int chall)
    {
        if(chall <= 10)
        {
            return chall.ToString();
        }
        if(chall <= 15)
        {
            return "11-15";
        }
        if(chall <= 20)
        {
            return "16-20";
        }
        if(chall <= 30)
        {
            return "21-30";
        }
        if(chall <= 40)
        {
            return "31-40";
        }
        if(chall <= 50)
        {
            return "41-50";
        }
        if(chall <= 100)
        {
            return "51-100";
        }
        if(chall <= 200)
        {
            return "101-200";
        }
        if(chall <= 300)
        {
            return "201-300";
        }
        return "301+";
    }

    /// <summary>
    /// Returns early when there is no PlayerData or gym power is at most 0, and dimension 01 keeps
    /// its last value.
    /// </summary>
    static public void SetCustom1()
    {
        if(Singleton<PlayerData>.Instance != null)
        {
            float gp = Singleton<PlayerData>.Instance.gymPower.current;
            if(gp <= 0)
            {
                return;
            }
            string dim1 = QuantizeGP(gp);
            // The SDK is called only when the bucket changes. AdsManager.RegisterLevel below still
            // gets the raw gym power on every call.
            if (dim1 != lastCustom01)
            {
                lastCustom01 = dim1;
                GameAnalytics.SetCustomDimension01(dim1);
            }
            AdsManager.RegisterLevel(gp);
        }
    }
    static public void SetCustom2()
    {
        if(Singleton<PlayerData>.Instance != null)
        {
            // Lifetime spent gems, bucketed by QuantizeBucks.
            int bucks = Singleton<PlayerData>.Instance.Stats[GameStats.Field.totalSpentGems];
            string dim2 = QuantizeBucks(bucks);
            if (dim2 != lastCustom02)
            {
                lastCustom02 = dim2;
                GameAnalytics.SetCustomDimension02(dim2);
            }
        }
    }
    static public void SetCustom3()
    {
        if(Singleton<PlayerData>.Instance != null)
        {
            // Arena matches played so far, bucketed by QuantizeChallenges.
            int totalMatchArena = Singleton<PlayerData>.Instance.Stats[GameStats.Field.totalMatchArena];
            string dim3 = QuantizeChallenges(totalMatchArena);
            if (dim3 != lastCustom03)
            {
                lastCustom03 = dim3;
                GameAnalytics.SetCustomDimension03(dim3);
            }
        }
    }

    /// <summary>
    /// Called before each design, business and first-time event, so events carry dimensions that
    /// match the player's current state.
    /// </summary>
    static public void SetCustomData()
    {
        SetCustom1();
        SetCustom2();
        SetCustom3();
    }

    /* To send an event where the size of the value list is not known earlier.
     * The first arg is the building block of all events with the same base name
     */
    static public void SendOptionalEvent(EventArea area, string baseEvent, string arg, bool once = true)
    {
        if (onceOnly == null)
        {
            return;
        }
        // When once is true, an arg already in the set stops the event. The key is the arg alone,
        // not baseEvent, so one arg used under two base names is sent only the first time.
        if(once)
        {
            if(onceOnly.Contains(arg))
            {
                return;
            }
        }
        // Recorded even when once is false. A later once-true call with the same arg is then
        // suppressed.
        onceOnly.Add(arg);
        
        SetCustomData();
        // The event name is "baseEvent:arg".
        string ev = BuildEventName(baseEvent, arg);
		GameAnalytics.NewDesignEvent(ev);
    }

    static public void SendDesignEvent(EventArea area, string baseEvent, params object[] args)
    {
        SetCustomData();
        // For example, args "Gloves" and 3 with base "SHOP" give "SHOP:Gloves:3".
        string ev = BuildEventName(baseEvent, args);
		GameAnalytics.NewDesignEvent(ev);
    }

    static public void SendDesignEvent(EventArea area, int value, string baseEvent, params object[] args)
    {
        SetCustomData();
        string ev = BuildEventName(baseEvent, args);
        // The integer is sent as the event's float value.
        GameAnalytics.NewDesignEvent(ev, (float)value);
    }

    static public void SendDesignEvent(EventArea area, int coins, int gems, string baseEvent, params object[] args)
    {
        SetCustomData();
        string ev = BuildEventName(baseEvent, args);
        // Coins and gems are folded into one coin-equivalent value by VirtualCurrency before
        // sending.
        float value = VirtualCurrency.ComputeTotalCoins(coins, gems);
        GameAnalytics.NewDesignEvent(ev, value);
    }

    static public void SendValueEvent(EventArea area, string baseEvent, params object[] args)
    {
        // When gems were converted, a "MONEY_CONV:Buy" event valued at those gems in coins goes
        // out first. The main event is then valued from LastPrice.
        if(GameActivities.Converted.gems > 0)
        {
            SendDesignEvent(EventArea.GP, VirtualCurrency.ConvertToCoins(GameActivities.Converted.gems), "MONEY_CONV", "Buy");
        }
        SetCustomData();
        string ev = BuildEventName(baseEvent, args);
        float value = VirtualCurrency.ComputeTotalCoins(GameActivities.LastPrice);
        GameAnalytics.NewDesignEvent(ev, value);
    }

    // No more than 5 '/' should appear in the event name
    static bool CheckConstraint(string ev)
    {
        // Counts '/' by repeated IndexOf, each search starting just after the last hit and ending
        // on -1. For example, "a/b/c" counts 2 and returns true.
        int count = 0;
        for(int i = ev.IndexOf('/'); i > 0; i = ev.IndexOf('/', i+1))
        {
            ++count;
        }
        return count <= 5;
    }

    static public void SendBusinessEvent(
        string itemType, string itemId, string currency, int value, 
        string from, /* type of store */
        string receipt = null,
        string signature = null)
    {
        // Sends a Google Play business event. Receipt and signature are passed as given, null by
        // default.
        SetCustomData();
        GameAnalytics.NewBusinessEventGooglePlay(currency, value, itemType, itemId, from, receipt, signature);
    }

    static public void SendFTE(string baseName, bool doNotReportInTutorial = false)
    {
        // When the flag is set, PlayerData must exist, and the event is dropped while the tutorial
        // is unfinished.
        if(doNotReportInTutorial)
        {
            if(Singleton<PlayerData>.Instance.Tutorial.Completed == false)
            {
                return;
            }
        }
        SetCustomData();
        // Every first-time event is named "FIRSTTIME:baseName".
        string ev = BuildEventName("FIRSTTIME", baseName);
        GameAnalytics.NewDesignEvent(ev);
    }

    /* resource is 'Gems' 'Coins' 'Xp' or 'Perks'
     * itemType is like "Arenas" "PerkShop" "Pub"
     * itemId is specialization
     *     For "Arenas", itemId is "Matchn" or "UpgradeN"
     *     precise gem source: Daily reward, Dispatch reward, MiniTrainer
     */
    static public void Source(string resource, int amount, string itemType, string itemId)
    {
        // A null itemId is replaced with an empty string before the SDK call. Source and Sink do
        // not refresh custom dimensions.
        if(itemId == null)
        {
            itemId = string.Empty;
        }
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, resource, amount, itemType, itemId);
    }
    static public void Sink(string resource, int amount, string itemType, string itemId)
    {
        if (itemId == null)
        {
            itemId = string.Empty;
        }
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, resource, amount, itemType, itemId);
    }

    /// <summary>
    /// The three progression helpers pass id1 and score straight to the SDK without calling
    /// SetCustomData.
    /// </summary>
    static public void Progression_Start(string id1, int score)
    {
       GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, id1, score);
    }

    static public void Progression_Complete(string id1, int score)
    {
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, id1, score);
    }

    static public void Progression_Fail(string id1, int score)
    {
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, id1, score);
    }

    static private string BuildEventName(string eventBase, params object[] args)
    {
        // Setting Length to 0 clears the text but keeps the builder's capacity. Each arg is
        // appended as an object; a null arg adds nothing, so ("A", 1, null) gives "A:1:".
        builder.Length = 0;
        builder.Append(eventBase);
        foreach(object o in args)
        {
            builder.Append(':');
            builder.Append(o);
        }
        return builder.ToString();
    }
}
