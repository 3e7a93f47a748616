/*
 * Fills one row of a challenge's match list and drives the item-slot and change-match highlights
 * on it. SetMatchData sets names, portraits and win stickers for every row. Only the row matching
 * challenge.NextMatch also gets buttons, level bars, item bars from UpdateItemBar and the
 * change-match button. The Flash methods start TweenColor pulses, and the matching Stop methods
 * end them by disabling each tween and sampling it back to 0. OnBuyFightItem records the
 * categories of the equipped items in the UI context and opens the shop's collect section.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChallengeMatchListItem : MonoBehaviour {
	
	public GameObject btnFight;
	public GameObject btnStats;
	
	public GameObject txtFight;
	
	public GameObject playerName;
	public GameObject opponentName;
	public GameObject playerWin;
	public GameObject opponenWin;
	public GameObject playerTexture;
	public GameObject opponentTexture;
	
	public GameObject opponentItems;
	public GameObject playerItems;
	
	private bool refreshStats;
	

	
	/// <summary>
	/// matchNum is compared to challenge.NextMatch to sort rows into three cases. With NextMatch 2,
	/// matches 0 and 1 are ended and show a win sticker. Match 2 is the next one and gets buttons,
	/// items and level bars. Match 3 onward shows only names and portraits.
	/// </summary>
	public void SetMatchData (Challenge challenge, int matchNum, bool enableInfo, bool enableItems, bool enableSelect) {
		
		Character opponent = challenge.GetMatch (matchNum);
		Character player = challenge.CurrentCharacter;

		// Match labels are one-based, so matchNum 0 is shown as match 1.
		UITools.SetLocalizedFormattedText(txtFight, "TXT_match_num",(matchNum +1));
		
		UITools.SetCharacterName2Row (playerName, player.Name, player.Alias);
		UITools.SetCharacterName2Row (opponentName, opponent.Name, opponent.Alias);
		
		bool isNextMatch = matchNum == challenge.NextMatch;
		bool isEndedMatch = matchNum < challenge.NextMatch;
		bool isInProgress = challenge.in_progress;
		
		if (!isNextMatch) {
			btnStats.SetActive (false);
			btnFight.SetActive (false);
		} else {
			btnStats.SetActive (true);
			btnFight.SetActive (true);
		}
		
		if (isEndedMatch) {
			MatchWinner winner = challenge.GetMatchResults (matchNum).winner;
			// Any winner value other than Player lights the opponent sticker, so exactly one of
			// the two stickers is on for an ended match.
			playerWin.SetActive (winner == MatchWinner.Player);
			opponenWin.SetActive (winner != MatchWinner.Player);
		} else {
			playerWin.SetActive (false);
			opponenWin.SetActive (false);
		}
		
		playerTexture.GetComponentInChildren<SnapTexture>().SetBoxer (player.Model);
		opponentTexture.GetComponentInChildren<SnapTexture>().SetBoxer (opponent.Model);
		
		if (isNextMatch) {
			UpdateItemBar (playerItems, player, isInProgress, enableItems);
			UpdateItemBar (opponentItems, opponent, isInProgress, enableItems);
			btnFight.GetComponent<UIImageButtonEx>().emulateDisableWithColor = true;
			// enableSelect decides whether the fight button can be pressed. enableInfo gates the
			// stats button the same way: it turns the collider off and grays the sprite rather
			// than hiding the button.
			btnFight.GetComponent<UIImageButtonEx>().isEnabled = enableSelect;
			
			if (enableInfo) {
				btnStats.GetComponent<Collider>().enabled = true;
				btnStats.GetComponentInChildren<UISprite>().tint = Color.white;
			} else {
				btnStats.GetComponent<Collider>().enabled = false;
				btnStats.GetComponentInChildren<UISprite>().tint = Color.gray;
			}
			
			UITools.SetActive (transform, "lvl_opponent", true);
			UITools.SetActive (transform, "lvl_player", true);
			
			transform.FindChild("lvl_player").GetComponent<LevelBar>().RefreshData (player);
			transform.FindChild("lvl_opponent").GetComponent<LevelBar>().RefreshData (opponent);

			// Change match only if the match is the next match and we're in rematch situation
			UITools.SetActive (transform, "ibtn_change", challenge.CanChangeMatch && challenge.IsRematch (matchNum));
		} else {
			// Rows that are not the next match hide both item bars and the level and change
			// controls, so a row reused across calls doesn't keep what an earlier next-match setup
			// turned on.
			playerItems.SetActive (false);
			opponentItems.SetActive (false);
			
			UITools.SetActive (transform, "ibtn_change", false);
			UITools.SetActive (transform, "lvl_opponent", false);
			UITools.SetActive (transform, "lvl_player", false);
		}
	}
	
	/// <summary>
	/// Pulses each player slot button up to the larger of the slot count and the equipped count.
	/// The character is read from CharacterManager, not from a challenge.
	/// </summary>
	public void FlashItemBar (float flashDuration) {
		var player = CharacterManager.CurrentCharacter ();
		var playerItemsGrid = playerItems.transform.FindChild ("buttons");
		
		int length = Mathf.Max(player.FightItemSlots, player.fightItems.Count);
		for (int i = 0; i < length; i++) {
			playerItemsGrid.GetChild (i).GetComponentInChildren<TweenColor>().Play (true);
		}
	}
	
	/// <summary>
	/// Disabling each tween and sampling it at 0 returns the colors to their start state. Then the
	/// slots past the first free one are grayed again, which leaves the free slot at index
	/// fightItems.Count in full color, matching what UpdateItemBar sets up.
	/// </summary>
	public void StopFlash () {
		var player = CharacterManager.CurrentCharacter ();
		var playerItemsGrid = playerItems.transform.FindChild ("buttons");
		
		int length = Mathf.Max(player.FightItemSlots, player.fightItems.Count);
		for (int i = 0; i < length; i++) {
			playerItemsGrid.GetChild (i).GetComponentInChildren<TweenColor>().enabled = false;
			playerItemsGrid.GetChild (i).GetComponentInChildren<TweenColor>().Sample (0f, false);
		}
		
		if (player.fightItems.Count < player.FightItemSlots) {
			for (int i = player.fightItems.Count + 1; i < player.FightItemSlots; i++) {
				playerItemsGrid.GetChild (i).GetComponent<GrayWidgets>().SetGray ();
			}
		}
	}
	
	public void FlashChangeMatch (float duration) {
		var changeButton = transform.FindChild ("ibtn_change");
		changeButton.gameObject.SetActive (true);
		
		TweenColor tween = changeButton.GetComponentInChildren<TweenColor>();
		
		tween.Play (true);
	}
	
	/// <summary>
	/// Same reset as StopFlash, applied to the change-match button; the button stays visible.
	/// </summary>
	public void StopChangeMatchFlash () {
		var changeButton = transform.FindChild ("ibtn_change");
		TweenColor tween = changeButton.GetComponentInChildren<TweenColor>();
		
		tween.enabled = false;
		tween.Sample (0f, false);
	}
	
	
	/// <summary>
	/// Fills the equipped icons, then puts the "buttons" slots in one of three modes. With items
	/// disabled, every free slot is gray and the collider is off. With items enabled before the
	/// match starts, the first free slot is in full color and the collider is moved onto it. With
	/// the match in progress, every slot is hidden. Example: 3 slots and 1 item give buttons 3, so
	/// slot 0 is hidden, slot 1 is the add button and slot 2 is gray.
	/// </summary>
	private void UpdateItemBar (GameObject target, Character character, bool matchInProgress, bool enableItems) {
		target.SetActive (true);
		
		var targetParent = target.transform;
		
		var itemBar = targetParent.FindChild ("items");
		var shopCatalog = Singleton<GameDatabase>.Instance.ShopDB;
		
		for (int i = 0; i < character.fightItems.Count; ++i) {
			var product = shopCatalog.GetProductById (character.fightItems[i]);
			var catalogItem = product.Details;
			
			var itemButton = itemBar.GetChild(i);
			itemButton.gameObject.SetActive (true);
			itemButton.GetComponent<ChallengeEquipIcon> ().SetItem (catalogItem);
		}

		// The icon bar is expected to hold four children; icons past the equipped count are
		// hidden.
		for (int i = character.fightItems.Count; i < 4; ++i) {
			itemBar.GetChild(i).gameObject.SetActive (false);
		}
		
		// Show add item button
		var addBarAux = targetParent.FindChild ("buttons");
		// The number of slot buttons is capped at 4: for example, 6 slots with 2 items give 4
		// buttons.
		int buttons = Mathf.Min (Mathf.Max(character.FightItemSlots, character.fightItems.Count), 4);
		
		
		// A bar without a "buttons" child shows icons only.
		if (addBarAux != null) {
			if ( ! enableItems) {
				for (int i = 0; i < character.fightItems.Count; ++i) {
					addBarAux.GetChild (i).gameObject.SetActive (false);
				}
				
				for (int i = character.fightItems.Count; i < buttons; ++i) {
					addBarAux.GetChild (i).gameObject.SetActive (true);
					addBarAux.GetChild (i).GetComponent<GrayWidgets>().SetGray ();
				}
				
				for (int i = buttons; i < addBarAux.childCount; ++i) {
					addBarAux.GetChild (i).gameObject.SetActive (false);
				}
				
				addBarAux.GetComponent<Collider>().enabled = false;
			}
			else if ( ! matchInProgress) {
				
				for (int i = 0; i < character.fightItems.Count; ++i) {
					addBarAux.GetChild (i).gameObject.SetActive (false);
				}
				
				// Starts one past the item count because the block below sets that slot to full
				// color whenever a slot is free.
				for (int i = character.fightItems.Count + 1 ; i < buttons ; ++i) {
					addBarAux.GetChild (i).gameObject.SetActive (true);
					addBarAux.GetChild (i).GetComponent<GrayWidgets>().SetGray ();
				}
				
				for (int i = buttons; i < addBarAux.childCount; ++i) {
					addBarAux.GetChild (i).gameObject.SetActive (false);
				}
				
				if (character.fightItems.Count < character.FightItemSlots) {
					addBarAux.GetComponent<Collider>().enabled = true;
					
					addBarAux.GetChild (character.fightItems.Count).gameObject.SetActive (true);
					addBarAux.GetChild (character.fightItems.Count).GetComponent<GrayWidgets>().SetFullColor ();
					// One box collider on the parent serves as the add button. Its center is moved
					// onto the free slot's local position so the clickable area follows that slot.
					// The cast assumes the collider is a BoxCollider.
					var boxCollider = addBarAux.GetComponent<Collider>() as BoxCollider;
					boxCollider.center = addBarAux.transform.GetChild(character.fightItems.Count).localPosition;
				} else {
					addBarAux.GetComponent<Collider>().enabled = false;
				}
			} else {
				for (int i = 0; i < addBarAux.childCount; ++i) {
					addBarAux.GetChild(i).gameObject.SetActive(false);
				}
				
				addBarAux.GetComponent<Collider>().enabled = false;
			}
		}
	}
	
	/// <summary>
	/// Does nothing while the main tutorial runs. Otherwise the categories of the equipped items
	/// are stored under "Shop/Category/Mask" before the shop opens, with duplicates collapsing in
	/// the HashSet. While the second tutorial runs, a tutorial step replaces the view event.
	/// </summary>
	private void OnBuyFightItem (GameObject btn) {
		if (Tutorial.Instance.MainTutorial.IsRunning) {
			return;
		}
		
		Character character = CharacterManager.CurrentCharacter ();
		var shopCatalog = Singleton<GameDatabase>.Instance.ShopDB;
		
		var categories = new HashSet<string> ();
		for (int i = 0; i < character.fightItems.Count; ++i) {
			var product = shopCatalog.GetProductById (character.fightItems [i]);
			categories.Add (product.Category);
		}
		UIManager.Context.SetObject ("Shop/Category/Mask", categories);

		// Go to shop/collect
		Shorcuts.GoToShopCategories ("COLLECT");
		
		if (Tutorial.Instance.SecondTutorial.IsRunning) {
			Tutorial.Instance.SecondTutorial.DoStep(FightTutorSteps.Fight_Step9_ConfirmFightItem);
		} else {
			Analytics.SendDesignEvent (Analytics.EventArea.GP, "FIGHT_EQUIP", "View", character.Weight);	
		}
	}
}
