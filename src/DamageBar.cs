using UnityEngine;

/// <summary>
/// Sliced sprite drawn only between two fill positions (0..1 of its width); subclasses draw the
/// part between mFillStart and mFillEnd in OnFill.
/// </summary>
public class DamageBar : UISlicedSprite
{
	[SerializeField]
	protected float mFillStart = 0f;
	[SerializeField]
	protected float mFillEnd = 1f;

	public float fillStart
	{
		get { return mFillStart; }
		set
		{
			value = Mathf.Clamp01(value);
			if (mFillStart != value)
			{
				mFillStart = value;
				MarkAsChanged();
			}
		}
	}

	public float fillAmount
	{
		get { return mFillEnd; }
		set
		{
			value = Mathf.Clamp01(value);
			if (mFillEnd != value)
			{
				mFillEnd = value;
				MarkAsChanged();
			}
		}
	}
}
