using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Screen side of the tutorials: tutor popups, hints, one-time help screens and the arrows that
/// point at the control to use next. Progress is kept in PlayerData.Tutorial. Messages are shown
/// one at a time, in request order; each closes when its panel is tapped.
/// </summary>
public class Tutorial : SingletonMonobehavior<Tutorial>, EventPublisher.Listener
{
	private const string ShownKey = "Tutorial/Shown/";

	// Popup for tutor texts, hints and dialogs.
	public GameObject tutorPanel;
	// Page for help screens.
	public GameObject helpPanel;
	// Parent of the arrows, each found by its name.
	public Transform arrows;

	private class Message
	{
		public string text;
		public Action onClosed;
		public Action onShown;
		public bool help;
	}

	private Queue<Message> _pending = new Queue<Message>();
	private Message _current;
	private Dictionary<string, Transform> _arrowTargets = new Dictionary<string, Transform>();

	public TutorialSequence<TutorialPhase> MainTutorial
	{
		get { return Singleton<PlayerData>.Instance.Tutorial.mainTutorial; }
	}

	public TutorialSequence<FightTutorSteps> SecondTutorial
	{
		get { return Singleton<PlayerData>.Instance.Tutorial.secondTutorial; }
	}

	public bool TutorialInProgress
	{
		get { return MainTutorial.IsRunning || SecondTutorial.IsRunning; }
	}

	void Start()
	{
		if (tutorPanel != null)
		{
			UIEventListener.Get(tutorPanel).onClick = OnMessageClicked;
		}
		if (helpPanel != null)
		{
			UIEventListener.Get(helpPanel).onClick = OnMessageClicked;
		}
		EventPublisher.Register(this, GameEvent.MISSION_REWARD);
	}

	void OnDestroy()
	{
		EventPublisher.Unregister(this);
	}

	/// <summary>
	/// Redeeming a mission is the step that follows the congratulations popup.
	/// </summary>
	public void OnPublisherEvent(GameEvent e, params object[] args)
	{
		if (e == GameEvent.MISSION_REWARD && MainTutorial.IsPhase(TutorialPhase.Step17_New_Congratulations))
		{
			DisableAllArrows();
			MainTutorial.DoStep(TutorialPhase.Step19_RedeemMission);
		}
	}

	public bool WasTutorShown(TutorText tutor)
	{
		return Singleton<PlayerData>.Instance.LocalData.GetBool(ShownKey + tutor);
	}

	public void ShowTutor(TutorText tutor)
	{
		ShowTutor(tutor, null, null);
	}

	public void ShowTutor(TutorText tutor, Action onClosed)
	{
		ShowTutor(tutor, onClosed, null);
	}

	public void ShowTutor(TutorText tutor, Action onClosed, Action onShown)
	{
		ShowTutor(tutor, TextManager.GetText(tutor.ToString()), onClosed, onShown);
	}

	public void ShowTutor(TutorText tutor, string text, Action onClosed, Action onShown)
	{
		Singleton<PlayerData>.Instance.LocalData.SetBool(ShownKey + tutor, true);
		Enqueue(text, onClosed, onShown, false);
	}

	public void ShowHint(TutorText hint, Action onClosed)
	{
		Enqueue(TextManager.GetText(hint.ToString()), onClosed, null, false);
	}

	public void ShowTutorDialog(string text, float delay)
	{
		StartCoroutine(ShowDelayed(text, delay));
	}

	/// <summary>
	/// A help screen is shown only the first time, unless forced.
	/// </summary>
	public void ShowHelpScreem(TutorText help, bool force = false)
	{
		ShowHelpScreenFormat(help, force);
	}

	public void ShowHelpScreenFormat(TutorText help, bool force, params object[] args)
	{
		if (!force && WasTutorShown(help))
		{
			return;
		}
		Singleton<PlayerData>.Instance.LocalData.SetBool(ShownKey + help, true);
		Enqueue(TextManager.GetFormattedText(help.ToString(), args), null, null, true);
	}

