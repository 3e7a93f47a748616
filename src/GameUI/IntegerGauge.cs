/*
 * Every change goes through SetValue, so setting MinValue or MaxValue re-clamps the current value
 * and refreshes the label.
 */
using UnityEngine;

/// <summary>
/// An amount picker: minus and plus buttons step the value between MinValue and MaxValue.
/// </summary>
public class IntegerGauge : MonoBehaviour
{
	public GameObject btnMinus;
	public GameObject btnPlus;
	public UILabel label;
	public int step = 10;

	int minValue;
	int maxValue = int.MaxValue;
	int value;

	public int MinValue
	{
		get { return minValue; }
		set { minValue = value; SetValue(this.value); }
	}

	public int MaxValue
	{
		get { return maxValue; }
		set { maxValue = value; SetValue(this.value); }
	}

	public int StartValue
	{
		set { SetValue(value); }
	}

	public int Value
	{
		get { return value; }
	}

	void Start()
	{
		if (btnMinus != null)
			UIEventListener.Get(btnMinus).onClick = go => SetValue(value - step);
		if (btnPlus != null)
			UIEventListener.Get(btnPlus).onClick = go => SetValue(value + step);
		SetValue(value);
	}

	void SetValue(int amount)
	{
		// A MaxValue below MinValue is raised to it: with min 50 and max 20 the value stays 50;
		// with min 0, max 25 and step 10, plus from 20 gives 25.
		value = Mathf.Clamp(amount, minValue, Mathf.Max(minValue, maxValue));
		if (label != null)
			label.text = value.ToString();
	}
}
