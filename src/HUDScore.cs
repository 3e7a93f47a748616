/*
 * Shows one fighter's score label and round-won check marks.
 */
using UnityEngine;

public class HUDScore : MonoBehaviour
{
    public UILabel score;
    public GameObject[] rounds;
    public string checkOffName = "checkOff";
    public string checkOnName = "checkOn";

    /// <summary>
    /// Last score written. UpdateScore compares against it to skip unchanged text.
    /// </summary>
    private int lastScore;


    public void Reset()
    {
        score.text = "0";
        lastScore = 0;
        // Clears the first three round markers, so rounds needs at least three entries.
        for (int i = 0; i < 3; i++)
        {
            rounds[i].GetComponent<UISprite>().keepSize = true;
            rounds[i].GetComponent<UISprite>().spriteName = checkOffName;
        }
    }

    public void UpdateScore(int currentScore)
    {
        if (lastScore != currentScore)
        {
            lastScore = currentScore;
            score.text = currentScore.ToString();
        }
    }

    /// <summary>
    /// Turns on the first roundWons markers and never turns any off. For example, 2 lights markers
    /// 0 and 1; only Reset clears them.
    /// </summary>
    public void UpdateRounds(int roundWons)
    {
        for (int i = 0; i < roundWons; i++)
        {
            rounds[i].GetComponent<UISprite>().keepSize = true;
            rounds[i].GetComponent<UISprite>().spriteName = checkOnName;

        }
    }

}
