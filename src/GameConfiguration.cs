/*
 * Holds tuning values for the game and fills them from CSV text of key/value rows. LoadDescriptor
 * skips two header records and collects the first two fields of each later row into a dictionary.
 * ParseFromDict then converts each named key into its field. Fields it does not assign keep their
 * initializers, such as numMatchesBeforeFirstRate and numMatchesBeforeRate.
 */
using System.Collections.Generic;
using System.Globalization;

public class GameConfiguration
{
    public int coinsBucksRatio;
    public VirtualCurrency.Credits bettingUnlock = VirtualCurrency.Zero;
    public int bettingMinCoins;
    public int bettingMaxCoins;
    public int sellMinCoins;
    public int sellMaxCoins;
    public int marketplaceSellDuration;
    public int marketUnlockVictories;
    public int bettingUnlockVictories;
    public int adsFirstTime;
    public int adsFrequency;
    public int energyRechargeRate;
    public int energyMax;
    public int trainingLockLevelDelta;
    public int hintTrainingLevelDelta;
    public float strongOpponentDelta;
    public int challengeEnergyCap;
    public int trainingEnergyCap;
    public int tournamentPushFirst;
    public int tournamentPushSecond;
    /// <summary>
    /// Minimum level of boxers to display the hint to sell them
    /// </summary>
    public int hintSellMinLevel;
    public int hintSellMinCount;
    public int numMatchesBeforeFirstRate = 1;
    public int numMatchesBeforeRate = 2;
    public int hintBuyBoxerCountBeforeShow;

    /// <summary>
    /// Four per-slot probabilities stored as fractions of one, while the CSV gives them as
    /// percentages.
    /// </summary>
    public float[] slotProbabilities;
    public int bettingQuickSkipAds;

    public void LoadDescriptor(string data)
    {
        CsvHelper.CsvStreamReader reader = new CsvHelper.CsvStreamReader(data);

        //headers
        reader.ReadRecord();
        // Both leading records are read and discarded before any data row, so the first two lines
        // of the text never become keys.
        reader.ReadRecord();

        //stuff
        Dictionary<string, string> values = new Dictionary<string, string>(32);

        // A key repeated in a later row overwrites the earlier value, so the last row wins.
        while (reader.ReadRecord())
        {
            if (reader.Fields.Count > 0)
            {
                values[reader.Fields[0]] = reader.Fields[1];
            }
        }
        // Every key read in ParseFromDict must be present, because the dictionary indexer throws
        // KeyNotFoundException for a missing one. A non-numeric value makes Parse throw, and
        // fields assigned before that point stay changed.
        ParseFromDict(values);
    }

    private void ParseFromDict(Dictionary<string, string> importer)
    {
        bettingMinCoins = int.Parse(importer["BETTING_MIN_BET"]);
        bettingMaxCoins = int.Parse(importer["BETTING_MAX_BET"]);
        bettingUnlock.coins = int.Parse(importer["BETTING_UNLOCK_COINS"]);
        bettingUnlock.gems = int.Parse(importer["BETTING_UNLOCK_GEMS"]);
        marketplaceSellDuration = int.Parse(importer["MARKETPLACE_WORLD_SECONDS"]);
        marketUnlockVictories = int.Parse(importer["MARKET_UNLOCK_EVENT"]);
        bettingUnlockVictories = int.Parse(importer["BETTING_UNLOCK_EVENT"]);
        sellMinCoins = int.Parse(importer["SELL_MIN_COINS"]);
        sellMaxCoins = int.Parse(importer["SELL_MAX_COINS"]);
        coinsBucksRatio = int.Parse(importer["COINS_BUCKS_CONVERSION"]);
        adsFirstTime = int.Parse(importer["INGAMEADSFIRST"]);
        adsFrequency = int.Parse(importer["INGAMEADSFREQUENCY"]);
        energyRechargeRate = int.Parse(importer["ENERGYRATE"]);
        energyMax = int.Parse(importer["ENERGYMAX"]);
        trainingLockLevelDelta = int.Parse(importer["TRAINING_LOCK_LEVEL_DELTA"]);
        hintTrainingLevelDelta = int.Parse(importer["HINT_TRAINING_LEVEL_DELTA"]);
        // Floats are parsed with the invariant culture, so a dot decimal separator works whatever
        // the device locale.
        strongOpponentDelta = float.Parse(importer["STRONG_OPP_LEVEL_DELTA"], CultureInfo.InvariantCulture);
        challengeEnergyCap = int.Parse(importer["CAP_COST_ENERGY_CHALLENGE"]);
        // The training cap has no key of its own and always equals the challenge cap.
        trainingEnergyCap = challengeEnergyCap;
        tournamentPushFirst = int.Parse(importer["TOURNAMENT_PUSH_FIRST"]);
        tournamentPushSecond = int.Parse(importer["TOURNAMENT_PUSH_SECOND"]);
        hintSellMinLevel = int.Parse(importer["HINT_SELL_MIN_BOXER_LEVEL"]);
        hintSellMinCount = int.Parse(importer["HINT_SELL_MIN_BOXER_COUNT"]);
        hintBuyBoxerCountBeforeShow = int.Parse(importer["HINT_BUY_BOXER_COUNT_TO_SHOW"]);

        slotProbabilities = new float[4];
        // Percent to fraction: a SLOT_1_PROB of 25 becomes 0.25.
        slotProbabilities[0] = float.Parse(importer["SLOT_1_PROB"], CultureInfo.InvariantCulture) * 0.01f;
        slotProbabilities[1] = float.Parse(importer["SLOT_2_PROB"], CultureInfo.InvariantCulture) * 0.01f;
        slotProbabilities[2] = float.Parse(importer["SLOT_3_PROB"], CultureInfo.InvariantCulture) * 0.01f;
        slotProbabilities[3] = float.Parse(importer["SLOT_4_PROB"], CultureInfo.InvariantCulture) * 0.01f;

        bettingQuickSkipAds = int.Parse(importer["BETTING_QUICKSKIP_ADS"]);
    }

}
