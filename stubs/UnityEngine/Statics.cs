// Stand-in for the Unity engine: screen, input, device, quality, physics queries, layers, gizmos, immediate-mode GUI.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class Screen
	{
		/// <summary>
		/// Fixed at 1280 by 720 in this stub, unlike Unity, which reports the actual screen size.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> sKeys = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; set; }

		public static bool GetKey(KeyCode key) { return sKeys.Contains(key); }

		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
				sKeys.Add(key);
			else
				sKeys.Remove(key);
		}
	}

	public static class SystemInfo
	{
		static string sId;

		public static string deviceModel { get { return "PC"; } }

		public static string deviceUniqueIdentifier
		{
			get
			{
				if (sId == null)
				{
					using (SHA1 sha = SHA1.Create())
					{
						byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
						StringBuilder sb = new StringBuilder();
						foreach (byte b in hash)
							sb.Append(b.ToString("x2"));
						sId = sb.ToString();
					}
				}
				return sId;
			}
		}
	}

	public static class QualitySettings
	{
		public static float shadowDistance { get; set; } = 150f;
		public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
	}

	public static class Physics
	{
		/// <summary>
		/// Never hits anything in this stub, unlike Unity, which tests the scene's colliders.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public struct LayerMask
	{
		static readonly List<string> sNames = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

		int mMask;

		public int value { get { return mMask; } set { mMask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.mMask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.mMask = intVal; return m; }

		/// <summary>
		/// An unknown name is added as a new layer while there are fewer than 32 in this stub,
		/// unlike Unity, which returns -1.
		/// </summary>
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
				return -1;
			int i = sNames.IndexOf(layerName);
			if (i >= 0)
				return i;
			if (sNames.Count >= 32)
				return -1;
			sNames.Add(layerName);
			return sNames.Count - 1;
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
		public static void DrawSphere(Vector3 center, float radius) { }
	}

	[Serializable]
	public class GUIStyle
	{
	}

	public static class GUILayout
	{
		public static void BeginHorizontal() { }
		public static void EndHorizontal() { }
		public static bool Button(string text) { return false; }
		public static void Label(string text, GUIStyle style) { }
		public static bool Toggle(bool value, string text) { return value; }

		public class AreaScope : IDisposable
		{
			public AreaScope(Rect screenRect) { }

			public void Dispose() { }
		}
	}
}
