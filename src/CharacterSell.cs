/*
 * Runs the sell screen: a centered list of the player's characters and current sales, a 3D preview
 * of the centered entry, and the actions on each entry. RefreshPageContents fills the adapter with
 * the sales plus a new CharacterOnSale per owned character, sorts it, and recenters on the id
 * remembered under Market/Sell/Selection. OnClosing stores that id again and empties the list.
 * OnItemSell keeps the tapped entry in lastItem and either opens sell options, completes a sold
 * sale, or tries to bring an inactive one back to the gym. The transaction callbacks then read
 * lastItem and reset it to null when done.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using BC_Json;
using UnityEngine;

public class CharacterSell : MonoBehaviour
{
	public GameObject stage;
	public GameObject scrollView;
	public GameObject sellOptionsView;
	public GameObject no_boxers;
	public string cameraName = "CameraLarge";
	
	private ListView listView;
	private ArrayListAdapter<CharacterOnSale> listAdapter;
	private bool started = false;
	/// <summary>
	/// The transaction handlers read this when their reply arrives, so it must still hold the entry
	/// their transaction was started for.
	/// </summary>
	private CharacterOnSale lastItem = null;

	private void OnChangePanel()
	{
		lastItem = null;
	}

	private void OnClosing()
	{
		GetComponentInChildren<UIBoxerTexture>().Release();
		stage.GetComponent<Character3DSelection>().ResetRenderStage();
		// A negative centered index means nothing is centered; the stored selection is then
		// cleared, so the next opening starts at the first entry.
		if(listView.centeredItem >= 0)
		{
			CharacterOnSale selected = listAdapter[listView.centeredItem];
			UIManager.Context.SetString("Market/Sell/Selection", selected.characterId);
		}
		else
		{
			UIManager.Context.SetString("Market/Sell/Selection", null);
		}

		// RefreshPageContents appends without clearing, so emptying the list here keeps every
		// entry from being duplicated on the next opening.
		listAdapter.Clear();
		listAdapter.NotifyDataInvalidated();
	}
	

	void Start()
	{
		listAdapter = new ArrayListAdapter<CharacterOnSale>(16);
		listView = GetComponent<ListView>();
		listView.adapter = listAdapter;
		listView.autoCenter = true;
		listView.onCentered = OnSelectionChanged;
		listView.SetScrollView(scrollView);
		started = true;
		RefreshPageContents();
	}

	private void RefreshContents()
	{
   		Analytics.SendDesignEvent(Analytics.EventArea.GP, "MARKET_SELL", "View");
		
		// Before Start the adapter and list view are not set up, so the first fill is left to
		// Start.
		if (started) RefreshPageContents();
	}
	
	private bool CheckCanSellBoxers()
	{
		CharacterList characterList = Singleton<CharacterManager>.Instance.Characters;
		CharacterSales characterSales = Singleton<CharacterManager>.Instance.Sales;
		// Selling needs a second character or an existing sale: one owned character and no sales
		// shows the no-boxers balloon and returns false.
		if ((characterList.Count <= 1) && (characterSales.Count <= 0))
		{
			no_boxers.SetActive(true);
			no_boxers.GetComponentInChildren<TextBaloon>().SetLocalizedText("TXT_sell_noboxers");
			return false;
		}
		
		no_boxers.SetActive(false);
		return true;
	}

	private void RefreshPageContents()
	{
		stage.GetComponent<Character3DSelection>().InitRenderStage(cameraName, true);
		GetComponentInChildren<UIBoxerTexture>().Init(stage.GetComponent<Character3DSelection>().currentCamera);

		Character currentCharacter = CharacterManager.CurrentCharacter();
		CharacterList list = Singleton<CharacterManager>.Instance.Characters;
		CharacterSales sales = Singleton<CharacterManager>.Instance.Sales;
		
		listAdapter.Add(sales.List);
		for(int i = 0; i < list.Count; ++i)
		{
			// Owned characters are wrapped afresh on every refresh; the second argument flags the
			// one currently in use.
			CharacterOnSale onSale = new CharacterOnSale(list.Get(i), list.Get(i) == currentCharacter);
			listAdapter.Add(onSale);
		}

		listAdapter.Sort(CharacterSort);
		listAdapter.NotifyDataChanged(true);

		string lastSaleId = UIManager.Context.GetString("Market/Sell/Selection");
		int autoSelectedIndex = 0;
		if (lastSaleId != null)
		{
			autoSelectedIndex = listAdapter.FindIndex(delegate(CharacterOnSale onSale) {
				return lastSaleId == onSale.characterId; 
			});

			// A remembered id no longer in the list makes FindIndex negative, and the list then
			// falls back to the first entry.
			if (autoSelectedIndex < 0) autoSelectedIndex = 0;
		}

		listView.Recenter(autoSelectedIndex, true);
		
		//Tutorial help
		if(CheckCanSellBoxers())
		{
			// The sell help is offered only when selling is possible.
			Tutorial.Instance.ShowHelpScreem(TutorText.HELP_SELLWORLD);
		}
	}

	/// <summary>
	/// Higher SortValue sorts first; for example, values 3 and 1 return -1, so the 3 comes first.
	/// Ties order by earlier end date when s1 is on sale, otherwise by earlier creation date.
	/// </summary>
	static int CharacterSort(CharacterOnSale s1, CharacterOnSale s2)
	{
		int v1 = s1.SortValue();
		int v2 = s2.SortValue();

		if (v1 == v2)
		{
			if (s1.IsOnSale) return DateTime.Compare(s1.endDate, s2.endDate);
			else return DateTime.Compare(s1.character.created, s2.character.created); 
		}
		else if(v1 > v2) return -1;
		else return 1;
	}

	void OnSelectionChanged()
	{
		int selected = listView.centeredItem;
		// An out-of-range or negative centered index hides the preview instead of reading the
		// adapter.
		if ((selected < 0) || (selected >= listAdapter.Count))
		{
			stage.GetComponent<Character3DSelection>().HideCharacter();
		}
		else
		{
			CharacterOnSale model = listAdapter[selected];
			stage.GetComponent<Character3DSelection>().ChangeCharacter(model.character);
		}
	}

	void OnItemSell(GameObject saleItem)
	{
		CharacterOnSale selected = saleItem.GetComponent<CharacterSaleItem>().item;
		lastItem = selected;

		// Entries not on sale open the options panel, sold sales are completed, inactive sales are
		// offered back; an active unsold sale does nothing.
		if (!selected.IsOnSale)
		{
			Analytics.SendDesignEvent(Analytics.EventArea.GP, "MARKET_SELL", new object[] {"Choose", selected.category});
			// The options panel reads the chosen entry back from this context key.
			UIManager.Context.SetObject("Market/Sell/Character", selected);
			UIManager.ShowView(sellOptionsView, UIManager.OpenMode.SubPanel);
		}
		else if (selected.IsSold)
		{
			CharacterSellCompleteTransaction transaction =
				new CharacterSellCompleteTransaction(selected);
			transaction.OnComplete += HandleSellCompleteOnComplete;
			transaction.Send();
		}
		else if (!selected.IsActive)
		{
			TryRedeemItem();
		}
	}

	void TryRedeemItem()
	{
		int numSlots = Singleton<PlayerData>.Instance.GymSlotCount;
		int maxSlots = Singleton<GameDatabase>.Instance.BoxerSlotsConfig.numSlots;
		
		// Bringing a boxer back needs a free gym slot: with 3 slots and 2 characters the put-back
		// is sent. When full, the buy-slot hint appears only if more slots can still be bought,
		// otherwise an alert.
		if (Singleton<CharacterManager>.Instance.Characters.Count < numSlots)
		{
			CharacterPutBack transaction =
				new CharacterPutBack(lastItem);
			transaction.OnComplete += HandleButBackToGymOnComplete;
			transaction.OnFailure += HandleButBackToGymFailed;
			transaction.Send();
		}
		
		else if (numSlots < maxSlots) 
		{
			UIManager.ShowActionDialog(TextManager.GetText("HINT_BUY_SLOT"), TextManager.GetText("TXT_goto_boxers"), 
			                           this, "OnGotoBoxerAction");
			Analytics.SendDesignEvent(Analytics.EventArea.GP, "HINT", new object[] {"BuySlot", "View"});
		}
		else 
		{
			UIManager.ShowLocalizedAlert("TXT_nobringback", null, "OnDialogClosed");
		}
	}

	public void OnGotoBoxerAction(GameObject dlg)
	{
		Analytics.SendDesignEvent(Analytics.EventArea.GP, "HINT", new object[] {"BuySlot", "Use"});
		UIManager.Instance.GetMenuBar().ActivateTab("tab_boxers");
		UIManager.Context.SetBool("BoxerSelFreeSlotMode", true);
	}

	void HandleButBackToGymOnComplete(AsyncCommand command)
	{
		// lastItem is still read for analytics after Reset, so it is cleared only at the end.
		Singleton<CharacterManager>.Instance.BackToGym(lastItem);
		lastItem.Reset();
		listAdapter.Sort(CharacterSort);
		listAdapter.NotifyDataChanged(true);
		listView.Recenter(-1, true); // Recenter ignoring position of item
		
   		Analytics.SendDesignEvent(Analytics.EventArea.GP, "MARKET_SELL", new object[] {"GetBack", lastItem.category});
   		Analytics.Source("energy", lastItem.character.energy.value, "Market", lastItem.character.Weight);

		lastItem = null;
	}

	void HandleButBackToGymFailed(AsyncCommand command)
	{
		// Only this status marks the entry sold and refreshes the list; any other status goes to
		// the generic server error dialog.
		if (command.Status == 2004)
		{
			// Boxer was already sold
			lastItem.IsSold = true;
			listAdapter.NotifyDataChanged(true);
			Debug.LogWarning(string.Format("PUT BACK FAILED. Boxer {0} User {1} was sold", lastItem.characterId, Singleton<PlayerData>.Instance.Player.userID));
			UIManager.ShowLocalizedAlert("TXT_error_mktplace_not_avail", null, "OnDialogClosed");
			return;
		}
		
		// Another error
		DbgUtil.Error("Invalid sell command error: " + command.Status.ToString());
		GameManager.Instance.ShowServerErrorDialog();
	}
	
	void HandleSellCompleteOnComplete(AsyncCommand command)
	{
		// The row index is captured before lastItem is cleared, since the gain animation and the
		// delayed removal both need that row.
		int lastPosition = listAdapter.IndexOf(lastItem);
 		PlayerData playerData = Singleton<PlayerData>.Instance;

		Singleton<CharacterManager>.Instance.Sold(lastItem);
		// The balance parsed from the reply is applied both as gains for reporting and to the
		// player's credits.
		ServerBalance balance = ServerBalance.ParseFromJSON(command.GetJsonObject());
		GameActivities.ApplyCreditsGains(balance, "Market", lastItem.category);
		playerData.Credits.Update(balance);
		GameActivities.PlayGainAnimation(lastItem.options.coins, lastItem.options.gems, listView.GetObject(lastPosition).transform, "price");
		Analytics.SendDesignEvent(Analytics.EventArea.GP, lastItem.options.coins, "MARKET_SELL", new object[] {"Redeem", lastItem.category});
        playerData.Stats.IncrementCharacterSold();
		Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CHARACTER_SOLD);

		StartCoroutine(WaitAndRemove(lastPosition));

		lastItem = null;
	}

	/// <summary>
	/// Hides the sell button at once, waits until no bonus animations remain, and only then removes
	/// the entry. It looks the entry up again because the list may have shifted, then rechecks
	/// whether anything is left to sell.
	/// </summary>
	private IEnumerator WaitAndRemove(int itemIndex) 
	{
		GameObject go = listView.GetObject(itemIndex);
		CharacterOnSale item = listAdapter[itemIndex];

		go.GetComponent<CharacterSaleItem>().btnSell.SetActive(false);
		while(BonusAnimations.Instance.HasActiveAnimations)
		{
			yield return null;
		}
		int currentIndex = listAdapter.IndexOf(item);
		if (currentIndex >= 0) listAdapter.RemoveAt(currentIndex);
		CheckCanSellBoxers();
	}

}
