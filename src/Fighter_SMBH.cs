using UnityEngine;

/// <summary>
/// Base state-machine behaviour that holds the FighterController; subclasses check it for null
/// before acting.
/// </summary>
public class Fighter_SMBH : StateMachineBehaviour
{
	private FighterController _fighter;

	public FighterController fighter
	{
		get
		{
			return _fighter;
		}
		set
		{
			_fighter = value;
		}
	}
}
