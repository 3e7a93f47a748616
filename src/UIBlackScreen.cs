using UnityEngine;

/// <summary>
/// Black cover over the screens with a hint text, shown while a request runs (e.g. searching an
/// opponent) and closed when it is answered.
/// </summary>
public class UIBlackScreen : MonoBehaviour
{
	public void Show(string hintTextKey)
	{
		gameObject.SetActive(true);
		UILabel label = GetComponentInChildren<UILabel>();
		if (label != null)
		{
			label.text = TextManager.GetText(hintTextKey);
		}
	}

	public void OnNotifyClose()
	{
		gameObject.SetActive(false);
	}
}
