// Stand-in for NGUI 2.x: panels, the UI root and its screen-size corrections, draw calls.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] Vector4 mClipRange;
	public bool widgetsAreStatic;

	public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public Vector4 clipRange { get { return mClipRange; } set { mClipRange = value; } }
}

public class UIRoot : MonoBehaviour
{
	static List<UIRoot> mRoots = new List<UIRoot>();

	public int manualWidth = 1280;
	public int manualHeight = 720;

	/// <summary>
	/// Always the manual height in this stub. NGUI works it out from the screen height under the
	/// root's scaling style.
	/// </summary>
	public int activeHeight { get { return manualHeight; } }

	void OnEnable() { if (!mRoots.Contains(this)) mRoots.Add(this); }
	void OnDisable() { mRoots.Remove(this); }

	static UIRoot current
	{
		get
		{
			mRoots.RemoveAll(r => r == null);
			return mRoots.Count > 0 ? mRoots[0] : null;
		}
	}

	static float screenAspect { get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; } }

	public static Vector2 aspectCorrection
	{
		get
		{
			UIRoot root = current;
			float design = root != null && root.manualHeight > 0 ? (float)root.manualWidth / root.manualHeight : 1280f / 720f;
			return new Vector2(screenAspect / design, 1f);
		}
	}

	public static Vector2 deltaScreenSize
	{
		get
		{
			UIRoot root = current;
			int w = root != null ? root.manualWidth : 1280, h = root != null ? root.manualHeight : 720;
			return new Vector2(h * screenAspect - w, 0f);
		}
	}
}

public static class UIDrawCall
{
	public static void PrecacheCommonShaders() { }
}
