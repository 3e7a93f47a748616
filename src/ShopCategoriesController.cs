using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The shop's categories of the type in the context's filter, less those in "Shop/Category/Mask";
/// tapping one opens the product list on it. Each row takes its category's id as its name.
/// </summary>
public class ShopCategoriesController : MonoBehaviour
{
	public GameObject listView;
	public GameObject productList;

	bool started;

	void Start()
	{
		started = true;
		RefreshPage();
	}

	void RefreshContents()
	{
		if (started)
			RefreshPage();
	}

	void RefreshPage()
	{
		string filter = UIManager.Context.GetString(ShopCatalog.CATEGORY_FILTER);
		HashSet<string> mask = UIManager.Context.GetObject<HashSet<string>>("Shop/Category/Mask");
		BasicList list = listView.GetComponentInChildren<BasicList>();
		list.Clear(false);
		int index = 0;
		foreach (Category category in Singleton<GameDatabase>.Instance.ShopDB.FilterCategories(filter))
		{
			if (mask != null && mask.Contains(category.id))
				continue;
			GameObject row = list.Add();
			row.name = category.id;
			UITools.SetLocalizedText(row.transform, "txt_name", category.id);
			UITools.ChangeSpriteAtPath(row.transform, "img_icon", category.icon);
			UIEventListener.Get(row).onClick = OnCategorySelected;
			index++;
		}
		list.DisableRange(index, list.Count);
	}

	void OnCategorySelected(GameObject row)
	{
		UIManager.Context.SetString("Shop/Category", row.name);
		UIManager.ShowView(productList, UIManager.OpenMode.SubPanel);
	}
}
