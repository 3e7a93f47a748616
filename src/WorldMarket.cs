/*
 * Browses and buys characters that other players have put up for sale. WorldMarketData holds one
 * listing parsed from JSON, and two server commands browse a weight category and buy a listing.
 * WorldMarketplace keeps one list per category and selects it before querying the server, then
 * refills it from the reply. WorldMarket binds that adapter to a ListView, fetches on tab changes
 * or after the panel is reopened, and runs the buy flow: slot check, BeginPurchase, buy command,
 * then marking the row hired or sold. A successful buy publishes CHARACTER_BOUGTH, which the local
 * market listens for.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class WorldMarketData : JsonParsable {
	public string id;
	public string promoCode;
	public VirtualCurrency.Credits price;
	public DateTime startDate; 	
	public DateTime endDate;	
	public string sellerID;
	public Character character;
	public bool sold;
	public bool hired;
	
	public string category {
		get { return this.character.Weight; }
	}
	
	/// <summary>
	/// Price parses its own fields from the same object; character is set only when the "character"
	/// key is present.
	/// </summary>
	public void ParseFromJSON(object data) {
		
		var pvars = data as BC_Json.JsonObject;
		
		id = pvars.ParseString("id");
		price.ParseFromJSON(pvars);
		
		startDate = pvars.ParseTime("startDate");
		endDate = pvars.ParseTime("endDate");
		promoCode = pvars.ParseString("promoCode");
		sellerID = pvars.ParseString("sellerID");
		sold = pvars.ParseBool("sold");
		hired = pvars.ParseBool("hired");
		
		if(pvars.ContainsKey("character")) 
			character = CharacterManager.ParseCharacter(pvars.GetObject ("character"),false,false);
	}	
}


class CharacterShopQuery : ChallengeCommand {	
	public CharacterShopQuery(string weightCategory) : base(HttpVerb.Get,"/marketplace/world/browse") 
	{ 
		this.SetArg("category", weightCategory);
	}	
}

class BuyUserMadeCharacter : ChallengeCommand {	
	/// <summary>
	/// Identifies the sale by id, seller and weight category; MakePurchase adds the cost arguments
	/// before sending.
	/// </summary>
	public BuyUserMadeCharacter(WorldMarketData item) : base(HttpVerb.Post,"/marketplace/world/buy") 
	{ 
		SetArg("sale_id", item.id);
		SetArg("seller_id", item.sellerID);
		SetArg("category", item.category);
	}	
}


/// <summary>
/// The adapter's backing array is swapped among three per-category lists, so each category keeps
/// its last fetched listings.
/// </summary>
public class WorldMarketplace : ArrayListAdapter<WorldMarketData> {

	private List<WorldMarketData> lightBoxers;
	
	private List<WorldMarketData> middleBoxers;
	
	private List<WorldMarketData> heavyBoxers;
	
	private Action onLoaded;
	
	
	public WorldMarketplace()
	{
		lightBoxers = new List<WorldMarketData>(20);
		middleBoxers = new List<WorldMarketData>(20);
		heavyBoxers = new List<WorldMarketData>(20);
	}
	
	/// <summary>
	/// Selecting the list and invalidating the view before the query keeps the category's earlier
	/// listings visible until the reply arrives. Any category other than LIGHT, MIDDLE or HEAVY
	/// leaves the current list selected.
	/// </summary>
	public void FetchNewBoxers(string cat) {
		if(cat == "LIGHT") array = lightBoxers;
		else if(cat == "MIDDLE") array = middleBoxers;
		else if(cat == "HEAVY") array = heavyBoxers;
		
		NotifyDataInvalidated();
		
		var http = new CharacterShopQuery(cat);
		http.OnComplete += HandleFetchSuccess;
		http.Send();
	}

	void HandleFetchSuccess (AsyncCommand cmd) {
		var httpCommand = cmd as HttpCommand;
		// A cached reply replaces the list only when it is empty; otherwise the held listings
		// stay. NotifyDataChanged is raised either way.
		if(array.Count == 0 || !httpCommand.IsFromCache) {
			BC_Json.JsonObject result = httpCommand.GetJsonObject();
			IList<object> characterList = result.GetList("characterList");
			// Cleared before adding, so a reply without characterList leaves the category empty.
			array.Clear ();
			if(characterList!=null && characterList.Count > 0) {				
				foreach(object serverCharacter in characterList) {
					WorldMarketData c= new WorldMarketData();
					c.ParseFromJSON(serverCharacter);
					Add(c);
				}
			}
		} 
		NotifyDataChanged(true);						
	}
}

public class WorldMarket : MonoBehaviour {
	// Shops
	public GameObject scrollView;
	
	// backgrounds
	public GameObject pageTitle;
	public GameObject detailsView;
	
	// CategoryElements
	public TabBar tabs;
	public AudioClip boughtClip;
	private GameObject no_boxers;
	
	
	// state
	private GameObject lastSelection;
	private bool started;
	/// <summary>
	/// When true, the next RefreshCategory fetches; set in Start and on panel close, cleared by
	/// each fetch, so reopening triggers one new fetch.
	/// </summary>
	private bool refreshContents;
	
	private ListView listView;
	WorldMarketplace shopItems;
	/// <summary>
	/// Subscribes to the shared adapter from CharacterManager; OnDestroy unsubscribes and detaches
	/// it from the list view.
	/// </summary>
	void Awake() {
		shopItems = CharacterManager.Instance.WorldMarket;
		if(shopItems != null)shopItems.onDataSetChanged += HandleonDataSetChanged;
	}
	
	void Start () {
		listView = GetComponent<ListView>();
		listView.SetScrollView(scrollView);
		listView.adapter = shopItems;
		tabs.tabEventDelegate += OnCategoryChanged;
		no_boxers = transform.Find("no_boxers").gameObject;
		
		started = true;
		refreshContents= true;
		RefreshCategory();
	}
	
	void OnDestroy() {
		listView.adapter = null;
		if(shopItems != null)shopItems.onDataSetChanged -= HandleonDataSetChanged;
	}

	void HandleonDataSetChanged (bool force) {
		// Only shows the empty message; FetchNewBoxers hides it before each query.
		if(shopItems.Count  == 0) ShowNoBoxer(true); 
	}
	
	// Sent by UIManager when this panel is closed.
	private void OnChangePanel()
	{
		//Reset the focused gameobject
		lastSelection = null;
		refreshContents= true;
	}
	
	private void ShowNoBoxer(bool show) {
		no_boxers.SetActive(show);
		if(show) { 
			no_boxers.GetComponentInChildren<TextBaloon>().SetLocalizedText("TXT_shop_noboxers"); 
		} else {	
			// Hiding the empty message also shows the world market help screen.
			SingletonMonobehavior<Tutorial>.Instance.ShowHelpScreem(TutorText.HELP_BUYWORLD, false);
		}
	}
	
	private void RefreshContents() {
		if(started) RefreshCategory();
	}
	
	private void RefreshCategory() {
		if(tabs.selection != null && refreshContents)  {
			FetchNewBoxers();
		}
	}
	
	private void OnCategoryChanged(string tab, bool active) {
		if(active)
			FetchNewBoxers();
	}
	
	
	private void FetchNewBoxers() {
		refreshContents = false;
		ShowNoBoxer(false);		
		shopItems.FetchNewBoxers(this.tabs.selection);		
		Analytics.SendDesignEvent(Analytics.EventArea.GP,"MARKET_WORLD", "View", tabs.selection);
	}

	/// <summary>
	/// Hands the listing's character to the details view under "CharacterViewData" and opens it as
	/// a subpanel.
	/// </summary>
	private void OnMarketInfo(GameObject obj) {
		lastSelection = obj;
		
		// Let's prepare the character dialog
		var item = obj.GetComponentInChildren<CharacterMarketplaceItem>().item;
		UIManager.Context.SetObject("CharacterViewData", item.character );
		UIManager.ShowView(detailsView, UIManager.OpenMode.SubPanel, null);
		
		Analytics.SendDesignEvent(Analytics.EventArea.GP, "MARKET_WORLD", "Boxer_Info", "View");
	}
	
	/// <summary>
	/// lastSelection is kept because the purchase callbacks read the row from it later.
	/// </summary>
	private void OnMarketBuy(GameObject obj) {
		lastSelection = obj;
		if(GetComponent<GymSlotCheck>().CheckEnoughtSlots()) {
			var item = lastSelection.GetComponentInChildren<CharacterMarketplaceItem>().item;
			GameActivities.BeginPurchase(item.price, MakePurchase);		
		}
	}

	private void MakePurchase() {		
		var item = lastSelection.GetComponentInChildren<CharacterMarketplaceItem>().item;
		var cmd = new BuyUserMadeCharacter(item);
		// The cost sent is taken from GameActivities.LastPrice, not from the listing itself.
		cmd.SetArg("cost.coins", GameActivities.LastPrice.coins);
		cmd.SetArg("cost.gems", GameActivities.LastPrice.gems);
		
		cmd.OnComplete += HandleBuyCommandNotifySuccess;
		cmd.OnFailure += HandleBuyCommandNotifyFailure;
		cmd.Send();
	}

	void HandleBuyCommandNotifyFailure (AsyncCommand command) {
		var row = lastSelection.GetComponent<CharacterMarketplaceItem>();
		
		// MARKET_NO_PRODUCT and status 2004 both mark the row sold and show the not-available
		// alert, which calls OnDialogClosed here; any other status is logged and shows the generic
		// server error dialog.
		switch(command.Status) {
		case (int)RemoteResult.MARKET_NO_PRODUCT:
		case 2004:
			row.item.sold = true;
			row.Refresh();
			string text = TextManager.GetText("TXT_error_mktplace_not_avail");
			UIManager.ShowAlert(text, gameObject, "OnDialogClosed" );
			break;
		default:
			DbgUtil.Error("Invalid world marketplace error " + command.Status.ToString());
			GameManager.Instance.ShowServerErrorDialog();
			break;
		}
	}

	/// <summary>
	/// The character is added and stats updated before CHARACTER_BOUGTH is published, so listeners
	/// find it already in the roster.
	/// </summary>
	void HandleBuyCommandNotifySuccess (AsyncCommand command) {
		var row = lastSelection.GetComponent<CharacterMarketplaceItem>();
		row.item.hired = true;
		row.Refresh();
		
		BC_Json.JsonObject result = command.GetJsonObject();
		ServerBalance balance = ServerBalance.ParseFromJSON(result);
		Character newBoxer = CharacterManager.ParseCharacter(result.GetObject("character"), true, true);
		
		GameActivities.ApplyPriceCost("Market", "WORLD_" + row.item.category, balance);		
		CharacterManager.Instance.AddCharacter(newBoxer);
		PlayerData.Instance.Stats.UpdateWorldMarketBuy(newBoxer.Weight);
		
		Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CHARACTER_BOUGTH, newBoxer);
		
		NGUITools.PlaySound(boughtClip);//sound of purchasing
		SingletonMonobehavior<Tutorial>.Instance.ShowTutor(TutorText.HELP_BOXER_HIRED, null, null);
		Analytics.SendValueEvent(Analytics.EventArea.GP,"MARKET_WORLD","Buy", newBoxer.Weight);

		// Reports the new character's energy value as an energy source tagged Market.
		Analytics.Source("energy", newBoxer.energy.value, "Market", newBoxer.Weight);	
	}
	
	
	
}
