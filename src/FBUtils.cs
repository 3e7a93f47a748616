using System;
using System.Collections.Generic;
using UnityEngine;

using Facebook.Unity;

/// <summary>
/// Facebook utils.
/// </summary>
public class FBUtils
{
	/// <summary>
	/// Gets the picture URL.
	/// </summary>
	/// <returns>The picture URL.</returns>
	/// <param name="fbUserId">Fb user identifier.</param>
	/// <param name="redirect">If set to <c>true</c> redirect.</param>
	/// <param name="type">Type.</param>
	/// <param name="width">Width.</param>
	/// <param name="height">Height.</param>
	public static string GetPictureURL( string fbUserId, bool redirect, string type, int width = 0, int height = 0 )
	{
		// The redirect argument is ignored; the path always asks for redirect=true.
		string url = "/" + fbUserId + "/picture?redirect=true";
		// A null type and zero or negative sizes leave those parameters out, e.g. ("42", true,
		// "square", 50) gives "/42/picture?redirect=true&type=square&width=50".
		if( type != null ) url += "&type=" + type;
		if( width > 0 ) url += "&width=" + width;
		if( height > 0 ) url += "&height=" + height; 
		
		return url;	
	}

	/// <summary>
	/// Parses the friends result.
	/// </summary>
	/// <returns>The friends result.</returns>
	/// <param name="result">Result.</param>
	public static List<FbUserInfo> ParseFriendsResult( IGraphResult result )
	{
		IList<object>	friends;
		// Accepts either a dictionary with a "data" list or a bare list as the response body.
		if( result.ResultDictionary != null )
			friends = result.ResultDictionary.ContainsKey("data") ? result.ResultDictionary["data"] as IList<object> : null;
		 
		else
			friends = result.ResultList;

		if( friends != null && friends.Count > 0 ) {
			List<FbUserInfo> fbfriends = new List<FbUserInfo>( friends.Count );
			foreach( object f in friends ) {
				FbUserInfo fuser = new FbUserInfo();

				fuser.ParseFromJSON( f );
				fbfriends.Add(fuser);
			}
			return fbfriends;
		} 
		// Returns null, not an empty list, when there are no friends or the data is missing.
		return null;
	}
}
