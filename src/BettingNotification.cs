/*
 * Reports a notification count of 1 while the betting manager has an activity, otherwise 0.
 */
using UnityEngine;


public class BettingNotification : Notifications
{
    protected override int ActivateNote()
    {
        BetActivity betActivity = Singleton<BettingManager>.Instance.Activity;
        int cont = 0;
        if (betActivity != null)
        {
            cont = 1;
        }
        else
        {
            cont = 0;
        }

        return cont;
    }
}
