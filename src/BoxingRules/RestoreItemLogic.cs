/*
 * Sorts a fighter's item ids by shop-item class before a fight and applies them. Stat-boost items
 * raise per-stat boosts and then recalculate levels, fighting-boost items set techniques, and
 * KO-restore items are stored on the fighter for later. During the simulation,
 * UseKORestoreItemsAuto spends the first stored restore item once HP falls to its trigger, removes
 * it and logs an event. usedFreeKoRestore remembers whether a sponsored item was spent, until
 * Reset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BoxingRules
{
	public class RestoreItemLogic{
		public bool		usedFreeKoRestore;

		public RestoreItemLogic()
		{
			Reset();
		}

		public void Reset()
		{
			usedFreeKoRestore = false;	
		}

		public void	CollectAndUseFightItems(Fighter fighter)
		{	
			List<string>	itemIds = fighter.Items;

			// Returning here leaves the fighter's koRestoreItems exactly as they were.
			if (itemIds == null || itemIds.Count == 0)
				return;

			List<ShopItem> collectAndBoostItems = new List<ShopItem>();
			List<ShopItem> koRestoreItems = new List<ShopItem>();
			List<ShopItem> fightItems = new List<ShopItem>();

			foreach(string itemId in itemIds)
			{
				ShopItem	shopItem = GameDatabase.Instance.ShopDB.GetItemById(itemId);

				// Items of any other class are dropped; energy-restore items only log an error.
				if (shopItem.itemClass == ShopItemClass.CollectKORestore)
				{
					koRestoreItems.Add(shopItem);
				}
				else if (shopItem.itemClass == ShopItemClass.CollectStatsBoost)
				{
					collectAndBoostItems.Add(shopItem);
				}
				else if (shopItem.itemClass == ShopItemClass.CollectEnergyRestore)
				{
					DbgUtil.Error("Invalid Energy Restore item found");
				}
				else if (shopItem.itemClass == ShopItemClass.CollectFightingBoost)
				{
					fightItems.Add(shopItem);
				}
			}

			// This is assigned even when empty, which replaces any earlier list.
			fighter.koRestoreItems = koRestoreItems;

			if (collectAndBoostItems.Count > 0)
			{
				UseBoostItems(fighter, collectAndBoostItems);
			}

			if (fightItems.Count > 0)
			{
				SetBattleLogicItems(fighter, fightItems);
			}
		}

		public void UseBoostItems(Fighter fighter, List<ShopItem> boosts)
		{
			foreach (ShopItem shopIitem in boosts)
			{
				foreach(ItemAction itemAction in shopIitem.actions)
				{
					for (int j = 0; j < CharacterAttributes.numStats; ++j)
					{
						if (itemAction.descriptor.IsStatSet(j))
						{
							string statName = CharacterAttributes.stats[j];										
							int oldBoostValue = fighter.GetStat(statName).boost;
							// Boosts take the maximum rather than a sum, so two items boosting one
							// stat by 3 and 5 leave 5. Every stat set in the descriptor gets
							// updgradeValues[0].
							fighter.GetStat(statName).boost = Mathf.Max(oldBoostValue, itemAction.updgradeValues[0]);
						}
					}
				}
			}

			// Every stat is recalculated, including those no item touched.
			foreach(string statName in CharacterAttributes.stats)
			{
				fighter.GetStat(statName).RecalculateLevel();
			}
		}

		public void SetBattleLogicItems(Fighter fighter, List<ShopItem> logicItems)
		{
			foreach(ShopItem shopIitem in logicItems)
			{
				foreach(ItemAction itemAction in shopIitem.actions)
				{
					fighter.SetFightingTecnique(itemAction.descriptor.fightParam, shopIitem);
				}
			}
		}

		public void UseKORestoreItemsAuto(float simTime, Fighter fighter, List<SimAction> events)
		{
			if (fighter.koRestoreItems != null && fighter.koRestoreItems.Count > 0)
			{
				// Only the first stored item's first action decides the trigger, so items fire in
				// the order of the fighter's item ids.
				ItemAction	action = fighter.koRestoreItems[0].actions[0];

				if (fighter.hp.percentace <= action.descriptor.trigger)
				{
					RestoreKOWithItem(simTime, fighter, fighter.koRestoreItems[0], events);
				}
			}
		}

		public void RestoreKOWithItem(float simTime, Fighter fighter,  ShopItem item, List<SimAction> events)
		{
			if (item.actions == null){

				DbgUtil.Error("null action for item " + item.id);
			}

			ItemAction	action = item.actions[0];
			fighter.hp.RestorePerc(action.updgradeValues[0]);

			if (fighter.koRestoreItems != null)
			{
				fighter.koRestoreItems.Remove(item);
			}

			if (events != null)
			{
				events.Add(new UseItemEvent(simTime, fighter, item.id, action.updgradeValues[0], true));
			}

			// The OR keeps the flag true once any sponsored item is used, until Reset.
			usedFreeKoRestore |= item.sponsored;
		}
	}
}
