using System;
using System.Collections.Generic;

/// <summary>
/// Data source of a ListView. Changes are announced to the view: NotifyDataChanged when the items
/// changed, NotifyDataInvalidated when the current items must no longer be shown.
/// </summary>
public abstract class ListAdapter
{
	public event Action<bool> onDataSetChanged;
	public event Action onDataSetInvalidated;

	public abstract int Count { get; }

	public abstract object GetItem(int index);

	public void NotifyDataChanged(bool force)
	{
		if (onDataSetChanged != null)
		{
			onDataSetChanged(force);
		}
	}

	public void NotifyDataInvalidated()
	{
		if (onDataSetInvalidated != null)
		{
			onDataSetInvalidated();
		}
	}
}

/// <summary>
/// ListAdapter over a List of T; subclasses may swap the list. Removing an item notifies the view.
/// </summary>
public class ArrayListAdapter<T> : ListAdapter
{
	protected List<T> array;

	public ArrayListAdapter()
	{
		array = new List<T>();
	}

	public ArrayListAdapter(int capacity)
	{
		array = new List<T>(capacity);
	}

	public override int Count
	{
		get { return array.Count; }
	}

	public T this[int index]
	{
		get { return array[index]; }
	}

	public override object GetItem(int index)
	{
		return array[index];
	}

	public void Add(T item)
	{
		array.Add(item);
	}

	public void Add(IEnumerable<T> items)
	{
		array.AddRange(items);
	}

	public void Clear()
	{
		array.Clear();
	}

	public void RemoveAt(int index)
	{
		array.RemoveAt(index);
		NotifyDataChanged(true);
	}

	public void Sort(Comparison<T> comparison)
	{
		array.Sort(comparison);
	}

	public int FindIndex(Predicate<T> match)
	{
		return array.FindIndex(match);
	}

	public int IndexOf(T item)
	{
		return array.IndexOf(item);
	}
}
