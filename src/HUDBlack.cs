using UnityEngine;

/// <summary>
/// Black bars over the arena while the KO recovery screen is open: shown while enabled.
/// </summary>
public class HUDBlack : MonoBehaviour
{
	public GameObject[] bars;

	void OnEnable()
	{
		ShowBars(true);
	}

	void OnDisable()
	{
		ShowBars(false);
	}

	void ShowBars(bool show)
	{
		if (bars == null)
			return;
		foreach (GameObject bar in bars)
		{
			if (bar != null)
				bar.SetActive(show);
		}
	}
}
