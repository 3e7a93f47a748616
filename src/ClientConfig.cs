/*
 * Holds build settings read from a Unity resource asset named GameSettings, loaded on first access
 * to Instance. Loading also parses VERSION into major, minor and release numbers, a packed integer
 * and a full version string. Until Load has run, the version getters return zero or null. The
 * static link getters return fixed link fields.
 */
using UnityEngine;

public class ClientConfig : ScriptableObject
{
	public static int iOS_AppID = 0;

	public static string iOS_StoreLink = "https://geo.itunes.apple.com/us/app/gladiators/idYOUR_IOS_APP_ID?mt=8";
	public static string iOS_ReviewLink = "itms-apps://itunes.apple.com/app/idYOUR_IOS_APP_ID";

	public static string google_StoreLink = "market://details?id=com.raldavia.gladiators";
	public static string google_ReviewLink = "market://details?id=com.raldavia.gladiators";

	public static string amazon_StoreLink = "http://www.amazon.com/gp/mas/dl/android?p=com.raldavia.gladiators";
	public static string amazon_ReviewLink = "http://www.amazon.com/gp/mas/dl/android?p=com.raldavia.gladiators";

    public string API_VERSION;
	public string MAC_KEY;
    public string VERSION;
    public int BUILD;
	public int TEST_VERSION;
    
	private int major;
	private int minor;
	private int release;
	private int version;
	private string fullVersion;

	/// <summary>
	/// These three values are only set by GetVersionInfo, which Load calls.
	/// </summary>
	public int MAJOR { get { return major; } }
	public int MINOR { get { return minor; } }
	public int RELEASE { get { return release; } }

	public static string GetStoreLink()
	{
		return google_StoreLink;
	}

	public static string GetReviewLink()
	{
		return google_ReviewLink;
	}

	public void SetVersion(string version, int build)
	{
	}

	public string APP_URL;
	public string ELB_URL; 
	private string _STAGING_URL;
	public string STAGING_URL { get { return _STAGING_URL; } }

	private static ClientConfig _instance;

	/// <summary>
	/// Loads the asset on first use, so callers don't need to call Load first.
	/// </summary>
	public static ClientConfig Instance
	{
		get 
		{
			if (_instance == null) 
			{
				Load();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Resources.Load returns null when no GameSettings asset exists, and then the GetVersionInfo
	/// call throws. Calling Load again replaces the instance and parses the version again.
	/// </summary>
	public static void Load()
	{
		_instance = Resources.Load<ClientConfig>("GameSettings");
		_instance.GetVersionInfo();
	}

	public int GetVersionInt()
	{
		return version;
	}

	public string GetFullVersion()
	{
		return fullVersion;
	}

	private void GetVersionInfo()
	{
		string[] parts = VERSION.Split('.');
		major = int.Parse(parts[0]);
		minor = int.Parse(parts[1]);
		release = int.Parse(parts[2]);
		fullVersion = VERSION + "." + BUILD.ToString();

		version = 0;
		version += release;
		version += minor * 1000;
		version += major * 1000000;
	}
}
