/*
 * Holds the player's characters and their sales and keeps them in step with the server.
 * CharacterAttributes gathers shared constants. CharacterManager, a singleton, owns the roster, an
 * id lookup that also holds characters on sale, the sale lists, the marketplaces and the shared
 * VisualItemChanger. SynchronizeCharacters and SynchronizeMarket build GET commands whose
 * completion handlers parse the response. Active sales get timers, and when one fires the sale's
 * status is fetched again. Initialize must run before CreateCharacter, which reads the cached XP
 * table and configuration.
 */
using System;
using System.Collections.Generic;
using BC_Json;
using UnityEngine;
using Scm.Common.XmlConfig;

public class CharacterAttributes {
    public enum EStats { strength, stamina, agility, attack, defense }

    public const string LIGHT_CATEGORY   = "LIGHT";
    public const string MIDDLE_CATEGORY  = "MIDDLE";
    public const string HEAVY_CATEGORY   = "HEAVY";

    public const string InjuryMinor  = "minor";
    public const string InjuryAverage  = "average";
    public const string InjurySevere  = "severe";

    /// <summary>
    /// minItemSlot + maxItemSlot + 1 is 6, the length of slotsNames, and the equip screen sends one
    /// argument per slot in that range.
    /// </summary>
    public const int    minItemSlot		= 1;
    public const int    maxItemSlot      = 4;
    public const int    numStats		= 5;
    public const string LEVEL_NAME		= "level";
    public const string TRAINING_LEVEL_NAME = "training_level";
    public const int MIN_NICK_CHARS = 3;
    public const int MIN_NAME_CHARS = 3;
    public const int MAX_NICK_CHARS = 18;
    public const int MAX_NAME_CHARS = 18;
	public const int MAX_LEVELS = 50;


    public static readonly string[] info                  = new string[] { "name", "alias", "nation", "weight" };
    public static readonly string[] stats                 = new string[] { "strength", "stamina", "agility", "attack", "defense" };
    public static readonly int[]    equipmentBaseLevels   = new int[]    { 0, 0, 0, 0, 0, 0 };

    public static readonly string[] categories			= { LIGHT_CATEGORY, MIDDLE_CATEGORY, HEAVY_CATEGORY };
    public static readonly string[] slotsNames            = { "slot0", "slot1", "slot2", "slot3", "slot4", "slot5" };
}

public class CharacterManager : Singleton<CharacterManager> {
    public  Equipments          equipments;

    private XpTable             xpTable;
    private GameConfiguration   config;
    private CharacterBaseMarketplace _baseMarketplace;
    private CharacterList       _characterList;
    private CharacterSales      _sales;
    private WorldMarketplace    _worldMarketplace;

    /// <summary>
    /// Indexes every parsed character by id, including those on sale that are kept out of
    /// _characterList; each sale is joined to its character through it.
    /// </summary>
    private Dictionary<string, Character> _lookup;
    /// <summary>
    /// Sales whose timer is running; a sale leaves this list when its timer fires and returns only
    /// if the server reports it still open.
    /// </summary>
    private List<CharacterOnSale> _activeSales;

    private VisualItemChanger  _visualChanger;

    public event Action OnSalesChanges;

    public void Initialize() {
        xpTable = Singleton<GameDatabase>.Instance.XpChart;
        config = Singleton<GameDatabase>.Instance.Configuration;
        equipments.Init();
    }

    public CharacterManager() {
        _baseMarketplace        = new CharacterBaseMarketplace();
        _worldMarketplace       = new WorldMarketplace();
        _lookup                 = new Dictionary<string, Character>(16);
        _activeSales            = new List<CharacterOnSale>(16);
        _characterList          = new CharacterList();
        _visualChanger          = new VisualItemChanger(this);
        _sales                  = new CharacterSales();
        equipments              = new Equipments();
    }

    public static Character CreateCharacter() {
        // Reads fields set in Initialize, so calling this earlier fails on a null configuration.
        return new Character(Singleton<CharacterManager>.Instance.xpTable,
            Singleton<CharacterManager>.Instance.config.energyMax, 
            Singleton<CharacterManager>.Instance.config.energyRechargeRate);
    }

