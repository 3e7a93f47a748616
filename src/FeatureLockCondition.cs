/*
 * Gates a button on its feature being unlocked, and only once the tutorial is completed, showing
 * or hiding a lock sprite to match. Clicking the disabled button raises an alert. For betting or
 * market the alert gives how many more arena wins are needed; for other features the message is
 * empty.
 */
using UnityEngine;


public class FeatureLockCondition : ButtonActiveCondtion
{
    public GameFeature feature;
    public UISprite imgLock;
    public GameObject lockedDialog;

    protected override bool Condition ()
    {
        // Before the tutorial is completed the button stays disabled, but the lock sprite is
        // hidden.
        if (Singleton<PlayerData>.Instance.Tutorial.Completed)
        {
            bool flag = Singleton<PlayerData>.Instance.Features.IsUnlocked(feature);
            imgLock.gameObject.SetActive(!flag);
            return flag;
        }
        else
        {
            imgLock.gameObject.SetActive(false);
            return false;
        }
    }

    protected override void GetTipMessage()
    {
        bool flag = Singleton<PlayerData>.Instance.Features.IsUnlocked(this.feature);
        bool inProgress = SingletonMonobehavior<Tutorial>.Instance.TutorialInProgress;

        // No alert is shown while the tutorial runs or once the feature is unlocked.
        if (inProgress || flag) return;

        string message;
        int victories;

        if (this.feature == GameFeature.BETTING)
        {
            // Example: a configured threshold of 10 with 7 total arena wins formats the message
            // with 3.
            victories = Singleton<GameDatabase>.Instance.Configuration.bettingUnlockVictories
                            - Singleton<PlayerData>.Instance.Stats.GetTotalArenaWins();
            message = TextManager.GetFormattedText("TXT_feature_locked", victories);
        }
        else if (this.feature == GameFeature.MARKET)
        {
            victories = Singleton<GameDatabase>.Instance.Configuration.marketUnlockVictories
                           - Singleton<PlayerData>.Instance.Stats.GetTotalArenaWins();
            message = TextManager.GetFormattedText("TXT_feature_locked", victories);
        }
        else
        {
            message = string.Empty;
            victories = 0;
        }

        UIManager.ShowAlert(message, null, "OnDialogClosed");
    }
}
