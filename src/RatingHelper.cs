/*
 * On Android, opens the configured review link by passing it and the current Unity activity to a
 * Java launcher class; on every other platform it does nothing.
 */
using UnityEngine;

public class RatingHelper
{
	public static void RateApp()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			// The using blocks release the Java class wrappers once the call returns.
			using (AndroidJavaClass clazz = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) 
			{
				AndroidJavaObject activity = clazz.GetStatic<AndroidJavaObject>("currentActivity");
				
				using (AndroidJavaClass cls = new AndroidJavaClass("com.raldavia.utils.IntentLauncher"))
				{
					cls.CallStatic("Launch", activity, ClientConfig.GetReviewLink(), string.Empty);
				}
			}
			return;
		} 
	}
}
