/*
 * Copies a character's career statistics into on-screen labels: RefreshData takes the career
 * record off the character and passes its stats to RefreshStats, which writes each counter as
 * text.
 */
using UnityEngine;

public class CharacterCareerPanel : MonoBehaviour {
    public void RefreshData(Character character) {
        CharacterCareer info = character.career;
        RefreshStats(info.stats);
    }


    public void RefreshStats(CharacterStats stats) {
        // Each label is found by its exact child name, so a renamed child makes FindChild return
        // null and this line throw.
        transform.FindChild("txt_wins_value").GetComponent<UILabel>().text = stats.totalWins.ToString();
        transform.FindChild("txt_winsKO_value").GetComponent<UILabel>().text = stats.totalWinsKO.ToString();
        transform.FindChild("txt_losses_value").GetComponent<UILabel>().text = stats.totalLosses.ToString();
        transform.FindChild("txt_lossesKO_value").GetComponent<UILabel>().text = stats.totalLossesKO.ToString();
        transform.FindChild("txt_rounds_value").GetComponent<UILabel>().text = stats.totalRounds.ToString();
        transform.FindChild("txt_coins_value").GetComponent<UILabel>().text = stats.totalCoins.ToString();
        transform.FindChild("txt_gems_value").GetComponent<UILabel>().text = stats.totalGems.ToString();
    }
}