	public void EnableTutorialArrow(string arrowName, bool enable)
	{
		Transform arrow = arrows != null ? arrows.FindChild(arrowName) : null;
		if (arrow == null)
		{
			DbgUtil.Warning("Tutorial arrow {0} not found", arrowName);
			return;
		}
		arrow.gameObject.SetActive(enable);
		if (!enable)
		{
			_arrowTargets.Remove(arrowName);
		}
	}

	public void SetArrowTarget(string arrowName, GameObject target)
	{
		SetArrowTarget(arrowName, target.transform);
	}

	public void SetArrowTarget(string arrowName, Transform target)
	{
		_arrowTargets[arrowName] = target;
		FollowTargets();
	}

	public void DisableAllArrows()
	{
		_arrowTargets.Clear();
		if (arrows == null)
		{
			return;
		}
		foreach (Transform arrow in arrows)
		{
			arrow.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The player did the action a hint arrow pointed at, so the arrows go away.
	/// </summary>
	public void NotifyMenuAction()
	{
		DisableAllArrows();
	}

	void LateUpdate()
	{
		FollowTargets();
	}

	private void FollowTargets()
	{
		foreach (KeyValuePair<string, Transform> pair in _arrowTargets)
		{
			Transform arrow = arrows != null ? arrows.FindChild(pair.Key) : null;
			if (arrow != null && pair.Value != null)
			{
				arrow.position = pair.Value.position;
			}
		}
	}

	private IEnumerator ShowDelayed(string text, float delay)
	{
		yield return new WaitForSeconds(delay);
		Enqueue(text, null, null, false);
	}

	private void Enqueue(string text, Action onClosed, Action onShown, bool help)
	{
		Message message = new Message();
		message.text = text;
		message.onClosed = onClosed;
		message.onShown = onShown;
		message.help = help;
		_pending.Enqueue(message);
		ShowNext();
	}

	private void ShowNext()
	{
		if (_current != null || _pending.Count == 0)
		{
			return;
		}
		_current = _pending.Dequeue();
		GameObject panel = _current.help ? helpPanel : tutorPanel;
		if (panel == null)
		{
			// Without a panel the message cannot be seen: its callbacks run at once.
			DbgUtil.Warning("Tutorial: no panel for '{0}'", _current.text);
			if (_current.onShown != null)
			{
				_current.onShown();
			}
			CloseCurrent();
			return;
		}
		panel.SetActive(true);
		UILabel label = panel.GetComponentInChildren<UILabel>();
		if (label != null)
		{
			label.text = _current.text;
		}
		if (UIManager.Instance != null)
		{
			UIManager.Instance.InputControl.Push();
			UIManager.Instance.BlackEffect.Push();
		}
		if (_current.help)
		{
			NotifyShowingHelp(true);
		}
		if (_current.onShown != null)
		{
			_current.onShown();
		}
	}

	private void OnMessageClicked(GameObject panel)
	{
		if (_current == null)
		{
			return;
		}
		panel.SetActive(false);
		if (UIManager.Instance != null)
		{
			UIManager.Instance.InputControl.Pop();
			UIManager.Instance.BlackEffect.Pop();
		}
		if (_current.help)
		{
			NotifyShowingHelp(false);
		}
		CloseCurrent();
	}

	private void CloseCurrent()
	{
		Action onClosed = _current.onClosed;
		_current = null;
		if (onClosed != null)
		{
			onClosed();
		}
		ShowNext();
	}

	/// <summary>
	/// The screen on top is told while a help page covers it.
	/// </summary>
	private void NotifyShowingHelp(bool show)
	{
		GameObject top = UIManager.Instance != null ? UIManager.Instance.menuStack.GetTop() : null;
		if (top != null)
		{
			top.SendMessage("OnShowingHelp", show, SendMessageOptions.DontRequireReceiver);
		}
	}
}
