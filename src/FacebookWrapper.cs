/*
 * Wraps the Facebook SDK as a singleton that tracks the signed-in user, the friend list, a profile
 * picture cache and a referral id read from the launch deep link. Login goes through FBLoginCB,
 * which records the user id and publishes the login event. Logout only starts the SDK logout; each
 * Update call then checks the SDK and, once it reports logged out, clears all per-session state
 * and publishes the logout event. FBInitComplete adopts a session left from a previous run and
 * requests the app link, whose handler parses the referral. isLoggedIn and CurrentUser read the
 * recorded user, not SDK state.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Facebook.Unity;

public class FacebookWrapper : Singleton<FacebookWrapper>
{
	const int REQ_RETRIEVE	= 0;
	const int REQ_RETRIEVING= 1;
	const int REQ_RETRIEVED = 2;

	public static readonly string[] basic_permissions = { "public_profile", "email", "user_friends" };


	Dictionary<string,FbAppRequest>	pendingRequests;
	HashSet<string>	reRequestedPermissions = new HashSet<string>();
	FriendCache		friendCache;
	HashSet<string>	deepLinkRequests;

	
	private List<string> pendingInvites = new List<string>(16);
	
	private string currentSignedUser = null;
	private FBPictureCache	imageCache;

	/// <summary>
	/// Read as a bit mask by isFetchingRequests and reset to 0 on construction and on logout.
	/// </summary>
	private int retrievingRequests = 0;

	private bool waitForLoginStateChanges = false;

	public FacebookWrapper()
	{
		this.imageCache = new FBPictureCache();
		this.friendCache = new FriendCache();

		this.pendingRequests = new Dictionary<string, FbAppRequest>(16);
		this.deepLinkRequests = new HashSet<string>();
		this.currentSignedUser = null;
		this.referral = null;
		this.waitForLoginStateChanges = false;
		this.retrievingRequests = 0;

		// Only starts initialization; FBInitComplete must run once the SDK reports it is
		// initialized.
		if( !FB.IsInitialized )
			FB.Init();
	}

	bool CheckConnection()
	{
		if( !FB.IsInitialized ) {
			DbgUtil.Error("FB not initialized");
			return false;
		}
		return Reachability.checkConnection();
	}


	public void Update()
	{
		// Completes a logout started by Logout once the SDK no longer reports a session.
		if( this.waitForLoginStateChanges && !FB.IsLoggedIn )
			OnLogoutCompleted();
		
		imageCache.UpdateState();
	}

	public FBPictureCache ImageCache
	{
		get {
			return imageCache;		
		}
	}

	public bool IsReady
	{
		get {
			return FB.IsInitialized;
		}
	}

	public static string CurrentUser
	{
		get { 
			return Singleton<FacebookWrapper>.Instance.currentSignedUser;
		}
	}

	public static bool isLoggedIn
	{
		get {
			// Follows the recorded user, so it stays true after Logout until OnLogoutCompleted
			// runs.
			return Singleton<FacebookWrapper>.Instance.currentSignedUser != null;
		}
	}

	public static string accessToken
	{
		get {
			if( !FB.IsInitialized || AccessToken.CurrentAccessToken == null )
				return null;
			return AccessToken.CurrentAccessToken.TokenString;
		}
	}

	public bool isFetchingRequests
	{
		get {
			return (retrievingRequests & REQ_RETRIEVING) != 0;
		}
	}
	
	public void Login()
	{
		if( !CheckConnection() )
			return;

		// Already logged in: no dialog opens, and the login event is raised again.
		if( !FB.IsLoggedIn ) {
			FB.LogInWithReadPermissions(basic_permissions, FBLoginCB );
		} else {
			Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.FB_LOGINEVENT);
		}
	}


	public void Logout()
	{
		if( !FB.IsInitialized || currentSignedUser == null )
			return;
		FB.LogOut();
		this.waitForLoginStateChanges = true;
	}

	void OnLogoutCompleted()
	{
		this.currentSignedUser = null;
		this.pendingRequests.Clear();
		this.deepLinkRequests.Clear();
		this.pendingInvites.Clear();
		this.reRequestedPermissions.Clear();
		this.pendingInvites.Clear();
		this.friendCache.ResetState();
		this.retrievingRequests = 0;
		this.waitForLoginStateChanges = false;
		Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.FB_LOGOUTEVENT);
	}


	/// <summary>
	/// Pictures this instance.
	/// </summary>
	public static FBPictureCache Pictures
	{
		get {
			return Singleton<FacebookWrapper>.Instance.imageCache;
		}
	}

	public static FriendCache FriendsCache
	{
		get {
			return Singleton<FacebookWrapper>.Instance.friendCache;
		}
	}

	/// <summary>
	/// Linear scan of the permissions granted to the current token; false when there is no token.
	/// </summary>
	bool hasPermission( string permission )
	{
		if(AccessToken.CurrentAccessToken != null) 
		{
			IEnumerable<string> perms = AccessToken.CurrentAccessToken.Permissions;
			foreach( string p in perms  ) {
				if( p == permission )
					return true;
			}
		}
		return false;
	}
	public bool hasReRequestPermission( string permission )
	{
		return reRequestedPermissions.Contains( permission );
	}
	/// <summary>
	/// Loads friends only when user_friends is granted, and asks for it at most once per session
	/// because reRequestedPermissions is emptied on logout. The callback runs on every path: after
	/// the friend list is parsed when it can be loaded, otherwise straight away.
	/// </summary>
	public void getFriends( System.Action callback )
	{
		if( !CheckConnection() ) {
			if( callback != null )
				callback();			
			return;
		}

		string permisson = "user_friends";
		if( hasPermission( permisson ) ) {
			FriendsInGame( callback );
		} else if( !hasReRequestPermission(permisson) ) {
			FB.LogInWithReadPermissions( new string[] { permisson }, (ILoginResult result) => {
				if( !result.Cancelled && string.IsNullOrEmpty(result.Error) ) {
					reRequestedPermissions.Add(permisson);
					if( hasPermission(permisson) )
						FriendsInGame( callback );
					else if( callback != null )
						callback();
				} else if( callback != null )
					callback();
			});
		} else if( callback != null ) {
			callback();
		}
	}


	void FriendsInGame( System.Action callback )
	{
		API( "/me/friends?fields=name", HttpMethod.GET, (IGraphResult result) => {
			friendCache.ParseFriendsResult( result );
			
			if( callback != null )
				callback();
		});
	}

    public void API( string url, HttpMethod method, FacebookDelegate<IGraphResult> callback ) {
        FB.API( url, method, callback, null );
    }

	private string referral = null;
	/// <summary>
	/// Checks the accepted invitation. If returns the referral id	
	/// </summary>
	/// <returns>The accepted invitation.</returns>
	public string GetAcceptedInvitation()
	{
		if( referral != null )
			return referral;
		return null;
	}

	public void FBInitComplete()
	{
		if( !FB.IsInitialized ) {
			DbgUtil.Error("FB NOT INITIALIZED");
			return;
		}
		
		// Takes up a session that is still valid from a previous run without raising the login
		// event: this runs in the boot's Init state, before the screens that listen for it start
		// and read isLoggedIn.
		if( FB.IsLoggedIn )
		{
			this.currentSignedUser = AccessToken.CurrentAccessToken.UserId;
		}
		
		// The app link handler may set referral and adopt a login that the wrapper has not
		// recorded.
		FB.GetAppLink( FBAppLinkHandler );

		FB.ActivateApp();
	}
	
	void FBHideUnity( bool isGameShown )
	{
	}

	/// <summary>
	/// Only a result with no error and an active SDK session records the user and raises the login
	/// event. An error shows the connect alert, and no error without a session does nothing.
	/// </summary>
	private void FBLoginCB( ILoginResult result ) 
	{
		if( string.IsNullOrEmpty(result.Error) ) {

			if( FB.IsLoggedIn ) 
			{
				this.currentSignedUser = AccessToken.CurrentAccessToken.UserId;

				Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.FB_LOGINEVENT);
			}

		} else {

			UIManager.ShowAlert( TextManager.GetText("ERR_fb_connect"), null, "OnDialogClosed" );

		}
	}

	private void FBAppLinkHandler( IAppLinkResult result )
	{
		if( !string.IsNullOrEmpty(result.Error) ) {
			DbgUtil.Error("FAILED TO GET DEEP LINK");
			return;
		}
		if( result.TargetUrl == null )
			return;

		Uri	linkUrl;
		try {
			// A target URL that cannot be parsed is dropped without logging.
			linkUrl = new Uri(result.TargetUrl);
		} catch (Exception) {
			return;
		}

		CheckLoginStatusChanged();

		// Takes the text between the first '=' and the first '&' of the query. Example:
		// "?referral=123&platform=x" has '=' at 9 and '&' at 13, giving Substring(10, 3) = "123".
		if( linkUrl.Scheme.StartsWith("gladiators") )
		{
			int limit = linkUrl.Query.IndexOf('&');
			int index = linkUrl.Query.IndexOf('=');
			if( limit < 0 )
				limit = linkUrl.Query.Length;

			this.referral = linkUrl.Query.Substring( index+1, limit-index-1 );
		}
	}

	/// <summary>
	/// Adopts an SDK login that is not recorded yet and raises the login event once; while a user
	/// is recorded it does nothing.
	/// </summary>
	void CheckLoginStatusChanged()
	{
		if( this.currentSignedUser == null && FB.IsLoggedIn ) {
			string userID = AccessToken.CurrentAccessToken.UserId;
			this.currentSignedUser = userID;
			Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.FB_LOGINEVENT);
		}
	}

}
