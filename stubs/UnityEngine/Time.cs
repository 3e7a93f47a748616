// Stand-in for the Unity engine: frame time, advanced by the player loop.
using System;

namespace UnityEngine
{
	public static class Time
	{
		static float s_TimeScale = 1f;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float timeSinceLevelLoad { get { return time - s_LevelLoadTime; } }
		/// <summary>
		/// The setter ignores its value in this stub, unlike Unity, where it sets the fixed step.
		/// </summary>
		public static float fixedDeltaTime { get { return PlayerLoop.FrameTime; } set { } }
		public static float fixedTime { get { return time; } }
		public static int frameCount { get; private set; }
		static float s_LevelLoadTime;

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = Math.Max(0f, value); }
		}

		internal static void BeginFrame(float step)
		{
			frameCount++;
			unscaledDeltaTime = step;
			deltaTime = step * s_TimeScale;
			unscaledTime += step;
			time += deltaTime;
		}

		internal static void LevelLoaded() { s_LevelLoadTime = time; }

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = s_LevelLoadTime = 0f;
			frameCount = 0;
			s_TimeScale = 1f;
		}
	}
}
