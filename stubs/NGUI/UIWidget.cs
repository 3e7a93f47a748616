// Stand-in for NGUI 2.x: widgets (sprites, labels, textures), atlases, fonts and the geometry lists they fill.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A wrapper over List in this stub. NGUI's BetterList exposes its backing array and size as public
/// fields.
/// </summary>
public class BetterList<T>
{
	List<T> mList = new List<T>();

	public int size { get { return mList.Count; } }
	public T this[int i] { get { return mList[i]; } set { mList[i] = value; } }
	public void Add(T item) { mList.Add(item); }
	public void RemoveAt(int index) { mList.RemoveAt(index); }
	public void Clear() { mList.Clear(); }
}

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] Color mColor = Color.white;
	[SerializeField] Pivot mPivot = Pivot.Center;
	[SerializeField] int mDepth;
	Color mTint = Color.white;
	Transform mTrans;
	bool mChanged = true;
	protected UIPanel mPanel;

	BetterList<Vector3> mVerts = new BetterList<Vector3>();
	BetterList<Vector2> mUvs = new BetterList<Vector2>();
	BetterList<Color32> mCols = new BetterList<Color32>();

	public Color color { get { return mColor; } set { if (mColor != value) { mColor = value; MarkAsChanged(); } } }
	public float alpha { get { return mColor.a; } set { Color c = mColor; c.a = value; color = c; } }
	public Color tint { get { return mTint; } set { if (mTint != value) { mTint = value; MarkAsChanged(); } } }
	public int depth { get { return mDepth; } set { if (mDepth != value) { mDepth = value; MarkAsChanged(); } } }
	public Pivot pivot { get { return mPivot; } set { if (mPivot != value) { mPivot = value; MarkAsChanged(); } } }

	public Color finalColor
	{
		get
		{
			Color c = mColor * mTint;
			if (panel != null) c.a *= mPanel.alpha;
			return c;
		}
	}

	public Vector2 pivotOffset
	{
		get
		{
			int col = (int)mPivot % 3, row = (int)mPivot / 3;
			return new Vector2(1f - col * 0.5f, row * 0.5f - 1f);
		}
	}

	public virtual Vector2 relativeSize { get { return Vector2.one; } }
	public virtual Texture mainTexture { get { return null; } set { } }

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
			return mPanel;
		}
	}

	public void MarkAsChanged() { mChanged = true; }

	public virtual void MakePixelPerfect() { MakePositionPerfect(); }

	public void MakePositionPerfect()
	{
		Vector3 pos = cachedTransform.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		cachedTransform.localPosition = pos;
	}

	public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols) { }

	bool UpdateGeometry()
	{
		if (!mChanged) return false;
		mChanged = false;
		mVerts.Clear();
		mUvs.Clear();
		mCols.Clear();
		// The filled lists are not drawn in this stub. NGUI's panel gathers widget geometry into
		// draw calls.
		if (panel != null && mainTexture != null) OnFill(mVerts, mUvs, mCols);
		return true;
	}

	protected static void AddQuad(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols, Rect xy, Rect uv, Color32 c)
	{
		verts.Add(new Vector3(xy.xMax, xy.yMin, 0f));
		verts.Add(new Vector3(xy.xMax, xy.yMax, 0f));
		verts.Add(new Vector3(xy.xMin, xy.yMax, 0f));
		verts.Add(new Vector3(xy.xMin, xy.yMin, 0f));
		uvs.Add(new Vector2(uv.xMax, uv.yMax));
		uvs.Add(new Vector2(uv.xMax, uv.yMin));
		uvs.Add(new Vector2(uv.xMin, uv.yMin));
		uvs.Add(new Vector2(uv.xMin, uv.yMax));
		for (int i = 0; i < 4; ++i) cols.Add(c);
	}

	void LateUpdate() { UpdateGeometry(); }
}

public class UISprite : UIWidget
{
	[SerializeField] UIAtlas mAtlas = new UIAtlas();
	[SerializeField] string mSpriteName;
	protected UIAtlas.Sprite mSprite;
	protected Rect mOuterUV = new Rect(0f, 0f, 1f, 1f);
	protected Rect mInnerUV = new Rect(0f, 0f, 1f, 1f);
	public bool keepSize;

	public UIAtlas atlas { get { return mAtlas; } set { if (mAtlas != value) { mAtlas = value; UpdateUVs(); } } }
	public string spriteName { get { return mSpriteName; } set { if (mSpriteName != value) { mSpriteName = value; UpdateUVs(); } } }

	public override Texture mainTexture { get { return mAtlas != null ? mAtlas.texture : null; } }

	void UpdateUVs()
	{
		mSprite = (mAtlas != null && !string.IsNullOrEmpty(mSpriteName)) ? mAtlas.GetSprite(mSpriteName) : null;
		if (mSprite != null)
		{
			mOuterUV = mSprite.outer;
			mInnerUV = mSprite.inner;
			Texture tex = mainTexture;
			if (mAtlas.coordinates == UIAtlas.Coordinates.Pixels && tex != null)
			{
				mOuterUV = NGUIMath.ConvertToTexCoords(mOuterUV, tex.width, tex.height);
				mInnerUV = NGUIMath.ConvertToTexCoords(mInnerUV, tex.width, tex.height);
			}
		}
		MarkAsChanged();
	}

