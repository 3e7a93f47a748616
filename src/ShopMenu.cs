/*
 * Clears the selected shop weight and category when the panel changes. On a menu press, it stores
 * the button's parent name as the weight category and then opens the product list sub-panel.
 */
using UnityEngine;

public class ShopMenu:MonoBehaviour
{
	public GameObject shopList;
	
	void RefreshContents()
	{
		SingletonMonobehavior<Tutorial>.Instance.ShowHelpScreem(TutorText.HELP_SHOP, false);
	}

	void OnChangePanel()
	{
		UIManager.Context.SetString("Shop/Category", null);
		UIManager.Context.SetString("Shop/WeightCategory", null);
	}

	void OnMenuSelected(GameObject btn)
	{
		string weightCategory = btn.transform.parent.name;
		UIManager.Context.SetString("Shop/WeightCategory", weightCategory);
		UIManager.Context.SetString("Shop/Category", null);
		UIManager.ShowView(shopList, UIManager.OpenMode.SubPanel, null);
	}
}
