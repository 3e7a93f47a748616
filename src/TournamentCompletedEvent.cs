using System;

/// <summary>
/// Closes a tournament that is over: fetches its final results when missing, shows the reward
/// popup and redeems the reward, then calls onDone.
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
			tournaments.ShowTournamentReward();
		}
		tournaments.Redeem(Finish);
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
