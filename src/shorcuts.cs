/*
 * Static helpers that open menus and dialogs. Most call components on the GameObject named
 * MainMenu, while the dialog getters look up UIManager paths. Those MainMenu calls go through
 * GetShortcutDelegate, which finds MainMenu by name and reuses the cached reference after that.
 */
using UnityEngine;

public class Shorcuts
{
	static GameObject shortcutObject;
	
	static GameObject GetShortcutDelegate()
	{
		// Unity's bool check treats a destroyed object as false, so the lookup runs again if the
		// cached MainMenu was destroyed, for example after a scene change.
		if (!shortcutObject)
		{
			shortcutObject = GameObject.Find("MainMenu");
		}
		
		return shortcutObject;
	}

	public static void ShowNotEnoughEnergy()
	{
		GetShortcutDelegate().GetComponent<NotEnoughEnergy>().ShowNotEnoughEnergy();
	}
	
	public static void ShowTrainHint(string message, System.Action onCancel = null)
	{
		GetShortcutDelegate().GetComponent<TrainingShortcut>().Show(message, onCancel);
	}
	
	public static void ShowShopHint(string message, bool categoryLink, string filter = null, System.Action onShortOKCallback = null)
	{
		GetShortcutDelegate().GetComponent<ShopShortcut>().ShowShortcutRequest(message, categoryLink, filter, onShortOKCallback);
	}
	
	public static void GoToTrainingBoost()
	{
		GetShortcutDelegate().GetComponent<ShopShortcut>().OnGoToBoosts();
	}
	
	public static void GoToShopCategories(string filter = null)
	{
		GetShortcutDelegate().GetComponent<ShopShortcut>().OnGoToCategory(filter);
	}
	
	public static void GoToEnergyShop()
	{
		GetShortcutDelegate().GetComponent<NotEnoughEnergy>().ShowEnergyShop();
	}

	public static void GoToCreditsShop(string currency)
	{
		GetShortcutDelegate().GetComponent<NotEnoughCredits>().ShowCreditsShop(currency);
	}
	public static void ShowBucksConversion()
	{
		GetShortcutDelegate().GetComponent<NotEnoughCredits>().ShowConversionDialog();
	}
	public static void ShowNotEnoughBucks(int bucks)
	{
		GetShortcutDelegate().GetComponent<NotEnoughCredits>().ShowNotEnoughBucks(bucks);
	}

	/// <summary>
	/// The dialog lookups go through UIManager paths rather than the cached MainMenu object.
	/// </summary>
	public static GameObject GetQuickSkipDialog()
	{
		return UIManager.Find("dialogs/QuickSkipDialog");
	}
	public static GameObject GetQuickActionDialog()
	{
		return UIManager.Find("dialogs/QuickActionDialog");
	}
}
