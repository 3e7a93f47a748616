// Stand-in for the Google Play OBB downloader plugin: the expansion files are always present.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
	public static string GetExpansionFilePath() { return Application.persistentDataPath; }
	public static string GetMainOBBPath(string expansionFilePath) { return Path.Combine(expansionFilePath, "main.obb"); }
	public static string GetPatchOBBPath(string expansionFilePath) { return Path.Combine(expansionFilePath, "patch.obb"); }
	public static void FetchOBB() { Debug.Log("GooglePlayDownloader: expansion files already present"); }
}
