// Stand-in for the Unity engine: scenes (the active scene, loads that keep only DontDestroyOnLoad objects).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		readonly int m_Handle;

		internal Scene(int handle, string name, int buildIndex)
		{
			m_Handle = handle;
			this.name = name;
			this.buildIndex = buildIndex;
		}

		public string name { get; private set; }
		public int buildIndex { get; private set; }
		public int handle { get { return m_Handle; } }
		public bool isLoaded { get { return m_Handle != 0 && m_Handle == SceneManager.s_Handle; } }
		public bool IsValid() { return m_Handle != 0; }
		public int rootCount { get { return GetRootGameObjects().Length; } }

		public GameObject[] GetRootGameObjects()
		{
			// Roots kept by DontDestroyOnLoad are listed here too, unlike Unity, which moves them
			// into a scene of their own.
			return isLoaded ? GameObject.s_All.FindAll(go => !go.m_Destroyed && go.transform.parent == null).ToArray() : new GameObject[0];
		}
	}

	public static class SceneManager
	{
		internal static readonly List<KeyValuePair<string, AsyncOperation>> s_Pending = new List<KeyValuePair<string, AsyncOperation>>();
		static readonly List<string> s_Names = new List<string> { "" };
		internal static int s_Handle = 1;
		static string s_Name = "";

		public static Scene GetActiveScene() { return new Scene(s_Handle, s_Name, IndexOf(s_Name)); }

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			var op = new AsyncOperation();
			s_Pending.Add(new KeyValuePair<string, AsyncOperation>(sceneName, op));
			return op;
		}

		public static void LoadScene(string sceneName) { LoadSceneAsync(sceneName); }

		static int IndexOf(string sceneName)
		{
			int i = s_Names.IndexOf(sceneName);
			if (i < 0) { s_Names.Add(sceneName); i = s_Names.Count - 1; }
			return i;
		}

		internal static void ProcessPending()
		{
			while (s_Pending.Count > 0)
			{
				KeyValuePair<string, AsyncOperation> load = s_Pending[0];
				s_Pending.RemoveAt(0);
				foreach (GameObject go in GameObject.s_All.ToArray())
					if (!go.m_Destroyed && go.transform.parent == null && !go.m_DontDestroyOnLoad) go.DestroyNow();
				s_Handle++;
				s_Name = load.Key;
				Time.LevelLoaded();
				Debug.Log("Loaded scene " + s_Name);
				int index = IndexOf(s_Name);
				foreach (MonoBehaviour b in MonoBehaviour.s_Awake.ToArray())
					if (!b.m_Destroyed && b.gameObject.activeInHierarchy) Messages.Send(b, "OnLevelWasLoaded", index);
				load.Value.isDone = true;
			}
		}

		internal static void Reset()
		{
			s_Pending.Clear();
			s_Names.Clear();
			s_Names.Add("");
			s_Handle++;
			s_Name = "";
		}
	}
}
