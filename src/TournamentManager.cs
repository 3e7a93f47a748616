/*
 * Tracks the player's current tournament in activeTournament and keeps it in step with the server
 * through ChallengeCommand requests for status, join, ranking, redeem and complete. Each response
 * is applied inside the command's OnComplete handler, and the caller's Action is then passed to
 * InvokeCallback rather than run directly. Initialize must fill categories before any response is
 * parsed, because tier lookup and neighbour tiers index into that array. A timer created while a
 * tournament runs marks it completed at its end date and raises tournamentOver. Redeeming clears
 * activeTournament and raises tournamentRedempt, and reminder notifications are scheduled on join.
 */
using System;
using UnityEngine;
using TapjoyUnity;
using BC;
using BC.Utils;
using BC.Achievements;

public class TournamentManager : Singleton<TournamentManager>
{
	private const float DELTA_TIME_AFTER_COMPLETED_TOURNAMENT = 0.0f;

	/// <summary>
	/// These are values of the server's "condition" field, which Redeem and ReportJoinAnalytics
	/// compare against.
	/// </summary>
	private const int TOURNAMENT_PROMOTED		= 0;
	private const int TOURNAMENT_DROPPED		= 1;
	private const int TOURNAMENT_SAME			= 2;

	/// <summary>
	/// Seconds of real time that must pass after a ranking response before Rankings asks the server
	/// again.
	/// </summary>
	private const float RANKING_FETCH_RATE		= 20.0f;

	public TournamentCategory[] categories;
	public UserTournament activeTournament;

	public GameObject tournamentRewardPrefab;
	private ManagedTimer tournamentTimer;

	private float rankingNextUpdate;

	bool enableNotification;

	public HandlerChain tournamentOver;
	public HandlerChain tournamentRedempt;

	public TournamentManager()
	{
		activeTournament = null;
		tournamentTimer = null;

		tournamentOver = new HandlerChain();
		tournamentRedempt = new HandlerChain();

		enableNotification = true;
		rankingNextUpdate = 0;
	}

	/// <summary>
	/// Returns to the constructor's state and also removes every handler registered on
	/// tournamentOver and tournamentRedempt.
	/// </summary>
	public void Reset()
	{
		tournamentTimer = null;
		activeTournament = null;

		tournamentOver.Clear();
		tournamentRedempt.Clear();

		enableNotification = true;
		rankingNextUpdate = 0;
	}

	public void Initialize()
	{
		categories = Singleton<GameDatabase>.Instance.TournamentCategories.ToArray();
	}

	public bool HasActiveTournament()
	{
		return activeTournament != null && !activeTournament.isDone;
	}

	public int TimeLeft()
	{
		return (tournamentTimer != null) ? tournamentTimer.RemainingSeconds : -1;
	}

	public string currentTier
	{
		get
		{
			// Falls back from the active tournament's tier to the stored player tier, then to the
			// first database category id when both are null.
			string current = (activeTournament != null) ? activeTournament.tier : Singleton<PlayerData>.Instance.CurrentTier;
			return (current == null ? Singleton<GameDatabase>.Instance.TournamentCategories[0].id : current);
		}
	}

	public bool NotificationEnabled
	{
		get { return enableNotification; }
		set { enableNotification = value; }
	}

	public bool IsTournamentOver()
	{
		return (activeTournament != null) && activeTournament.isCompleted;
	}

	/// <summary>
	/// Returns the category one place lower, or null at index 0; for index 3 it returns
	/// categories[2].
	/// </summary>
	public TournamentCategory GetPrevTier(int index)
	{
		//Check not lower than 0
		if(index < 1)
			return null;
		else
			return categories[index-1];
	}

	public TournamentCategory GetNextTier(int index)
	{
		// With five categories the last valid index is 4, so any index above 3 yields null and
		// index 3 yields categories[4].
		if(index > categories.Length - 2)
			return null;
		else
			return categories[index+1];
	}

	public TournamentCategory FindTier(string id)
	{
		// Array.Find returns null when no category id equals the given id.
		return Array.Find(categories, (TournamentCategory obj) => {
			return obj.id == id;
		});
	}

