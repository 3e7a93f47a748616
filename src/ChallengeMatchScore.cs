/*
 * Animates the score block of the match result screen and shows its breakdown on request. Setup
 * stores the results and the gym power and starts a coroutine. The coroutine fades in the base
 * score and slides it down, does the same with the gym power, then fades in the final score and
 * leaves it in place. ToggleDetails opens or closes the breakdown for a player win, filling the
 * labels once per Setup. OnDisable stops the coroutines, so hiding the panel ends the sequence
 * midway.
 */
using UnityEngine;
using System.Collections;

public class ChallengeMatchScore : MonoBehaviour {
	
	public GameObject scoreObject;
	public GameObject gymPower;
	
	public GameObject btnDetails;
	
	public Transform scoreDetails;
	
	private int scoreBase;
	private int finalScore;
	private float power;
	private ChallengeMatchResults results;
	
	private bool detailsSet = false;
	
	public float showScoreTime;
	public float fadeTime = 0.2f;
	public float restTime = 0.3f;
	public float moveTime = 0.5f;
	
	/// <summary>
	/// Each call resets detailsSet so the breakdown is rebuilt for the new results, and starts a
	/// fresh animation.
	/// </summary>
	public void Setup (ChallengeMatchResults matchResults, float pow) {
		results = matchResults;
		power = pow;
		detailsSet = false;
		
		scoreDetails.gameObject.SetActive (false);
		
		StartCoroutine (ScoreAnimation ());
	}
	
	public void ToggleDetails () {
		
		// Details exist only for a player win; after a loss the toggle changes nothing.
		if (results.winner == MatchWinner.Player) {
			
			if (scoreDetails.gameObject.activeSelf) {
				scoreDetails.gameObject.SetActive (false);
			} else {
				scoreDetails.gameObject.SetActive (true);
				
				if (!detailsSet) {
					SetDetails ();	
				}							
				
				if (Tutorial.Instance.MainTutorial.IsRunning) {
					Analytics.SendOptionalEvent(Analytics.EventArea.NULL, "TUTORIAL", "Step15.1_op_MatchScore", true);
				} else {
					Analytics.SendDesignEvent (Analytics.EventArea.GP, "FIGHT_RESULTS", "Score");
				}
				
			}					
		}
		
	}
	
	void OnDisable () {
		this.StopAllCoroutines ();		
	}
		
	private void SetDetails () {
		UITools.SetLabelValue (scoreDetails, "round_score/txt_value", results.roundWinScore);
		UITools.SetLabelValue (scoreDetails, "attack_bonus/txt_value", results.attackBonus);
		UITools.SetLabelValue (scoreDetails, "defense_bonus/txt_value", results.defenseBonus);
		UITools.SetLabelValue (scoreDetails, "ko_bonus/txt_value", results.koBonus);
		// The sum is the bonus on top of the base score: a final score of 1500 on a base of 1000
		// shows 500.
		UITools.SetLabelValue (scoreDetails, "txt_sum", results.playerScore - results.playerScoreBase);
		
		UITools.SetLabelText (scoreDetails, "gym/txt_value", GymPower.ToPercent (power), false);
		
		detailsSet = true;
	}
	
	// SCORE ANIMATION
	
	private void ShowScore () {
		scoreObject.SetActive (true);
		UITools.SetLocalizedText (scoreObject.transform, "txt_score", "TXT_score");
		
		UITools.SetLabelText (scoreObject.transform, "txt_score_value", results.playerScoreBase.ToString(), false);
	}
	
	private void ShowFinalScore () {
		scoreObject.SetActive (true);
		UITools.SetLocalizedText (scoreObject.transform, "txt_score", "TXT_score");
		
		UITools.SetLabelText (scoreObject.transform, "txt_score_value", results.playerScore.ToString(), false);
	}
	
	private void HideScore () {
		scoreObject.SetActive (false);
	}
	
	private void ShowGymPower () {
		gymPower.SetActive (true);
		UITools.SetLabelText (gymPower, GymPower.ToString (power), true);
	}
	
	private void HideGymPower () {
		gymPower.SetActive (false);
	}
	
	
	/// <summary>
	/// Resets the element to y 0 and raises the alpha of every widget in it until it reaches 1. If
	/// moveAway is set, it then waits restTime and slides the element down 100 units at
	/// 100/moveTime units per second. With moveTime 0.5 that is 200 per second, so the slide takes
	/// about half a second.
	/// </summary>
	private IEnumerator ElementAnim (GameObject go, bool moveAway) {
		float alpha = 0f;
		var widgets = go.GetComponentsInChildren<UIWidget>();
		
		var pos = go.transform.localPosition;
		pos.y = 0f;
		go.transform.localPosition = pos;

		while (alpha < 1f) {
			alpha = AnimUtils.CrossFadeUp (alpha, fadeTime);
			foreach (var w in widgets) {
				w.alpha = alpha;
			}
			
			yield return null;
		}
		
		if (moveAway) {
			yield return new WaitForSeconds (restTime);
			
			while (pos.y > -100f) {
				pos.y -= 100f * (Time.deltaTime / moveTime);
				go.transform.localPosition = pos;
				yield return null;
			}
		}
	}
	
	private IEnumerator ScoreAnimation () {
		ShowScore ();
		HideGymPower ();
		
		yield return StartCoroutine (ElementAnim (scoreObject, true));
		
		HideScore ();
		ShowGymPower ();
			
		yield return StartCoroutine (ElementAnim (gymPower, true));
		
		HideGymPower ();
		ShowFinalScore ();
		
		yield return StartCoroutine (ElementAnim (scoreObject, false));
		
	}
}
