using System;
using BC_Json;

/// <summary>
/// Progress through one tutorial, kept in the player's local data under its own key. The phase is
/// the step last entered; a sequence that is not started or is over is not running.
/// </summary>
public class TutorialSequence<T> where T : struct
{
	private const int NotStarted = -1;

	private readonly DataObject _data;
	private readonly string _key;
	private readonly int _initial;
	private readonly int[] _steps;
	private readonly int _end;
	private readonly Action _onCompleted;

	public TutorialSequence(DataObject data, string key, bool runsFromStart, Action onCompleted)
	{
		_data = data;
		_key = key;
		_initial = runsFromStart ? 0 : NotStarted;
		Array values = Enum.GetValues(typeof(T));
		_steps = new int[values.Length];
		for (int i = 0; i < values.Length; i++)
		{
			_steps[i] = Convert.ToInt32(values.GetValue(i));
		}
		Array.Sort(_steps);
		_end = _steps[_steps.Length - 1] + 1;
		_onCompleted = onCompleted;
	}

	private int Phase
	{
		get { return _data.HasKey(_key) ? _data.GetInt(_key) : _initial; }
		set { _data.SetInt(_key, value); }
	}

	public bool IsRunning
	{
		get
		{
			int phase = Phase;
			return phase != NotStarted && phase < _end;
		}
	}

	public bool IsOver
	{
		get { return Phase >= _end; }
	}

	public void Start()
	{
		Phase = 0;
	}

	public void SetStep(int step)
	{
		Phase = step;
	}

	/// <summary>
	/// Enters the step; accepted only while the sequence runs.
	/// </summary>
	public bool DoStep(T step)
	{
		if (!IsRunning)
		{
			return false;
		}
		Phase = Convert.ToInt32(step);
		Analytics.SendOptionalEvent(Analytics.EventArea.NULL, "TUTORIAL", step.ToString());
		return true;
	}

	public bool IsPhase(T step)
	{
		return IsRunning && Phase == Convert.ToInt32(step);
	}

	public bool IsPhaseGTE(T step)
	{
		return IsOver || (IsRunning && Phase >= Convert.ToInt32(step));
	}

	public bool IsPhaseCompleted(T step)
	{
		return IsOver || (IsRunning && Phase > Convert.ToInt32(step));
	}

	/// <summary>
	/// Moves to the following step; after the last one the sequence is completed.
	/// </summary>
	public void Next()
	{
		if (!IsRunning)
		{
			return;
		}
		int phase = Phase;
		foreach (int step in _steps)
		{
			if (step > phase)
			{
				Phase = step;
				return;
			}
		}
		Completed();
	}

	public void Completed()
	{
		if (IsOver)
		{
			return;
		}
		Phase = _end;
		if (_onCompleted != null)
		{
			_onCompleted();
		}
	}

	internal void MarkOver()
	{
		Phase = _end;
	}
}

/// <summary>
/// The player's tutorial state: the main tutorial, the second (fight) tutorial that starts when
/// the main one ends, the combat tutorial flag and first-time events. Everything lives in the
/// local data object it is given.
/// </summary>
public class TutorialStatus
{
	private const string CombatKey = "Tutorial/Combat";
	private const string FirstTimeKey = "Tutorial/FTE/";

	public readonly TutorialSequence<TutorialPhase> mainTutorial;
	public readonly TutorialSequence<FightTutorSteps> secondTutorial;

	private readonly DataObject _data;
	private bool _completedOnServer;

	public TutorialStatus(DataObject localData)
	{
		_data = localData;
		mainTutorial = new TutorialSequence<TutorialPhase>(localData, "Tutorial/Main", true, OnMainCompleted);
		secondTutorial = new TutorialSequence<FightTutorSteps>(localData, "Tutorial/Fight", false, NotifyStateChanged);
	}

	public bool Completed
	{
		get { return mainTutorial.IsOver; }
	}

	public bool CombatTutorialCompleted
	{
		get { return _data.GetBool(CombatKey); }
		set { _data.SetBool(CombatKey, value); }
	}

	public void Reset()
	{
		_completedOnServer = false;
	}

	/// <summary>
	/// Reads "tutorial": {"completed": bool} (true once the player finished the tutorial on any
	/// device) from the /me/data root; SyncState applies it to the local state.
	/// </summary>
	public void ParseFromJSON(JsonObject jsonData)
	{
		JsonObject tutorial = jsonData.GetObject("tutorial");
		_completedOnServer = tutorial != null && tutorial.ParseBool("completed", false);
	}

	public void SyncState()
	{
		if (_completedOnServer && !mainTutorial.IsOver)
		{
			mainTutorial.MarkOver();
			CombatTutorialCompleted = true;
			NotifyStateChanged();
		}
	}

	public void SetFTE(FirstTimeEvent fte)
	{
		string key = FirstTimeKey + fte;
		if (!_data.GetBool(key))
		{
			_data.SetBool(key, true);
			Analytics.SendFTE(fte.ToString(), false);
		}
	}

	private void OnMainCompleted()
	{
		secondTutorial.Start();
		NotifyStateChanged();
	}

	private void NotifyStateChanged()
	{
		if (Singleton<EventPublisher>.Instance != null)
		{
			Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.TUTORIAL_STATE_CHANGED);
		}
	}
}
