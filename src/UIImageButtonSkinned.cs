using System;

/// <summary>
/// Image button with several sprite sets (skins); the current skin gives the normal, pressed and
/// disabled sprites.
/// </summary>
public class UIImageButtonSkinned : UIImageButtonEx
{
	[Serializable]
	public class Skin
	{
		public string normal;
		public string pressed;
		public string disabled;
	}

	public Skin[] skins;

	public void SetCurrentSkin(int index)
	{
		if (skins == null || index < 0 || index >= skins.Length)
		{
			return;
		}
		Skin skin = skins[index];
		normalSprite = skin.normal;
		pressedSprite = skin.pressed;
		disabledSprite = skin.disabled;
		UpdateSpriteState(isEnabled);
	}
}
