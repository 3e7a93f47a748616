using UnityEngine;

/// <summary>
/// A row of the sell view; its button sends "OnItemSell" with this row up to the view.
/// </summary>
public class CharacterSaleItem : MonoBehaviour
{
	public CharacterOnSale item;
	public GameObject btnSell;
	public UILabel txtName;
	public UILabel txtStatus;
	public GameObject price;

	void Start()
	{
		UIEventListener.Get(btnSell).onClick = go => SendMessageUpwards("OnItemSell", gameObject);
	}

	public void RefreshData(object data)
	{
		item = data as CharacterOnSale;
		if (item == null)
			return;
		UITools.SetCharacterName1Row(txtName.gameObject, item.character.Name, item.character.Alias);
		string status = !item.IsOnSale ? "TXT_sell" : item.IsSold ? "TXT_sold" : item.IsActive ? "TXT_on_sale" : "TXT_expired";
		UITools.SetLocalizedText(txtStatus, status);
		if (price != null)
		{
			price.SetActive(item.IsOnSale);
			if (item.IsOnSale)
				UITools.FillPrice(price, item.options.coins, item.options.gems);
		}
		btnSell.SetActive(true);
	}
}
