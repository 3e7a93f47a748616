/***
 * This class supports a recharge value
 */ 
public class RestorableAttribute 
{
	private int value;
	private int maxValue;

	public RestorableAttribute()
	{
	}

	public void Set(int val)
	{
		maxValue = val;
		value = val;
	}

	public void Set(int val, int maxValue)
	{
		this.maxValue = maxValue;
		value = val;
	}

	public void RestorePerc(int percent)
	{
		// Uses integer arithmetic that truncates, then caps at max. For example, max 50 restored
		// by 15% adds 750/100 = 7.
		value = UnityEngine.Mathf.Min(value + maxValue * percent / 100, maxValue);
	}

	public void Restore(int val)
	{
		value = UnityEngine.Mathf.Min(value + val, maxValue);
	}

	public void Consume(int val)
	{
		value = UnityEngine.Mathf.Max(value - val, 0);
	}

	public int current
	{
		get { return value; }
		// Assigns directly, with no clamping to the range 0..max.
		set { this.value = value; }
	}

	public float relative
	{
		get { return (float)value / (float)maxValue; }
	}

	public int percentace
	{
		// Integer division: a maxValue of 0 throws here, while relative returns NaN or infinity.
		get { return value * 100 / maxValue; }
	}

	public int max
	{
		get { return maxValue; }
	}
}
