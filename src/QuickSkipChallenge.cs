/*
 * Offers to end a challenge's lock early, either by paying gems or by watching an ad.
 * SkipChallengeLock stores the challenge, works out how much of the lock is left and the gem
 * price, logs an analytics event and opens the dialog, which calls back through QuickSkipDelegate.
 * OnSkip charges the price and unlocks the challenge; OnReduce plays an ad and, when it closes
 * after a completed video, shortens the lock by the challenge's set amount and posts that to the
 * server. Every callback reads the fields set by SkipChallengeLock, so it must run first.
 */
using UnityEngine;
using System;

public class QuickSkipChallenge : MonoBehaviour, QuickSkipDelegate {
	private const string QuickSkipAdTag = AdsManager.TAG_QUICKSKIP;

	private Challenge toUnlock;
	private int completePercent;
	/// <summary>
	/// unlockTime is captured once in QuickPercent and reused by the dialog and by QuickUnlock, so
	/// the price and the unlock refer to the same instant.
	/// </summary>
	private float remainingTime;

	private VirtualCurrency.Credits unlockCost;
	private DateTime unlockTime;
	private int timeReduction;

	public void SkipChallengeLock (Challenge challenge) {
		toUnlock = challenge;

		CalcQuickCost();

		Analytics.SendDesignEvent(
			Analytics.EventArea.GP, "FIGHT_QUICK", "QuickView",
			toUnlock.CurrentCharacter.Weight, toUnlock.Description.stars
		);

		ShowDialog();
	}

	private void QuickPercent() {
		unlockTime = ChallengeClient.Now;
		DateTime unlockDate = toUnlock.UnlockDate;

		// completePercent is 100 times remainingTime over the whole span from UnlockStart to
		// UnlockDate, rounded up: 1800 over 7200 seconds gives 25. Without a set unlock date it is
		// 100.
		if (unlockDate > DateTime.MinValue) {
			remainingTime = DateTimeUtils.DeltaSeconds(unlockDate, unlockTime);
			float totalTime = DateTimeUtils.DeltaSeconds(unlockDate, toUnlock.UnlockStart);
			completePercent = Mathf.CeilToInt(100f * remainingTime / totalTime);
		}
		else {
			completePercent = 100;
		}

		timeReduction = toUnlock.Description.quickSkipAds;
	}

	private void CalcQuickCost() {
		QuickPercent();

		VirtualCurrency.Credits srcCost = toUnlock.QuickCost;

		Character character = CharacterManager.CurrentCharacter();
		int boxerMultiplier = Singleton<GameDatabase>.Instance.QuickSkipMultipliers.GetChallengeMultiplier(character.Weight, character.level);
		int percentMultiplier = Singleton<GameDatabase>.Instance.QuickSkipReduction.GetChallengeReduction(character.Weight, completePercent);

		unlockCost.coins = 0;
		// Both multipliers act as hundredths, so their product is divided by 100 * 100: 50 gems
		// with multipliers 150 and 50 gives 375000 over 10000. Coins are set to zero.
		unlockCost.gems = MathUtils.CeilIntDiv(srcCost.gems * boxerMultiplier * percentMultiplier, 100 * 100, 1);
	}

	public void OnSkip() {
		// The unlock and its analytics event run only inside the callback handed to BeginPurchase.
		GameActivities.BeginPurchase(unlockCost, () => {
			Singleton<ChallengeManager>.Instance.QuickUnlock(toUnlock, completePercent, unlockTime);

			Analytics.SendValueEvent(
				Analytics.EventArea.GP, "FIGHT_QUICK", "QuickBuy",
				toUnlock.CurrentCharacter.Weight, toUnlock.Description.stars
			);
		});
	}

	public void OnReduce() {
		AdsManager.ShowTag(QuickSkipAdTag, null);
		// The handler is attached after ShowTag is called and detached in AdsClosed.
		SingletonMonobehavior<AdsManager>.Instance.onAdClosed += AdsClosed;
	}

	public void OnCompleted() {

	}

	private void ShowDialog()
	{
		string challengeName = TextManager.GetText(toUnlock.Description.id);

		GameObject skipDialog = Shorcuts.GetQuickSkipDialog();

		QuickSkipDialog dialog = skipDialog.GetComponent<QuickSkipDialog>();
		dialog.SetInfo(toUnlock.UnlockDate, unlockTime, TextManager.GetFormattedText("TXT_challenge_quick_unlock", challengeName),
		               TextManager.GetText("TXT_quickskip_unlocknow"), unlockCost.gems, timeReduction);
		// The dialog's buttons call back into this object's OnSkip, OnReduce and OnCompleted.
		dialog.skipDelegate = this;

		UIManager.ShowPopup(skipDialog, false, null);
	}

	private void AdsClosed() {
		if (AdsManager.IsVideoCompleted()) {
			// The lock is shortened locally first, then the same reduction is posted; the server
			// reply is not read.
			toUnlock.ReduceLockTime(timeReduction);

			ChallengeCommand command = new ChallengeCommand(HttpVerb.Post, "/challenges/arena/quick_reduce");
			command.SetArg("character_id", toUnlock.CurrentCharacter.id);
			command.SetArg("challenge_id", toUnlock.ChallengeId);
			command.SetArg("reduce_time", timeReduction);
			command.Send();

			AdsManager.Prefetch(QuickSkipAdTag);

			Analytics.SendValueEvent(
				Analytics.EventArea.GP, "FIGHT_QUICK", "QuickBuyAds",
				toUnlock.CurrentCharacter.Weight, toUnlock.Description.stars
			);

			Analytics.SendDesignEvent(
				Analytics.EventArea.GP, "MONEY_ADS", "Vungle",
				"QuickSkip"
				);
		}

		// Detached whether or not the video was completed, so each OnReduce handles exactly one ad
		// close.
		SingletonMonobehavior<AdsManager>.Instance.onAdClosed -= AdsClosed;
	}
}
