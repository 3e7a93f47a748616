/*
 * Offers two ways to shorten a character's injury, paying gems or watching an ad. QuickHeal stores
 * the character, takes a time snapshot, computes the remaining percent, the gem cost and the ad
 * time reduction, then opens QuickSkipDialog with itself as delegate. OnSkip pays through
 * GameActivities, posts a heal request and heals the character when the server answers. OnReduce
 * plays an ad, and AdsClosed applies the reduction locally and on the server if the video was
 * completed. All these callbacks read fields set by QuickHeal, so it must run first.
 */
using BC_Json;
using System;
using UnityEngine;

public class QuickSkipHealing : MonoBehaviour, QuickSkipDelegate
{
    // ad placement tag for quick skip videos
    private const string QuickSkipAdTag = AdsManager.TAG_QUICKSKIP;

    /// <summary>
    /// Set by QuickHeal and read by every later callback.
    /// </summary>
    Character toUnlock;

    // current healing state
    int completePercent = 0;
    float remainingTime = 0.0f;

    // quick healing options
    VirtualCurrency.Credits unlockCost;
    DateTime unlockTime;
    int timeReduction;

    public void QuickHeal(Character character)
    {
        toUnlock = character;
        CalcQuickCost();
        Analytics.SendDesignEvent(Analytics.EventArea.GP, "BOXER_INJURIES", "QuickView", toUnlock.Weight, toUnlock.InjurySeverity);
        ShowDialog();
    }

    /// <summary>
    /// Takes the current time once, so the cost, the dialog and the heal request all use the same
    /// moment.
    /// </summary>
    private void QuickPercent()
    {
        unlockTime = ChallengeClient.Now;

        if (toUnlock.InjuryRecovery > DateTime.MinValue)
        {
            remainingTime = DateTimeUtils.DeltaSeconds(toUnlock.InjuryRecovery, unlockTime);

            // percent
            float total = DateTimeUtils.DeltaSeconds(toUnlock.InjuryRecovery, toUnlock.InjuryStart);
            // For example, if 30 seconds remain out of a 120 second injury, this gives ceil(100 *
            // 30 / 120) = 25.
            completePercent = Mathf.CeilToInt(100 * remainingTime / total);
        }
        else
        {
            // Without a recovery time, the percent defaults to 100.
            completePercent = 100;
        }
    }

    private void CalcQuickCost()
    {
        // The percent must exist first, because the reduction lookup takes it as input.
        QuickPercent();

        // get healing total gems
        int totalGems = Singleton<GameDatabase>.Instance.Injuries.GetHealCost(toUnlock.Weight, toUnlock.InjurySeverity, toUnlock.level);

        // acceleration factor
        int reduction = Singleton<GameDatabase>.Instance.QuickSkipReduction.GetHealingReduction(toUnlock.Weight, completePercent);

        // cost for complete percent
        unlockCost.coins = 0;
        // For example, a total of 40 gems with a reduction of 50 gives 2000 / 100 = 20 gems; coins
        // are always zero.
        unlockCost.gems = MathUtils.CeilIntDiv(totalGems * reduction, 100, 1);

        // get reduction time
        timeReduction = Singleton<GameDatabase>.Instance.Injuries.GetQuickSkip(toUnlock.Weight, toUnlock.InjurySeverity);
    }

    // --- QuickSkipDelegate ---

    public void OnSkip()
    {
        // The heal request is built only inside the purchase callback, and it sends the price
        // GameActivities last charged.
        GameActivities.BeginPurchase(unlockCost, () =>
        {
            ChallengeCommand command = new ChallengeCommand(HttpVerb.Post, "/me/character/heal/now");
            command.SetArg("cost.coins", GameActivities.LastPrice.coins);
            command.SetArg("cost.gems", GameActivities.LastPrice.gems);
            command.SetArg("character_id", toUnlock.id);
            command.SetArg("percent", completePercent);
            // The snapshot time is sent so the server prices against the same moment the client
            // used.
            command.SetArg("unlock_time", DateTimeUtils.ToTimeStamp(unlockTime));
            command.Send();

            command.OnComplete += (AsyncCommand obj) =>
            {
                JsonObject response = command.GetJsonObject();

                ServerBalance balance = ServerBalance.ParseFromJSON(response);
                GameActivities.ApplyPriceCost("QuickSkipInjuries", toUnlock.Weight + toUnlock.InjurySeverity, balance);

                Analytics.SendDesignEvent(Analytics.EventArea.GP, VirtualCurrency.ConvertToCoins(unlockCost.gems), "BOXER_INJURIES", "QuickBuy", toUnlock.Weight, toUnlock.InjurySeverity);

                toUnlock.Heal();
            };
        });
    }

    public void OnReduce()
    {
        AdsManager.ShowTag(QuickSkipAdTag, null);
        // AdsClosed removes this handler itself, so each OnReduce handles one ad close.
        SingletonMonobehavior<AdsManager>.Instance.onAdClosed += AdsClosed;
    }

    public void OnCompleted() 
    {
    }

    private void ShowDialog()
    {
        // create popup
        GameObject popup = Shorcuts.GetQuickSkipDialog();

        // init dialog
        QuickSkipDialog dialog = popup.GetComponent<QuickSkipDialog>();
        dialog.SetInfo(toUnlock.InjuryRecovery, unlockTime, TextManager.GetText("TXT_popup_heal"), TextManager.GetText("TXT_heal"), unlockCost.gems, timeReduction);
        dialog.skipDelegate = this;

        // show popup
        UIManager.ShowPopup(popup, false);
    }

    private void AdsClosed()
    {
        // An ad closed before completion only removes the handler.
        if (AdsManager.IsVideoCompleted())
        {
            // reduce healing time
            toUnlock.ReduceInjuryTime(timeReduction);

            // update server data
            ChallengeCommand command = new ChallengeCommand(HttpVerb.Post, "/me/character/heal/reduce");
            command.SetArg("character_id", toUnlock.id);
            command.SetArg("reduce_time", timeReduction);
            command.Send();

            // preload next ads
            AdsManager.Prefetch(QuickSkipAdTag);

            // analytic events
            Analytics.SendDesignEvent(Analytics.EventArea.GP, "BOXER_INJURIES", "QuickBuyAds", toUnlock.Weight, toUnlock.InjurySeverity);
            Analytics.SendDesignEvent(Analytics.EventArea.GP, "MONEY_ADS", "Vungle", "QuickSkip");
        }

        SingletonMonobehavior<AdsManager>.Instance.onAdClosed -= AdsClosed;
    }
}
