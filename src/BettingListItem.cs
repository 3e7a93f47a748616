/*
 * Shows one match row: both fighters' names, nicknames, quotas to two decimals, level bars and
 * portraits, plus the state of the bet button. Data passed in before Start is kept and drawn in
 * Start, so RefreshData may be called at any time.
 */
using UnityEngine;

public class BettingListItem : MonoBehaviour
{
	public GameObject btnBet;
	public GameObject fighter1;
	public GameObject fighter2;

	bool started;
	BettingMatch bettingMatch;
	
	public BettingMatch match { get {return bettingMatch;} }

	public void RefreshData( BettingMatch data )
	{
		bettingMatch = data;
		if ( started )
		{
			Refresh();
		}
	}

	//
	//private
	//

	void Start()
	{
		started = true;
		if ( bettingMatch != null )
		{
			Refresh();
		}
	}

	void Refresh()
	{
		UITools.SetLabelText(fighter1.transform, "txt_name", bettingMatch.fighter1.Name );
		UITools.SetLabelText(fighter1.transform, "txt_nick", bettingMatch.fighter1.Alias );
		UITools.SetLabelText(fighter1.transform, "txt_quota", StringUtils.FormatWithPrecision( bettingMatch.quoteFighter1 , 2));

		UITools.SetLabelText(fighter2.transform, "txt_name", bettingMatch.fighter2.Name );
		UITools.SetLabelText(fighter2.transform, "txt_nick", bettingMatch.fighter2.Alias );
		UITools.SetLabelText(fighter2.transform, "txt_quota", StringUtils.FormatWithPrecision( bettingMatch.quoteFighter2 , 2));

		fighter1.GetComponentInChildren<LevelBar>().RefreshData( bettingMatch.fighter1 );
		fighter1.GetComponentInChildren<SnapTexture>().SetBoxer(bettingMatch.fighter1.Model);
		fighter2.GetComponentInChildren<LevelBar>().RefreshData( bettingMatch.fighter2 );
		fighter2.GetComponentInChildren<SnapTexture>().SetBoxer(bettingMatch.fighter2.Model);

		// A played match hides the button. While a bet on another match is running the button
		// shows but is disabled. Otherwise, including for the match holding the running bet, it is
		// enabled.
		if (bettingMatch.played)
		{
			btnBet.SetActive( false );
		}
		else if( BettingManager.Instance.Activity != null && BettingManager.Instance.Activity.matchId != bettingMatch.matchId)
		{
			btnBet.SetActive(true);
			btnBet.GetComponent<UIImageButtonEx>().isEnabled = false;
		}
		else
		{
			btnBet.SetActive(true);
			btnBet.GetComponent<UIImageButtonEx>().isEnabled = true;
		}
	}
}
