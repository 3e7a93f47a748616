/*
 * Fills the gym header with the player's name, belt counts, profile picture, gym power and boxer
 * count. Start registers for login, logout and character bought or on-sale events, then fills
 * every field. After that, login or logout redraws the picture, and the other events redraw power
 * and boxer count. RefreshContents, reached by name through SendMessage from StatusBarChooser,
 * redoes every field once Start has run.
 */
using UnityEngine;

public class GymBar : MonoBehaviour, EventPublisher.Listener {
    public UILabel playerName;
    public FbPicture picture;
    public UILabel boxer_counter;
    public UILabel bronze_counter, silver_counter, gold_counter;
    public Transform gymPow;

    /// <summary>
    /// Guards RefreshContents, which can arrive before Start has registered and filled the bar.
    /// </summary>
    private bool started = false;

    //EventPublisher.Listener members
    public void OnPublisherEvent(GameEvent eventID, params object[] param) {
        // Events received while the panel is hidden are dropped. RefreshContents updates the
        // picture, details, power and boxer count when the panel is shown again.
        if (!gameObject.activeSelf) {
            return;
        }
        if (eventID == GameEvent.FB_LOGINEVENT || eventID == GameEvent.FB_LOGOUTEVENT) {
            UpdateProfilePicture();
        }
        else{
            UpdateGymPower();
            UpdateBoxers();
        }
    }

    private void Start() {
        EventPublisher.Register(this, GameEvent.FB_LOGINEVENT, GameEvent.FB_LOGOUTEVENT, GameEvent.CHARACTER_BOUGTH, GameEvent.CHARACTER_ON_SALE);
        started = true;
        UpdateProfilePicture();
        UpdatePlayerDetails();
        //new gym stuff
        UpdateGymPower();
        UpdateBoxers();
    }

    private void UpdateProfilePicture() {
        if (FacebookWrapper.isLoggedIn) {
            picture.SetPictureForProfile(FacebookWrapper.CurrentUser);
        } else {
            picture.SetPlaceholder();
        }
    }

    private void OnDestroy() {
        EventPublisher.Unregister(this);
    }

    private void RefreshContents() {
        if (started) {
            UpdateProfilePicture();
            UpdatePlayerDetails();
            UpdateGymPower();
            UpdateBoxers();
        }
    }

    private void UpdatePlayerDetails() {
        UITools.SetLabelText(playerName, Singleton<PlayerData>.Instance.Player.playerName);
        // The name and belt counts are set only by Start and RefreshContents, not by events.
        UITools.SetLabelValue(bronze_counter, Singleton<PlayerData>.Instance.Stats.getTotalBronzeBelts());
        UITools.SetLabelValue(silver_counter, Singleton<PlayerData>.Instance.Stats.getTotalSilverBelts());
        UITools.SetLabelValue(gold_counter, Singleton<PlayerData>.Instance.Stats.getTotalGoldBelts());
    }

    private void UpdateBoxers(){
        UITools.SetLabelValue(boxer_counter, Singleton<CharacterManager>.Instance.Characters.Count);
    }

    private void UpdateGymPower() {
        UITools.SetLabelText(gymPow, Singleton<PlayerData>.Instance.gymPower.ToString());
    }
}
