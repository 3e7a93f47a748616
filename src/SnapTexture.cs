/*
 * Shows the sprite named by the boxer model, then restores the scale captured at Start that
 * MakePixelPerfect would change.
 */
using UnityEngine;

public class SnapTexture : UISprite
{
	private string currentModel;
	private Vector3 size;

	public void SetBoxer(string model)
	{
		var oldone = currentModel;
		currentModel = model;

		// Size is still zero before Start runs, so an earlier model change is applied only when
		// Start runs.
		if(oldone != currentModel && size != Vector3.zero)
		{
			ChangeSprite();
		}
	}

	public void SetPlaceholder()
	{
	}

	public void ReleaseTexture()
	{
	}

	
	// Use this for initialization
	void Start () 
	{
		size = transform.localScale;
		ChangeSprite();
	}

	void ChangeSprite()
	{
		spriteName = currentModel;
		MakePixelPerfect();

		transform.localScale = size;
	}
}
