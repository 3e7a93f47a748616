using System;

/// <summary>
/// Closes a tournament that is over: fetches its final results when missing, then shows the reward
/// popup, which redeems the reward, or redeems it at once when there is no popup; then calls onDone.
/// </summary>
public class TournamentCompletedEvent : GameEventAction
{
	private Action _onDone;
	private bool _completed;

	public TournamentCompletedEvent(Action onDone = null)
	{
		_onDone = onDone;
	}

	public override void Execute(GameEventsTrigger trigger)
	{
		TournamentManager tournaments = Singleton<TournamentManager>.Instance;
		if (!tournaments.IsTournamentOver())
		{
			Finish();
		}
		else if (tournaments.HasFinalResults())
		{
			Redeem();
		}
		else
		{
			tournaments.Complete(Redeem);
		}
	}

	public override bool IsCompleted()
	{
		return _completed;
	}

	private void Redeem()
	{
		TournamentManager tournaments = Singleton<TournamentManager>.Instance;
		if (!tournaments.IsTournamentOver())
		{
			Finish();
			return;
		}
		if (tournaments.tournamentRewardPrefab != null)
		{
			// The popup redeems; the event ends with the redemption.
			tournaments.tournamentRedempt.RegisterHandler(OnRedeemed, true);
			tournaments.ShowTournamentReward();
			return;
		}
		tournaments.Redeem(Finish);
	}

	private bool OnRedeemed()
	{
		Singleton<TournamentManager>.Instance.tournamentRedempt.UnRegisterHandler(OnRedeemed);
		Finish();
		return false;
	}

	private void Finish()
	{
		_completed = true;
		if (_onDone != null)
		{
			_onDone();
		}
	}
}
