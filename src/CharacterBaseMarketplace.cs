/*
 * Holds the base-boxer market offers grouped by their weight string. ParseFromJSON rebuilds the
 * groups from a server list and raises forTutorial when any offer is a tutorial one.
 * RegisterTimers then gives each offer an expiry timer keyed by its id, and UnregisterTimers
 * removes them again, except for hired offers.
 */
using System.Collections.Generic;
using BC_Json;


public class CharacterBaseMarketplace {
	/// <summary>
	/// key is weight
	/// </summary>
	private Dictionary<string, List<CharacterBase>> _charactersByCategory;

	/// <summary>
	/// True when at least one parsed offer has its tutorial flag set; ParseFromJSON resets it on
	/// every parse.
	/// </summary>
	public bool forTutorial;

	//--------------------------------------------------------------------------//
	public CharacterBaseMarketplace() {
		_charactersByCategory = new Dictionary<string, List<CharacterBase>>(3);
		forTutorial = false;
	}
	
	//--------------------------------------------------------------------------//
	public void Clear() {
		_charactersByCategory.Clear();
	}

	//--------------------------------------------------------------------------//
	public List<CharacterBase> GetCharactersByCategory(string cat, bool tutorial) {
		// Indexes the dictionary directly, so a weight with no offers throws KeyNotFoundException
		// instead of returning an empty list.
		return _charactersByCategory[cat];
	}
	
	//--------------------------------------------------------------------------//
	public void ParseFromJSON(object data) {
		_charactersByCategory.Clear();
		forTutorial = false;

		// The data must be a list of JSON objects; each element becomes one CharacterBase.
		IList<object> json = data as IList<object>;
		foreach (object o in json) {
			JsonObject jsonChar = o as JsonObject;
			CharacterBase cb = new CharacterBase(Singleton<GameDatabase>.Instance.XpChart);
			cb.FromJSON(jsonChar);

			List<CharacterBase> chars;
			// The first offer seen for a weight creates that weight's list, and later ones are
			// appended in server order.
			if (_charactersByCategory.TryGetValue(cb.Weight, out chars)==false) {
				chars = new List<CharacterBase>(8);
				_charactersByCategory.Add(cb.Weight, chars);
			}

			// The OR keeps the flag true once any offer has set it.
			forTutorial |= cb.tutorial;
			chars.Add(cb);
		}
	} // ParseFromJSON

	//--------------------------------------------------------------------------//
	public void RegisterTimers() {
		TimerManager tm = Singleton<TimerManager>.Instance;
		foreach(KeyValuePair<string, List<CharacterBase>> kvp in _charactersByCategory) {
			foreach(CharacterBase cb in kvp.Value) {
				// The timer expires at the offer's expire value and is stored on the offer so shop
				// items can read its remaining seconds.
				ManagedTimer timer = tm.AddTimer(cb.id, cb.expire);
				cb.timer = timer;
			}
		}
	}

	//--------------------------------------------------------------------------//
	public void UnregisterTimers() {
		TimerManager tm = Singleton<TimerManager>.Instance;
		foreach(KeyValuePair<string, List<CharacterBase>> kvp in _charactersByCategory) {
			foreach(CharacterBase cb in kvp.Value) {
				// Timers of hired offers, and offers that never got one, are left alone.
				if (cb.hired==false && cb.timer != null) {
					tm.RemoveTimer(cb.timer);
				}
			}
		}
	}
}
