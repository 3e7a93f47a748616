/*
 * Enables or disables a child image button from an overridable Condition, checked at Start and
 * again on each QueryConditon call. With showTipMessageOnDisabled set, the collider stays on while
 * the button is disabled, so clicks still reach OnClicked. OnClicked asks the subclass for a tip
 * only in that disabled state.
 */
using UnityEngine;

public class ButtonActiveCondtion : MonoBehaviour
{
    public GameObject button;
    public bool showTipMessageOnDisabled = false;

    private bool showTip;   

    void Start ()
    {
        if (showTipMessageOnDisabled)
        {
            button.AddComponent<UIEventListener>().onClick = OnClicked;
        }
        QueryConditon();
    }
	
	protected virtual bool Condition() { return true;}
    protected virtual void GetTipMessage() { }

    public void UpdateButtonComponents(bool activate)
    { 
        UIImageButtonEx targetButton = button.GetComponentInChildren<UIImageButtonEx>();
        targetButton.enabled = activate;
        targetButton.UpdateSpriteState(activate);
        targetButton.GetComponent<Collider>().enabled = activate || showTipMessageOnDisabled;
        showTip = showTipMessageOnDisabled && !activate;
    }

    public void QueryConditon()
    {
        bool newState = this.Condition();
        UpdateButtonComponents(newState);
    }

    private void OnClicked(GameObject btn)
    {
        if (showTip)
        {
            GetTipMessage();
        }
    }

}
