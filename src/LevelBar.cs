/*
 * Fills the bar from the character's level attribute, or clears it when no character is given.
 */
using UnityEngine;

public class LevelBar : XpBaseAttributeBar
{		
	// Use this for initialization
	void Start ()
	{
	}
	
	public void RefreshData(AbstractCharacter character)
	{
		if (character != null)
		{
			XpBasedAttribute attr = character.GetLevel();
			UpdateBar(attr);
		}
		else
		{
			ResetBar();
		}
	}
}
