/*
 * Shows a MiniGameScore's counters, point total and mean rank value on child labels, with the mean
 * to two decimals.
 */
using UnityEngine;

public class MinigameDebug : MonoBehaviour
{
    /// <summary>
    /// Looks up each child by name on every call, so all eight labels must be present under this
    /// transform.
    /// </summary>
    public void OnStatsUpdate(MiniGameScore score)
    {
        transform.FindChild("perfect").GetComponent<UILabel>().text = score.PerfectHit.ToString();
        transform.FindChild("good").GetComponent<UILabel>().text = score.GoodHit.ToString();
        transform.FindChild("normal").GetComponent<UILabel>().text = score.NormalHit.ToString();
        transform.FindChild("poor").GetComponent<UILabel>().text = score.PoorHit.ToString();
        transform.FindChild("miss").GetComponent<UILabel>().text = score.Misses.ToString();
        transform.FindChild("points").GetComponent<UILabel>().text = score.Points.ToString();
        transform.FindChild("totals").GetComponent<UILabel>().text = score.Total.ToString();
        transform.FindChild("mean").GetComponent<UILabel>().text = score.MeanRankValue().ToString("F2");
    }
}
