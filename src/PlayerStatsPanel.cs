/*
 * Fills the panel's children with the player's lifetime stats, each as a localized label and a
 * value.
 */
using UnityEngine;

public class PlayerStatsPanel : MonoBehaviour
{
    /// <summary>
    /// Entry i is written into child i of this transform, so this order must match the child order.
    /// </summary>
    public readonly GameStats.Field[] DISPLAYED_STATS = new GameStats.Field[]
    { 
        GameStats.Field.totalWins, 
        GameStats.Field.totalLosses, 
        GameStats.Field.totalWinsKO, 
        GameStats.Field.totalLossesKO,
        GameStats.Field.totalRounds, 
        GameStats.Field.totalBettingWins, 
        GameStats.Field.totalBelts
    };

	public void RefreshData()
    {
        GameStats stats = Singleton<PlayerData>.Instance.Stats;
        for(int i = 0; i < DISPLAYED_STATS.Length; i++)
        {
            Transform child = transform.GetChild(i);
            // The label key is built from the enum name; for example, totalWins gives
            // TXT_totalWins.
            UITools.SetLocalizedText(child, "txt_label", "TXT_"+DISPLAYED_STATS[i].ToString(), 0);

            UITools.SetLabelValue(child, "txt_value", stats[DISPLAYED_STATS[i]]);
        }
    }
}
