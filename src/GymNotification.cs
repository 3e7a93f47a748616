/*
 * Shows a count on the gym notification: one for any missions waiting to be redeemed and one for a
 * pending new trophy. The count is recomputed on each mission completion or mission reward event.
 */
using UnityEngine;

public class GymNotification : Notifications, EventPublisher.Listener {

    protected override void OnStart() {
        EventPublisher.Register(this, GameEvent.MISSION_COMPLETED, GameEvent.MISSION_REWARD);
    }

    /// <summary>
    /// Returns 0, 1 or 2. For example, two redeemable missions and a new trophy give 2.
    /// </summary>
    protected override int ActivateNote() {
        int ret = 0;
        if (Singleton<MissionManager>.Instance.GetNumMissionToRedeem() > 0) ret++;
        if (!string.IsNullOrEmpty(GameEventsTrigger.NewTrophy)) ret++;
        return ret;
    }

    void OnDestroy() {
        EventPublisher.Unregister(this);
    }

    /// <summary>
    /// Any registered event recomputes the count, whatever its parameters.
    /// </summary>
    public void OnPublisherEvent(GameEvent eventMask, params object[] param) {
        RefreshNote();
    }
}
