/***
* this class handles an attribute that increases in value over time
* */

public class RestorableEnergy
{
	private int _maxValue;
	private int _value;
	private int _rate;
	private string _name;
	private bool _restoring;
	private long _regenStart;
	private int _restoreTime;


	public RestorableEnergy(string name, int baseMaxValue, int rate)
	{
		_name = name;
		_maxValue = baseMaxValue;
		_rate = rate;
		_restoring = false;
		_restoreTime = 0;
		_regenStart = 0;
	}

	// basic parameters requests
	public string name				{ get { return _name; } }
	public int value				{ get { return _value;} }
	public float valuePercent()		{ return (float)_value / _maxValue; }
	public int maxValue				{ get { return _maxValue;} }
	public bool restoring			{ get { return _restoring; } }
	public int restoreTime			{ get { return _restoreTime; } }
	public int rate					{ get { return _rate; } set { _rate = value; } }	// rate in seconds

	// called when a portion of energy is used
	public void Use(int quantity)
	{
		_value -= quantity;
		if (_value < 0) _value = 0;
		if(_value < _maxValue)
		{
			StartRegen();
		}
	}

	// called when a portion of energy is recovered
	public void Restore(int quantity)
	{	// change to % restore
		// The quantity is a percentage of the maximum, using integer math, so 25 with a maximum of
		// 30 adds 7. The value can go above the maximum here.
		_value += quantity * _maxValue / 100;
		if (_value >= _maxValue)
		{
			StopRegen();
		}
	}

	// the server sends a regenStart timestamp when the last energy consumption is issued
	// as soon as the timer hits a multiple of the frequency the increment in energy
	// is made
	public void FromJSON(BC_Json.JsonObject data)
	{
		// The regen start is on the same tick scale that Recharge later receives.
		_regenStart = data.ParseLong("regenStart", 0);
		_value = data.ParseInt("energy", 0);
		if (_value >= _maxValue)
		{
			_regenStart = 0;
			_restoring = false;
		}
		else if (_regenStart > 0 && _rate > 0)
		{
			_restoring = true;
			_restoreTime = 0;
		}
		else
		{
			_restoring = false;
			_restoreTime = 0;
		}
	}

	// this function is called to check the "unquantized" state of the energy
	public int Recharge(long currentTime) 
	{
		// Whole rate periods since regenStart are turned into energy points; regenStart moves
		// forward only by the periods used, so leftover time carries over to the next call.
		if (!_restoring || _value > _maxValue)
		{
			return 0;
		}
		// current deltaTime from last regen energy gain
		int deltaTime = (int)(currentTime - _regenStart);
		// check 
		if (deltaTime >= _rate)
		{
			// compute how many times the rate in seconds is contained in the delta-time
			int remainder;
			int quantity = System.Math.DivRem(deltaTime, _rate, out remainder);
			// update the regen-start to the last good value
			_regenStart += quantity * _rate;
			// if the remainder is non zero assign the next time to the current remainder
			_restoreTime = _rate - remainder;
			// the sum of the current energy + quantity gained
			int st = _value + quantity;
			if (st >= _maxValue)
			{
				// Returns only the amount actually added before reaching the maximum.
				quantity = _maxValue - value;
				_value = _maxValue;
				StopRegen();
			}
			else
			{
				_value = st;
			}
			return quantity;
		}
		else if (deltaTime > 0)
		{
			// Time left until the next point, never negative.
			_restoreTime = _rate - deltaTime;
			if (_restoreTime < 0) _restoreTime = 0;
		}
		return 0;
	}

	private void StartRegen()
	{
		// An energy pool that is already restoring keeps its timer, so using more energy does not
		// restart the countdown.
		if (_rate > 0 && !_restoring)
		{
			_restoring = true;
			
			// force a full count down from the effective rate
			_restoreTime = _rate;
			_regenStart = DateTimeUtils.Ticks(ChallengeClient.Now);
		}
	}

	private void StopRegen()
	{
		_restoring = false;
		_regenStart = 0;
	}
}
