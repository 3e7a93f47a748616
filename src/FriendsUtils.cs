/*
 * Joins friends' ids into one comma-separated string.
 */
using System.Collections.Generic;
using System.Text;

class FriendsUtils
{
	public static string GetFriendsIds(List<FbUserInfo> friends)
	{
		StringBuilder str = new StringBuilder(8*1024);
		foreach(var friend in friends)
		{
			str.Append(friend.fbUserId);
			str.Append(',');
		}
		
		// Drops the trailing comma; an empty list gives an empty string.
		if (str.Length > 0)
			str.Remove(str.Length-1,1);
		
		return str.ToString();
	}
}
