using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Delivers game events to the listeners registered for them, at once, in registration order.
/// </summary>
public class EventPublisher : Singleton<EventPublisher>
{
	public interface Listener
	{
		void OnPublisherEvent(GameEvent e, params object[] args);
	}

	private Dictionary<GameEvent, List<Listener>> _listeners = new Dictionary<GameEvent, List<Listener>>();

	public static void Register(Listener listener, params GameEvent[] events)
	{
		foreach (GameEvent e in events)
		{
			List<Listener> list;
			if (!Instance._listeners.TryGetValue(e, out list))
			{
				list = new List<Listener>();
				Instance._listeners[e] = list;
			}
			if (!list.Contains(listener))
			{
				list.Add(listener);
			}
		}
	}

	public static void Unregister(Listener listener)
	{
		foreach (List<Listener> list in Instance._listeners.Values)
		{
			list.Remove(listener);
		}
	}

	/// <summary>
	/// A listener that throws is logged and the others still get the event; listeners destroyed
	/// without unregistering are skipped.
	/// </summary>
	public void notifyEvent(GameEvent e, params object[] args)
	{
		List<Listener> list;
		if (!_listeners.TryGetValue(e, out list))
		{
			return;
		}
		foreach (Listener listener in list.ToArray())
		{
			if (IsDestroyed(listener))
			{
				continue;
			}
			try
			{
				listener.OnPublisherEvent(e, args);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}
	}

	/// <summary>
	/// Drops listeners whose objects were destroyed without unregistering.
	/// </summary>
	public void Update()
	{
		foreach (List<Listener> list in _listeners.Values)
		{
			list.RemoveAll(IsDestroyed);
		}
	}

	private static bool IsDestroyed(Listener listener)
	{
		UnityEngine.Object obj = listener as UnityEngine.Object;
		return !ReferenceEquals(obj, null) && obj == null;
	}
}
