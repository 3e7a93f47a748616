using System;
using UnityEngine;

/// <summary>
/// On "MainMenu": opens the shop categories (optionally only those of one type) or the training
/// boosts, directly or after a hint.
/// </summary>
public class ShopShortcut : MonoBehaviour
{
	public GameObject shopCategories;
	public GameObject trainingBoosts;

	bool categoryLink;
	string filter;
	Action onOk;

	public void ShowShortcutRequest(string message, bool categoryLink, string filter, Action onOk)
	{
		this.categoryLink = categoryLink;
		this.filter = filter;
		this.onOk = onOk;
		UIManager.ShowActionDialog(message, TextManager.GetText("TXT_goto_shop"), this, "OnShortcutConfirm");
	}

	public void OnGoToBoosts()
	{
		UIManager.ShowView(trainingBoosts, UIManager.OpenMode.SubPanel);
	}

	public void OnGoToCategory(string filter)
	{
		UIManager.Context.SetString(ShopCatalog.CATEGORY_FILTER, filter);
		Character current = CharacterManager.CurrentCharacter();
		if (current != null)
			UIManager.Context.SetString("Shop/WeightCategory", current.Weight);
		UIManager.ShowView(shopCategories, UIManager.OpenMode.SubPanel);
	}

	public void OnShortcutConfirm(GameObject dialog)
	{
		if (categoryLink)
			OnGoToCategory(filter);
		else
			OnGoToBoosts();
		if (onOk != null)
			onOk();
	}
}
