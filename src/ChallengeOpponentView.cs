using UnityEngine;

public class ChallengeOpponentView : CharacterView {

	public override void RefreshContents ()
	{
		base.RefreshContents ();
		
		// Title and backgroung title is set here
		
		var challenge = Singleton<ChallengeManager>.Instance.GetRunningChallenge (CharacterManager.CurrentCharacter ());
		// The title needs the running challenge, which the base view does not set.
		GetComponent<ChallengePageTitle>().SetTitle (challenge);
		
	}
	
}
