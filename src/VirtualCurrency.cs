/*
 * Holds the currency names, icon and text ids, and the gems-to-coins conversion. Credits pairs a
 * coin and a gem amount and can be filled from a dictionary, CSV, JSON or a "coins:gems" string.
 * The static conversion ratio starts at 100 coins per gem and can be replaced by
 * SetConversionRatio, which affects every later conversion.
 */
using ZenlaTra.Utils;
using BC_Json;
using DataModel;
using System.Collections.Generic;


public class VirtualCurrency
{
    public const string COINS = "coins";
    public const string GEMS = "gems";
    public const string COINS_ICON = "ico_coins";
    public const string GEMS_ICON = "ico_dollars";
    public const string TXT_COINS = "TXT_coins";
    public const string TXT_GEMS = "TXT_gems";
    public const string PriceFMT = "Price: C:{0} G:{1}";

    public static readonly Credits Zero = new Credits(0, 0);

    /// <summary>
    /// Shared by all conversions below; SetConversionRatio replaces it for the whole program.
    /// </summary>
    static int GEMS_COINS_CONVERSION = 100;

    public enum Type
    {
        Coins = 0,
        Gems = 1,
    }

    public struct Credits : JsonParsable, CSVImport
    {
        public int coins;
        public int gems;

        public Credits(int _coins, int _gems)
        {
            coins = _coins;
            gems = _gems;
        }

        public void Init(Dictionary<string, int> dict)
        {
            int value = 0;
            // Keys that are absent read as 0.
            coins = dict.TryGetValue(COINS, out value) ? value : 0;
            gems = dict.TryGetValue(GEMS, out value) ? value : 0;
        }

        public void Set(int c, int g)
        {
            coins = c;
            gems = g;
        }

        public bool IsZero { get { return coins == 0 && gems == 0; } }
        /// <summary>
        /// Uses a test for positive values, so negative amounts count as zero here, while IsZero
        /// tests for exact zeros.
        /// </summary>
        public bool NotZero { get { return coins > 0 || gems > 0; } }

        public void FromCSV(CSVImporter importer)
        {
            coins = importer.GetInt(COINS, 0);
            gems = importer.GetInt(GEMS, 0);
        }

        public void ParseFromJSON(object data)
        {
            JsonObject jsObj = data as JsonObject;
            coins = jsObj.ParseInt(COINS, 0);
            gems = jsObj.ParseInt(GEMS, 0);
        }

        public void Log()
        {
        }
    }

    public static string GetTypeName(Type type)
    {
        // Any value other than Coins is treated as gems.
        return type == Type.Coins ? COINS : GEMS;
    }

    public static string GetIcon(Type type)
    {
        return type == Type.Coins ? COINS_ICON : GEMS_ICON;
    }

    public static string GetTextID(Type type)
    {
        return type == Type.Coins ? TXT_COINS : TXT_GEMS;
    }

    public static bool IsCurrency(string currencyName)
    {
        return currencyName == COINS || currencyName == GEMS;
    }

    public static int ComputeTotalCoins(Credits credits)
    {
        return credits.coins + credits.gems * GEMS_COINS_CONVERSION;
    }

    public static int ComputeTotalCoins(int coins, int gems)
    {
        return coins + gems * GEMS_COINS_CONVERSION;
    }

    public static int ConvertToCoins(int gems)
    {
        return gems * GEMS_COINS_CONVERSION;
    }

    public static int ConvertCoinsToGems(int coins)
    {
        // Rounds up: at 100 coins per gem, 250 coins give (250+99)/100 = 3 gems, and 0 coins give
        // 0.
        return (coins + GEMS_COINS_CONVERSION - 1) / GEMS_COINS_CONVERSION;
    }

    public static Type GetCurrencyType(string type)
    {
        if (type == COINS) return Type.Coins;
        if (type == GEMS) return Type.Gems;

        DbgUtil.Error("INVALID CURRECY " + type);
        // An unknown name logs an error and falls back to Coins.
        return Type.Coins;
    }

    public static void SetConversionRatio(int coinsBucksRatio)
    {
        GEMS_COINS_CONVERSION = coinsBucksRatio;
    }

    public static Credits ParseCredits(string s)
    {
        Credits credits;
        // Expects "coins:gems", so "50:2" gives 50 coins and 2 gems; int.Parse throws on
        // non-numeric parts.
        string[] parts = s.Split(':');
        credits.coins = int.Parse(parts[0]);
        credits.gems = int.Parse(parts[1]);
        return credits;
    }
}
