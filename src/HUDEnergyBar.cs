using UnityEngine;

/// <summary>
/// A value bar with its number. SetValue shows a value at once; UpdateValue shows the part lost
/// since the last value on the damage bar, which then drains to the new value.
/// </summary>
public class HUDEnergyBar : MonoBehaviour
{
	public UIFilledSprite bar;
	public DamageBar damageBar;
	public UILabel label;
	public float drainSpeed = 0.5f;

	protected int mValue = -1;
	protected float mPercent;

	public void SetValue(int value, float percent)
	{
		mValue = value;
		mPercent = Mathf.Clamp01(percent);
		if (bar != null)
			bar.fillAmount = mPercent;
		if (damageBar != null)
		{
			damageBar.fillStart = mPercent;
			damageBar.fillAmount = mPercent;
		}
		if (label != null)
			label.text = value.ToString();
	}

	public void UpdateValue(int value, float percent)
	{
		if (value == mValue)
			return;

		float previous = mPercent;
		SetValue(value, percent);
		if (damageBar != null && previous > mPercent)
			damageBar.fillAmount = previous;
	}

	void Update()
	{
		if (damageBar != null && damageBar.fillAmount > mPercent)
			damageBar.fillAmount = Mathf.Max(mPercent, damageBar.fillAmount - drainSpeed * Time.deltaTime);
	}
}
