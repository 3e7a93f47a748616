/*
 * Fills one ranking row from a RankRow: rank and points, or "--" when the rank is negative, plus
 * the name, the profile picture and the row styling. Other players' rows get a details button that
 * sends OnShowPlayerProfile up the hierarchy, where Ranking opens the profile view.
 */
using UnityEngine;

public class RankingRow : MonoBehaviour
{
    public RankRow rankRow;
    public UILabel playerName;
    public UILabel playerRank;
    public UILabel playerPoints;
    public UISprite img_bg;
    public FbPicture picture;
    public GameObject btnShow;
    public Color meTextColor;
    public Color normalTextColor;
    public bool useAlt = true;

    void OnClickedDetails(GameObject btn)
    {
        // RequireReceiver makes Unity log an error when no ancestor handles the message.
        SendMessageUpwards("OnShowPlayerProfile", rankRow, SendMessageOptions.RequireReceiver);
    }

    public void SetPlayerInfo(RankRow row)
    {
        rankRow = row;
        playerRank.gameObject.SetActive(true);

        // A negative rank is the "not loaded" value set by Ranking.ClearRanking.
        if (rankRow.rank >= 0)
        {
            UITools.SetLabelValue(playerRank, rankRow.rank);
            UITools.SetLabelValue(playerPoints, rankRow.points);
        }
        else
        {
            UITools.SetLabelText(playerRank, "--", true);
            UITools.SetLabelText(playerPoints, "--", true);
        }

        UITools.SetLabelText(playerName, rankRow.name, true);

        if (rankRow.isPlayer)
        {
            if (btnShow != null)
            {
                btnShow.SetActive(false);
            }
            if (useAlt)
            {
                // When useAlt is true, the object needs an AlternateRow component.
                GetComponent<AlternateRow>().SetMe();
                playerName.tint = meTextColor;
            }
        }
        else
        {
            if (btnShow != null)
            {
                btnShow.SetActive(true);
                // Plain assignment replaces any earlier handler, so a reused row does not stack
                // click handlers.
                btnShow.GetComponent<UIEventListener>().onClick = OnClickedDetails;
            }
            if (useAlt)
            {
                // Odd ranks get the alternate style; for example, rank 3 is alternate and rank 4
                // is not.
                GetComponent<AlternateRow>().SetAlt((rankRow.rank & 1) != 0);
                playerName.tint = normalTextColor;
            }
        }

        picture.SetPictureForProfile(rankRow.fbId);
    }

    public void RefreshData(RankRow row)
    {
        SetPlayerInfo(row);
    }
}
