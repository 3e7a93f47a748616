/*
 * Connects four strategy buttons to the attack, super attack, defense and super defense flags of
 * fighter controller 0 in the simulation. Each frame, Update chooses a ready or waiting look for
 * every button and pushes the fighter's current energies into the button gauges. A button shows
 * ready only when all of these hold: the fighter is readyToFight, the button's bit is set in
 * buttonActiveMask, and, for the two super buttons, the simulation logic reports that strategy as
 * available. Start must run before Update, because Update reads controller without checking it for
 * null.
 */
using UnityEngine;

public class HUDStrategyBar : MonoBehaviour {

	public BoxingSimulation sim;
	
	public HUDStrategyButton attack;
	public HUDStrategyButton superAttack;
	public HUDStrategyButton defense;
	public HUDStrategyButton superDefense;
	
	public Transform tutAtt;
	public Transform tutSuperAtt;
	public Transform tutDef;
	public Transform tutSuperDef;
	
	/// <summary>
	/// Uses the same bits as buttonActiveMask. When a bit is set here, releasing that button clears
	/// its bit in buttonActiveMask, so the button stays waiting from then on. The default of 0
	/// disables nothing.
	/// </summary>
	int disableMaskAfterPress = 0;
	/// <summary>
	/// One bit per button: 1 attack, 2 super attack, 4 defense, 8 super defense. A cleared bit
	/// keeps that button waiting even when the fighter is ready.
	/// </summary>
	int buttonActiveMask;
	
	FighterController controller;
	// Use this for initialization
	void Start () {
		
		InitButtonSet();
		
		// 255 sets all four button bits, plus higher bits that nothing reads.
		buttonActiveMask = 255;
		
		controller = sim.GetFighterController(0);
		
	}

	/// <summary>
	/// Clears all four flags so a press held before the bar was hidden does not carry over.
	/// OnEnable can run before Start, and the null check covers that first call.
	/// </summary>
	void OnEnable(){
		if(controller!=null){
			controller.superAttack	= false;
			controller.superDefense	= false;
			controller.attack		= false;
			controller.defense		= false;
		}
	}
	
	void OnDisable(){
		if(controller!=null){
			controller.superAttack	= false;
			controller.superDefense	= false;
			controller.attack		= false;
			controller.defense		= false;
		}
	}
		
	/// <summary>
	/// The callbacks are assigned once. The plain gauges start at 100 with relative 1, and the
	/// super gauges start at 0.
	/// </summary>
	void InitButtonSet(){
		attack.onPressed	= OnAttack;
		defense.onPressed	= OnDefense;
		superAttack.onPressed = OnSuperAttack;
		superDefense.onPressed = OnSuperDefense;
		
		attack.energy.SetValue(100, 1);
		defense.energy.SetValue(100, 1);
		
		superAttack.energy.SetValue(0, 0);
		superDefense.energy.SetValue(0, 0);
	}
	
	/// <summary>
	/// The value combines button bits. For example, 5 makes attack and defense disable themselves
	/// after their first release.
	/// </summary>
	public void SetDisabledAfterPressed(int value = 0){
		disableMaskAfterPress = value;
	}		
	
	void OnAttack(bool pressed){
		// Attack presses are ignored until the fighter is ready; defence below has no such check.
		if(pressed && !controller.readyToFight){ return; }
		
		controller.attack = pressed;
		// The bit is checked only on release, so the press that was held still reaches the
		// controller in full.
		if(!pressed && (disableMaskAfterPress & 1) != 0){ SetButtonActive(1, false); }
	}
	
	void OnSuperAttack(bool pressed){
		if(pressed && !controller.readyToFight){ return; }
		
		controller.superAttack = pressed;
		if(!pressed && (disableMaskAfterPress & 2) != 0){ SetButtonActive(2, false); }		
	}
	
	void OnDefense(bool pressed){
		controller.defense = pressed;
		if(!pressed && (disableMaskAfterPress & 4) != 0){ SetButtonActive(4, false); }		
	}
	
