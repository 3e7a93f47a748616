using UnityEngine;

/// <summary>
/// On "MainMenu": tells the player the boxer lacks energy and offers the energy shop.
/// </summary>
public class NotEnoughEnergy : MonoBehaviour
{
	public GameObject energyShop;

	public void ShowNotEnoughEnergy()
	{
		UIManager.ShowActionDialog(TextManager.GetText("TXT_alert_no_energy"), TextManager.GetText("TXT_goto_energy"), this, "OnGoToEnergyShop");
	}

	public void ShowEnergyShop()
	{
		UIManager.ShowView(energyShop, UIManager.OpenMode.SubPanel);
	}

	public void OnGoToEnergyShop(GameObject dialog)
	{
		ShowEnergyShop();
	}
}
