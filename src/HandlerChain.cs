using System;
using System.Collections.Generic;

/// <summary>
/// Chain of responsibility: Notify calls the handlers in order until one returns true (handled).
/// </summary>
public class HandlerChain
{
	private List<Func<bool>> _handlers = new List<Func<bool>>();

	/// <summary>
	/// A first handler goes to the head of the chain, others to its end.
	/// </summary>
	public void RegisterHandler(Func<bool> handler, bool first)
	{
		if (first)
		{
			_handlers.Insert(0, handler);
		}
		else
		{
			_handlers.Add(handler);
		}
	}

	public void UnRegisterHandler(Func<bool> handler)
	{
		_handlers.Remove(handler);
	}

	public bool Notify()
	{
		foreach (Func<bool> handler in _handlers.ToArray())
		{
			if (handler())
			{
				return true;
			}
		}
		return false;
	}

	public void Clear()
	{
		_handlers.Clear();
	}
}
