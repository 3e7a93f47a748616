/*
 * Shows how many challenges the current character has running, recounting on each NOTE_UPDATED
 * event. It registers in OnStart and unregisters in OnDestroy.
 */
using UnityEngine;



public class ChallengeAdvertise : Notifications, EventPublisher.Listener {

    public void OnPublisherEvent(GameEvent eventMask, params object[] param) {
        RefreshNote();                
    }

    protected override void OnStart() {
        EventPublisher.Register(this, GameEvent.NOTE_UPDATED);
    }

    void OnDestroy() {
        EventPublisher.Unregister(this);
    }

    protected override int ActivateNote() {
        int cont = 0;

        // Reports zero while no challenge manager instance exists.
        if(Singleton<ChallengeManager>.Instance != null) {
            cont = Singleton<ChallengeManager>.Instance.GetNumRunningChallenge(CharacterManager.CurrentCharacter());
        }

        return cont;
    }
}
