/*
 * A stat bar that finds its unassigned child widgets from the GameObject's own name. It refreshes
 * from the character's stat of that same name, or clears the bar when there is no character.
 */
using UnityEngine;

public class CharacterStat : XpBaseAttributeBar
{		
	// Use this for initialization
	void Start ()
	{
		if (!xpFill)
		{
			xpFill = transform.FindChild("pgsb_"+name).GetComponentInChildren<UIFilledSprite>();
		}

		if (!levelBar)
		{
			levelBar = transform.FindChild("img_orangeBG").GetComponent<UIFilledSprite>();
		}

		if (!value)
		{
			value = transform.FindChild("txt_"+name+"Value").GetComponent<UILabel>();
		}
	}
	
	public void SetLocked(bool locked)
	{
		UITools.SetActive(transform, "slc_locked", locked);
	}
	
	public void RefreshData(AbstractCharacter character)
	{
		XpBasedAttribute attr = null;
		if (character != null)
		{
			attr = character.GetStat(name);
			UpdateBar(attr);
		}
		else
		{
			ResetBar();
		}
	}
}
