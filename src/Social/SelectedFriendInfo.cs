using UnityEngine;

/// <summary>
/// The header of a friend's gym: the friend's name and picture.
/// </summary>
public class SelectedFriendInfo : MonoBehaviour
{
	public UILabel friendName;
	public FbPicture picture;

	public void RefreshData(FbUserInfo friend)
	{
		if (friend == null)
			return;
		UITools.SetLabelText(friendName, friend.name, true);
		if (friend.picture.silhouette)
			picture.SetPlaceholder();
		else
			picture.SetPictureForProfile(friend.fbUserId);
	}
}
