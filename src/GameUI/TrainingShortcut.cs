using System;
using UnityEngine;

/// <summary>
/// On "MainMenu": suggests training first; confirming opens the trainings, cancelling runs onCancel.
/// </summary>
public class TrainingShortcut : MonoBehaviour
{
	public GameObject trainings;

	Action cancel;

	public void Show(string message, Action onCancel)
	{
		cancel = onCancel;
		UIManager.ShowActionDialog(message, TextManager.GetText("TXT_goto_training"), this, "OnGoToTraining", "OnCancel");
	}

	public void OnGoToTraining(GameObject dialog)
	{
		UIManager.ShowView(trainings, UIManager.OpenMode.SubPanel);
	}

	public void OnCancel(GameObject dialog)
	{
		if (cancel != null)
			cancel();
	}
}
