using System;
using UnityEngine;

/// <summary>
/// The "rate the app" popup: rate now or decline; either choice closes it.
/// </summary>
public class RatingDialog : MonoBehaviour
{
	public UILabel txtTitle;
	public UILabel txtBody;
	public GameObject btnRate;
	public GameObject btnDecline;

	public Action onRateApp;
	public Action onDecline;

	void Start()
	{
		UIEventListener.Get(btnRate).onClick = go => Close(onRateApp);
		UIEventListener.Get(btnDecline).onClick = go => Close(onDecline);
	}

	public void SetData(string titleKey, string bodyKey)
	{
		UITools.SetLocalizedText(txtTitle, titleKey);
		UITools.SetLocalizedText(txtBody, bodyKey);
		UIManager.ShowPopup(gameObject, false);
	}

	void Close(Action action)
	{
		UIManager.ClosePopup();
		if (action != null)
			action();
	}
}
