/*
 * Builds the mesh for a nine-sliced sprite whose edges and centre repeat the texture instead of
 * stretching it. OnFill uses the parent's fill when the sprite has no border or no texture.
 * Otherwise it lays out the slices in local units, where the widget spans 0 to 1 in x and 0 to -1
 * in y. It then emits the four corners, the tiled edge strips, and a grid of centre tiles. AddQuad
 * appends four vertices, four UVs and four colours per quad, so the three buffers stay the same
 * length.
 */
using UnityEngine;

/// <summary>
/// Sliced and tiled sprite. If you don't want the sliced sprite to be tiled, just use UISlicedSprite instead,
/// this script extends it.
/// </summary>

[AddComponentMenu("NGUI/UI/Sprite (SlicedTiled)")]
[ExecuteInEditMode]
public class UISlicedTiledSprite : UISlicedSprite
{
	/// <summary>
	/// Add vertices and UVs for a single quad.
	/// </summary>

	void AddQuad (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols,
		float x0, float y0, float x1, float y1, float u0, float v0, float u1, float v1, Color32 color)
	{
		verts.Add(new Vector3(x1, y0, 0f));
		verts.Add(new Vector3(x1, y1, 0f));
		verts.Add(new Vector3(x0, y1, 0f));
		verts.Add(new Vector3(x0, y0, 0f));
	
		uvs.Add(new Vector2(u1, v0));
		uvs.Add(new Vector2(u1, v1));
		uvs.Add(new Vector2(u0, v1));
		uvs.Add(new Vector2(u0, v0));

		cols.Add(color);
		cols.Add(color);
		cols.Add(color);
		cols.Add(color);
	}

	/// <summary>
	/// Fill the buffers by tiling the sprite.
	/// </summary>

	public override void OnFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		Texture tex = mainTexture;

		if (mOuterUV == mInnerUV || tex == null)
		{
			base.OnFill(verts, uvs, cols);
			return;
		}

		Vector2[] xy = new Vector2[4];
		Vector2[] uv = new Vector2[4];

		xy[0] = Vector2.zero;
		xy[1] = Vector2.zero;
		xy[2] = new Vector2(1f, -1f);
		xy[3] = new Vector2(1f, -1f);

		// NGUI 2.*.* compatibility
		float pixelSize = atlas.pixelSize;
		float ofs0 = (mInnerUV.xMin - mOuterUV.xMin) * pixelSize;
		float ofs1 = (mOuterUV.xMax - mInnerUV.xMax) * pixelSize;
		float ofs2 = (mInnerUV.yMax - mOuterUV.yMax) * pixelSize;
		float ofs3 = (mOuterUV.yMin - mInnerUV.yMin) * pixelSize;

		Vector3 scale = cachedTransform.localScale;
		scale.x = Mathf.Max(0f, scale.x);
		scale.y = Mathf.Max(0f, scale.y);

		Vector2 scaled = new Vector2(scale.x / tex.width, scale.y / tex.height);
		// These lines turn border sizes into fractions of the widget. For a 256-pixel-wide texture
		// with a 16-pixel left border, pixelSize 1 and x scale 128, ofs.x = (16/256) / (128/256) =
		// 0.125.
		Vector2 ofs = new Vector2(ofs0 / scaled.x, ofs2 / scaled.y);
		Vector2 ofs_ = new Vector2(ofs1 / scaled.x, ofs3 / scaled.y);
		Color32 col = atlas.premultipliedAlpha ? NGUITools.ApplyPMA(finalColor) : finalColor;

		UIWidget.Pivot pv = pivot;

		// With a right-side pivot, borders wider than the widget push the left edge negative so
		// the right edge stays at 1. For ofs.x = ofs_.x = 0.75, xy[0].x = -0.5 and xy[3].x = 1.
		// Other pivots keep the left edge at 0 and let the right edge grow past 1.
		if (pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.BottomRight)
		{
			xy[0].x = Mathf.Min(0f, 1f - (ofs_.x + ofs.x));
			xy[1].x = xy[0].x + ofs.x;
			xy[2].x = xy[0].x + Mathf.Max(ofs.x, 1f - ofs_.x);
			xy[3].x = xy[0].x + Mathf.Max(ofs.x + ofs_.x, 1f);
		}
		else
		{
			xy[1].x = ofs.x;
			xy[2].x = Mathf.Max(ofs.x, 1f - ofs_.x);
			xy[3].x = Mathf.Max(ofs.x + ofs_.x, 1f);
		}

