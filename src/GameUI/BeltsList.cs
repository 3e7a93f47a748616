using UnityEngine;

/// <summary>
/// A boxer's belts: icon i stands for belt i of GameDatabase.Belts and shows when it is held.
/// </summary>
public class BeltsList : MonoBehaviour
{
	public UISprite[] icons;

	public void RefreshData(Character character)
	{
		if (icons == null)
			return;
		var belts = Singleton<GameDatabase>.Instance.Belts;
		for (int i = 0; i < icons.Length; i++)
		{
			bool held = character != null && i < belts.Count && character.career.belts.unlocked.Contains(belts[i].id);
			icons[i].gameObject.SetActive(held);
			if (held)
				UITools.ChangeSprite(icons[i], belts[i].icon, true, false);
		}
	}

	public void OnNewBelt(Character character)
	{
		RefreshData(character);
	}
}
