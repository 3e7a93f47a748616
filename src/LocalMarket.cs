/*
 * Runs the local market screen, where the player browses stock characters by weight category in a
 * carousel while the centered character is shown on a 3D stage. Start wires the tab bar and the
 * carousel's centering callback, then RefreshPage sets up the stage, restores the saved carousel
 * index and registers for CHARACTER_BOUGTH. Outside the tutorial the market may first be
 * synchronized with the server before RefreshCategory fills the list. A purchase goes through a
 * gym slot check and GameActivities.BeginPurchase, then the boxer edit popup reads the product
 * from UIManager.Context.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;

public class LocalMarket : MonoBehaviour, EventPublisher.Listener {
	// Prefab references
	public GameObject stage;
	public GameObject scrollView;
	public GameObject boxerEditPopup;
	public GameObject btnClose;
	
	// List with category viewer, carousel based
	private UIArrayListWrapped listView;
	public TabBar tabs; // Input event
	
	// State
	private bool started;
	
	/// <summary>
	/// Carousel position, saved under "Market/Base/index" on closing and read back by RefreshPage
	/// so the screen reopens on the same character.
	/// </summary>
	private int currentSelIndex;
	private CharacterBase currentItem;
	public string cameraName = "CameraMarket";
	/// <summary>
	/// Percentage of listed characters that must be expired or hired before CheckRefresh asks for a
	/// server synchronization.
	/// </summary>
	public int refreshPercent = 80;
	
	void Start () {
		
		listView = scrollView.GetComponentInChildren<UIArrayListWrapped>();
		
		tabs.tabEventDelegate += OnCategoryChanged;
		
		currentSelIndex = 0;
		currentItem = null;
		
		// Each time the carousel finishes centering an item, OnSelectionChanged updates the index
		// and the staged character.
		scrollView.GetComponentInChildren<UICenterOnChild>().onFinished = OnSelectionChanged;
		
		started = true;
		RefreshPage();
	}
	
	
	private void RefreshContents() {
		// Does nothing until Start has run, since the list view is only looked up there.
		if(started) RefreshPage();
	}
	void OnDestroy() {
		EventPublisher.Unregister(this);
	}
	
	/// <summary>
	/// Counts every character in every category and how many are expired or hired, then compares
	/// with integer arithmetic. With 10 characters and 80 percent the threshold is 800/100 = 8;
	/// with 7 it is 560/100 = 5. An empty marketplace gives 0 &gt;= 0 and returns true.
	/// </summary>
	private bool CheckRefresh() {		
		// When TUTORIAL make the straightforward, no marketplace fetch
		CharacterBaseMarketplace marketBase = CharacterManager.Instance.BaseMarketplace;
		// A marketplace flagged forTutorial returns true without counting.
		if(marketBase.forTutorial) return true;
		
		int maxChars=0, currentChars = 0;
						
		foreach(string cat in CharacterAttributes.categories) {
			List<CharacterBase> chars = marketBase.GetCharactersByCategory(cat, false);				
			foreach(CharacterBase ch in chars)  {
				maxChars++;
				if(ch.expired  || ch.hired)
					currentChars++;
			}
		}
		
		return currentChars >=  (maxChars * refreshPercent)/100;
	}
	
	
	void OnClosing() {
		
		// free resources
		GetComponentInChildren<UIBoxerTexture>().Release();
		stage.GetComponent<Character3DSelection>().ResetRenderStage();
		
		// Current selected index
		UIManager.Context.SetInt("Market/Base/index",currentSelIndex);
		currentSelIndex = 0; // invalidate
		currentItem = null;
		
		//if the tutorial is not completed, we disable the arrows in case the player doesn't finish the tutorial
		if(!PlayerData.Instance.Tutorial.Completed)
			SingletonMonobehavior<Tutorial>.Instance.DisableAllArrows();
		
		// Pairs with the registration in RefreshPage, so events are handled only while the screen
		// is open.
		EventPublisher.Unregister(this);
	}
	
	
	/// <summary>
	/// Reads currentSelIndex before either branch below, since both reach RefreshCategory, which
	/// scrolls to that index.
	/// </summary>
	private void RefreshPage() {
		
		// Init the stage based in the prefab configuration
		this.stage.GetComponent<Character3DSelection>().InitRenderStage(cameraName, true);
		
		// Button textures
		this.GetComponentInChildren<UIBoxerTexture>().Init(this.stage.GetComponent<Character3DSelection>().currentCamera);
		
		// Restore scroll position
		currentSelIndex = UIManager.Context.GetInt("Market/Base/index");
		
		// Register events
		EventPublisher.Register(this,  
			GameEvent.CHARACTER_BOUGTH			
		);
		
		//check if tutorial
		if (SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsRunning)
			ShowTutorialMarket();
		else
			ShowNormalMarket();
		
		// Help Tutorial
		SingletonMonobehavior<Tutorial>.Instance.ShowHelpScreem(TutorText.HELP_BUYCENTRAL, false);
	}
	
	
	public void OnPublisherEvent(GameEvent gameEvent, params object[] args) {
		
		if(!this.enabled || !gameObject.activeSelf) return;
		
		if(SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsRunning)
		{
			// At the confirm-buy tutorial step a purchase sends the player to the boxers screen
			// instead of refreshing the list.
			if(SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsPhase(TutorialPhase.Step6_ConfirmBuy))
			{
				GameObject.Find("MainMenu").GetComponent<MainMenu>().GoToBoxers(null);
			}
		}
		else
		{
			// Refresh contents
			listView.Refresh();
		}
	}
	
	private void ShowTutorialMarket(){
		//Tuturial management
		btnClose.SetActive(false);
		SingletonMonobehavior<Tutorial>.Instance.MainTutorial.DoStep(TutorialPhase.Step4_ArrowMarket);		
		
		//refresh the category immediatley as the selected category is light
		RefreshCategory();
	}
	
	
	private void ShowNormalMarket(){
		listView.Contents = null;
		
		btnClose.SetActive(true);
		tabs.ResetBarState(); //reset the tab selection
		
		// When enough stock is expired or hired, the list is filled only after SynchronizeMarket
		// completes, through the MarketplaceUpdated coroutine, one frame later; otherwise the
		// current stock is shown at once.
		if(CheckRefresh()) {
			var cmd = CharacterManager.Instance.SynchronizeMarket();
			cmd.OnComplete += ((AsyncCommand obj) => {
				StartCoroutine("MarketplaceUpdated");
			});
			cmd.Send();
		} else {
			RefreshCategory();
		}
	}
	
	
	IEnumerator MarketplaceUpdated() {
		yield return null;
		RefreshCategory();
	}
	
	
	private void RefreshCategory() {
		
		// List all the characters
		var cat = this.tabs.selection;	
		var characters = CharacterManager.Instance.BaseMarketplace.GetCharactersByCategory(cat, !PlayerData.Instance.Tutorial.Completed);		
		listView.Contents = characters;
		listView.MoveTo(currentSelIndex);
		
	
		// Tutorial
		if(PlayerData.Instance.Tutorial.Completed) {
			Analytics.SendDesignEvent(Analytics.EventArea.GP,"MARKET_LOCAL", "View", tabs.selection);
		} else {
			// Before the tutorial is completed, the tab arrow is hidden on LIGHT and shown for
			// every other category.
			if(cat == "LIGHT") SingletonMonobehavior<Tutorial>.Instance.EnableTutorialArrow("TabsArrow", false);
			else SingletonMonobehavior<Tutorial>.Instance.EnableTutorialArrow("TabsArrow", true);
		}
	}
	
	/// <summary>
	/// Acts only when a tab becomes active, hiding the staged character so the previous category's
	/// one is not left shown.
	/// </summary>
	private void OnCategoryChanged(string tab, bool active) {
		if(active) {
			stage.GetComponent<Character3DSelection>().HideCharacter();
		
			RefreshCategory();
			
			// Tutorial
			if (!PlayerData.Instance.Tutorial.Completed)
				Analytics.SendOptionalEvent(Analytics.EventArea.NULL, "TUTORIAL", "Step4.1_op_ChangeCategory", true);			
		}
	}	
	private void OnSelectionChanged() {
		
		var selGO = scrollView.GetComponentInChildren<UICenterOnChild>().centeredObject;
		var ch = selGO.GetComponent<CharacterBaseShopItem>().product;
		
		// Records where the centered product sits in the current contents, so the position can be
		// saved on closing.
		currentSelIndex = listView.Contents.IndexOf(ch);
		
		stage.GetComponent<Character3DSelection>().ChangeCharacter(ch);		
	}
	
	
	/// <summary>
	/// The tutorial step advances on any buy tap, even when the slot check then fails.
	/// </summary>
	private void OnBuyItem(GameObject item) {
		
		//Tutorial
		if (SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsRunning)
			SingletonMonobehavior<Tutorial>.Instance.MainTutorial.DoStep(TutorialPhase.Step5_ArrowBuy);
		
		// currentItem is set only when a gym slot is free; OnBuyConfirm is the callback handed to
		// BeginPurchase.
		if(GetComponent<GymSlotCheck>().CheckEnoughtSlots()) {
			currentItem = item.GetComponent<CharacterBaseShopItem>().product;
			GameActivities.BeginPurchase(currentItem.price, OnBuyConfirm);			
		}
	}
	
	
	private void OnBuyConfirm() {
		
		UIManager.Context.SetObject("Market/Base/product", currentItem);
		
		UIManager.ShowView(boxerEditPopup, UIManager.OpenMode.View, null);
	}	
}
