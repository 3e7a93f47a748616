/*
 * Subclass of TextureHolder that adds only an empty public constructor.
 */
using UnityEngine;

public class VisualTextureHolder : TextureHolder
{
	public VisualTextureHolder()
	{
	}
}
