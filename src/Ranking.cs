/*
 * Shows the top players for the selected tab category and the player's own row. Init wires up tab
 * changes and makes the first fetch. Each fetch returns the current rows to a pool, clears the
 * view, and sends a GET to /ranking/<category>/rank_and_leaders. OnRankingFetched then refills the
 * list from the pool and updates the player row with the returned rank and points.
 */
using UnityEngine;
using System.Collections.Generic;

using BC_Json;
public class Ranking : MonoBehaviour 
{
	public GameObject playerDetailsView;
    public GameObject prefab;
    public GameObject scrollView;
    public GameObject playerRow;
    private bool started;
    public TabBar tabs;

    /// <summary>
    /// This is both the leader count sent with the request and the list's initial capacity.
    /// </summary>
    public int numRankings = 25;		

	#region PRIVATE MEMBERS
    private UIArrayListWrapped listView;

    /// <summary>
    /// Rows from the previous fetch are kept here and reused by OnRankingFetched instead of being
    /// allocated again.
    /// </summary>
    private BetterList<RankRow> objectPool;
    private List<RankRow> listAdapter;
    private RankRow playerRank;
    /// <summary>
    /// Set by OnChangePanel and read only by RefreshContents.
    /// </summary>
    private bool needRefresh;
    #endregion
    

	#region PUBLIC METHODS	
	void Start()
	{
		Init();
    }

    private void Init()
    {
        playerRank = new RankRow(PlayerData.Instance.Player.playerName, PlayerData.Instance.Player.fbUserID);
        listView = scrollView.GetComponentInChildren<UIArrayListWrapped>();

        listAdapter = new List<RankRow>(numRankings);
        objectPool = new BetterList<RankRow>();

        tabs.tabEventDelegate += OnTabChanged;
        tabs.SetCurrentSelection("GLOBAL");
        started = true;
        needRefresh = true;

        FetchRankFromServer();
    }

    void OnTabChanged( string tab, bool active)
    {
        if (active)
        {
            // The gamecenter child is shown only for tabs whose name starts with "GLOBAL".
            UITools.SetActive(tabs.transform, "gamecenter", tab.StartsWith("GLOBAL"));
            FetchRankFromServer();
        }
    }

    void OnChangePanel()
    {
        needRefresh = true;
    }

    private void RefreshContents()
    {
        // Fetches only after Init has run and a refresh is pending.
        if (started && needRefresh)
        {
            FetchRankFromServer();
        }
    }

	/// <summary>
	/// Executes the request rank to CGIs.
	/// </summary>
    void FetchRankFromServer()
    {
        string category = tabs.selection;
        // Clearing before sending means the old list disappears and the player row shows "--"
        // until the response arrives.
        ClearRanking();

        Analytics.SendDesignEvent(Analytics.EventArea.GP, "GYM_RANKING", Analytics.RankingCategory(category));
        // The first-time flag is set on every fetch, whichever tab is selected.
        PlayerData.Instance.Tutorial.SetFTE(FirstTimeEvent.GymRankingGlobal);
        
        FetchTopPlayers(category, numRankings);        
        // The flag is cleared when the request is sent, not when it answers.
        needRefresh = false;
    }

    private void FetchTopPlayers(string category, int numRankings)
    {
        ChallengeCommand cmd = new ChallengeCommand( HttpVerb.Get);        
        cmd.Path = "/ranking/" + category + "/rank_and_leaders";
        cmd.SetArg("count", numRankings);
        cmd.OnComplete += OnRankingFetched;
        cmd.Send();
    }

    void ClearRanking()
    {
        // -1 is the value RankingRow shows as "--".
        playerRank.points = -1;
        playerRank.rank = -1;

        // Rows go back to the pool before the list is emptied, and the view is detached from them.
        foreach (RankRow rankRow in listAdapter)
        {
            objectPool.Add(rankRow);
        }

        listAdapter.Clear();
        listView.Contents = null;
        playerRow.GetComponent<RankingRow>().SetPlayerInfo(playerRank);
    }

    private void OnRankFetched(AsyncCommand cmd)
    {
        JsonObject o = cmd.GetJsonObject();
        playerRank.ParseRankScore(o);
        playerRow.GetComponent<RankingRow>().SetPlayerInfo(playerRank);
    }

	/// <summary>
	/// Handle whent top rankings are fetched.
	/// </summary>
    private void OnRankingFetched(AsyncCommand cmd)
    {		
        // Compared with each leader's userId to mark the player's own row.
        ulong id = PlayerData.Instance.Player.userID;

        JsonObject data = cmd.GetJsonObject();
        IList<object> jList = data.GetList("leaders");
        // A missing rank or points parses as 0, which RankingRow shows as 0 rather than "--".
        int rank = data.ParseInt("rank", 0);
        int points = data.ParseInt("points", 0);

		if (jList != null) 
		{
            foreach (object o in jList)
			{
                RankRow rankRow;
                // Takes the last pooled row. For example, 25 rows pooled from the previous fetch
                // and 25 leaders means no new allocations.
                if (objectPool.size > 0)
                {
                    rankRow = objectPool[objectPool.size - 1];
                    objectPool.RemoveAt(objectPool.size - 1);
                }
                else
                {
                    rankRow = new RankRow();
                }                

                rankRow.ParseFromJSON(o);                

                // isPlayer is set both ways, because a recycled row keeps its value from the
                // previous fetch.
                if (rankRow.userId == id)
                {
                    rankRow.isPlayer = true;
                }
                else
                {
                    rankRow.isPlayer = false;
                }
                listAdapter.Add(rankRow);
			}
		}

        // Contents are assigned even when "leaders" is missing, which leaves the view empty.
        listView.Contents = listAdapter;
        playerRank.rank = rank;
        playerRank.points = points;
        playerRow.GetComponent<RankingRow>().SetPlayerInfo(playerRank);
    }

    void OnShowPlayerProfile(RankRow row)
    {
        UIManager.Context.SetObject("Participant", row);
        UIManager.ShowView(playerDetailsView, UIManager.OpenMode.SubPanel);
        needRefresh = false;
    }
	#endregion    


}
