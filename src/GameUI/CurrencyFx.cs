using System;
using UnityEngine;

/// <summary>
/// A currency counter label that counts up or down to a new value; its owner calls Update each frame.
/// </summary>
[Serializable]
public class CurrencyFx
{
	public UILabel label;
	public float animTime = 1f;

	float value;
	int target;
	float speed;

	public void SetCurrentValue(int amount)
	{
		value = target = amount;
		Show();
	}

	public void StartAnim(int targetValue)
	{
		target = targetValue;
		speed = Mathf.Abs(target - value) / Mathf.Max(animTime, 0.01f);
	}

	public void Update()
	{
		if (value == target)
			return;
		float step = speed * Time.deltaTime;
		value = Mathf.Abs(target - value) <= step ? target : value + (target > value ? step : -step);
		Show();
	}

	void Show()
	{
		if (label != null)
			label.text = Mathf.RoundToInt(value).ToString();
	}
}
