/*
 * Wraps a SharedControl so each owner holds at most one Push, which Disable or Reset pops once,
 * however often they are called.
 */
using UnityEngine;

public class UIControl {
	bool activated;
	SharedControl _control;

	public UIControl(SharedControl control) {
		_control = control;
	}

	public bool isEnabled { get { return activated; } }

	public void Enable() {
		if (!activated) {
			activated = true;
			_control.Push();
		}
	}

	public void Disable() {
		if (activated) {
			activated = false;
			_control.Pop();
		}
	}

	public void Reset() {
		if (activated) {
			_control.Pop();
		}
		activated = false;
	}
}
