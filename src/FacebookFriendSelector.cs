/*
 * Opens the platform's app-invite dialog with a link that carries the local player's id as
 * referral and the current platform name, and dims the screen and blocks input while the dialog is
 * up. ShowFriendSelector pushes both UI layers and HandleResponse pops them when the dialog
 * answers, so each show must be matched by one response. onSelectorShow is told true once the
 * dialog is launched and false once it closes.
 */
using System;
using System.Collections.Generic;

using Facebook.Unity;


using UnityEngine;


public class FacebookFriendSelector : MonoBehaviour
{
    private enum Filter
    {
        NONE,
        APP_USER,
        APP_NON_USER
    }

    readonly string[] filters = new string[] { "None (default)", "app_users", "app_non_users" };
    private List<object> friendFilters = new List<object>( 5 );

	/// <summary>
	/// Filled in order with the app host from the client config, the local player's user id and the
	/// platform name.
	/// </summary>
	const string applinkFormat = "https://{0}/applinks/facebook/?referral={1}&platform={2}";

	public int max_recipients = 25;

    public Action<bool> onSelectorShow;

	/// <summary>
	/// Shows the friend selector.
	/// </summary>
    public void ShowFriendSelector()
    {
        friendFilters.Clear();
        friendFilters.Add( filters[(int)Filter.APP_NON_USER] );

        UIManager.Instance.BlackEffect.Push();
        UIManager.Instance.InputControl.Push();

        FB.Mobile.AppInvite( new Uri(string.Format( applinkFormat, ClientConfig.Instance.APP_URL, Singleton<PlayerData>.Instance.Player.userID, PlatformUtils.CurrentPlatformName() )) ,null, HandleResponse);


        if (onSelectorShow != null)
            onSelectorShow(true);
    }

    void HandleResponse(IAppInviteResult result)
    {
        // Popped in the reverse of the push order in ShowFriendSelector.
        UIManager.Instance.InputControl.Pop();
        UIManager.Instance.BlackEffect.Pop();

        // An error shows the localized invite-failed alert; the selector is still reported closed
        // below.
        if(result.Error != null )
        {
			UIManager.ShowLocalizedAlert("ERR_fb_sendinvite", null, "OnDialogClosed");
        }
        if (onSelectorShow != null)
            onSelectorShow(false);
    }


	private void FBRequestCallback( IAppRequestResult result )
	{
		UIManager.Instance.InputControl.Pop();
		UIManager.Instance.BlackEffect.Pop();

		if (result.Cancelled) {
		} else if(result.Error != null )
		{
			UIManager.ShowLocalizedAlert("ERR_fb_sendinvite", null, "OnDialogClosed");
		}


		if (onSelectorShow != null)
			onSelectorShow(false);
		
	}

}
