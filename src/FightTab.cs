/*
 * Decides whether the fight tab is clickable. It is never clickable before the tutorial is
 * completed or while the current character is injured. Otherwise it is clickable when the market
 * feature is locked, the character has no running training, or a challenge is running. The
 * disabled-click tip uses InjurySeverity to tell an injury apart from other locks.
 */
using UnityEngine;


public class FightTab : ButtonActiveCondtion
{
    protected override bool Condition()
    {
        if (!Singleton<PlayerData>.Instance.Tutorial.Completed)
            return false;

        if (CharacterManager.CurrentCharacter().Injured)
            return false;

        if (Singleton<PlayerData>.Instance.Features.IsLocked(GameFeature.MARKET))
            return true;

        if (!CharacterManager.CurrentCharacter().HasRunningTraining())
            return true;

        if (Singleton<ChallengeManager>.Instance.HasRunningChallenge(CharacterManager.CurrentCharacter()))
            return true;

        return false;
    }

    protected override void GetTipMessage()
    {
        if (Singleton<PlayerData>.Instance.Tutorial.Completed)
        {
            if (CharacterManager.CurrentCharacter().InjurySeverity != null)
                UIManager.ShowLocalizedAlert("TXT_alert_injured_nofight", null, "OnDialogClosed");
            else
                UIManager.ShowLocalizedAlert("TXT_challenge_locked", null, "OnDialogClosed");
        }
    }
}
