using System.Collections.Generic;

/// <summary>
/// Per state, the transitions taken on an event; a transition with a guard is taken only when the
/// guard returns true.
/// </summary>
public class TransitionTable
{
	public delegate bool GuardDelegate();

	public class Transition
	{
		public string destId;
		public string eventId;
		public GuardDelegate guard;
	}

	private Dictionary<string, List<Transition>> _transitions = new Dictionary<string, List<Transition>>();

	public void AddTransition(string state, Transition transition)
	{
		List<Transition> list;
		if (!_transitions.TryGetValue(state, out list))
		{
			list = new List<Transition>();
			_transitions[state] = list;
		}
		list.Add(transition);
	}

	/// <summary>
	/// Null when no transition leaves stateId on eventId.
	/// </summary>
	public string GetOutputState(string stateId, string eventId)
	{
		List<Transition> list;
		if (_transitions.TryGetValue(stateId, out list))
		{
			foreach (Transition transition in list)
			{
				if (transition.eventId == eventId && (transition.guard == null || transition.guard()))
				{
					return transition.destId;
				}
			}
		}
		return null;
	}
}
