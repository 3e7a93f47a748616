using System;
using UnityEngine;

/// <summary>
/// Asks to pay a price to complete something now; confirm and cancel close it and run their action.
/// </summary>
public class CompleteActivityDialog : MonoBehaviour
{
	public UILabel txtMessage;
	public GameObject price;
	public GameObject btnConfirm;
	public GameObject btnCancel;

	Action confirm;
	Action cancel;
	string message;
	VirtualCurrency.Credits cost;

	void Start()
	{
		UIEventListener.Get(btnConfirm).onClick = go => Close(confirm);
		if (btnCancel != null)
			UIEventListener.Get(btnCancel).onClick = go => Close(cancel);
	}

	public void SetPopupData(string message, VirtualCurrency.Credits cost, Action onConfirm, Action onCancel)
	{
		confirm = onConfirm;
		cancel = onCancel;
		this.message = message;
		this.cost = cost;
	}

	void RefreshContents()
	{
		UITools.SetLabelText(txtMessage, message);
		UITools.FillPrice(price, cost);
	}

	void Close(Action action)
	{
		UIManager.ClosePopup();
		if (action != null)
			action();
	}
}
