/*
 * Each boxer id maps to a set, so an event added twice is held once and a single ConsumeEvent
 * removes it. A null boxer or id makes adding do nothing and the query return false.
 */
using System.Collections.Generic;

/// <summary>
/// Pending per-boxer events, kept until consumed or cleared; reading one leaves it pending.
/// </summary>
public class GameEvents
{
	public enum BoxerEvent
	{
		TOO_MANY_LOSES,
		BELT_EARNED,
		INJURED,
		NEW_CHALLENGES,
		LEVEL_UP,
		SLOTS_INCREASED
	}

	private const int LOSSES_PER_HINT = 3;

	private Dictionary<string, HashSet<BoxerEvent>> _events = new Dictionary<string, HashSet<BoxerEvent>>();

	/// <summary>
	/// True on every third loss.
	/// </summary>
	public static bool ShouldHintBuyItem(int totalLosses)
	{
		// With three losses per hint, 3 and 6 give true and 4 gives false; zero is excluded even
		// though 0 % 3 is 0.
		return totalLosses > 0 && totalLosses % LOSSES_PER_HINT == 0;
	}

	public void AddCharacterEvent(BoxerEvent e, Character character)
	{
		if (character == null || character.id == null)
		{
			return;
		}
		HashSet<BoxerEvent> events;
		if (!_events.TryGetValue(character.id, out events))
		{
			events = new HashSet<BoxerEvent>();
			// The set is made on the first event for an id and stays in the dictionary even after
			// it empties.
			_events[character.id] = events;
		}
		events.Add(e);
	}

	public bool GetEventForCharacter(BoxerEvent e, Character character)
	{
		HashSet<BoxerEvent> events;
		return character != null && character.id != null && _events.TryGetValue(character.id, out events) && events.Contains(e);
	}

	public void ConsumeEvent(BoxerEvent e, Character character)
	{
		HashSet<BoxerEvent> events;
		if (character != null && character.id != null && _events.TryGetValue(character.id, out events))
		{
			events.Remove(e);
		}
	}

	public void Clear()
	{
		_events.Clear();
	}
}
