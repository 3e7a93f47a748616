/*
 * Keeps items in an unsorted list: Enqueue appends, and Dequeue scans every item to pick and
 * remove the top one, so each dequeue costs time linear in Count.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Dequeue gives the greatest element by CompareTo.
/// </summary>
public class PriorityQueue<T> where T : IComparable<T>
{
	private List<T> _items;

	public PriorityQueue(int capacity)
	{
		_items = new List<T>(capacity);
	}

	public int Count
	{
		get { return _items.Count; }
	}

	public void Enqueue(T item)
	{
		_items.Add(item);
	}

	public T Dequeue()
	{
		int top = 0;
		for (int i = 1; i < _items.Count; i++)
		{
			// The strict > keeps the earliest of equal items, so among ties at indices 1 and 3,
			// index 1 is removed first.
			if (_items[i].CompareTo(_items[top]) > 0)
			{
				top = i;
			}
		}
		// On an empty queue, top stays 0 and the List indexer throws ArgumentOutOfRangeException.
		T item = _items[top];
		_items.RemoveAt(top);
		return item;
	}

	public void Clear()
	{
		_items.Clear();
	}
}
