/*
 * Holds every game data table in one singleton and fills them from text resources. The constructor
 * creates the empty table objects, and both Init and Load first load the DB_File. Load then parses
 * all tables in an order where later steps read earlier ones, while LoadSimulationData and
 * LoadMinigameData parse only subsets. All table text comes through LoadText, which prefers the
 * DB_File copy and falls back to a bundled Resources asset. Lists such as Nations or Belts stay
 * null until their loader runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public class GameDatabase : Singleton<GameDatabase>
{
    public SellPromotionList Promotions;
    public CreditsSKUCatalog CreditsShopCatalog;
    public ItemActions Actions;
    public ShopCatalog ShopDB;
    public List<ChallengeCategory> ChallengeCategories;
    public List<ChallengeBelt> Belts;
    public List<ToastMessage> ToastMessages;
    public List<RewardManager.Bonus> DailyBonusRewards;
    public List<RewardManager.FriendBonus> FriendsBonusRewards;
    public List<TournamentCategory> TournamentCategories;
    public CostMultipliersTable TrainingMultipliers;
    public ItemFightCostTable ItemFightMultipliers;
    public QuickSkipCostTable QuickSkipMultipliers;
    public QuickSkipReductionTable QuickSkipReduction;
    public InjuriesCost Injuries;
    public OffersCatalog Offers;
    public TrainingDB TrainingActivities;
    public List<Nation> Nations;
    /// <summary>
    /// Nations keyed by id, rebuilt by BuildNationMap on every LoadNations call.
    /// </summary>
    public Dictionary<string, Nation> NationsMap;
    public BoxingRules.CombatTables CombatTables;
    public List<MissionDesc> Missions;

    public GameConfiguration Configuration;
    public XpTable XpChart;
    public BoxerSlots BoxerSlotsConfig;
    public QTEData QteConfig;
    public BoxingRules.ScoreSystem ScoreSystem;
    public ChallengeModifiers Modifiers;
    public NameDatabase NameDB;

    /// <summary>
    /// Source of updated table text: LoadText asks it first, and CheckForUpdates forwards to it.
    /// </summary>
    public DB_File dbFile;

    /// <summary>
    /// Loads the DB_File and the NameDatabase asset but parses no tables. Load parses tables but
    /// does not load NameDB.
    /// </summary>
    public void Init()
    {
        dbFile.Load(DB_File.DB_FILE);
        NameDB = Resources.Load<NameDatabase>("Misc/NameDatabase");
    }

    public static void CheckForUpdates(Action onUpdated)
    {
        // Goes through the singleton instance, so this static entry point uses the same dbFile as
        // Load, and onUpdated is handed straight to it.
        Singleton<GameDatabase>.Instance.dbFile.CheckForUpdate(onUpdated);
    }

    public GameDatabase()
    {
        Promotions = new SellPromotionList();
        CreditsShopCatalog = new CreditsSKUCatalog();
        Actions = new ItemActions();
        Configuration = new GameConfiguration();
        TrainingActivities = new TrainingDB();
        CombatTables = new BoxingRules.CombatTables();
        TrainingMultipliers = new CostMultipliersTable();
        ItemFightMultipliers = new ItemFightCostTable();
        QuickSkipMultipliers = new QuickSkipCostTable();
        QuickSkipReduction = new QuickSkipReductionTable();
        Injuries = new InjuriesCost();
        XpChart = new XpTable();
        ShopDB = new ShopCatalog();
        BoxerSlotsConfig = new BoxerSlots();
        QteConfig = new QTEData();
        ScoreSystem = new BoxingRules.ScoreSystem();
        Modifiers = new ChallengeModifiers();
        Offers = new OffersCatalog();
        dbFile = new DB_File();
    }

    public void Load()
    {
        // The DB_File is loaded before LoadAllData because every LoadText call asks it first.
        dbFile.Load(DB_File.DB_FILE);

        LoadAllData();
    }

    void LoadAllData()
    {
        // Configuration loads first because LoadModifiers below reads challengeEnergyCap from it.
        Configuration.LoadDescriptor(LoadText("DB_GameConfiguration.txt"));
        XpChart.LoadXpTable(LoadText("DB_XpTable.txt"));
        XpChart.LoadLevelTable(LoadText("DB_BoxerLevels.txt"));
        Promotions.LoadDescriptor(LoadText("DB_SellPromotions.txt"));
        BoxerSlotsConfig.LoadDescriptor(LoadText("DB_BoxerSlots.txt"));
        LoadNations(LoadText("DB_Nations.txt"));
        LoadMissions(LoadText("DB_Missions.txt"));

        TrainingMultipliers.LoadDescriptor(LoadText("DB_TrainingMultipliers.txt"));
        ItemFightMultipliers.LoadDescriptor(LoadText("DB_ItemFightCostMultipliers.txt"));
        QuickSkipMultipliers.LoadDescriptor(LoadText("DB_QuickSkipMultipliers.txt"));
        QuickSkipReduction.LoadDescriptor(LoadText("DB_QuickSkipReduction.txt"));

        Injuries.LoadDescriptor(LoadText("DB_BoxerInjuriesCosts.txt"));
        Actions.LoadDescriptor(LoadText("DB_Actions.txt"));
        CreditsShopCatalog.LoadDescriptor(LoadText("DB_CreditsShop.txt"));
        Offers.LoadDescriptor(LoadText("DB_Offers.txt"));
        // Categories are imported before products, and RefreshMapping runs only after both are in.
        ShopDB.ImportCategories(LoadText("DB_ItemsCategories.txt"));
        ShopDB.ImportProducts(LoadText("DB_Items.txt"));
        ShopDB.RefreshMapping();
        LoadChallengeCategories(LoadText("DB_ChallengeCategories.txt"));
        LoadChallengeBelts(LoadText("DB_ChallengeBelts.txt"));
        LoadTournamentsCategories(LoadText("DB_TournamentTiers.txt"));
        // Both modifier files are passed by name because LoadModifiers fetches and merges each one
        // itself.
        LoadModifiers("DB_ChallengesMod_WEIGHT.txt", "DB_ChallengesMod_TOURNAMENT.txt");

        TrainingActivities.LoadcCategories(LoadText("DB_TrainingCategories.txt"));
        TrainingActivities.LoadMinigames(LoadText("DB_Minigames.txt"));
        TrainingActivities.LoadTrainings(LoadText("DB_Training.txt"));

        DailyBonusRewards = LoadList<RewardManager.Bonus>("DB_DailyBonus.txt");
        FriendsBonusRewards = LoadList<RewardManager.FriendBonus>("DB_FriendsBonus.txt");
        // Toast messages pass friendlyRow false to the importer, unlike the other two lists.
        ToastMessages = LoadList<ToastMessage>("DB_ToastMessages.txt", null, false);

        ScoreSystem.Load(LoadText("DB_ScoreSystem.txt"));
        CombatTables.Load();
    }

    public void LoadSimulationData()
    {
        Actions.LoadDescriptor(LoadText("DB_Actions.txt"));
        // Items are imported here without ImportCategories, unlike in LoadAllData.
        ShopDB.ImportProducts(LoadText("DB_Items.txt"));
        ShopDB.RefreshMapping();
        CreditsShopCatalog.LoadDescriptor(LoadText("DB_CreditsShop.txt"));
        Configuration.LoadDescriptor(LoadText("DB_GameConfiguration.txt"));
        XpChart.LoadXpTable(LoadText("DB_XpTable.txt"));
        XpChart.LoadLevelTable(LoadText("DB_BoxerLevels.txt"));
        ScoreSystem.Load(LoadText("DB_ScoreSystem.txt"));
        CombatTables.Load();
    }

    public void LoadMinigameData()
    {
        XpChart.LoadXpTable(LoadText("DB_XpTable.txt"));
        XpChart.LoadLevelTable(LoadText("DB_BoxerLevels.txt"));
        ScoreSystem.Load(LoadText("DB_ScoreSystem.txt"));
        TrainingActivities.LoadcCategories(LoadText("DB_TrainingCategories.txt"));
        TrainingActivities.LoadMinigames(LoadText("DB_Minigames.txt"));
        TrainingActivities.LoadTrainings(LoadText("DB_Training.txt"));
    }

    /// <summary>
    /// Returns the DB_File text for the name if it has any. Otherwise it returns the Resources
    /// TextAsset named by the file name without its extension, so DB_Items.txt looks up DB_Items.
    /// It returns null when neither exists.
    /// </summary>
    public string LoadText(string resourceName)
    {
        string data = null;

        data = dbFile.LoadText(resourceName);

        if (data != null)
            return data;

        string name = Path.GetFileNameWithoutExtension(resourceName);
        TextAsset textRes = Resources.Load<TextAsset>(name);

        if (textRes != null)
        {
            return textRes.text;
        }

        return null;
    }

    public ChallengeBelt GetBeltById(string beltId)
    {
        // Returns null when no belt has the id, since List.Find yields the default value. Belts
        // must already be loaded.
        return Belts.Find(obj => obj.id == beltId);
    }

    public void LoadNations(string data)
    {
        CSVImporter importer = new CSVImporter(data, true, true);
        Nations = importer.Parse<Nation>();
        BuildNationMap();
    }

    void BuildNationMap()
    {
        NationsMap = new Dictionary<string, Nation>(Nations.Count);

        foreach (var nation in Nations)
        {
            // Dictionary.Add throws ArgumentException on a repeated nation id, so ids in the
            // nations data must be unique.
            NationsMap.Add(nation.id, nation);
        }
    }

    public void LoadTournamentsCategories(string data)
    {
        var importer = new CSVImporter(data, false, true);
        TournamentCategories = importer.Parse<TournamentCategory>();
        // Each category's index is its row position, so the third parsed row gets index 2.
        for (int i = 0; i < TournamentCategories.Count; i++)
            TournamentCategories[i].index = i;
    }

    public void LoadChallengeCategories(string data)
    {
        CSVImporter importer = new CSVImporter(data, true, true);
        ChallengeCategories = importer.Parse<ChallengeCategory>();
    }

    public void LoadChallengeBelts(string data)
    {
        CSVImporter importer = new CSVImporter(data, true, true);
        Belts = importer.Parse<ChallengeBelt>();
    }

    public void LoadMissions(string data)
    {
        CSVImporter importer = new CSVImporter(data, true, true);
        Missions = importer.Parse<MissionDesc>();
    }

    public void LoadModifiers(params string[] mods)
    {
        // Clear runs before any file is read, each file is then merged in argument order, and the
        // energy cap is applied after all of them.
        Modifiers.Clear();

        foreach (var mod in mods)
        {
            string dataRes = LoadText(mod);
            Modifiers.FromCSV(new CSVImporter(dataRes, true, true));
        }
        Modifiers.SetEnergyCap(Configuration.challengeEnergyCap);
    }

    List<T> LoadList<T>(string filename, System.Predicate<T> filter = null, bool friendlyRow = true) where T : CSVImport, new()
    {
        List<T> list = null;

        string rawData = LoadText(filename);
        CSVImporter importer = new CSVImporter(rawData, friendlyRow, true);
        list = importer.Parse<T>();

        // With a filter, only the matching rows are returned, as a new list from FindAll. Without
        // one, the parsed list is returned as is.
        if (filter != null)
            return list.FindAll(filter);

        return list;
    }
}
