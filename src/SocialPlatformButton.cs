/*
 * Opens either the platform leaderboards or the achievements, as chosen by showUI, authenticating
 * first when needed. The collider is disabled while the main tutorial runs, and the Android brand
 * is shown while the iOS one is hidden.
 */
using UnityEngine;

public class SocialPlatformButton : MonoBehaviour 
{
    public enum ShowUI
    {
        Leaderboard,
        Achivement,
    }

    private bool started;

    public ShowUI showUI;

	void Start () 
    {
        started = true;
        EnableButton();
	}

    void OnEnable()
    {
        // Start does the same setup, so an OnEnable before the first Start is skipped.
        if (!started)
            return;

        EnableButton();
    }

    void EnableButton()
    {
        GetComponent<Collider>().enabled = !SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsRunning;
        transform.FindChild("brand_ios").gameObject.SetActive(false);
        transform.FindChild("brand_android").gameObject.SetActive(true);
    }

    private void OnClick()
    {
        if (SocialServices.Authenticated)
        {
            DoAction();
        }
        else
        {
            // If authentication fails, nothing happens and the click is not retried.
            SocialServices.Authenticate(OnAuthenticated);
        }
    }

    void OnAuthenticated(bool success)
    {
        if (success)
        {
            DoAction();
        }
    }

    void DoAction()
    {
        if (showUI == ShowUI.Leaderboard)
        {
            Analytics.SendDesignEvent(Analytics.EventArea.GP, "GYM_RANKING", "GameCenter");
            SocialServices.ShowLeaderboards();
        }
        else
        {
            Analytics.SendDesignEvent(Analytics.EventArea.GP, "GYM_MISSIONS", "Achievements");
            SocialServices.ShowAchievements();
        }
    }
}