		// The same rule applies on y, where downward is negative, so bottom pivots keep the bottom
		// edge at -1.
		if (pv == UIWidget.Pivot.Bottom || pv == UIWidget.Pivot.BottomLeft || pv == UIWidget.Pivot.BottomRight)
		{
			xy[0].y = Mathf.Max(0f, -1f - (ofs_.y + ofs.y));
			xy[1].y = xy[0].y + ofs.y;
			xy[2].y = xy[0].y + Mathf.Min(ofs.y, -1f - ofs_.y);
			xy[3].y = xy[0].y + Mathf.Min(ofs.y + ofs_.y, -1f);
		}
		else
		{
			xy[1].y = ofs.y;
			xy[2].y = Mathf.Min(ofs.y, -1f - ofs_.y);
			xy[3].y = Mathf.Min(ofs.y + ofs_.y, -1f);
		}

		uv[0] = new Vector2(mOuterUV.xMin, mOuterUV.yMax);
		uv[1] = new Vector2(mInnerUV.xMin, mInnerUV.yMax);
		uv[2] = new Vector2(mInnerUV.xMax, mInnerUV.yMin);
		uv[3] = new Vector2(mOuterUV.xMax, mOuterUV.yMin);

		// These are the four corners, each drawn once with its full border UVs. The x values come
		// from xy[0..1] or xy[2..3], and the y values pair up the same way.
		AddQuad(verts, uvs, cols, xy[0].x, xy[0].y, xy[1].x, xy[1].y, uv[0].x, uv[0].y, uv[1].x, uv[1].y, col);
		AddQuad(verts, uvs, cols, xy[2].x, xy[0].y, xy[3].x, xy[1].y, uv[2].x, uv[0].y, uv[3].x, uv[1].y, col);
		AddQuad(verts, uvs, cols, xy[0].x, xy[2].y, xy[1].x, xy[3].y, uv[0].x, uv[2].y, uv[1].x, uv[3].y, col);
		AddQuad(verts, uvs, cols, xy[2].x, xy[2].y, xy[3].x, xy[3].y, uv[2].x, uv[2].y, uv[3].x, uv[3].y, col);

		// Both sizes are in pixels. On y, both the position difference and the UV difference are
		// negative, so the ratios below come out positive.
		float width = (xy[2].x - xy[1].x) * scale.x / pixelSize;
		float height = (xy[2].y - xy[1].y) * scale.y / pixelSize;
		float width_tex = (uv[2].x - uv[1].x) * tex.width / pixelSize;
		float height_tex = (uv[2].y - uv[1].y) * tex.height / pixelSize;

		// The tile count is rounded and kept at 1 or more, so each tile is stretched slightly to
		// fill the span exactly. A 200-pixel centre with a 64-pixel texture centre gives 3 tiles
		// of about 66.7 pixels.
		float cols_count = Mathf.Round(width / width_tex);
		if (cols_count < 1) cols_count = 1;

		float rows_count = Mathf.Round(height / height_tex);
		if (rows_count < 1) rows_count = 1;

		float x_width = (xy[2].x - xy[1].x) / cols_count;
		float x0 = xy[1].x;
		float x1 = xy[1].x + x_width;
		for (int j = 0; j < (int)cols_count; j++)
		{
			AddQuad(verts, uvs, cols, x0, xy[0].y, x1, xy[1].y, uv[1].x, uv[0].y, uv[2].x, uv[1].y, col);
			AddQuad(verts, uvs, cols, x0, xy[2].y, x1, xy[3].y, uv[1].x, uv[2].y, uv[2].x, uv[3].y, col);
			x0 = x1;
			x1 += x_width;
		}

		// y_height is negative, so each step moves the next tile downward.
		float y_height = (xy[2].y - xy[1].y) / rows_count;
		float y0 = xy[1].y;
		float y1 = xy[1].y + y_height;
		for (int j = 0; j < (int)rows_count; j++)
		{
			AddQuad(verts, uvs, cols, xy[0].x, y0, xy[1].x, y1, uv[0].x, uv[1].y, uv[1].x, uv[2].y, col);
			AddQuad(verts, uvs, cols, xy[2].x, y0, xy[3].x, y1, uv[2].x, uv[1].y, uv[3].x, uv[2].y, col);
			y0 = y1;
			y1 += y_height;
		}

		y0 = xy[1].y;
		y1 = xy[1].y + y_height;
		for (int j = 0; j < rows_count; j++)
		{
			x0 = xy[1].x;
			x1 = xy[1].x + x_width;
			for (int i = 0; i < cols_count; i++)
			{
				// Every centre tile repeats the full inner UV rectangle, which is what makes the
				// texture repeat rather than stretch.
				AddQuad(verts, uvs, cols, x0, y0, x1, y1, uv[1].x, uv[1].y, uv[2].x, uv[2].y, col);
				x0 = x1;
				x1 += x_width;
			}
			y0 = y1;
			y1 += y_height;
		}
	}
}