	public void OnChallengeCompleted(Challenge challenge)
	{
		// Only a running tournament reacts to finished challenges: the local user's entry is
		// refreshed first, then the participant list is re-sorted.
		if (activeTournament != null && activeTournament.isRunning)
		{
			activeTournament.UpdateLocalUser();
			activeTournament.Sort();
		}
	}

	public void ShowTournamentReward()
	{
		UIManager.ShowPopup(tournamentRewardPrefab, true, null);
	}

	public void Status(Action onActionCompleted)
	{
		ChallengeCommand command = new ChallengeCommand(HttpVerb.Get, "/tournament/status");
		command.OnComplete += delegate(AsyncCommand obj) {
			// A null JSON body leaves activeTournament unchanged because the parser returns early,
			// but the callback is still invoked.
			ParseTournamentFromJSON(obj.GetJsonObject());
			InvokeCallback(onActionCompleted);
		};
		command.Send();
	}

	public void Join(Action onActionCompleted)
	{
		// When a tournament object is already held, even a finished one, no request is sent and
		// only the callback runs.
		if (activeTournament == null)
		{
			ChallengeCommand command = new ChallengeCommand(HttpVerb.Post, "/tournament/join");
			command.OnComplete += delegate(AsyncCommand obj) {
				BC_Json.JsonObject json = obj.GetJsonObject();
				// Parsing comes first because notification scheduling and analytics read the new
				// activeTournament.
				ParseTournamentFromJSON(json);
				ScheduleNotifications();
				InvokeCallback(onActionCompleted);
				ReportJoinAnalytics();

				UpdateLastUpdateTime();
				// This is stored only after ReportJoinAnalytics, so that method compares the new
				// tier with the previously stored one.
				Singleton<PlayerData>.Instance.CurrentTier = activeTournament.tier;
			};
			command.Send();
		}
		else
		{
			InvokeCallback(onActionCompleted);
		}
	}

	private void ReportJoinAnalytics()
	{
		Analytics.SendDesignEvent(Analytics.EventArea.GP, "TOURNAMENT", "View", activeTournament.tier);

		// A condition other than -1 starts a progression unless it equals TOURNAMENT_SAME; with -1
		// the start is reported only when the tier differs from the stored one.
		if (this.activeTournament.condition != -1)
		{
			if (this.activeTournament.condition != TOURNAMENT_SAME)
			{
				Analytics.Progression_Start(this.activeTournament.category.id, Singleton<PlayerData>.Instance.Scores.GetGlobalScore());
			}
		}
		else if (this.activeTournament.tier != Singleton<PlayerData>.Instance.CurrentTier)
		{
			Analytics.Progression_Start(this.activeTournament.category.id, Singleton<PlayerData>.Instance.Scores.GetGlobalScore());
		}

		Tapjoy.TrackEvent(this.activeTournament.category.id, 0L);
		Tapjoy.SetUserCohortVariable(2, this.activeTournament.category.id);
	}

	private static void InvokeCallback(Action onActionCompleted)
	{
		if (onActionCompleted != null)
		{
			// Null callbacks are dropped, and the rest are handed to GameManager.ExecuteLate.
			GameManager.Instance.ExecuteLate(onActionCompleted);
		}
	}

	public void Rankings(Action onActionCompleted)
	{
		// A zero deadline means no ranking response has arrived yet. For example, a response at
		// 100 s sets the deadline to 120 s, so a call at 110 s only runs the callback. The
		// deadline is set when a response arrives, not when a request is sent, so calls made while
		// one is pending send again.
		if ((rankingNextUpdate == 0) || (Time.realtimeSinceStartup >= rankingNextUpdate)) {
			ChallengeCommand command = new ChallengeCommand(HttpVerb.Get, "/tournament/ranking");
			command.OnComplete += delegate(AsyncCommand obj) {
	            BC_Json.JsonList list = obj.GetJsonList(); //The call was asynchronized, so the tournament might have been redeemed while waiting for these results.

	            //Just update the participants if tournament is still on
                if (activeTournament != null)
                    activeTournament.UpdateParticipants(list);
                UpdateLastUpdateTime();

                InvokeCallback(onActionCompleted);
			};
			command.Send();
		} else {
			InvokeCallback(onActionCompleted);
		}
	}

