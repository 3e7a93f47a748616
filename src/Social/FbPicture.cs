using UnityEngine;

/// <summary>
/// Shows a Facebook user's profile picture in its UITexture; the blank placeholder until it is loaded
/// or when there is no user.
/// </summary>
public class FbPicture : MonoBehaviour
{
	public UITexture texture;

	string fbUserId;

	public void SetPictureForProfile(string userId)
	{
		if (string.IsNullOrEmpty(userId) || Singleton<FacebookWrapper>.Instance == null) {
			SetPlaceholder();
			return;
		}
		fbUserId = userId;
		Show(FBPictureCache.Placeholder);
		FacebookWrapper.Pictures.GetPicture(userId, OnPictureLoaded);
	}

	public void SetPlaceholder()
	{
		fbUserId = null;
		Show(FBPictureCache.Placeholder);
	}

	void OnPictureLoaded(string userId, Texture2D picture)
	{
		// A row reused for another user, or destroyed meanwhile, ignores the late picture.
		if (this != null && userId == fbUserId)
			Show(picture);
	}

	void Show(Texture2D picture)
	{
		if (texture == null)
			texture = GetComponentInChildren<UITexture>();
		if (texture != null)
			texture.mainTexture = picture;
	}
}