	void OnSuperDefense(bool pressed){
		controller.superDefense = pressed;
		if(!pressed && (disableMaskAfterPress & 8) != 0){ SetButtonActive(8, false); }		
	}
		
	bool ButtonActiveMaskIsSet(int btn){
		return (buttonActiveMask & btn) != 0;
	}
	
	/// <summary>
	/// SetState only records the wanted look; each button applies it in its own Update. The last
	/// two lines clear a super flag whenever that button's component is disabled, so a disabled
	/// button cannot leave a move active.
	/// </summary>
	void UpdateValidStrategies ()
	{
		var st = sim.Logic.strategies;
		// reset buttons using correlation with simulation data:
		if(!controller.readyToFight){
			attack.SetState(HUDStrategyButton.STATE_WAITING);
			defense.SetState(HUDStrategyButton.STATE_WAITING);
			superAttack.SetState(HUDStrategyButton.STATE_WAITING);
			superDefense.SetState(HUDStrategyButton.STATE_WAITING);
			return;
		}
		
		if(ButtonActiveMaskIsSet(1)){
			attack.SetState(HUDStrategyButton.STATE_READY);
		}else{
			attack.SetState(HUDStrategyButton.STATE_WAITING);	
		}
		
		if(ButtonActiveMaskIsSet(4)){
			defense.SetState(HUDStrategyButton.STATE_READY);
		}else{
			defense.SetState(HUDStrategyButton.STATE_WAITING);
		}
		
		if(ButtonActiveMaskIsSet(2) && sim.Logic.IsStrategyAvailable(sim.Logic.GetFighter(0), BoxingRules.Strategy.Attack1)){
			superAttack.SetState(HUDStrategyButton.STATE_READY);
		}else{
			superAttack.SetState(HUDStrategyButton.STATE_WAITING);
		}
		
		if(ButtonActiveMaskIsSet(8) && sim.Logic.IsStrategyAvailable(sim.Logic.GetFighter(0), BoxingRules.Strategy.Defense1)){
			superDefense.SetState(HUDStrategyButton.STATE_READY);
		}else{
			superDefense.SetState(HUDStrategyButton.STATE_WAITING);
		}
		
		if(!superDefense.enabled){ controller.superDefense	= false;}
		if(!superAttack.enabled){ controller.superAttack	= false;}		
	}
	
	// Update is called once per frame
	void Update () {
		// Update does nothing until the simulation, its battle and its logic all exist.
		if(sim==null || sim.Battle==null || sim.Logic==null){
			return;	
		}
		
		Fighter fighterModel = controller.fighterModel;
		
		UpdateValidStrategies();
		
		// update energies
		
		attack.energy.UpdateValue(	fighterModel.att2Energy.current,	fighterModel.att2Energy.relative	);
		// The plain buttons show att2Energy and def2Energy, and the super buttons show att1Energy
		// and def1Energy, each as a current value plus a relative fill.
		defense.energy.UpdateValue(	fighterModel.def2Energy.current,	fighterModel.def2Energy.relative	);
		superAttack.energy.UpdateValue(	fighterModel.att1Energy.current,	fighterModel.att1Energy.relative	);
		superDefense.energy.UpdateValue(	fighterModel.def1Energy.current,	fighterModel.def1Energy.relative	);
	}
	
	/// <summary>
	/// btn may combine bits. For example, SetButtonActive(3, false) clears both attack and super
	/// attack.
	/// </summary>
	public void SetButtonActive(int btn, bool val){
		if(val){
			buttonActiveMask |= btn;
		}else{
			buttonActiveMask &= ~btn;
		}
	}
	
	public void DisableButton(int btn){
		SetButtonActive(btn, false);
	}
	
	/// <summary>
	/// The parameters are not in bit order: def maps to 4 and superAtt maps to 2.
	/// </summary>
	public void EnableButtons(bool att, bool def, bool superAtt, bool superDef){
		SetButtonActive(1, att);
		SetButtonActive(2, superAtt);
		SetButtonActive(4, def);
		SetButtonActive(8, superDef);
	}		
}
