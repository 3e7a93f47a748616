// Stand-in for the Unity engine: the player loop, driven by the host and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		internal static readonly List<MonoBehaviour> s_PendingStarts = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
		static string s_DataPath, s_ResourcesPath;

		public static float FrameTime = 1f / 30f;
		public static bool LogToConsole = true;
		public static bool QuitRequested { get; internal set; }

		// Raised by Reset: the stand-ins outside the engine clear their own statics with the world.
		public static event Action Resetting;

		public static string DataPath
		{
			get
			{
				if (s_DataPath == null) s_DataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
				Directory.CreateDirectory(s_DataPath);
				return s_DataPath;
			}
			set { s_DataPath = value; }
		}

		public static string ResourcesPath
		{
			get { return s_ResourcesPath ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
			set { s_ResourcesPath = value; }
		}

		internal static void QueueDestroy(Object obj, float time) { s_Destroys.Add(new KeyValuePair<Object, float>(obj, time)); }

		public static void Frame()
		{
			Time.BeginFrame(FrameTime);
			RunStarts();
			Send("FixedUpdate");
			Send("Update");
			Coroutine.Resume(false);
			MonoBehaviour.RunInvokes();
			Animator.UpdateAll();
			Send("LateUpdate");
			Coroutine.Resume(true);
			foreach (KeyValuePair<Object, float> d in s_Destroys.ToArray())
			{
				if (d.Value > Time.time) continue;
				s_Destroys.Remove(d);
				d.Key.DestroyNow();
			}
			SceneManager.ProcessPending();
		}

		static void RunStarts()
		{
			while (s_PendingStarts.Count > 0)
			{
				MonoBehaviour[] starts = s_PendingStarts.ToArray();
				s_PendingStarts.Clear();
				foreach (MonoBehaviour b in starts)
				{
					b.m_StartQueued = false;
					if (b.m_Destroyed || b.m_Started || !b.m_Live) continue;
					b.m_Started = true;
					Messages.Send(b, "Start", null);
				}
			}
		}

		static void Send(string message)
		{
			foreach (MonoBehaviour b in MonoBehaviour.s_Awake.ToArray())
				if (b.m_Live && b.m_Started && !b.m_Destroyed) Messages.Send(b, message, null);
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++) Frame();
		}

		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition()) return true;
				Frame();
				Thread.Sleep(1);
			}
			return condition();
		}

		public static void Reset()
		{
			foreach (GameObject go in GameObject.s_All.ToArray())
				if (!go.m_Destroyed && go.transform.parent == null) go.DestroyNow();
			GameObject.s_All.Clear();
			Coroutine.s_Running.Clear();
			MonoBehaviour.ResetAll();
			Animator.Reset();
			s_PendingStarts.Clear();
			s_Destroys.Clear();
			SceneManager.Reset();
			Resources.Clear();
			PlayerPrefs.Reload();
			Time.Reset();
			QuitRequested = false;
			if (Resetting != null) Resetting();
		}
	}
}
