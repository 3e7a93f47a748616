using UnityEngine;

public static class PlatformUtils
{
	/// <summary>
	/// The platform name sent to the server and put in app links.
	/// </summary>
	public static string CurrentPlatformName()
	{
		return Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android";
	}
}
