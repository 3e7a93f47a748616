/*
 * Builds a modal popup from a UIDialogParams, which a caller fills through one of its Initialize
 * methods and hands over with SetParams before Start runs, because SetParams does not itself
 * refresh the layout. Start then lays out the label and buttons once and pushes UIManager's
 * InputControl, which OnClosing pops. A button or cancel click closes the popup through
 * UIManager.ClosePopup and then calls the target back by method name, through SendMessage for a
 * GameObject and by reflection for any other object.
 */
using UnityEngine;
using System;
using System.Reflection;

public class UIDialogParams {
	public string onBtn1Cbk;
	public string onBtn2Cbk;
	public string btn1Action;
	public string btn2Action;
	public string message;
	public object target;
	public string onCancelCallback;
	public string onClosedCallback;
	/// <summary>
	/// 0 means click-anywhere-to-close, 1 shows btn1 only, and any other value shows both btn1 and
	/// btn2.
	/// </summary>
	public int  numButtons;
	public bool showOwnedBG;
	public bool showCancelButton;

	public void InitializeAlert(string dialogMessage, bool showBG = false) {
		showCancelButton = true;
		message = dialogMessage;
		target = null;
		showOwnedBG = showBG;
		onBtn1Cbk = null; onBtn2Cbk = null;
		onCancelCallback = null;
		onClosedCallback = null;
		numButtons = 0;
	}

	public void InitializeAction(string dialogMessage, string action, object receiver, 
		string OnConfirm, string OnCancel) {
		showCancelButton = true;
		message = dialogMessage;
		btn1Action = action; btn2Action = null;
		target = receiver;
		showOwnedBG = false;
		onBtn1Cbk = OnConfirm; onBtn2Cbk = null;
		onCancelCallback = OnCancel;
		onClosedCallback = null;
		numButtons = 1;
	}

	public void InitializeOption(string dialogMessage, string txt_opt1, string txt_opt2, object receiver, 
		string OnOpt1, string OnOpt2) {
		showCancelButton = true;
		message = dialogMessage;
		btn1Action = txt_opt1; btn2Action = txt_opt2;
		target = receiver;
		showOwnedBG = false;
		onBtn1Cbk = OnOpt1; onBtn2Cbk = OnOpt2;
		onCancelCallback = null;
		onClosedCallback = null;
		numButtons = 2;
	}
}

public class UIDialog : MonoBehaviour
{
	/// <summary>
	/// Null until SetParams is called and again after OnClosing; each click handler returns early
	/// while it is null.
	/// </summary>
	private UIDialogParams mParams = null;
	public UILabel    text;
	public GameObject  btnCancel;
	public GameObject btn1;
	public GameObject btn2;
	bool started = false;
	bool destroyOnClose = false;
	bool shown = false;

	public void SetParams(UIDialogParams dialogParams)
	{
		mParams = dialogParams;
	}

	public bool DestroyOnClose
	{
		get { return destroyOnClose;  }
		set {	destroyOnClose = value;	}
	}
	
	void Start()
	{
		started = true;
		RefreshContents();
	}


	private void RefreshContents() {
		// The shown flag keeps a second call from pushing InputControl again, so each dialog holds
		// at most one push until OnClosing.
		if (!started || mParams == null || shown)
			return;

		UIManager.Instance.InputControl.Push();

		SetupDialogContents();

		shown = true;
	}

	private void SetupDialogContents() {
		UITools.SetLabelText(text, mParams.message, true);

		if (mParams.showCancelButton) {
			btnCancel.SetActive(true);
			UIEventListener.Get(btnCancel).onClick = OnCancel;
		}
		else
			btnCancel.SetActive(false);

		// With no buttons, a click on the dialog's own object goes to OnBtn, which closes the
		// popup; it sends a callback only if that object's name starts with an option prefix.
		if (mParams.numButtons == 0) {	// close button only
			if (btn1 != null) {
				btn1.SetActive(false);
				UIEventListener.Get(btn1).onClick = null;
			}
			if (btn2 != null) {
				btn2.SetActive(false);
				UIEventListener.Get(btn2).onClick = null;
			}
			UIEventListener.Get(gameObject).onClick = OnBtn;
		}
		else if (mParams.numButtons == 1) {
			if (btn1 != null) {
				btn1.SetActive(true);
				UITools.SetLabelText(btn1, mParams.btn1Action, true);
				UIEventListener.Get(btn1).onClick = OnBtn;
			}
			if (btn2 != null) {
				btn2.SetActive(false);
				UIEventListener.Get(btn2).onClick = null;
			}
			UIEventListener.Get(gameObject).onClick = null;
		}
		else {
			if (btn1 != null) {
				btn1.SetActive(true);
				UITools.SetLabelText(btn1, mParams.btn1Action, true);
				UIEventListener.Get(btn1).onClick = OnBtn;
			}
			if (btn2 != null) {
				btn2.SetActive(true);
				UITools.SetLabelText(btn2, mParams.btn2Action, true);
				UIEventListener.Get(btn2).onClick = OnBtn;
			}
			UIEventListener.Get(gameObject).onClick = null;
		}
		//set for own BG
		UITools.SetActive(transform, "black_bg", mParams.showOwnedBG);	
	}

	private void SendCallback(string message) {

		// A GameObject target receives the message with this dialog as its argument; any other
		// target needs a public instance or static method of that name that accepts one
		// GameObject, or an exception is thrown.
		if (mParams.target is GameObject) {
			((GameObject)mParams.target).SendMessage(message, gameObject);
		}
		else {
			const BindingFlags flag = BindingFlags.Public |
				BindingFlags.Instance |
					BindingFlags.Static;
			MethodInfo method = mParams.target.GetType().GetMethod(message, flag);
			if (method == null)
				throw new System.Exception(message + " not found");
			method.Invoke(mParams.target, new object[] { gameObject });
		}
	}

	void OnBtn(GameObject btn) {
		if (mParams == null)
			return;
		UIManager.ClosePopup(destroyOnClose);

		// The callback is chosen by the clicked object's name prefix, so option buttons must be
		// named with ibtn_opt1 or ibtn_opt2; any other name only closes the popup.
		if (btn.name.StartsWith("ibtn_opt1")) {
			if (mParams.onBtn1Cbk != null)
				SendCallback(mParams.onBtn1Cbk);
		}
		else if (btn.name.StartsWith("ibtn_opt2")) {
			if (mParams.onBtn2Cbk != null) 
				SendCallback(mParams.onBtn2Cbk);
		}
	}

	void OnCancel(GameObject btn) {
		if (mParams == null)
			return;
		UIManager.ClosePopup(destroyOnClose);

		if (mParams.onCancelCallback != null) {
			SendCallback(mParams.onCancelCallback);
		}
	}

	/// <summary>
	/// Sends the closed callback, pops InputControl only if RefreshContents pushed it, and clears
	/// the params so later clicks do nothing.
	/// </summary>
	void OnClosing() {
		if (mParams == null)
			return;
		if (mParams.onClosedCallback != null) {
			SendCallback(mParams.onClosedCallback);
		}
		if (shown) {
			shown = false;
			UIManager.Instance.InputControl.Pop();
		}
		mParams = null;
	}
}
