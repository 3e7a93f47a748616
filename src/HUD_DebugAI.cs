/*
 * Debug panel for one AI fighter. Each frame it copies the fighter model's four energies into fill
 * bars and number labels, and copies the controller's probabilities, timing and flags into text.
 * Pressing the object shows or hides its first child window.
 */
using UnityEngine;

public class HUD_DebugAI : MonoBehaviour {

	public FighterController fighter;
	
	public UIFilledSprite att1;
	public UIFilledSprite def1;
	
	public UIFilledSprite att2;
	public UIFilledSprite def2;
	
	public UILabel att1TXT;
	public UILabel def1TXT;
	
	public UILabel att2TXT;
	public UILabel def2TXT;
	
	public UILabel instantPROB;
	public UILabel useInstant;
	
	public UILabel defensePROB;
	public UILabel missDefense;
	
	public UILabel sequence;
		
	public UILabel timeToAttack;
	
	public UILabel superAttPb;
	public UILabel superDefPb;
	
	// Update is called once per frame
	void Update () {
		// Nothing is refreshed while the controller has no fighter model.
		if(fighter.fighterModel!=null){
			att1.fillAmount = fighter.fighterModel.att1Energy.relative;
			def1.fillAmount = fighter.fighterModel.def1Energy.relative;
			att2.fillAmount = fighter.fighterModel.att2Energy.relative;
			def2.fillAmount = fighter.fighterModel.def2Energy.relative;
			
			att1TXT.text = fighter.fighterModel.att1Energy.current.ToString();
			def1TXT.text = fighter.fighterModel.def1Energy.current.ToString();
			att2TXT.text = fighter.fighterModel.att2Energy.current.ToString();
			def2TXT.text = fighter.fighterModel.def2Energy.current.ToString();
			
			instantPROB.text = fighter.GetInstantProb().ToString();
			// The flag label is visible only while usedInstant is true. Its text is set when the
			// label is switched on.
			if(fighter.usedInstant){
				if(!useInstant.gameObject.activeSelf){
					useInstant.gameObject.SetActive(true);
					useInstant.text = "USED INSTANT";
				}
			}else{
				useInstant.gameObject.SetActive(false);
			}
			
			defensePROB.text= fighter.fighterModel.missDefProb.ToString();
			if(fighter.missedDefense){
				missDefense.text = "MISSED DEFENSE";
				if(!missDefense.gameObject.activeSelf){
					missDefense.gameObject.SetActive(true);
				}
			}else{
				missDefense.gameObject.SetActive(false);
			}
			
			sequence.text = fighter.fighterModel.attackInSequence.ToString();
			
			// "N3" gives three decimals with group separators. For example, 1234.5 becomes
			// "1,234.500" in an English culture.
			timeToAttack.text = (fighter.attackTime).ToString("N3");
						
			superAttPb.text = fighter.superAttackProb.ToString();
			superDefPb.text = fighter.superAttackProb.ToString();
			
		}
	}
	
#region Input
	
	void OnPress(bool pressed){

		bool toggle		= true;
		if(pressed){
			Transform win = this.transform.GetChild(0);
			// XOR with true flips activeSelf. This happens on press only, so a release leaves the
			// window as it is.
			win.gameObject.SetActive(win.gameObject.activeSelf^toggle);
		}	
	}
#endregion
}
