/*
 * Cycles through a nation list with wrapping previous and next buttons, showing the selection's
 * localized id; SetContents restarts at the first nation.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks a nation with previous and next buttons; the label shows the nation's name.
/// </summary>
public class NationPicker : MonoBehaviour
{
	public GameObject btnPrev;
	public GameObject btnNext;
	public UILabel label;

	List<Nation> nations = new List<Nation>();
	int index;

	Nation Selection
	{
		get { return index < nations.Count ? nations[index] : null; }
	}

	void Start()
	{
		if (btnPrev != null)
			UIEventListener.Get(btnPrev).onClick = go => Move(-1);
		if (btnNext != null)
			UIEventListener.Get(btnNext).onClick = go => Move(1);
	}

	public void SetContents(List<Nation> list)
	{
		nations = list ?? new List<Nation>();
		index = 0;
		Refresh();
	}

	public void SetCurrentSelection(Nation nation)
	{
		// An unknown nation (IndexOf gives -1) falls back to index 0.
		index = Mathf.Max(0, nations.IndexOf(nation));
		Refresh();
	}

	void Move(int delta)
	{
		if (nations.Count == 0)
			return;
		// Adding Count avoids a negative remainder: index 0, delta -1, 3 nations gives (0-1+3)%3 =
		// 2.
		index = (index + delta + nations.Count) % nations.Count;
		Refresh();
	}

	void Refresh()
	{
		if (label != null && Selection != null)
			UITools.SetLocalizedText(label, Selection.id);
	}
}
