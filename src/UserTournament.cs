using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;

public class UserTournament
{
	#region Exposed members
	public string tier;
	public TournamentCategory category;
	public TournamentCategory prevCategory;
	public TournamentCategory nextCategory;
	
	public DateTime startDate	= DateTime.MinValue;
	public DateTime endDate		= DateTime.MinValue;
	public TournamentPartecipant userData;
	public TournamentGroup[] groups;

	public enum Status
	{
		DONE,
		RUNNING,
		COMPLETED
	}

	private Status status;
	#endregion

	#region Properties
	public void setStatus(int value)
	{
		// The integer must match the order DONE=0, RUNNING=1, COMPLETED=2; the cast does not check
		// the range.
		status = (Status) value;
	}

	public void setStatus(Status value)
	{
		status = value;
	}

	public bool isChanged
	{
		get
		{
			return changed;
		}

		set
		{
			changed = value;
		}
	}

	public bool isPositionChanged
	{
		get
		{
			return deltaPos != 0;
		}
		
		// Any assigned value clears the pending delta and makes the current rank the new baseline,
		// so the animation plays once per move.
		set
		{
			deltaPos = 0;
			lastPos = userData.rank;
		}
	}
	
	public int positionDelta
	{
		get
		{
			return deltaPos;
		}
	}

	public bool isRunning
	{
		get
		{
			return status == Status.RUNNING;
		}
	}
	
	public bool isCompleted
	{
		get
		{
			return status == Status.COMPLETED;
		}
	}
	
	public bool isDone
	{
		get
		{
			return status == Status.DONE;
		}
	}
	
	public bool hasResults
	{
		get
		{
			// finalGroup is an index into groups; -1 means no final results are held.
			return finalGroup != -1;
		}
	}
	#endregion

	#region Private members
	public int condition = -1;
	private int lastPos = -1;
	private int lastGroup = -1;

	// ladder
	private bool changed = false;
	// to animate rows pos changed
	private int deltaPos = 0;
	public List<TournamentPartecipant> mParticipants;
	public int finalGroup;
	#endregion
	#region Public methods
	// get user positions
	public int getPosition()
	{
		return this.userData.rank;
	}
	
	// get current user grouop from rank
	public int getGroupIndex()
	{
		for (int i = 0; i < groups.Length; ++i)
		{
			// Ranks start at 1 and groups are matched by inclusive bounds; a rank outside every
			// group gives -1.
			if (this.groups[i].minBoardPosition <= this.userData.rank && 
			    this.userData.rank <= this.groups[i].maxBoardPosition)
			{
				return i;
			}
		}
		
		return -1;
	}
	
	// get the current player group name
	public string getGroup()
	{
		var groupIndex = this.getGroupIndex();
		if (groupIndex >= 0)
		{
			return this.groups[groupIndex].id;
		}
		
		return string.Empty;
	}
	
	public int getMaxPositionForPromotion()
	{
		// Only the leading run of promoting groups counts, so with promoting groups 1..3 and 4..10
		// followed by a non-promoting group, the result is 10; if the first group does not
		// promote, it is 0.
		int i = 0, max = 0;
		for (; i < this.groups.Length; ++i)
		{
			if (!this.groups[i].promoteToNextCategory) 
			{
				break;
			}
			
			max = this.groups[i].maxBoardPosition;
		}
		
		return max;
	}
	#endregion
	
	// parse server data
	public void UpdateParticipants(IList<object> partecipants)
	{
		if (mParticipants == null || mParticipants.Count != partecipants.Count)
		{
			// Participant objects are created on the first call and whenever the count changes;
			// otherwise later calls reuse them by index.
			mParticipants = new List<TournamentPartecipant>(30);
			
			for (int i = 0; i < partecipants.Count; ++i)
			{
				mParticipants.Add(new TournamentPartecipant());
			}
		}
		
		for (int i = 0; i < partecipants.Count; ++i)
		{
			mParticipants[i].ParseFromJSON(partecipants[i]);
			// This rank follows server order and is replaced by score order in Sort.
			mParticipants[i].rank = i + 1;
			
			if (mParticipants[i].isPlayer)
			{
				this.userData = mParticipants[i];
			}
		}
		
		// set local user data
		this.UpdateLocalUser();
		// resort by score
		this.Sort();
	}
	
	// if localuser updated during match we need to refresh the data
	public void UpdateLocalUser()
	{
		// not set
		if ((userData.bits & 8) == 0)
		{
			// no score, yet should be set
			var score = Singleton<PlayerData>.Instance.Scores.GetGlobalScore();
			var userID = Singleton<PlayerData>.Instance.Player.fbUserID;
			// update local user attributes
			this.userData.update(userID, score);
		}
	}
	
	// resort mParticipants on scores
	public void Sort()
	{
		mParticipants.Sort(TournamentPartecipant.SortByScore);
		for (int i = 0; i < mParticipants.Count; ++i)
		{
			mParticipants[i].rank = i + 1;
		}
		
		// animate position change, only once then it's
		// up for view menu`s update
		this.changed = true;
		
		if (this.lastPos < 0)
		{
			this.lastPos = userData.rank;
		}
		
		// A positive delta means the player moved up; for example, going from rank 7 to rank 4
		// gives 3.
		this.deltaPos = this.lastPos - userData.rank;
		
		// The first Sort only records the group, so no group-change event is sent for the first
		// placement.
		if (this.lastGroup == -1)
		{
			this.lastGroup = getGroupIndex();
		}
		else if (this.deltaPos != 0)
		{
			var group = getGroupIndex();

			// Groups are ordered best first, so a higher index is a lower group. A rank outside
			// every group gives -1, for which no event is sent.
			if (group > this.lastGroup)
			{
				Analytics.SendDesignEvent(Analytics.EventArea.GP, "TOURNAMENT", "GroupDown", this.tier, this.groups[group].id);
			}
			else if (group < this.lastGroup && group >= 0)
			{
				Analytics.SendDesignEvent(Analytics.EventArea.GP, "TOURNAMENT", "GroupUp", this.tier, this.groups[group].id);
			}
			
			this.lastGroup = group;
		}
	}
}
