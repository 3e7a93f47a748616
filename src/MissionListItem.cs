/*
 * Shows one mission row with localized texts, icon, reward and a redeem button visible only for a
 * completed mission. RefreshData may arrive before Start, so the mission is stored and drawn once
 * Start has wired the button. Redeeming sends the request to MissionManager, applies the reward
 * locally, plays the coin and gem animation from this row and hides the button.
 */
using UnityEngine
;
using BC_Json = BestHTTP.JSON;

public class MissionListItem : MonoBehaviour {
	public UIImageButtonEx btnRedeem;
	public UILabel txtMission;
	public UILabel txtDesc;
	public GameObject reward;
	public GameObject icon;
	
	private Mission _mission = null;
	public Mission mission { get { return _mission; } }
	
	private bool started = false;

	void Start () {		
		btnRedeem.GetComponent<UIEventListener>().onClick = delegate(GameObject a) {
			Singleton<MissionManager>.Instance.RedeemMissionReward(_mission); //If the command has any problem, an exception is sended to the callbacks; CANNOT return;		
		
			GameActivities.ApplyMissionGain(mission.desc.reward,mission.desc.id);
			GameActivities.PlayGainAnimation(mission.desc.reward.coins, mission.desc.reward.gems, transform, "reward");
			
			btnRedeem.gameObject.SetActive(false);
		};
		
	
		started = true;
		
		if(_mission != null) Refresh();
	}
	
	public void RefreshData(Mission myMission) {
		_mission = myMission;
		// Before Start this only stores the mission; Start draws it.
		if(started) Refresh();
	}

	public void Redeemed() {
		btnRedeem.gameObject.SetActive(false);
	}
	
	private void Refresh() {
		StopCoroutine("PlayBonusAnimation");		
		
		UITools.SetLocalizedText(txtMission, _mission.desc.id, 1);
		UITools.SetLocalizedText(txtDesc, _mission.desc.id, 0);
		
		if(_mission.status == MissionStatus.COMPLETED) {
			btnRedeem.gameObject.SetActive(true);
			// The collider is re-enabled every time a completed mission is shown.
			btnRedeem.GetComponent<Collider>().enabled = true;
		} else {
			btnRedeem.gameObject.SetActive(false);
		}
		
		// Put the icon given by the design
		UITools.ChangeSprite(icon, _mission.desc.icon, true, true);		
		
		UITools.FillCreditsGain(reward, _mission.desc.reward);
		
	}	
}
