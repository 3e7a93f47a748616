/// <summary>
/// Allows the button only after the tutorial is completed and while the current character runs no
/// challenge; after the tutorial, its tip shows a localized alert.
/// </summary>
public class TrainigActive: ButtonActiveCondtion {

	protected override bool Condition() {
		if( !Singleton<PlayerData>.Instance.Tutorial.Completed ){
			return false;
		}
		return !Singleton<ChallengeManager>.Instance.HasRunningChallenge(CharacterManager.CurrentCharacter());
	}

	protected override void GetTipMessage() {
		if( Singleton<PlayerData>.Instance.Tutorial.Completed ){
			UIManager.ShowLocalizedAlert("TXT_training_disabled",null,"OnDialogClosed");
		} 
	}

}
