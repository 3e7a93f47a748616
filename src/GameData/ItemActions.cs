using System.Collections.Generic;

/// <summary>
/// One action of a shop item: which action it is and its value at each item level.
/// </summary>
public class ItemAction
{
	public string name;
	public int[] updgradeValues;
	public ItemActions.Descriptor descriptor;
}

/// <summary>
/// The action descriptors of DB_Actions.txt, by id.
/// </summary>
public class ItemActions
{
	/// <summary>
	/// stats[i] holds the icon key shown for stat i (CharacterAttributes.stats order), or null when
	/// the action does not touch that stat. fightParam names the fight technique the item sets, and
	/// trigger is the hit point percentage at or below which it is used.
	/// </summary>
	public class Descriptor : CSVImport
	{
		public string id;
		public string[] stats = new string[CharacterAttributes.numStats];
		public string fightParam;
		public int trigger;

		public void FromCSV(CSVImporter importer)
		{
			id = importer.GetString(0);
			for (int i = 0; i < stats.Length; i++)
				stats[i] = importer.TryGetString(CharacterAttributes.stats[i]);
			fightParam = importer.TryGetString("fightParam");
			trigger = importer.TryGetInt("trigger");
		}

		public bool IsStatSet(int stat)
		{
			return stat >= 0 && stat < stats.Length && !string.IsNullOrEmpty(stats[stat]);
		}

		public bool IsStatSet(CharacterAttributes.EStats stat)
		{
			return IsStatSet((int)stat);
		}
	}

	Dictionary<string, Descriptor> actions = new Dictionary<string, Descriptor>();

	public void LoadDescriptor(string data)
	{
		actions.Clear();
		foreach (Descriptor d in new CSVImporter(data, true, true).Parse<Descriptor>())
			actions[d.id] = d;
	}

	/// <summary>
	/// Null for an unknown action name.
	/// </summary>
	public Descriptor GetAction(string name)
	{
		Descriptor d;
		actions.TryGetValue(name, out d);
		return d;
	}
}
