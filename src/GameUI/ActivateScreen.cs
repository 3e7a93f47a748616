using UnityEngine;

/// <summary>
/// On a menubar tab: the screen the tab opens.
/// </summary>
public class ActivateScreen : MonoBehaviour
{
	public GameObject screen;
	public UIManager.OpenMode mode = UIManager.OpenMode.Panel;

	public void Activate()
	{
		if (screen != null)
			UIManager.ShowView(screen, mode);
	}
}
