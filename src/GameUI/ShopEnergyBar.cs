using UnityEngine;

/// <summary>
/// An energy shop entry; its buy button sends "OnBuyItem" with this entry up to the shop.
/// </summary>
public class ShopEnergyBar : ShopBaseItem
{
	void Awake()
	{
		if (btnBuy != null)
			UIEventListener.Get(btnBuy).onClick = go => SendMessageUpwards("OnBuyItem", this);
	}
}
