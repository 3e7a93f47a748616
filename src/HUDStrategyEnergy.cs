/// <summary>
/// Energy bar of a strategy button; fades with the button.
/// </summary>
public class HUDStrategyEnergy : HUDEnergyBar
{
	public void SetAlpha(float alpha)
	{
		if (bar != null)
			bar.alpha = alpha;
		if (damageBar != null)
			damageBar.alpha = alpha;
		if (label != null)
			label.alpha = alpha;
	}
}
