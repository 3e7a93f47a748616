/*
 * Tracks a player's coins and gems. ServerBalance reads a server "balance" object, including
 * consumed, earned and converted totals. PlayerBalance keeps the two live amounts and offers
 * checks, gains and guarded spending. Its amounts can be set from a JSON object, from a
 * ServerBalance or directly through Initialize.
 */
using ZenlaTra.Utils;
using BC_Json;
using DataModel;


public struct ServerBalance
{
    public int coins;
    public int gems;
    public int consumedCoins;
    public int consumedGems;
    public int earnedCoins;
    public int earnedGems;
    public int convertedCoins;
    public int convertedGems;

    public static ServerBalance ParseFromJSON(JsonObject json)
    {
        // Fields are read from the nested "balance" object, not from the top level of json.
        JsonObject jsObj = json.GetObject("balance");
        ServerBalance retVal = new ServerBalance();
        retVal.coins = jsObj.ParseInt("coins");
        retVal.gems = jsObj.ParseInt("gems");
        retVal.convertedCoins = jsObj.ParseInt("conv_coins");
        retVal.convertedGems = jsObj.ParseInt("conv_gems");
        retVal.consumedCoins = jsObj.ParseInt("cons_coins");
        retVal.consumedGems = jsObj.ParseInt("cons_gems");
        retVal.earnedCoins = jsObj.ParseInt("earn_coins");
        retVal.earnedGems = jsObj.ParseInt("earn_gems");
        return retVal;
    }
}

public class PlayerBalance
{
    int _coins;
    int _gems;
    
    /// <summary>
    /// A new balance starts with 100 coins and 2 gems unless other amounts are given.
    /// </summary>
    public PlayerBalance(int startCoins = 100, int startGems = 2)
    {
        _gems = startGems;
        _coins = startCoins;
    }

    public void ParseFromJSON(object data)
    {
        JsonObject jsObj = data as JsonObject;
        // When data is not a JsonObject, the current amounts are left unchanged, but the balance
        // is still registered below.
        if (jsObj != null)
        {
            _coins = jsObj.ParseInt("coins");
            _gems = jsObj.ParseInt("gems");
        }
        AdsManager.RegisterCurrency(this);
    }

    public int Coins { get { return _coins; } }
    public int Gems { get { return _gems; } }

    public void Initialize(int coins, int gems)
    {
        _coins = coins;
        _gems = gems;
    }

    public bool HasEnoughCoins(int count)
    {
        return _coins >= count;
    }

    public bool HasEnoughGems(int count)
    {
        return _gems >= count;
    }

    public bool HasEnough(int coins, int gems)
    {
        return (_coins >= coins) && (_gems >= gems);
    }

    public bool HasEnough(VirtualCurrency.Credits credits)
    {
        return (credits.coins <= _coins) && (credits.gems <= _gems);
    }

    public int GetTotalCoins()
    {
        // Gems are counted at the current conversion ratio; at 100 per gem, 50 coins and 2 gems
        // give 250.
        return VirtualCurrency.ComputeTotalCoins(_coins, _gems);
    }
    
    public void ConsumeCoins(int amount)
    {
        // Spends nothing when the amount is too large, so there is no partial spend and the amount
        // never goes below zero; only a log records it.
        if (_coins >= amount)
        {
            _coins -= amount;
        }
        else
        {
            DbgUtil.Log("Tenta to consume {0} Coins but only have {1}", amount, _coins);
        }
    }

    public void ConsumeGems(int amount)
    {
        if (_gems >= amount)
        {
            _gems -= amount;
        }
        else
        {
            DbgUtil.Log("Tenta to consume {0} Gems but only have {1}", amount, _gems);
        }
    }

    public void GainCoins(int amount)
    {
        // Adds without any upper bound or sign check.
        _coins += amount;
    }

    public void GainGems(int amount)
    {
        _gems += amount;
    }

    public void GainCredits(VirtualCurrency.Credits credits)
    {
        GainCoins(credits.coins);
        GainGems(credits.gems);
    }

    /// <summary>
    /// Overwrites both amounts with the server's values; the other ServerBalance fields are not
    /// stored.
    /// </summary>
    public void Update(ServerBalance balance)
    {
        _coins = balance.coins;
        _gems = balance.gems;
    }
}
