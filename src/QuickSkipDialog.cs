/*
 * Runs a countdown dialog that offers to skip or reduce a wait for gems. SetInfo fills the labels
 * and stores endTime, and Start wires the three buttons. Update polls ChallengeClient.Now every
 * frame and completes the dialog once the countdown passes endTime. Every exit path goes through
 * ClosDialog, which sets closing, so only the first of a click or a timeout reaches skipDelegate.
 */
using UnityEngine;

using System;

public class QuickSkipDialog : MonoBehaviour
{
    public GameObject btnCancel;
    public GameObject btnSkip;
    public GameObject btnReduce;

    public UILabel text;
    public UILabel time;
    public UILabel cost;
    public UILabel skipText;
    public UILabel reductionText;

    public float buttonOffset;

    public DateTime endTime;

    public QuickSkipDelegate skipDelegate;

    /// <summary>
    /// While true, Update and every handler return early. RefreshContents resets it to false.
    /// </summary>
    bool closing = false;

	void Start ()
    {
        UIEventListener.Get(btnReduce).onClick = OnBtnReduce;
        UIEventListener.Get(btnSkip).onClick   = OnBtnSkip;
        UIEventListener.Get(btnCancel).onClick = OnBtnCancel;
	}

    public void SetInfo(DateTime endDate, DateTime unlockTime, string message, string skip_loc, int gems, int timeReduction)
    {
        int durationSeconds = DateTimeUtils.CeilDeltaSeconds(endDate, unlockTime);
        text.text = message;
        time.text = TimerHelper.FormatDuration(durationSeconds, false);

        skipText.text = skip_loc;
        // If the reduction is shorter than the wait, the reduce label shows the formatted
        // reduction; for example, a 300 s reduction against 600 s shows the reduction, while
        // against 200 s it shows skip_loc.
        if (timeReduction < durationSeconds)
        {
            reductionText.text = TextManager.GetFormattedText("TXT_quickskip_reducetime", TimerHelper.FormatDuration(timeReduction, true));
        }
        else
        {
            reductionText.text = skip_loc;
        }

        cost.text = UITools.FormatDecString(gems);
        endTime = endDate;
    }

    /// <summary>
    /// Make sure that the dialog is up to date.
    /// </summary>
    void RefreshContents()
    {
        // This push is balanced by the Pop in OnClosing.
        UIManager.Instance.InputControl.Push();
        if(AdsManager.CanShowTag(AdsManager.TAG_QUICKSKIP))
        {
            UITools.SetActive(transform, "Reduce", true);
            // With Reduce visible, Skip moves to x = buttonOffset; otherwise it is centred at x =
            // 0.
            MoveButton(transform.Find("Skip"), buttonOffset);
        }
        else
        {
            UITools.SetActive(transform, "Reduce", false);
            MoveButton(transform.Find("Skip"), 0);
        }

        closing = false;
    }

    void MoveButton(Transform btn, float offset)
    {
        Vector3 bp = btn.localPosition;
        bp.x = offset;
        btn.localPosition = bp;
    }

    void OnClosing()
    {
        UIManager.Instance.InputControl.Pop();
    }

    void Update()
    {
        if (closing)
        {
            return;
        }

        int timer = DateTimeUtils.CeilDeltaSeconds(endTime, ChallengeClient.Now);
        // Completion fires only once the delta drops below zero, not when it equals zero.
        if (timer < 0)
        {
            OnCompleted();
        }
    }

    void OnBtnSkip(GameObject btn)
    {
        if (closing)
        {
            return;
        }

        // closing is set before the delegate runs, so further clicks are ignored.
        ClosDialog();
        skipDelegate.OnSkip();
    }
    void OnBtnReduce(GameObject btn)
    {
        if(closing)
        {
            return;
        }

        ClosDialog();
        skipDelegate.OnReduce();
    }

    void OnBtnCancel(GameObject btn)
    {
        if(closing)
        {
            return;
        }

        ClosDialog();
    }

    void OnCompleted()
    {
        if (closing)
        {
            return;
        }

        ClosDialog();
        skipDelegate.OnCompleted();
    }

    void ClosDialog()
    {
        closing = true;
        UIManager.ClosePopup(false);
    }
}
