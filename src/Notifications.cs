using UnityEngine;

/// <summary>
/// Badge on a menu tab: subclasses count what needs attention; the badge (every child) shows
/// while the count is above zero and the badge is toggled on, with the count in its label.
/// </summary>
public abstract class Notifications : MonoBehaviour
{
	private int _count;
	private bool _shown = true;

	protected abstract int ActivateNote();

	protected virtual void OnStart()
	{
	}

	protected void Start()
	{
		OnStart();
		RefreshNote();
	}

	public void RefreshNote()
	{
		_count = ActivateNote();
		Apply();
	}

	public void Toggle(bool show)
	{
		_shown = show;
		Apply();
	}

	private void Apply()
	{
		bool show = _shown && _count > 0;
		for (int i = 0; i < transform.childCount; ++i)
		{
			transform.GetChild(i).gameObject.SetActive(show);
		}
		if (show)
		{
			UILabel label = GetComponentInChildren<UILabel>();
			if (label != null)
			{
				label.text = _count.ToString();
			}
		}
	}
}