	public void Redeem(Action onActionCompleted)
	{
		// This goes through the singleton instance, which is this same object, and a done
		// tournament skips the request.
		if(!Singleton<TournamentManager>.Instance.activeTournament.isDone)
		{
			ChallengeCommand command = new ChallengeCommand(HttpVerb.Post, "/tournament/redeem");
			command.OnComplete += delegate(AsyncCommand obj) {
			BC_Json.JsonObject json = obj.GetJsonObject();
			ServerBalance reward = ServerBalance.ParseFromJSON(json);
			// A missing "condition" parses as 0, which equals TOURNAMENT_PROMOTED.
			int condition = json.ParseInt("condition", 0);
			Singleton<PlayerData>.Instance.UpdateTrophies(json.GetObject("trophies"));
			// Read before activeTournament is cleared below.
			int indexGroup = activeTournament.getGroupIndex();
			GameActivities.ApplyCreditsGains(reward, "Tournament", activeTournament.category.id);

			Analytics.SendDesignEvent(Analytics.EventArea.GP, "TOURNAMENT", "Redeem", activeTournament.category.id, activeTournament.getGroup());

			if (condition == TOURNAMENT_DROPPED)//dropped
			{
				// On a drop, tournament stats are reset both for owned characters and for
				// characters on sale.
				foreach (Character character in Singleton<CharacterManager>.Instance.Characters) {
					character.ResetTournamentStats();
				}

				foreach (CharacterOnSale sale in Singleton<CharacterManager>.Instance.Sales) {
					sale.character.ResetTournamentStats();
				}

				Analytics.Progression_Fail(activeTournament.category.id, activeTournament.userData.points);
			}
			else if (condition == TOURNAMENT_PROMOTED || indexGroup == 0)//promoted
			{
				// Reached when the player was not dropped and either was promoted or has group
				// index 0.
				Analytics.Progression_Complete(activeTournament.category.id, activeTournament.userData.points);
			}

			// Cleared before the callback is passed on and tournamentRedempt handlers are
			// notified, so HasActiveTournament reports false from here on.
			activeTournament = null;
			InvokeCallback(onActionCompleted);
            tournamentRedempt.Notify();
		};
			command.Send();
		} else {
			InvokeCallback(onActionCompleted);
		}
	}

	public void Complete(Action onActionCompleted)
	{
		// Skips the request when results are already present.
		if (!activeTournament.hasResults)
		{
			ChallengeCommand command = new ChallengeCommand(HttpVerb.Post, "/tournament/complete");
			command.OnComplete += delegate(AsyncCommand obj) {
				BC_Json.JsonObject json = obj.GetJsonObject();

				// Only a non-empty response updates the final group and participants, while the
				// callback runs either way.
				if ((json != null) && (json.Count > 0)) {
	                activeTournament.finalGroup = json.ParseInt("finalGroup", -1);
	                activeTournament.UpdateParticipants(json.GetList("participants"));

	                Analytics.SendDesignEvent(Analytics.EventArea.GP, "TOURNAMENT", "Finish", activeTournament.category.id, activeTournament.getGroup());
	            }

				// Invoke even though the call failed ... 
				InvokeCallback(onActionCompleted);
			};
			command.Send();
		}
		else
		{
			InvokeCallback(onActionCompleted);
		}
	}

	public bool HasFinalResults()
	{
		// -1 is the no-final-group marker that ParseTournamentFromJSON uses as its default.
		return (activeTournament != null) && (activeTournament.finalGroup != -1);
	}