    public static Character CurrentCharacter() {
        // Returns null when no manager instance exists; CurrentCategory has no such check.
        if (Singleton<CharacterManager>.Instance != null)
            return Singleton<CharacterManager>.Instance._characterList.currentSelect;
        return null;
    }

    public static string CurrentCategory() {
        return Singleton<CharacterManager>.Instance._characterList.currentSelect.Weight;
    }

    public static void SetCurrent(Character current) {
        var previous = Singleton<CharacterManager>.Instance._characterList.currentSelect;
        Singleton<CharacterManager>.Instance._characterList.currentSelect = current;
        // The event fires and the id is stored only on a real change; LoadSelection restores this
        // id on the next load.
        if (current != previous) {
            Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CHARACTER_SELECTION_CHANGED);
            Singleton<PlayerData>.Instance.LocalData.SetString("CurrentBoxer", current.id);
        }
    }

    public static VisualItem GetDefaultItem(string weight, EquipmentClass itemClass) {
        return Singleton<CharacterManager>.Instance.equipments.GetDefaultItem(weight, itemClass);
    }

    public CharacterBaseMarketplace BaseMarketplace { 
        get { return _baseMarketplace; }
    }

    public WorldMarketplace WorldMarket {
        get { return _worldMarketplace; }
    }

    public CharacterList Characters {
        get { return _characterList; }
    }

    public CharacterSales Sales {
        get { return _sales; }
    }
    
    public Character GetCharacterById(string characterId) { 
        Character character;
        if (_lookup.TryGetValue(characterId, out character))
            return character;
        // Unknown ids log a warning and return null instead of throwing.
        Debug.LogWarning("Character " + characterId + " not found");
        return null;
    }

    public int GetMaxBoxerLevel() {
        // Starts at 0, so an empty roster reports level 0; only characters in the roster are
        // counted.
        var max = 0;
        foreach (var character in _characterList) {
            if (character.level > max)
                max = character.level;
        }
        return max;
    }

    public void BackToGym(CharacterOnSale onSale) {
        // Returns the character to the roster and drops the sale from both lists.
        _characterList.InsertCharacter(onSale.character);
        _sales.Remove(onSale);
        _activeSales.Remove(onSale);
        if (OnSalesChanges != null) OnSalesChanges();
    }

    public VisualItemChanger VisualChanger {
        get { return _visualChanger; }
    }

    public void AddToSales(CharacterOnSale onSale) {
        _sales.Insert(onSale);
        AddToActiveSales(onSale);
        if (OnSalesChanges != null) OnSalesChanges();
    }

    public void AddCharacter(Character character) {
        _characterList.AddCharacter(character);
        // Dictionary.Add throws if the id is already present, so each character can be added only
        // once.
        _lookup.Add(character.id, character);
    }

    private void AddToActiveSales(CharacterOnSale onSale) {
        // The timer is named with the sale id, which OnSaleExpired uses to find the sale again.
        onSale.timer = Singleton<TimerManager>.Instance.AddTimer(onSale.saleId, onSale.endDate);
        onSale.timer.onCompleted += OnSaleExpired;
        onSale.IsActive = true;
        _activeSales.Add(onSale);
    }

    public void Sold(CharacterOnSale onSale) {
        _sales.Remove(onSale);
        _activeSales.Remove(onSale);
        // A sold character leaves the lookup and loses its challenges and its pending training and
        // minigame activities.
        _lookup.Remove(onSale.character.id);
        Singleton<ChallengeManager>.Instance.RemoveBoxerChallenges(onSale.character);
        Singleton<TrainingManager>.Instance.CancelPendingActivities(onSale.character);
        Singleton<MiniGameManager>.Instance.CancelPandingActivities(onSale.character);
        if (OnSalesChanges != null) OnSalesChanges();
    }

    public int TotalSalesCount {
        get { return _sales.Count; }
    }

    public void ResetState() {
        _sales.Clear();
        _activeSales.Clear();
        _characterList.Clear();
        _baseMarketplace.Clear();
        _lookup.Clear();
        // Also closes any open equipment edit session.
        _visualChanger.EndEdit();
    }

    private void OnSaleExpired(ManagedTimer timer) {
        // No match means the sale already left the active list, and the event is ignored;
        // otherwise the sale is dropped and checked again on the server.
        int index = _activeSales.FindIndex( obj => obj.saleId == timer.Name);     
        if (index >= 0) {
            CharacterOnSale activity = _activeSales[index];
            _activeSales.RemoveAt(index);
            CheckSaleStatusOnServer(activity);
        }
    }

    public void LoadSelection() {
        Character selected = null;
        if (Singleton<PlayerData>.Instance.LocalData.HasKey("CurrentBoxer")) {
            string id = Singleton<PlayerData>.Instance.LocalData.GetString("CurrentBoxer");
            if (id != null && id != string.Empty) { 
                _lookup.TryGetValue(id, out selected);
            }
        }
        // Falls back to the first roster character when no id is stored or the stored id is
        // unknown, and stores that choice; with an empty roster the selection stays null.
        if (selected == null && _characterList.Count > 0) {
            selected = _characterList.Get(0);
            Singleton<PlayerData>.Instance.LocalData.SetString("CurrentBoxer", selected.id);
        }
        _characterList.currentSelect = selected;
    }

    public AsyncCommand SynchronizeCharacters() {
        var command = new ChallengeCommand(HttpVerb.Get, "/me/characters");
        command.OnComplete += OnCharactersData;
        return command;
    }

    public AsyncCommand SynchronizeMarket() {
        // Timers from the previous market data are unregistered before new data is requested;
        // OnMarketData registers the new ones.
        if (_baseMarketplace != null)
            _baseMarketplace.UnregisterTimers();
        var command = new ChallengeCommand(HttpVerb.Get, "/marketplace/base/market");
        command.OnComplete += OnMarketData;
        return command;
    }

    public void Update() {
        // For every roster character not on sale, energy is recharged up to the current server
        // tick count, recharges are reported to analytics, and the injury state is updated.
        var time = ChallengeClient.Now;
        long ticks = DateTimeUtils.Ticks(time);
        foreach (var character in _characterList) {
            if ( !character.isOnSale ) {
                int recharged = character.energy.Recharge(ticks);
                if (recharged > 0)
                    Analytics.Source("energy", recharged, "EnergyShop", character.Weight + "RechargeEnergy");
                character.UpdateInjured(time);
            }
        }
    }

    private void ParseSales(IList<object> jsonData) {
        var now = ChallengeClient.Now;
        foreach (object json in jsonData) {
            CharacterOnSale onSale = new CharacterOnSale();
            onSale.ParseFromJSON(json);
            // The indexer throws if the sale's character was not parsed first, which is why
            // OnCharactersData parses characters before sales.
            onSale.character = _lookup[onSale.characterId];
            // Only sales that are still open and not sold get a timer; expired or sold ones stay
            // only in _sales.
            onSale.IsActive  = now < onSale.endDate;
            _sales.Insert(onSale);
            if (onSale.IsActive && !onSale.IsSold)
                AddToActiveSales(onSale);
        }
    }
    private void ParseCharacterData(IList<object> jsonData) {
        if (jsonData == null )
            return;
        for (int n = 0; n < jsonData.Count; n++) {
			// Characters on sale go into the lookup only; the roster is sorted once after all are
			// added.
			Character character = ParseCharacter(jsonData[n] as BC_Json.JsonObject, true, true);
            _lookup.Add(character.id, character);
            if (!character.isOnSale) {
                _characterList.AddCharacter(character);
            }
        }
        _characterList.Sort();
    }

    private void ParseTraining(JsonObject data) {
        if (data.ContainsKey("trainings"))
            Singleton<TrainingManager>.Instance.SynchronizeTrainingActivities(data["trainings"]);
        
        if (data.ContainsKey("minigames"))
            Singleton<MiniGameManager>.Instance.ParseMinigameStatus(data["minigames"]);
    }

    private void ParseEnergy(object data) {
        var list = data as Dictionary<string, object>;
        if (list != null) {
            foreach (var pair in list) {
                Character character;
                if (_lookup.TryGetValue(pair.Key, out character)) {
                    // Only recharge amounts for known characters are reported, and the values are
                    // not applied to the characters here.
                    var recharged = BC_Json.utils.ParseInt(pair.Value);
                    Analytics.Source("energy", recharged, "EnergyShop", character.Weight + "RechargeEnergy");
                }
            }
        }
    }

    private void OnCharactersData(AsyncCommand cmd) {
        var resultlist = cmd.GetJsonObject();
        ParseCharacterData(resultlist.GetList("characters"));
        ParseSales(resultlist.GetList("sales"));
        ParseTraining(resultlist);
        if (resultlist.ContainsKey("energy"))
            ParseEnergy(resultlist["energy"]);
    }

    private void OnMarketData(AsyncCommand cmd) {
        _baseMarketplace.ParseFromJSON(cmd.Result);
        _baseMarketplace.RegisterTimers();
    }

    private void CheckSaleStatusOnServer(CharacterOnSale activity) {
        var command = new ChallengeCommand(HttpVerb.Get, "/marketplace/sales/status");
        command.SetArg("sale_id", activity.saleId);
        command.background = true;
        command.Send();
        // "sold" marks the sale sold, "expired" deactivates it and notifies listeners, and any
        // other status restarts its timer through AddToActiveSales.
        command.OnComplete += (obj) => {
            var json = obj.GetJsonObject();
            var status = json.ParseString("status");
            if (status == "sold")
                activity.IsSold = true;
            else if (status == "expired") {
                activity.IsActive = false;
                if (OnSalesChanges != null) OnSalesChanges();
            } else
                AddToActiveSales(activity);
        };
    }

    public static Character ParseCharacter(JsonObject characterData, bool is_player = false, bool use_items = true) {
        if ( characterData != null) {
            var character = new Character(Singleton<GameDatabase>.Instance.XpChart, Singleton<GameDatabase>.Instance.Configuration.energyMax,
                Singleton<GameDatabase>.Instance.Configuration.energyRechargeRate);
            character.FromJSON(characterData, Singleton<GameDatabase>.Instance.XpChart);
            // Fight items missing from the shop catalog are dropped; the loop runs backwards so
            // RemoveAt shifts only entries already checked, e.g. removing index 2 of 4 leaves 0
            // and 1 still to check.
            if (use_items) {
                ShopCatalog catalog = Singleton<GameDatabase>.Instance.ShopDB;
                List<string> consumables = character.fightItems;
                for (int n = character.fightItems.Count - 1; n >= 0; n--) {
                    if (catalog.GetProductById(consumables[n]) == null) {
                        consumables.RemoveAt(n);
                    }
                }
            } else {
                character.fightItems.Clear();
            }
            // Only player characters take their id from the JSON.
            if ( is_player ) {
                character.id = characterData.ParseID("id");
            }
            SetupCharacterEquipments(characterData, character, is_player);
            return character;
        }
        return null;
    }
    private static void SetupCharacterEquipments(JsonObject json, Character character, bool isPlayer) {
        // Default visuals are set first, so slots with no listed item keep the default.
        character.SetDefaultVisuals();
        IList<object> visualItems = json.GetList("visual_items");
        if (visualItems != null) {
            if (isPlayer) {
                // Player items come from the inventory, and unknown ids are skipped.
                Inventory inventory = Singleton<PlayerData>.Instance.Inventory;
                for (int n = 0; n < visualItems.Count; n++) {
                    VisualItem v = inventory.GetVisualItemById(visualItems[n] as String);
                    if (v != null) {
                        character.SetVisualItem(v, false);
                    }
                }
                character.UpdateStats();
            } else {
                // For other characters, items come from the shop catalog with the level at the
                // same index of visual_levels, and empty ids are skipped.
                IList<object> visualLevels = json.GetList("visual_levels");
                ShopCatalog shopDB = Singleton<GameDatabase>.Instance.ShopDB;
                character.ResetStatsModifiers();
                for (int n = 0; n < visualItems.Count; n++) {
                    String itemId = visualItems[n] as String;
                    if (!String.IsNullOrEmpty(itemId)) {
                        character.SetVisualItem(shopDB.GetProductById(itemId), utils.ParseInt(visualLevels[n]));
                    }
                }
                character.UpdateStats();
            }
        }
    }
}
