using System;
using UnityEngine;

/// <summary>
/// A menu destination: a menubar tab, and optionally a view opened over it.
/// </summary>
[Serializable]
public class MenuGoTo
{
	public string tab;
	public GameObject view;

	public void Open(Menubar menubar)
	{
		menubar.ActivateTab(tab);
		if (view != null)
			UIManager.ShowView(view, UIManager.OpenMode.SubPanel);
	}
}
