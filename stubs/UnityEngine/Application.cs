// Stand-in for the Unity engine: the application (platform, paths, level loads, quit, log callback).
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal static LogCallback s_LogHandler;

		public static event LogCallback logMessageReceived
		{
			add { s_LogHandler += value; }
			remove { s_LogHandler -= value; }
		}

		/// <summary>
		/// Fixed values whatever the host: a Linux player outside the editor.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return false; } }
		public static string persistentDataPath { get { return PlayerLoop.DataPath; } }
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		public static string version { get; set; } = "1.0";
		public static string bundleIdentifier { get; set; } = "com.example.boxing";
		public static int targetFrameRate { get; set; }
		public static bool runInBackground { get; set; }
		public static bool isLoadingLevel { get { return SceneManager.s_Pending.Count > 0; } }

		public static AsyncOperation LoadLevelAsync(string name) { return SceneManager.LoadSceneAsync(name); }
		public static void LoadLevel(string name) { SceneManager.LoadScene(name); }
		public static string loadedLevelName { get { return SceneManager.GetActiveScene().name; } }
		public static int loadedLevel { get { return SceneManager.GetActiveScene().buildIndex; } }

		/// <summary>
		/// Unlike Unity, which ends the player, this sends OnApplicationQuit, saves prefs and only
		/// flags the loop to stop.
		/// </summary>
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			foreach (MonoBehaviour b in MonoBehaviour.s_Awake.ToArray())
				if (!b.m_Destroyed) Messages.Send(b, "OnApplicationQuit", null);
			PlayerPrefs.Save();
			PlayerLoop.QuitRequested = true;
		}

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
	}
}
