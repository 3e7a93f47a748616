/*
 * Shows a placement's text and an optional link button in a modal dialog. SetContent opens the
 * dialog at once, pushing onto the input-control and black-effect stacks, but the widgets are
 * written on the next Update through a dirty flag. Closing pops both stacks, hides the object,
 * posts a viewed request for the placement's uid in the background, and then runs the placement's
 * close callback.
 */
using UnityEngine;
using System;

public class PlacementDialog : MonoBehaviour
{
    private Placements.Placement _placement = null;
    /// <summary>
    /// Set by SetContent and cleared once Update has written the text and link, so the widgets are
    /// rewritten once per SetContent.
    /// </summary>
    private bool _updateContent = false;

    public void SetContent(Placements.Placement p)
    {
        OpenDialog();
        
        _placement = p;
        _updateContent = true;
    }

    
    private void Update()
    {
        if (_placement != null && _updateContent)
        {
            UITools.SetLocalizedText(transform, "txt_text", _placement.text, 0);
            // With an empty or null link the button is hidden, so OnLink can only be reached when
            // a link exists.
            if(!String.IsNullOrEmpty(_placement.link))
            {
                UITools.SetActive(transform, "btn_link", true);
                UITools.SetLabelText(transform, "btn_link/text", _placement.link, false);
            }
            else
            {
                UITools.SetActive(transform, "btn_link", false);
            }

            _updateContent = false;
        }
    }

    private void OpenDialog()
    {
        gameObject.SetActive(true);
        UIManager.Instance.InputControl.Push();
        UIManager.Instance.BlackEffect.Push();
    }

    /// <summary>
    /// Pops the same two stacks OpenDialog pushed, so each open needs exactly one close to keep
    /// them balanced.
    /// </summary>
    private void CloseDialog()
    {
        UIManager.Instance.InputControl.Pop();
        UIManager.Instance.BlackEffect.Pop();
        gameObject.SetActive(false);

        //mark viewed
        new ChallengeCommand(HttpVerb.Post, "/me/placements/" + _placement.uid) { background = true }.Send();
    }

    private void OnClosed()
    {
        CloseDialog();

        if (_placement.onClosedCallback != null)
        {
            _placement.onClosedCallback();
            // Cleared after the call so the callback runs at most once for this placement.
            _placement.onClosedCallback = null;
        }
    }

    private void OnLink()
    {
        Application.OpenURL(_placement.link);
        OnClosed();
    }
}
