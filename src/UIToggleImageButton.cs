/*
 * Drives a sprite button that flips a toggle flag on each press and swaps the target sprite
 * between the normal, hover, pressed and disabled images. The collider's enabled flag is the
 * button's enabled state: IsEnabled reads it, EnableButton writes it, and UpdateSpriteState
 * repaints from it. Presses are also forwarded to an optional group object.
 */
using UnityEngine;

public class UIToggleImageButton : MonoBehaviour
{
    public GameObject radioButtonGroup = null;
    public UISprite target = null;
    public string normalSprite = null;
    public string hoverSprite = null;
    public string pressedSprite = null;
    public string disabledSprite = null;
    public bool emulateDisableWithColor = false;

    /// <summary>
    /// Toggle state flipped on each press; it starts as false.
    /// </summary>
    bool buttonActive = false;

    void OnEnable()
    {
        // On first activation OnEnable runs before Start, so target may still be unset here.
        // UpdateSpriteState does nothing while it is null, and Start fills it in.
        UpdateSpriteState(IsEnabled);
    }

    /// <summary>
    /// Enable/disable the button's collider
    ///
    /// changeButtonState default: true
    /// </summary>
    public void EnableButton(bool enableButton, bool changeButtonState = true)
    {
        Collider coll = GetComponent<Collider>();
        if(coll && coll.enabled != enableButton)
        {
            coll.enabled = enableButton;
        }

        // Passing false changes only whether the button can be clicked, leaving the current sprite
        // and tint as they are.
        if(changeButtonState)
        {
            UpdateSpriteState(enableButton);
        }
    }

    public bool IsEnabled
    {
        get
        {
            Collider coll = GetComponent<Collider>();
            return coll && coll.enabled;
        }
    }

    public void UpdateSpriteState(bool active)
    {
        if(target != null)
        {
            if(active)
            {
                bool state = UICamera.IsHighlighted(gameObject);
                if(!isStateImageValid(hoverSprite))
                {
                    target.spriteName = normalSprite;
                }
                // This restores the hover image if the pointer is already over the button. OnHover
                // changes nothing when no hover sprite is set, which is why the normal sprite is
                // applied just above.
                OnHover(state && hoverSprite != null);
            }
            else if(isStateImageValid(disabledSprite))
            {
                target.spriteName = disabledSprite;
            }
            else
            {
                target.spriteName =  normalSprite;
            }

            // The grey tint replaces a disabled image only when none is given. With a disabled
            // sprite set, the colour is left untouched.
            if(emulateDisableWithColor && !isStateImageValid(disabledSprite))
            {
                if(active)
                {
                    target.color = Color.white;
                }
                else
                {
                    target.color = Color.gray;
                }
            }
        }
    }

    bool isStateImageValid(string btnImage)
    {
        return btnImage != null && btnImage.Length > 0;
    }

    // Use this for initialization
    void Start()
    {
        if(!target)
        {
            target = GetComponentInChildren<UISprite>();
        }
        
        UpdateSpriteState(IsEnabled);
    }

    void OnHover(bool isOver)
    {
        if(enabled)
        {
            if(target && isStateImageValid(hoverSprite))
            {
                target.spriteName = isOver ? hoverSprite : normalSprite;
                // make pixel perfect immideatly
                target.MakePixelPerfect();
            }
        }
    }

    // change when pressed
    void OnPress(bool pressed)
    {
        if(pressed && enabled)
        {
            if(target)
            {
                // Only press-down toggles the flag, so each press-and-release pair flips the state
                // once.
                buttonActive = !buttonActive;

                if(buttonActive && isStateImageValid(pressedSprite))
                {
                    target.spriteName = pressedSprite;
                }
                else if(!buttonActive && isStateImageValid(normalSprite))
                {
                    target.spriteName = normalSprite;
                }

                if(radioButtonGroup != null)
                {
                    // SendMessage calls OnButtonPressed on the group object's components, passing
                    // this button's GameObject as the argument.
                    radioButtonGroup.SendMessage("OnButtonPressed", gameObject);
                }
            }
        }
    }

}
