/*
 * Links the signed-in Facebook account to the player's profile through a state machine polled each
 * frame. CHECK_EVENTS watches for login changes, and a player with no stored Facebook id moves to
 * CONNECTING_FACEBOOK. That state sends the link request once invite fetching ends, then parks in
 * LINKING_ACCOUNT. The answer arrives through LinkCallback, which is subscribed in Start and
 * removed in OnDestroy. Dialog handlers, called back by name, then reset the game or log out.
 */
using UnityEngine;
using System;

/********************************************************
* FbConnect
********************************************************/
public class FbConnect : MonoBehaviour
{
    public enum ConnectionState
    {
        CONNECTING_FACEBOOK,
        LINKING_ACCOUNT,
        SUCCESS,
        FAILED,
        CHECK_EVENTS,
        NONE
    }

    public Action<FbConnect.ConnectionState> OnEventDelegate;
    private UISpinner spinner;
    /// <summary>
    /// LINKING_ACCOUNT falls to the default case, so Update idles there. LinkCallback itself
    /// changes no state, and only the dialog handlers set CHECK_EVENTS again.
    /// </summary>
    private FbConnect.ConnectionState connectionState;
    /// <summary>
    /// Last login status seen. It starts false, so a player already logged in when this starts is
    /// handled on the first CHECK_EVENTS frame.
    /// </summary>
    private bool signedToFacebook;

    void Start()
    {
        ChallengeClient.Instance.LinkCallback += LinkCallback;
        spinner = new UISpinner();
        connectionState = ConnectionState.CHECK_EVENTS;
    }


    void OnDestroy()
    {
        ChallengeClient.Instance.LinkCallback -= LinkCallback;
    }

    void Update()
    {
        // Without the wrapper the frame is skipped, so no wrapper member is touched this frame.
        if (Singleton<FacebookWrapper>.Instance == null)
        {
            return;
        }

        switch (connectionState)
        {
            // ------------------------------
            case ConnectionState.CONNECTING_FACEBOOK:
                // The invitation id is read and the link request sent only after the wrapper has
                // stopped fetching requests.
                if (!Singleton<FacebookWrapper>.Instance.isFetchingRequests)
                {
                    string acceptedInviteId = Singleton<FacebookWrapper>.Instance.GetAcceptedInvitation();
                    ChallengeClient.Instance.LinkUserProfile(FacebookWrapper.CurrentUser, FacebookWrapper.accessToken, acceptedInviteId);

                    ChangeState(ConnectionState.LINKING_ACCOUNT);
                }

                break;
                // ------------------------------
            case ConnectionState.CHECK_EVENTS:

                // Acts only on a change of login state. A logout just records false here, so the
                // next login counts as a change again.
                if (FacebookWrapper.isLoggedIn != signedToFacebook)
                {
                    signedToFacebook = FacebookWrapper.isLoggedIn;
                    if (signedToFacebook)
                    {
                        string player_fbuid = Singleton<PlayerData>.Instance.Player.fbUserID;
                        if (string.IsNullOrEmpty(player_fbuid))
                        {
                            ShowConnecting();
                            ChangeState(ConnectionState.CONNECTING_FACEBOOK);
                        }
                        else if (player_fbuid != FacebookWrapper.CurrentUser)
                        {
                            // A stored id that differs from the current Facebook user resets the
                            // game instead of linking.
                            ResetGame();//sign the valid user back.
                        }
                    }
                }

                break;
            default:
                break;


        }
    }

    void ChangeState(FbConnect.ConnectionState newState)
    {
        connectionState = newState;
    }

    public void ShowConnecting()
    {
        spinner.Show();
    }

    void HideConnecting()
    {
        spinner.Hide();
    }

    void ResetGame()
    {
        GameManager.Instance.ResetGame();
    }

    void LinkCallback(int result, object linkData)
    {
        HideConnecting();

        // Zero is success. FB_USER_MISMATCH asks the player whether to change profile, and any
        // other code is logged and shown as an error alert.
        if (result == 0)
        {
            // FBUID has been linked to the user!
            Singleton<RewardManager>.Instance.GenerateInstallReward(Singleton<PlayerData>.Instance.Player.invitedByUser);
        }
        else if (result == ChallengeClient.Result.FB_USER_MISMATCH)
        {
            UIManager.ShowDialogMessage(TextManager.GetText("WRN_profile_change"), gameObject, "OnChangeProfileConfirm", "OnChangeProfileCancel");
        }
        else
        {
            DbgUtil.Error("Facebook connection failed. Error " + result);
            UIManager.ShowLocalizedAlert("ERR_fb_connect", gameObject, "OnFBConnectErrorClosed");
        }
    }

    /// <summary>
    /// These three handler names are passed as strings in LinkCallback, so renaming one means
    /// updating that string too.
    /// </summary>
    void OnFBConnectErrorClosed(GameObject dlg)
    {
        Singleton<FacebookWrapper>.Instance.Logout();
        ChangeState(ConnectionState.CHECK_EVENTS);
    }

    void OnChangeProfileCancel(GameObject go)
    {
        Singleton<FacebookWrapper>.Instance.Logout();
        ChangeState(ConnectionState.CHECK_EVENTS);
    }

    void OnChangeProfileConfirm(GameObject go)
    {
        ResetGame();
    }
}
