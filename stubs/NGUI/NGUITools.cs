// Stand-in for NGUI 2.x: the NGUITools and NGUIMath helpers.
using UnityEngine;

public static class NGUITools
{
	static AudioSource mSource;

	/// <summary>
	/// This stub plays through a persistent object of its own, with no volume check, and returns
	/// that source even for a null clip. NGUI plays through the scene's AudioListener and returns
	/// null when nothing is played.
	/// </summary>
	public static AudioSource PlaySound(AudioClip clip)
	{
		if (mSource == null)
		{
			GameObject go = new GameObject("NGUI Sound");
			Object.DontDestroyOnLoad(go);
			mSource = go.AddComponent<AudioSource>();
		}
		mSource.clip = clip;
		if (clip != null) mSource.PlayOneShot(clip);
		return mSource;
	}

	public static GameObject AddChild(GameObject parent, GameObject prefab) { return AddChild(parent, prefab, false); }

	public static GameObject AddChild(GameObject parent, GameObject prefab, bool keepPrefabTransform)
	{
		GameObject go = prefab != null ? Object.Instantiate(prefab) : new GameObject();
		if (parent != null)
		{
			Transform t = go.transform;
			Vector3 pos = t.localPosition, scale = t.localScale;
			Quaternion rot = t.localRotation;
			t.parent = parent.transform;
			t.localPosition = keepPrefabTransform ? pos : Vector3.zero;
			t.localRotation = keepPrefabTransform ? rot : Quaternion.identity;
			t.localScale = keepPrefabTransform ? scale : Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	public static Color ApplyPMA(Color c)
	{
		if (c.a != 1f)
		{
			c.r *= c.a;
			c.g *= c.a;
			c.b *= c.a;
		}
		return c;
	}
}

public static class NGUIMath
{
	public static Color HexToColor(uint val)
	{
		return new Color(((val >> 24) & 0xFF) / 255f, ((val >> 16) & 0xFF) / 255f, ((val >> 8) & 0xFF) / 255f, (val & 0xFF) / 255f);
	}

	public static Rect ConvertToTexCoords(Rect rect, int width, int height)
	{
		if (width == 0 || height == 0) return rect;
		return new Rect(rect.x / width, 1f - rect.yMax / height, rect.width / width, rect.height / height);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform root)
	{
		UIWidget[] widgets = root.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);

		bool first = true;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		foreach (UIWidget w in widgets)
		{
			Vector2 size = w.relativeSize, offset = w.pivotOffset;
			Transform t = w.cachedTransform;
			for (int i = 0; i < 4; ++i)
			{
				float x = (offset.x - (i & 1)) * size.x;
				float y = (offset.y + (i >> 1)) * size.y;
				Vector3 p = root.InverseTransformPoint(t.TransformPoint(new Vector3(x, y, 0f)));
				if (first) { b = new Bounds(p, Vector3.zero); first = false; }
				else b.Encapsulate(p);
			}
		}
		return b;
	}
}
