/*
 * Shows the details panel for one character and switches it between a description view (info,
 * level and belts) and a statistics view. RefreshData stores the character, forces the description
 * view, fills the name labels and refreshes the stats, level and belts children. The stats button
 * flips the shared statsShown flag through ToggleStats. That method swaps which child groups are
 * active and, on opening, refreshes the career panel and sends one analytics event picked from the
 * tutorial state or the name of the previous menu.
 */
using UnityEngine;

public class CharacterSelectionDetails : MonoBehaviour
{
    Character character;
    public Character boxer { get { return character; } }

    GameObject btnStats;
    bool statsShown;

    void Start()
    {
        btnStats = transform.FindChild("ibtn_stat").gameObject;
        statsShown = false;

        // The lambda reads statsShown at click time, so each click inverts whatever state the
        // panel is in now.
        UIEventListener.Get(btnStats).onClick = go => { ToggleStats(!statsShown); };

        // Start hides only the statistics group and leaves the description groups untouched.
        ShowStatsPanel(false);
    }

    public void RefreshData(Character currentCharacter)
    {
        character = currentCharacter;

        // Closing stats here makes every newly shown character open on the description view, and
        // it sends no analytics because only the opening branch does.
        ToggleStats(false);

        UITools.SetLabelText(transform, "info/txt_name", character.Name);
        UITools.SetLabelText(transform, "info/txt_nickname", character.Alias);
        UITools.SetLocalizedText(transform, "info/txt_category", character.Weight);

        GetComponentInChildren<StatsPanel>().RefreshData(character);
        GetComponentInChildren<LevelBar>().RefreshData(character);
        GetComponentInChildren<BeltsList>().RefreshData(character);
    }

    private void ToggleStats(bool showStats)
    {
        statsShown = showStats;
        ShowStatsPanel(statsShown);
        ShowDescriptionPanel(!statsShown);

        if (showStats)
        {
            // The menu entry one step back is used only for its name, which identifies the screen
            // this panel was opened from.
            GameObject back = UIManager.Instance.menuStack.GetBack(1);

            // The two tutorial checks come before any menu name, so during a tutorial only the
            // tutorial step event is sent.
            if (SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsRunning)
            {
                Analytics.SendOptionalEvent(Analytics.EventArea.NULL, "TUTORIAL", "Step12.1.1_op_StatsOpponent");
            }
            else if (SingletonMonobehavior<Tutorial>.Instance.SecondTutorial.IsRunning)
            {
                Analytics.SendOptionalEvent(Analytics.EventArea.NULL, "TUTORIAL", "Fight_Step7.1_op_StatsOpponent");
            }
            else if (back.name == "BetDetails")
            {
                Analytics.SendDesignEvent(Analytics.EventArea.GP, "BET_OPPONENT_INFO", "Stats");
            }
            else if (back.name == "MatchSelection")
            {
                Analytics.SendDesignEvent(Analytics.EventArea.GP, "FIGHT_OPPONENT_INFO", "Stats");
            }
            else if (back.name == "FriendsArenaMatchSelection")
            {
                Analytics.SendDesignEvent(Analytics.EventArea.GP, "FIGHT_OPPONENT_INFO", "Stats");
            }
            else if (back.name == "MarketBuyWorld")
            {
                Analytics.SendDesignEvent(Analytics.EventArea.GP, "MARKET_WORLD", "Boxer_Info", "Stats");
            }
            else if (back.name == "FriendsList")
            {
                Analytics.SendDesignEvent(Analytics.EventArea.GP, "FRIENDS", "Friends", "FriendDetails", "Stats");
            }
            else
            {
                Analytics.SendDesignEvent(Analytics.EventArea.GP, "BOXER", "Stats");
            }
        }
    }

    private void ShowStatsPanel(bool show)
    {
        if (show)
        {
            transform.FindChild("statistics").gameObject.SetActive(true);
            // The career panel is refreshed on every opening with whatever character RefreshData
            // last stored.
            GetComponentInChildren<CharacterCareerPanel>().RefreshData(character);
        }
        else
            transform.FindChild("statistics").gameObject.SetActive(false);
    }

    private void ShowDescriptionPanel(bool show)
    {
        transform.FindChild("info").gameObject.SetActive(show);
        transform.FindChild("level").gameObject.SetActive(show);
        transform.FindChild("belts").gameObject.SetActive(show);
    }
}
