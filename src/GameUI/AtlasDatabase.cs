using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The UI atlases, to find a sprite by name; for "Folder/sprite" the part after the last '/' is
/// also tried.
/// </summary>
public class AtlasDatabase : ScriptableObject
{
	public class AtlasSprite
	{
		public UIAtlas atlas;
		public string spriteName;
	}

	public List<UIAtlas> atlases = new List<UIAtlas>();

	/// <summary>
	/// Null when no atlas has the sprite.
	/// </summary>
	public AtlasSprite GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name))
			return null;
		return Find(name) ?? Find(name.Substring(name.LastIndexOf('/') + 1));
	}

	AtlasSprite Find(string spriteName)
	{
		foreach (UIAtlas atlas in atlases)
		{
			if (atlas != null && atlas.GetSprite(spriteName) != null)
			{
				AtlasSprite sprite = new AtlasSprite();
				sprite.atlas = atlas;
				sprite.spriteName = spriteName;
				return sprite;
			}
		}
		return null;
	}
}
