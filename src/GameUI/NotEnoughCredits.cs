using UnityEngine;

/// <summary>
/// On "MainMenu": the credits shop, the not-enough-bucks alert and the dialog that converts bucks
/// to cover a coin shortfall (GameActivities.BeginPurchase).
/// </summary>
public class NotEnoughCredits : MonoBehaviour
{
	public GameObject creditsShop;

	public void ShowCreditsShop(string currency)
	{
		UIManager.Context.SetString("Credits/Currency", currency);
		UIManager.ShowView(creditsShop, UIManager.OpenMode.SubPanel);
	}

	/// <summary>
	/// Confirming runs the waiting purchase with the shortfall paid in bucks; cancelling drops it.
	/// </summary>
	public void ShowConversionDialog()
	{
		VirtualCurrency.Credits converted = GameActivities.Converted;
		string message = TextManager.GetFormattedText("TXT_alert_convert_bucks", converted.coins, converted.gems);
		UIManager.ShowDialogMessage(message, this, "OnConvertConfirm", "OnConvertCancel");
	}

	public void ShowNotEnoughBucks(int bucks)
	{
		string message = TextManager.GetFormattedText("TXT_alert_no_bucks", bucks);
		UIManager.ShowActionDialog(message, TextManager.GetText("TXT_goto_credits"), this, "OnGoToBucks");
	}

	public void OnConvertConfirm(GameObject dialog)
	{
		GameActivities.ConvertCurrency();
	}

	public void OnConvertCancel(GameObject dialog)
	{
		GameActivities.ResetConversion();
	}

	public void OnGoToBucks(GameObject dialog)
	{
		UIManager.Context.SetString("CreditShopFrom", "nobucks");
		ShowCreditsShop(VirtualCurrency.GEMS);
	}
}
