/*
 * Passes local notifications through to AndroidLocalNotifications, reports permission as already
 * asked, and runs the register callback at once.
 */
using UnityEngine;
using System;

public class AppNotifications 
{
	public static void RegisterForNotifications(Action afterRequester)
	{
        //no-op for android
		if (afterRequester != null)
		{
			afterRequester();
		}
	}

	public static bool HasAskedPermission()
	{
		return true;
	}
	
	public static void ScheduleLocal( string localNotificationID, string title, string message, System.DateTime dueDateUTC)
	{
		// Converts UTC to local time and adds 10 seconds; e.g. 12:00:00 UTC at UTC+2 schedules
		// 14:00:10 local.
		DateTime delayedDateLocal = dueDateUTC.ToLocalTime().AddSeconds(10);
		AndroidLocalNotifications.ScheduleLocalNotification( localNotificationID, title, message, delayedDateLocal);
	}
    
	public static void CancelLocal(string localNotificationID)
	{
		AndroidLocalNotifications.CancelLocalNotification(localNotificationID);
	}	

}
