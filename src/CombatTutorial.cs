using UnityEngine;

/// <summary>
/// Guided first fight, on the simulation object: the player first lands a few attacks with only
/// the attack button, then blocks a few opponent attacks with only the defence button; the
/// opponent attacks only when the tutorial asks for it. While enabled, the round clock stands
/// still until the simulation is told the tutorial is completed.
/// </summary>
public class CombatTutorial : MonoBehaviour
{
	public int attacksToLearn = 3;
	public int defensesToLearn = 2;
	// Wait before each opponent attack during the tutorial.
	public float aiAttackTime = 1.5f;

	[HideInInspector]
	public bool aiAttack;

	private BoxingSimulation _sim;
	private int _attacks;
	private int _defenses;
	private bool _defenseStep;

	void Awake()
	{
		enabled = false;
	}

	public void StartTutorial()
	{
		_sim = GetComponent<BoxingSimulation>();
		_attacks = 0;
		_defenses = 0;
		_defenseStep = false;
		aiAttack = false;
		enabled = true;
		_sim.hud.GetStrategyBar().EnableButtons(true, false, false, false);
		ShowMarkers(true, false);
		_sim.OnStartTutorialMatch();
	}

	public void ResetAttackAction(Fighter fighter)
	{
		if (!enabled)
		{
			return;
		}
		if (fighter.IsHuman)
		{
			if (!_defenseStep && ++_attacks >= attacksToLearn)
			{
				_defenseStep = true;
				_sim.hud.GetStrategyBar().EnableButtons(false, true, false, false);
				ShowMarkers(false, true);
				aiAttack = true;
			}
		}
		else if (_defenseStep)
		{
			aiAttack = true;
		}
	}

	public void ResetDefenseAction(Fighter fighter)
	{
		if (enabled && _defenseStep && fighter.IsHuman && ++_defenses >= defensesToLearn)
		{
			enabled = false;
			aiAttack = false;
			ShowMarkers(false, false);
			_sim.hud.GetStrategyBar().EnableButtons(true, true, true, true);
			_sim.OnTutorialCompleted();
		}
	}

	private void ShowMarkers(bool attack, bool defense)
	{
		HUDStrategyBar bar = _sim.hud.GetStrategyBar();
		if (bar.tutAtt != null)
		{
			bar.tutAtt.gameObject.SetActive(attack);
		}
		if (bar.tutDef != null)
		{
			bar.tutDef.gameObject.SetActive(defense);
		}
	}
}
