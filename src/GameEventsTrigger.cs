using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs queued game event actions one at a time, on a component kept across scene loads, and
/// holds the trophy still to be shown.
/// </summary>
public class GameEventsTrigger : MonoBehaviour
{
	private static GameEventsTrigger _instance;

	private Queue<GameEventAction> _actions = new Queue<GameEventAction>();
	private GameEventAction _current;

	/// <summary>
	/// Id of a trophy won or changed and not yet shown; null when none.
	/// </summary>
	public static string NewTrophy { get; set; }

	private static GameEventsTrigger Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("GameEventsTrigger", typeof(GameEventsTrigger));
				DontDestroyOnLoad(go);
				_instance = go.GetComponent<GameEventsTrigger>();
			}
			return _instance;
		}
	}

	public static void AddEvent(GameEventAction action)
	{
		Instance._actions.Enqueue(action);
	}

	public static void CheckForEvents()
	{
		Instance.RunNext();
	}

	/// <summary>
	/// The menu is back at its top screen: actions waiting in the queue may go on.
	/// </summary>
	public static void TriggeredTop()
	{
		CheckForEvents();
	}

	/// <summary>
	/// Plays the menu's unlock animation for the feature, then marks the unlock as shown.
	/// </summary>
	public static void ShowFeatureUnlockedTutor(GameFeature feature)
	{
		GameObject menu = GameObject.Find("MainMenu");
		if (menu != null)
		{
			menu.GetComponent<MainMenu>().OnFeatureUnlocked(feature);
		}
		Singleton<PlayerData>.Instance.Features.SetNotified(feature);
	}

	void Update()
	{
		RunNext();
	}

	/// <summary>
	/// An action that throws in Execute is logged and dropped.
	/// </summary>
	private void RunNext()
	{
		if (_current != null && !_current.IsCompleted())
		{
			return;
		}
		_current = null;
		if (_actions.Count > 0)
		{
			_current = _actions.Dequeue();
			try
			{
				_current.Execute(this);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				_current = null;
			}
		}
	}
}
