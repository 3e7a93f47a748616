// Stand-in for the Android local notifications plugin: scheduling and cancelling are logged.
using System;
using UnityEngine;

public static class AndroidLocalNotifications
{
	public static void ScheduleLocalNotification(string id, string title, string message, DateTime localFireTime)
	{
		Debug.Log(string.Format("Local notification {0} scheduled for {1:u}: {2} - {3}", id, localFireTime, title, message));
	}

	public static void CancelLocalNotification(string id)
	{
		Debug.Log("Local notification " + id + " cancelled");
	}
}
