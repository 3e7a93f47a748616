using System;

/// <summary>
/// Push/pop counter shared by several owners: OnActivateControl(true) runs when the first push
/// arrives and OnActivateControl(false) when the last one is popped or the counter is reset.
/// </summary>
public class SharedControl
{
	private int _count;

	public Action<bool> OnActivateControl;

	public void Push()
	{
		_count++;
		if (_count == 1 && OnActivateControl != null)
		{
			OnActivateControl(true);
		}
	}

	/// <summary>
	/// A pop with nothing pushed (after a reset) is ignored.
	/// </summary>
	public void Pop()
	{
		if (_count == 0)
		{
			return;
		}
		_count--;
		if (_count == 0 && OnActivateControl != null)
		{
			OnActivateControl(false);
		}
	}

	public void Reset()
	{
		if (_count > 0)
		{
			_count = 0;
			if (OnActivateControl != null)
			{
				OnActivateControl(false);
			}
		}
	}
}
