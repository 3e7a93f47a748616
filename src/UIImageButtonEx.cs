/*
 * A button that swaps its target sprite between normal, pressed and disabled sprite names. The
 * enabled state lives in the GameObject's Collider: isEnabled reads it, and setting it also calls
 * UpdateSpriteState. UpdateSpriteState hands the active case to SetPushState and can tint all
 * child widgets white or gray. In toggle mode a press latches buttonDown and sends
 * OnButtonActivated upward. When flexible, Update stretches the target's x scale each frame to fit
 * a child label.
 */
using UnityEngine;

public static class ColorOp
{
	public static Color Multiply(Color color, Color other)
	{
		Color ret;
		// Channels are clamped to 0..1, so only inputs above 1 are affected; for example 2 * 0.8 =
		// 1.6 becomes 1.
		ret.r = Mathf.Clamp01(color.r * other.r);
		ret.g = Mathf.Clamp01(color.g * other.g);
		ret.b = Mathf.Clamp01(color.b * other.b);
		ret.a = Mathf.Clamp01(color.a * other.a);
		return ret;
	}
}

public class UIImageButtonEx : MonoBehaviour
{
	[HideInInspector]
	public UISprite target;
	// Normal sprite background
	[HideInInspector]
	public string normalSprite;
	// Sprite to use when button is pressed.
	[HideInInspector]
	public string pressedSprite;
	// Sprite to use when button is disabled.
	[HideInInspector]
	public string disabledSprite;
	// Use color to indication disable state
	[HideInInspector]
	public bool emulateDisableWithColor;

	//////////////////////////////////////////////////////////
	// Click Mode Control
	// Update target sprite when the button is clicked.
	[HideInInspector]
	public bool pushButton = true;
	// flag to indicate this button is in down state.
	[HideInInspector]
	public bool buttonDown = false;

	[HideInInspector]
	public GameObject image_i;
	[HideInInspector]
	public GameObject image_p;

	[HideInInspector]
	public GameObject text_i;
	[HideInInspector]
	public GameObject text_p;

	public bool flexible = false;

	public float flexibleMargin = 0;

	void OnEnable()
	{
		// OnEnable can run before Start, so target may still be unassigned here; UpdateSpriteState
		// skips all work while it is null.
		UpdateSpriteState(isEnabled);
	}


	void Start()
	{
		if (!target)
		{
			// This falls back to the first UISprite found on this object or its children.
			target = gameObject.GetComponentInChildren<UISprite>();
		}

		UpdateSpriteState(isEnabled);
	}


	bool isStateImageValid(string btnImage)
	{
		return (btnImage != null) && (btnImage.Length > 0);
	}

	// True in push button mode, or in toggle button mode while the button is not down
	public bool isButtonActive
	{
		get
		{
			// This is false only in toggle mode while the button is latched down.
			return pushButton || !buttonDown;
		}
	}

	public float alpha
	{
		get
		{
			return target.alpha;
		}
		set
		{
			target.alpha = value;
		}
	}

	public bool isEnabled
	{
		get
		{
			// The Collider's enabled flag, not a field, holds this button's enabled state.
			Collider detector = gameObject.GetComponent<Collider>();
			return detector.enabled;
		}
		
		set 
		{
			Collider detector = gameObject.GetComponent<Collider>();
			if (detector.enabled != value)
			{
				detector.enabled = value;
			}
			
			// The sprite is refreshed even when the value is unchanged, so assigning it re-applies
			// the visuals.
			UpdateSpriteState(value);
		}
	}
	
	public virtual void UpdateSpriteState(bool active)
	{
		if (target != null)
		{
			if (active)
			{
				// Passing buttonDown means a latched toggle button comes back showing its pressed
				// sprite.
				SetPushState(buttonDown);
				if (emulateDisableWithColor)
				{
					UIWidget[] widgets = GetComponentsInChildren<UIWidget>();			
					foreach (UIWidget widget in widgets)
					{
						widget.tint = Color.white;
					}
				}
			}
			else
			{
			// A disabled sprite takes precedence; the gray tint is applied only when none is
			// given.
			if (isStateImageValid(disabledSprite))
			{
				target.spriteName = disabledSprite;
			}
			else
			{
				target.spriteName = normalSprite;
				if (emulateDisableWithColor)
				{
					UIWidget[] widgets = GetComponentsInChildren<UIWidget>();			
					foreach (UIWidget widget in widgets)
					{
						widget.tint = Color.gray;
					}
				}
			}
		}
		}
	}

	// toggle state for a button
	public void SetToggleState(bool downState)
	{
		// Passing false is the only way to release a toggle, since OnPress only latches it on.
		buttonDown = downState;
		SetPushState(buttonDown);
	}

	public void SetDisabled()
	{
		UpdateSpriteState(false);
		// This clears the component flag that OnPress checks, but the Collider is left untouched.
		enabled = false;
	}

	public void SetNormal()
	{
		UpdateSpriteState(true);
		enabled = true;
	}

	public void OnPress(bool pressed)
	{
		// Without a pressed sprite, presses are ignored entirely, including toggling.
		if (!enabled || !target || !isStateImageValid(pressedSprite))
		{
			return;
		}

		if (pushButton)
		{
			SetPushState(pressed);
		}
		else
		{
			// Toggle button
			// Note: a button can only be toggled from off to on.
			if (pressed && !buttonDown)
			{
				SetToggleState(true);
				// The message carries this GameObject, and DontRequireReceiver means no error is
				// raised if no parent handles it.
				SendMessageUpwards("OnButtonActivated", gameObject, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	protected virtual void SetPushState(bool pressed)
	{
		if (pressed)
		{
			target.spriteName = pressedSprite;
		}
		else
		{
			target.spriteName = normalSprite;
		}

		target.MakePixelPerfect();
	}

	void Update()
	{
		if(flexible)
		{
			UILabel label = GetComponentInChildren<UILabel>();
			if(label != null)
			{
				// For example, label scale 20 × relative width 5 = 100, and a margin of 10 on each
				// side gives 120.
				float newWidth = label.transform.localScale.x * label.relativeSize.x + flexibleMargin * 2;
				
				if(target != null)
				{
					// The change check avoids rewriting the transform every frame.
					if(!Mathf.Approximately(target.transform.localScale.x, newWidth))
					{
						Vector3 v = target.transform.localScale;
						v.x = newWidth;
						target.transform.localScale = v;
					}
				}
			}
		}
	}
}
