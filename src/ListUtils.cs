/*
 * List helpers that treat a null list as an empty one: it gives a new empty list, index -1, a
 * count of 0, or no removal.
 */
using System.Collections.Generic;
using System;
using System.Linq;

public static class ListUtils {
	public static List<T> FindAll<T>(List<T> list, Predicate<T> predicate)
	{
		return (list != null) ? list.FindAll(predicate) : new List<T>();
	}
	
	public static int FindIndex<T>(List<T> list, Predicate<T> predicate)
	{
		return (list != null) ? list.FindIndex(predicate) : -1;
	}
	
	public static int CountIf<T>(List<T> list, Predicate<T> predicate)
	{
		int count = 0;
		if (list != null)
		{
			foreach (T element in list)
			{
				if (predicate(element)) count += 1;
			}
		}
		
		return count;
	}
	
	/// <summary>
	/// Scans to the first element the predicate accepts and removes only that one, so later matches
	/// stay in the list.
	/// </summary>
	public static void RemoveIf<T>(List<T> list, Predicate<T> predicate)
	{
		int index = 0;
		if (list != null)
		{
			while ((index < list.Count) && (!predicate(list[index])))
			{
				index += 1;
			}
			if (index < list.Count)
			{
				list.RemoveAt(index);	
			}
		}
	}

}