	public override void MakePixelPerfect()
	{
		Texture tex = mainTexture;
		if (!keepSize && mSprite != null && tex != null)
		{
			Rect r = mAtlas.coordinates == UIAtlas.Coordinates.Pixels ? mSprite.outer
				: new Rect(0f, 0f, mSprite.outer.width * tex.width, mSprite.outer.height * tex.height);
			Vector3 scale = cachedTransform.localScale;
			scale.x = Mathf.Round(r.width) * mAtlas.pixelSize;
			scale.y = Mathf.Round(r.height) * mAtlas.pixelSize;
			scale.z = 1f;
			cachedTransform.localScale = scale;
		}
		base.MakePixelPerfect();
	}

	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		Color c = finalColor;
		Color32 col = mAtlas.premultipliedAlpha ? NGUITools.ApplyPMA(c) : c;
		AddQuad(verts, uvs, cols, new Rect(0f, -1f, 1f, 1f), mOuterUV, col);
	}
}

/// <summary>
/// No nine-slicing here: it fills one quad like UISprite. NGUI splits it into nine parts using the
/// inner rect.
/// </summary>
public class UISlicedSprite : UISprite
{
}

public class UIFilledSprite : UISprite
{
	[SerializeField] float mFillAmount = 1f;

	public float fillAmount
	{
		get { return mFillAmount; }
		set { float v = Mathf.Clamp01(value); if (mFillAmount != v) { mFillAmount = v; MarkAsChanged(); } }
	}

	/// <summary>
	/// Fills only from the left. NGUI also fills vertically, radially and inverted.
	/// </summary>
	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		if (mFillAmount < 0.001f) return;
		Color c = finalColor;
		Color32 col = atlas.premultipliedAlpha ? NGUITools.ApplyPMA(c) : c;
		Rect uv = mOuterUV;
		uv.xMax = Mathf.Lerp(mOuterUV.xMin, mOuterUV.xMax, mFillAmount);
		AddQuad(verts, uvs, cols, new Rect(0f, -1f, mFillAmount, 1f), uv, col);
	}
}

public class UITexture : UIWidget
{
	[SerializeField] Texture mTexture;
	[SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

	public override Texture mainTexture { get { return mTexture; } set { if (mTexture != value) { mTexture = value; MarkAsChanged(); } } }
	public Rect uvRect { get { return mRect; } set { if (mRect != value) { mRect = value; MarkAsChanged(); } } }

	public override void MakePixelPerfect()
	{
		if (mTexture != null)
			cachedTransform.localScale = new Vector3(Mathf.Round(mTexture.width * mRect.width), Mathf.Round(mTexture.height * mRect.height), 1f);
		base.MakePixelPerfect();
	}

	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		AddQuad(verts, uvs, cols, new Rect(0f, -1f, 1f, 1f), mRect, finalColor);
	}
}

public class UILabel : UIWidget
{
	[SerializeField] UIFont mFont = new UIFont();
	[SerializeField] string mText = "";
	[SerializeField] int mLineWidth;

	public UIFont font { get { return mFont; } set { if (mFont != value) { mFont = value; MarkAsChanged(); } } }
	public string text { get { return mText; } set { string v = value ?? ""; if (mText != v) { mText = v; MarkAsChanged(); } } }
	public int lineWidth { get { return mLineWidth; } set { if (mLineWidth != value) { mLineWidth = value; MarkAsChanged(); } } }

	public override Vector2 relativeSize
	{
		get
		{
			Vector2 size = mFont != null ? mFont.CalculatePrintedSize(mText, true, UIFont.SymbolStyle.None) : Vector2.zero;
			return new Vector2(Mathf.Max(size.x, 0.001f), Mathf.Max(size.y, 1f));
		}
	}

	public override void MakePixelPerfect()
	{
		if (mFont != null) cachedTransform.localScale = new Vector3(mFont.size, mFont.size, 1f);
		base.MakePixelPerfect();
	}
}

/// <summary>
/// A plain serializable class in this stub. NGUI's UIAtlas and UIFont are MonoBehaviours.
/// </summary>
[Serializable]
public class UIAtlas
{
	public enum Coordinates { Pixels, TexCoords }

	[Serializable]
	public class Sprite
	{
		public string name;
		public Rect outer = new Rect(0f, 0f, 1f, 1f);
		public Rect inner = new Rect(0f, 0f, 1f, 1f);
	}

	public Texture texture;
	public List<Sprite> spriteList = new List<Sprite>();
	public Coordinates coordinates = Coordinates.Pixels;
	public float pixelSize = 1f;
	public bool premultipliedAlpha;

	public Sprite GetSprite(string name)
	{
		foreach (Sprite s in spriteList) if (s.name == name) return s;
		// An unknown name gets a new blank sprite, which is added to the list here. NGUI returns
		// null.
		Sprite blank = new Sprite();
		blank.name = name;
		spriteList.Add(blank);
		return blank;
	}
}

[Serializable]
public class UIFont
{
	public enum SymbolStyle { None }

	public int size = 20;

	/// <summary>
	/// Gives half a unit per character of the longest line by one unit per line. NGUI measures
	/// glyph widths and line height from the font data.
	/// </summary>
	public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbols)
	{
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		string[] lines = text.Split('\n');
		int longest = 0;
		foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
		return new Vector2(longest * 0.5f, lines.Length);
	}
}
