/*
 * Blocks adding a character when the character count equals the gym slot count. It points the
 * player to buy a slot, or to the sell market once slots have reached the configured maximum.
 */
using UnityEngine;

public class GymSlotCheck : MonoBehaviour
{
	public GameObject sellMarket;
	
	public bool CheckEnoughtSlots()
	{
		PlayerData player = Singleton<PlayerData>.Instance;
		BoxerSlots config = Singleton<GameDatabase>.Instance.BoxerSlotsConfig;

		// Only an exact match counts as full: with 4 slots, 4 characters return false and 3 return
		// true.
		if (Singleton<CharacterManager>.Instance.Characters.Count == player.GymSlotCount)
		{
			if (player.GymSlotCount < config.numSlots)
			{
				UIManager.ShowActionDialog(TextManager.GetText("HINT_BUY_SLOT"), TextManager.GetText("TXT_goto_boxers"), 
				                           this, "OnGotoBoxerAction");
				Analytics.SendDesignEvent(Analytics.EventArea.GP, "HINT", new object[] {"BuySlot", "View"});
			}
			else
			{
			    UIManager.ShowActionDialog(TextManager.GetText("HINT_SELL_SLOT"), TextManager.GetText("TXT_goto_sell"), 
			                               this, "OnGotoSellAction");	
				Analytics.SendDesignEvent(Analytics.EventArea.GP, "HINT", new object[] {"BuyBoxerSlotsFull", "View"});
			}

			return false;
		}

        return true;
	}

	public void OnGotoBoxerAction(GameObject go)
	{
		Analytics.SendDesignEvent(Analytics.EventArea.GP, "HINT", new object[] {"BuySlot", "Use"});
		UIManager.Context.SetBool("BoxerSelFreeSlotMode", true);
		UIManager.Instance.GetMenuBar().ActivateTab("tab_boxers");
	}
	
	/// <summary>
	/// Opens the sell market panel assigned to sellMarket as a sub-panel.
	/// </summary>
	public void OnGotoSellAction(GameObject go)
	{
		Analytics.SendDesignEvent(Analytics.EventArea.GP, "HINT", new object[] {"BuyBoxerSlotsFull", "Use"});
			UIManager.ShowView(sellMarket, UIManager.OpenMode.SubPanel);
	}
}
