/*
 * Draws the part of a sprite between mFillStart and mFillEnd, as fractions of the widget width.
 * The left border region is revealed by a quarter-circle sweep and the remaining width by a
 * clipped horizontal strip. OnFill sets up corner and UV arrays for the border region and chooses
 * the strip, the sweep, or both. Each helper rewrites the shared arrays and emits one quad through
 * AddQuadRadial.
 */
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
 
public class UISpriteSlice : DamageBar
{
	#region 
	//Draw the texture cut and fill
	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		//check if we need fot fill (should not fill)
		if (mFillEnd - mFillStart < 0.01f)
			return;

		//get texture and sizes
		Color c = color;
		// Vertex colour carries the panel's alpha and is premultiplied when the atlas is.
		c.a *= mPanel.alpha;
		Color32 col = atlas.premultipliedAlpha ? NGUITools.ApplyPMA(c) : c;
	
		Vector2[] xy = new Vector2[4];
		Vector2[] uv = new Vector2[4];

		mInnerUV = mSprite.inner;
		Texture2D tex = mainTexture as Texture2D;

		// Atlas uses pixel coordinates, so convert the coordinates inside the sprite into texture coordinates.
		if (atlas.coordinates == UIAtlas.Coordinates.Pixels)
			mInnerUV = NGUIMath.ConvertToTexCoords(mInnerUV, tex.width, tex.height);

		Vector2 scaled = new Vector2(cachedTransform.localScale.x / tex.width, cachedTransform.localScale.y / tex.height);
		scaled.x = Mathf.Abs(scaled.x);
		float pixelSize = atlas.pixelSize;
		float difUV = (mInnerUV.xMin - mOuterUV.xMin) * pixelSize;
		// This converts the border's UV width to a fraction of the widget width. A 32-pixel border
		// on a 512-wide texture with x scale 256 and pixelSize 1 yields 0.125. Taking the absolute
		// scale keeps the result positive for mirrored widgets.
		float percentWidh = difUV / scaled.x;

		//calculate the positions
		xy[0].x = 0f;
		xy[0].y = 0f;
		xy[1].x = percentWidh;
		xy[1].y = 0f;
		xy[2].x = percentWidh;
		xy[2].y = -1f;
		xy[3].x = 0f;
		xy[3].y = -1f;

		uv[0].x = mOuterUV.xMin;
		uv[0].y = mOuterUV.yMax;
		uv[1].x = mInnerUV.xMin;
		uv[1].y = mOuterUV.yMax;
		uv[2].x = mInnerUV.xMin;
		uv[2].y = mOuterUV.yMin;
		uv[3].x = mOuterUV.xMin;
		uv[3].y = mOuterUV.yMin;
		
