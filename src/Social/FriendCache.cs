using System.Collections.Generic;

using Facebook.Unity;

/// <summary>
/// The signed-in user's Facebook friends who play, from the last friends query.
/// </summary>
public class FriendCache
{
	List<FbUserInfo> friends = new List<FbUserInfo>();

	public List<FbUserInfo> Friends
	{
		get { return friends; }
	}

	public void ParseFriendsResult(IGraphResult result)
	{
		if (result == null || result.Cancelled || !string.IsNullOrEmpty(result.Error))
			return;
		friends = FBUtils.ParseFriendsResult(result) ?? new List<FbUserInfo>();
	}

	public void ResetState()
	{
		friends.Clear();
	}
}
