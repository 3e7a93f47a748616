using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One training or minigame of the current boxer: its gains (with the boost bought for it), energy,
/// price and time. Starting it pays through the purchase flow; a running training can be finished
/// now for bucks and, once done, collected; a resting minigame can be unlocked for bucks.
/// </summary>
public class TrainingDetails : MonoBehaviour
{
	public GameObject gains;
	public GameObject price;
	public GameObject btnStart;
	public GameObject btnBoost;
	public GameObject btnComplete;
	public GameObject btnCollect;

	TrainingActivity activity;
	TrainingTask task;

	void Start()
	{
		UIEventListener.Get(btnStart).onClick = OnStart;
		UIEventListener.Get(btnBoost).onClick = (GameObject go) => Shorcuts.GoToTrainingBoost();
		UIEventListener.Get(btnComplete).onClick = OnCompleteNow;
		UIEventListener.Get(btnCollect).onClick = OnCollect;
		Singleton<MiniGameManager>.Instance.OnMiniStarted += OnMiniStarted;
	}

	void OnDestroy()
	{
		Singleton<MiniGameManager>.Instance.OnMiniStarted -= OnMiniStarted;
	}

	void RefreshContents()
	{
		Character boxer = CharacterManager.CurrentCharacter();
		activity = Singleton<TrainingManager>.Instance.GetSubActivityById(UIManager.Context.GetString("Training/Activity/TrainingId"));

		UITools.SetLocalizedText(transform, "txt_title", activity.activity_id);
		UITools.SetLabelDecrement(transform, "txt_energy", activity.GetEnergyCost(boxer));
		UITools.FillPrice(price, activity.price);

		TrainingBoost boost = boxer.GetTrainingBoost(activity.id);
		Dictionary<string, int> boosted = new Dictionary<string, int>();
		foreach (KeyValuePair<string, int> gain in activity.gains)
		{
			boosted[gain.Key] = TrainingActivity.GetGainValue(gain.Value, boost != null ? boost.GetBoost(gain.Key) : 0);
		}
		UITools.FillStatsGains(gains, boosted);
		Update();
	}

	/// <summary>
	/// The boxer's training of this activity runs on the clock: its time left, then its collection.
	/// A new training starts only when the boxer has none.
	/// </summary>
	void Update()
	{
		if (activity == null) return;

		Character boxer = CharacterManager.CurrentCharacter();
		task = boxer.RunningTasks().Find(t => t.subActivity == activity);

		btnStart.SetActive(!boxer.HasRunningTraining());
		btnBoost.SetActive(!boxer.HasRunningTraining());
		btnComplete.SetActive(task != null && !task.Completed);
		btnCollect.SetActive(task != null && task.Completed);
		UITools.SetLabelTime(transform, "txt_time", task != null ? Mathf.Max(0, DateTimeUtils.CeilDeltaSeconds(task.end, ChallengeClient.Now)) : activity.duration);
	}

	void OnStart(GameObject btn)
	{
		Character boxer = CharacterManager.CurrentCharacter();
		MinigameStatus status = Singleton<MiniGameManager>.Instance.GetMiniStatus(boxer.id, activity.id);

		if (boxer.level < activity.limit_level)
		{
			UIManager.ShowAlert(GameActivities.BuildTrainingLimitConstraintMessage(boxer, activity.limit_level), null, "OnDialogClosed");
		}
		else if (activity.miniParams != null && status != null && status.nextAvailableDate > ChallengeClient.Now)
		{
			// A minigame rests after its allowed plays; the rest left can be skipped, priced by its share.
			DateTime unlockTime = ChallengeClient.Now;
			int percent = Mathf.CeilToInt(100f * DateTimeUtils.DeltaSeconds(status.nextAvailableDate, unlockTime) / activity.miniParams.recovery_time);
			ShowQuickAction("TXT_minigame_quick_unlock", boxer, percent,
				() => Singleton<MiniGameManager>.Instance.QuickSkipMinigame(boxer, activity, percent, unlockTime));
		}
		else if (boxer.energy.value < activity.GetEnergyCost(boxer))
		{
			Shorcuts.ShowNotEnoughEnergy();
		}
		else if (activity.miniParams != null)
		{
			GameActivities.BeginPurchase(activity.price, () => Singleton<MiniGameManager>.Instance.StartMinigame(activity, boxer));
		}
		else
		{
			GameActivities.BeginPurchase(activity.price, () => Singleton<TrainingManager>.Instance.StartTraining(activity, boxer));
		}
	}

	void OnCollect(GameObject btn)
	{
		// The boost is used up with the collection: the gains shown lose it.
		Singleton<TrainingManager>.Instance.Consume(task).OnComplete += (AsyncCommand cmd) => RefreshContents();
	}

	void OnCompleteNow(GameObject btn)
	{
		TrainingTask running = task;
		int percent = Mathf.CeilToInt(100f * DateTimeUtils.DeltaSeconds(running.end, ChallengeClient.Now) / DateTimeUtils.DeltaSeconds(running.end, running.start));
		ShowQuickAction("TXT_training_quick_complete", running.character, percent, () => Singleton<TrainingManager>.Instance.CompleteNow(running));
	}

	/// <summary>
	/// Priced as a challenge's quick unlock: the activity's quick bucks by the boxer's level, times
	/// the share of the wait still left, rounded up.
	/// </summary>
	void ShowQuickAction(string message, Character boxer, int percent, Action onPurchase)
	{
		GameDatabase db = Singleton<GameDatabase>.Instance;
		int boxerMultiplier = db.QuickSkipMultipliers.GetChallengeMultiplier(boxer.Weight, boxer.level);
		int percentMultiplier = db.QuickSkipReduction.GetChallengeReduction(boxer.Weight, percent);
		VirtualCurrency.Credits cost = VirtualCurrency.Zero;
		cost.gems = MathUtils.CeilIntDiv(activity.quick * boxerMultiplier * percentMultiplier, 100 * 100, 1);

		UIManager.ShowPopup(Shorcuts.GetQuickActionDialog(), false, (GameObject obj) => {
			obj.GetComponent<CompleteActivityDialog>().SetPopupData(GameActivities.BuildQuickUnlockMessage(cost, message), cost,
				() => GameActivities.BeginPurchase(cost, onPurchase), null);
		});
	}

	/// <summary>
	/// The server has started the minigame: its scene loads with the configuration its results come
	/// back in.
	/// </summary>
	void OnMiniStarted(TrainingActivity mini)
	{
		MinigameConfiguration config = new MinigameConfiguration();
		config.gameInfo = mini;
		config.boxer = CharacterManager.CurrentCharacter();
		Singleton<MiniGameManager>.Instance.SetMinigame(config);
		GameEventsTrigger.AddEvent(new GameManager.LoadMinigameCommand(config));
	}
}