		if (mFillStart >= percentWidh)
		{
			FillHorizontal(verts, uvs, cols, xy, uv, col);
		}
		else if (mFillEnd <= percentWidh)
		{
			FillRadial(verts, uvs, cols, xy, uv, col);
		}
		else
		{
			// The sweep must run first. It takes the border width from xy[1].x and writes it back
			// into xy[2].x in every case, where FillHorizontal looks for it. Reversing the calls
			// would replace xy[1].x with mFillEnd before the sweep reads it.
			FillRadial(verts, uvs, cols, xy, uv, col);
			FillHorizontal(verts, uvs, cols, xy, uv, col);
		}
	}

	//fill the horizontal part
	void FillHorizontal(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols, Vector2[] xy, Vector2[] uv, Color32 col)
	{
		float maxx = xy[2].x;
		// Positions past the border map onto the remaining width, and the UVs are interpolated
		// from inner.xMin to outer.xMax. A border of 0.2 with mFillEnd 0.6 gives 0.5, the midpoint
		// of that UV range.
		float percentFillEnd = Mathf.Clamp01((mFillEnd - maxx) / (1f - maxx));
		float percentFillStart = Mathf.Clamp01((mFillStart - maxx) / (1f - maxx));

		xy[0].x = Mathf.Max(mFillStart, maxx);
		xy[0].y = 0f;
		xy[1].x = mFillEnd;
		xy[2].x = mFillEnd;
		xy[3].x = xy[0].x;
		xy[3].y = -1f;

		uv[0].x = Mathf.Lerp(mInnerUV.xMin, mOuterUV.xMax, percentFillStart);
		uv[0].y = mOuterUV.yMax;
		uv[1].x = Mathf.Lerp(mInnerUV.xMin, mOuterUV.xMax, percentFillEnd);
		uv[1].y = mOuterUV.yMax;
		uv[2].x = uv[1].x;
		uv[2].y = mOuterUV.yMin;
		uv[3].x = uv[0].x;
		uv[3].y = mOuterUV.yMin;

		AddQuadRadial(verts, uvs, cols, xy, uv, col);
	}

	//fill the radial piece
	void FillRadial(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols, Vector2[] xy, Vector2[] uv, Color32 col)
	{
		// The sweep turns about (maxx, -1), the foot of the border's inner edge. Fill 0 is the ray
		// pointing left along the bottom, and fill maxx is the ray pointing straight up, so angles
		// run from 0 to π/2.
		float maxx = xy[1].x;
		float halfPi = Mathf.PI / 2f;

		float fillStart = halfPi * Mathf.Clamp01(mFillStart / maxx);
		float fillEnd = halfPi * Mathf.Clamp01(mFillEnd / maxx);

		float cosStart = Mathf.Cos(fillStart);
		float sinStart = Mathf.Sin(fillStart);

		float cosEnd = Mathf.Cos(fillEnd);
		float sinEnd = Mathf.Sin(fillEnd);

		float minEnd = sinEnd * maxx;
		float minStart = sinStart * maxx;

		float minUVend = 0f;
		float minUVstart = -1f;

		// The start ray exits through the top edge at x = maxx - cotθ when maxx·tanθ is at least
		// 1. Otherwise it exits through the left edge at y = -1 + maxx·tanθ. Testing this way
		// never divides by a zero sine or cosine at the ends of the range.
		if (minStart >= cosStart)
		{
			minUVend = maxx - (cosStart / sinStart);
			minUVstart = 0f;

			xy[3].x = minUVend;
			xy[3].y = 0f;

			uv[3].x = Mathf.Lerp(mOuterUV.xMin, mInnerUV.xMin, minUVend / maxx); 
			uv[3].y = mOuterUV.yMax;

			xy[0].x = xy[3].x;
			xy[0].y = xy[3].y;
			uv[0].x = uv[3].x;
			uv[0].y = uv[3].y;
		}
		else
		{
			minUVend = 0f;
			minUVstart = maxx * sinStart / cosStart;

			xy[3].x = 0;
			xy[3].y = Mathf.Lerp(-1f, 0, minUVstart);

			uv[3].x = mOuterUV.xMin;
			uv[3].y = Mathf.Lerp(mOuterUV.yMin, mOuterUV.yMax, minUVstart);
		}

		// The end point uses the same test. Example: maxx 0.5 and mFillEnd 0.45 give θ ≈ 81°,
		// 0.494 ≥ 0.156, so the top-edge branch sets x ≈ 0.342. On the left edge, xy[0] and xy[1]
		// are the same point and the quad draws as a triangle.
		if (minEnd >= cosEnd)
		{
			float minUVendInv = maxx - (cosEnd / sinEnd);
			
			xy[1].x = minUVendInv;
			xy[2].x = maxx;

			uv[1].x = Mathf.Lerp(mOuterUV.xMin, mInnerUV.xMin, minUVendInv / maxx); 
			uv[2].x = mInnerUV.xMin; 
		}
		else
		{
			float minUVstartInv = maxx * sinEnd / cosEnd;
			xy[0].x = 0;
			xy[0].y = Mathf.Lerp(-1f, 0, minUVstartInv);
			xy[1].x = xy[0].x;
			xy[1].y = xy[0].y;
			xy[2].x = maxx;

			uv[0].x = mOuterUV.x;
			uv[0].y = Mathf.Lerp(mOuterUV.yMin, mOuterUV.yMax, minUVstartInv); 
			uv[1].x = uv[0].x;
			uv[1].y = uv[0].y;
			uv[2].x = mInnerUV.xMin; 
		}

		AddQuadRadial(verts, uvs, cols, xy, uv, col);
	}

	//draw quad
	static void AddQuad(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols, Vector2[] xy, Vector2[] uv, Color32 col)
	{
		verts.Add(new Vector3(xy[1].x, xy[0].y, 0f));
		verts.Add(new Vector3(xy[1].x, xy[1].y, 0f));
		verts.Add(new Vector3(xy[0].x, xy[1].y, 0f));
		verts.Add(new Vector3(xy[0].x, xy[0].y, 0f));

		uvs.Add(new Vector2(uv[1].x, uv[0].y));
		uvs.Add(new Vector2(uv[1].x, uv[1].y));
		uvs.Add(new Vector2(uv[0].x, uv[1].y));
		uvs.Add(new Vector2(uv[0].x, uv[0].y));

		cols.Add(col);
		cols.Add(col);
		cols.Add(col);
		cols.Add(col);
	}

	static void AddQuadRadial(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols, Vector2[] xy, Vector2[] uv, Color32 col)
	{
		verts.Add(new Vector3(xy[0].x, xy[0].y, 0f));
		verts.Add(new Vector3(xy[1].x, xy[1].y, 0f));
		verts.Add(new Vector3(xy[2].x, xy[2].y, 0f));
		verts.Add(new Vector3(xy[3].x, xy[3].y, 0f));

		uvs.Add(new Vector2(uv[0].x, uv[0].y));
		uvs.Add(new Vector2(uv[1].x, uv[1].y));
		uvs.Add(new Vector2(uv[2].x, uv[2].y));
		uvs.Add(new Vector2(uv[3].x, uv[3].y));

		cols.Add(col);
		cols.Add(col);
		cols.Add(col);
		cols.Add(col);
	}
	#endregion
}
