using UnityEngine;

/// <summary>
/// Background of a table row: plain, alternate (for striped rows) or highlighted for the player.
/// </summary>
public class AlternateRow : MonoBehaviour
{
	public UISprite background;
	public string normalSprite;
	public string altSprite;
	public string meSprite;

	public void SetMe()
	{
		SetSprite(meSprite);
	}

	public void SetAlt(bool alt)
	{
		SetSprite(alt ? altSprite : normalSprite);
	}

	private void SetSprite(string sprite)
	{
		if (background == null)
		{
			background = GetComponentInChildren<UISprite>();
		}
		if (background != null && !string.IsNullOrEmpty(sprite))
		{
			background.spriteName = sprite;
		}
	}
}
