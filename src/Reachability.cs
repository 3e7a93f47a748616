using System.Net.NetworkInformation;

/// <summary>
/// Whether the device has a network to reach the game server through.
/// </summary>
public class Reachability : Singleton<Reachability>
{
	public static bool hasInternetConnection()
	{
		foreach (NetworkInterface network in NetworkInterface.GetAllNetworkInterfaces())
		{
			if (network.OperationalStatus == OperationalStatus.Up && network.NetworkInterfaceType != NetworkInterfaceType.Loopback)
			{
				return true;
			}
		}
		return false;
	}

	public static bool checkConnection()
	{
		return hasInternetConnection();
	}
}
