/// <summary>
/// Holds at most one Push on UIManager's shared Spinner, popped by Hide; Reset clears the flag
/// without popping.
/// </summary>
public class UISpinner {
	bool activated;

	public UISpinner() {
		activated = false;
	}

	public bool isEnabled { get { return activated; }}

	public void Show() {
		if (!activated) {
			activated = true;
			UIManager.Instance.Spinner.Push();
		}
	}

	public void Hide() {
		if (activated) {
			UIManager.Instance.Spinner.Pop();
			activated = false;
		}
	}

	public void Reset() {
		activated = false;
	}
}
