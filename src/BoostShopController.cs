/*
 * Shows the training-boost shop for the current character. Drink products from the shop database
 * are filtered down to the active training category and laid out as list entries. Each entry runs
 * either a paid purchase or an ad-sponsored free one. Start allocates the item list and builds the
 * page, and later refreshes rebuild only after Start has run. A buy press stores the pressed entry
 * in currentItem, which the ad, confirm, server-command and animation steps read afterwards. A
 * successful purchase applies the server balance, plays feedback and may navigate back.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Random = UnityEngine.Random;

public class BoostShopController : MonoBehaviour
{
    /// <summary>
    /// Lists holding this many entries or fewer are centred on their middle entry instead of
    /// snapping from the first one.
    /// </summary>
    public int MIN_ITEM_PER_PAGE = 3;

    public GameObject listView;
    public GameObject txtPageTitle;
    public GameObject trainingBoost;
    public AudioClip boughtClip;

    /// <summary>
    /// Entry whose buy button was last pressed. It must stay set until the purchase finishes,
    /// because the ad handler, OnBuyConfirm and PlayAnimAndBack all read it.
    /// </summary>
    private ShopBaseItem currentItem;
    /// <summary>
    /// Products of the active training category. RefreshPage refills it, and BuildItemList
    /// re-checks each product before showing it.
    /// </summary>
    private List<ShopProductProxy> currentItems;
    private bool started;

    //---------------------------------------------------------------------

    private void RefreshContents()
    {
        // Before Start runs, currentItems is still null and RefreshPage would fail on Clear, so
        // the first build waits for Start.
        if (started)
        {
            RefreshPage();
        }
    }

    private void OnClosing()
    {
        // Drops the pending selection and empties the list, so a reopened page starts without
        // stale entries.
        currentItem = null;

        BasicList list = listView.GetComponentInChildren<BasicList>();
        list.Clear(false);
    }

    //---------------------------------------------------------------------

    private void Start()
    {
        started = true;
        currentItems = new List<ShopProductProxy>(8);
        RefreshPage();
    }

    //---------------------------------------------------------------------

    private void RefreshPage()
    {
        currentItem = null;

        Character current = CharacterManager.CurrentCharacter();

        UITools.SetLocalizedText(txtPageTitle, "ICI_DRINK_TRA", 0);

        // Products are fetched by the character's weight and the drink shop id. Only those whose
        // train_cat equals the training category stored in the UI context are kept.
        string category = UIManager.Context.GetString("Training/Activity/TrainingCat");
        List<ShopProductProxy> shopItems = Singleton<GameDatabase>.Instance.ShopDB.GetProductsByCategory(current.Weight, "ICI_DRINK_TRA");

        currentItems.Clear();

        // A null result leaves currentItems empty, so BuildItemList then adds no entries.
        if (shopItems != null)
        {
            foreach (ShopProductProxy product in shopItems)
            {
                if (product.Details.train_cat == category)
                {
                    currentItems.Add(product);
                }
            }
        }

        string id = UIManager.Context.GetString("Training/Activity/TrainingId");

        Analytics.SendDesignEvent(Analytics.EventArea.GP, "BOXER_TRAINING", new object[]{"BoostView", current.Weight, id});

        SingletonMonobehavior<Tutorial>.Instance.ShowHelpScreem(TutorText.HELP_BOOST_SHOP, false);
        
        PrefetchAds();

        StartCoroutine(BuildItemList());
    }

    /// <summary>
    /// Asks the ad service to preload the boost ad so a free item can play it without delay. It
    /// runs on every page refresh and after each purchase.
    /// </summary>
    private void PrefetchAds()
    {
        if (AdsManager.TagIsReady(AdsManager.TAG_BOOSTS))
        {
            AdsManager.Prefetch(AdsManager.TAG_BOOSTS);
        }
    }

    /// <summary>
    /// Rebuilds the list view from currentItems at the end of the frame. Each product's status and
    /// price multiplier are updated first, unavailable products are skipped, and the result is
    /// centred.
    /// </summary>
    private IEnumerator BuildItemList()
    {
        yield return new WaitForEndOfFrame();

        Character current = CharacterManager.CurrentCharacter();
        BasicList list = listView.GetComponentInChildren<BasicList>();
        list.Clear(false);

        DateTime currentTime = ChallengeClient.Now;

        CostMultipliersTable multipliers = Singleton<GameDatabase>.Instance.TrainingMultipliers;
        // The multiplier comes from the character's weight and training level and is applied to
        // every product, so shown prices follow the character's progress.
        int priceMul = multipliers.GetBoostMultiplier(current.Weight, current.trainingLevel);
        int index = 0;

        foreach (ShopProductProxy product in currentItems)
        {
            // Status is refreshed against the server clock first, so IsAvailable reflects the
            // current time.
            product.UpdateItemStatus(currentTime);
            product.SetCostMultiplier(priceMul);

            if (!product.IsAvailable())
            {
                continue;
            }

            // Paid products always get an entry. Free ones get one only when the boost ad may be
            // shown and is available, because their purchase path needs a completed video.
            if (!product.IsFree || (AdsManager.CanShowTag(AdsManager.TAG_BOOSTS) && AdsManager.AdAvailable(AdsManager.TAG_BOOSTS)))
            {
                GameObject newItem = list.Add(trainingBoost);
                ShopBaseItem item = newItem.GetComponent<ShopBaseItem>();

                // Every entry's buy button routes to OnShopBtnPressed, which finds the entry again
                // by walking up from the button.
                UIEventListener.Get(item.btnBuy).onClick = OnShopBtnPressed;
                item.RefreshData(product);
                index++;
            }
        }

        // Entries from position index up to Count are disabled, so only the entries added in this
        // pass stay active.
        list.DisableRange(index, list.Count);
        EnableDisableTrainingBoosts();
        list.ResetPosition(false);

        // With the limit of 3, lists of 2 or 3 entries centre on index 1. Lists of 4 or more turn
        // on child centering and start at the first entry.
        if (list.Count <= MIN_ITEM_PER_PAGE)
        {
            list.CenterTo(list.Count/2);
        }
        else
        {
            list.GetComponentInChildren<UICenterOnChild>().enabled = true;
            list.CenterTo(0);
        }
    }

    private void EnableDisableTrainingBoosts()
    {
        string trainingId = UIManager.Context.GetString("Training/Activity/TrainingId");

        // The is-check is false for null, so the per-entry enable check runs only when a training
        // id is stored.
        if (trainingId is string)
        {
            Character current = CharacterManager.CurrentCharacter();
            TrainingBoost currentBoost = current.GetTrainingBoost(trainingId);
            TrainingActivity subActivity = Singleton<TrainingManager>.Instance.GetSubActivityById(trainingId);

            foreach (GameObject item in listView.GetComponentInChildren<BasicList>())
            {
                ShopTrainingBoost shopItem = item.GetComponent<ShopTrainingBoost>();
                // Each entry sets its own enabled state from the sub-activity and the boost the
                // character already holds for it. Every child of the list must carry
                // ShopTrainingBoost.
                shopItem.CheckItemEnabled(subActivity, currentBoost);
            }
        }
    }

    //---------------------------------------------------------------------

    private void OnShopBtnPressed(GameObject buyButton)
    {
        // The pressed entry is found through the button's parents, so the button must sit under a
        // ShopBaseItem.
        ShopBaseItem shopItem = NGUITools.FindInParents<ShopBaseItem>(buyButton);
        currentItem = shopItem;

        if (shopItem.product.IsFree)
        {
            // Free items play an ad first. OnAdsClosed then starts the same purchase confirmation
            // that paid items start directly here.
            StartCoroutine(ShowAdvertisement());
        }
        else
        {
            GameActivities.BeginPurchase(shopItem.product.price, OnBuyConfirm);
        }
    }

    //---------------------------------------------------------------------

    private IEnumerator ShowAdvertisement()
    {
        GameObject advText = UIManager.Find("SponsoredBy");
        advText.SetActive(true);

        UITools.SetLocalizedText(advText, "TXT_item_sponsored", 0);
        // Input stays blocked while the ad runs. OnAdsClosed pops it, so every run of this
        // coroutine must reach OnAdsClosed to keep push and pop balanced.
        UIManager.Instance.InputControl.Push();

        JukeBox.Get().FadeOutMusic(false);
        yield return new WaitForSeconds(1.0f);

        SingletonMonobehavior<AdsManager>.Instance.onAdClosed += OnAdsClosed;

        // If the ad cannot be shown, the close handler runs at once to undo the music fade, the
        // label and the input lock.
        if(!AdsManager.ShowTag(AdsManager.TAG_BOOSTS, null))
        {
            OnAdsClosed();
        }
    }

    private void OnAdsClosed()
    {
        SingletonMonobehavior<AdsManager>.Instance.onAdClosed -= OnAdsClosed;

        JukeBox.Get().FadeInMusic();
        UIManager.Find("SponsoredBy").SetActive(false);
        UIManager.Instance.InputControl.Pop();

        // Only a completed video leads on to the purchase. A failed ad shows an alert, and any
        // other outcome just closes.
        if(AdsManager.IsVideoCompleted())
        {
            Analytics.SendDesignEvent(Analytics.EventArea.GP, "MONEY_ADS", "Vungle", "SponsoredBoost");
            GameActivities.BeginPurchase(currentItem.product.price, OnBuyConfirm);
        }
        else if(AdsManager.IsFailed())
        {
            UIManager.ShowLocalizedAlert("TXT_ads_not_shown", null, "OnDialogClosed");
        }
    }

    private void OnBuyConfirm()
    {
        // The command carries the selected product, the training id from the UI context, and the
        // price BeginPurchase confirmed through LastPrice.
        ChallengeCommand cmd = new ShopItemBuy(currentItem.product);
        Character current = CharacterManager.CurrentCharacter();
        cmd.SetArg("character_id", current.id);
        cmd.SetArg("training_id", UIManager.Context.GetString("Training/Activity/TrainingId"));
        cmd.SetArg("cost.coins", GameActivities.LastPrice.coins);
        cmd.SetArg("cost.gems", GameActivities.LastPrice.gems);
        cmd.OnComplete += HandleBuySuccess;
        cmd.Send();
    }

    //---------------------------------------------------------------------

    private void HandleBuySuccess(AsyncCommand command)
    {
        ShopItemBuy cmd = command as ShopItemBuy;
        ShopProductProxy buyItem = cmd.Product;

        var jsonObject = command.GetJsonObject();
        ServerBalance balance = ServerBalance.ParseFromJSON(jsonObject);

        // The spend is tagged with the weight and training categories. For example,
        // weight_category "light" and train_cat "speed" give "light_BOOST_speed".
        GameActivities.ApplyPriceCost("Training", buyItem.Details.weight_category + "_BOOST_" + buyItem.Details.train_cat, balance);
        GameActivities.ApplyInstantActions(buyItem.Details);

        NGUITools.PlaySound(boughtClip);
        Singleton<PlayerData>.Instance.Stats.UpdateItemsBought(buyItem);
        Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.ITEM_BOUGHT, buyItem);

        StartCoroutine(PlayAnimAndBack(buyItem));

        string id = UIManager.Context.GetString("Training/Activity/TrainingId");
        Analytics.SendValueEvent(Analytics.EventArea.GP, "BOXER_TRAINING", "BoostBuy", buyItem.Details.weight_category, id, buyItem.ID);
        PrefetchAds();
    }

    /// <summary>
    /// Plays the bought animation on the pressed entry and blocks input for 0.25 seconds.
    /// Instant-training items then go back one screen and consumables two, while other items stay
    /// on the page.
    /// </summary>
    private IEnumerator PlayAnimAndBack(ShopProductProxy product)
    {
        currentItem.PlayBoughtAnimation();
        UIManager.Instance.InputControl.Push();

        yield return new WaitForSeconds(.25f);

        if (product.Details.itemClass == ShopItemClass.InstantTraining)
        {
            UIManager.Instance.Back(1);
        }
        else if (product.Details.type == ShopItemType.Consumable)
        {
            UIManager.Instance.Back(2);
        }

        UIManager.Instance.InputControl.Pop();
    }
}