	public TournamentGroup GetFinalPlacement()
	{
		if (activeTournament == null)
		{
			DbgUtil.Error("Active tournament is null");
			return null;
		}
		if (activeTournament.finalGroup == -1)
		{
			DbgUtil.Error("Active tournament final results not set");
			return null;
		}
		// finalGroup is used directly as an index into groups.
		return activeTournament.groups[activeTournament.finalGroup];
	}

	public void ScheduleNotifications()
	{
		if (AppNotifications.HasAskedPermission())
		{
			// Cancelling first makes the newly scheduled set replace any earlier reminders with
			// the same ids.
			ResetLocalPush();

			var configuration = Singleton<GameDatabase>.Instance.Configuration;
			// The first two reminders fire the configured numbers of minutes before endDate, and
			// the third fires one minute after it.
			AppNotifications.ScheduleLocal("TNM_Remainder1", TextManager.GetText("TXT_local_notif_tournament_title_1"), TextManager.GetText("TXT_local_notif_tournament_body_1"), activeTournament.endDate.AddMinutes(-configuration.tournamentPushFirst));
			AppNotifications.ScheduleLocal("TNM_Remainder2", TextManager.GetText("TXT_local_notif_tournament_title_2"), TextManager.GetText("TXT_local_notif_tournament_body_2"), activeTournament.endDate.AddMinutes(-configuration.tournamentPushSecond));
			AppNotifications.ScheduleLocal("TNM_Remainder3", TextManager.GetText("TXT_local_notif_tournament_title_2"), TextManager.GetText("TXT_local_notif_tournament_body_3"), activeTournament.endDate.AddMinutes(1));
		}
	}

	private void ParseTournamentFromJSON(BC_Json.JsonObject jsonData)
	{
		if (jsonData == null)
			return;

		// Each parse replaces activeTournament with a fresh object instead of updating the old
		// one.
		activeTournament = new UserTournament();
		activeTournament.tier = jsonData.ParseString("tier", null);
		activeTournament.endDate = jsonData.ParseTime("startDate");
		activeTournament.endDate = jsonData.ParseTime("endDate");
		activeTournament.groups = jsonData.ParseArrayFromJSON<TournamentGroup>("groups");
		activeTournament.finalGroup = jsonData.ParseInt("finalGroup", -1);
		activeTournament.setStatus(jsonData.ParseInt("bits", 0));

		// Without this key, condition keeps whatever UserTournament sets by default.
		if (jsonData.ContainsKey("condition"))
		{
			activeTournament.condition = jsonData.ParseInt("condition", 0);
		}

		// Neighbour tiers come from the matched category's index within categories.
		activeTournament.category = FindTier(activeTournament.tier);
		activeTournament.nextCategory = GetNextTier(activeTournament.category.index);
        activeTournament.prevCategory = GetPrevTier(activeTournament.category.index);
		activeTournament.UpdateParticipants(jsonData.GetList("participants"));

		// Only one timer is created, and later parses reuse it until OnTournamentExpired clears
		// the reference.
		if (tournamentTimer == null && activeTournament.isRunning)
		{
			tournamentTimer = Singleton<TimerManager>.Instance.AddTimer("TournamentTimer", activeTournament.endDate);
			tournamentTimer.onCompleted = OnTournamentExpired;
		}

		// A completed tournament no longer needs its reminders.
		if (activeTournament.isCompleted)
		{
			ResetLocalPush();
		}
	}

	private void UpdateLastUpdateTime() {
		// realtimeSinceStartup keeps advancing regardless of Time.timeScale.
		rankingNextUpdate = Time.realtimeSinceStartup + RANKING_FETCH_RATE;
	}

	private void OnTournamentExpired(ManagedTimer timer)
	{
		if (activeTournament != null)
		{
			activeTournament.setStatus(UserTournament.Status.COMPLETED);
		}

		// Dropping the reference lets the next parse of a running tournament create a new timer.
		tournamentTimer = null;

		tournamentOver.Notify();
	}

	private void ResetLocalPush()
	{
		AppNotifications.CancelLocal("TNM_Remainder1");
		AppNotifications.CancelLocal("TNM_Remainder2");
		AppNotifications.CancelLocal("TNM_Remainder3");
	}
}
