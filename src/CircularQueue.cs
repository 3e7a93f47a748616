/*
 * Items sit in _items from _head for _count slots, wrapping with modulo. Enqueue grows the array
 * by copying the live items to the front of a doubled array, and TryDequeue advances _head past
 * each item it returns.
 */
using System.Collections.Generic;

/// <summary>
/// A FIFO ring buffer; it doubles its capacity when full rather than dropping items.
/// </summary>
public class CircularQueue<T>
{
	private T[] _items;
	private int _head;
	private int _count;

	public CircularQueue(int capacity)
	{
		// A capacity of zero or less becomes 1, so Length is never 0 for the modulo used in every
		// index.
		_items = new T[capacity > 0 ? capacity : 1];
	}

	public bool Empty()
	{
		return _count == 0;
	}

	public void Enqueue(T item)
	{
		if (_count == _items.Length)
		{
			T[] items = new T[_items.Length * 2];
			for (int i = 0; i < _count; i++)
			{
				// Unrolls the ring into order: with capacity 4, _head 3 and count 4, old slots 3,
				// 0, 1, 2 land in new slots 0 to 3.
				items[i] = _items[(_head + i) % _items.Length];
			}
			_items = items;
			_head = 0;
		}
		_items[(_head + _count) % _items.Length] = item;
		_count++;
	}

	public T Dequeue()
	{
		T item;
		if (!TryDequeue(out item))
		{
			throw new System.InvalidOperationException("Queue empty");
		}
		return item;
	}

	public bool TryDequeue(out T item)
	{
		if (_count == 0)
		{
			item = default(T);
			return false;
		}
		item = _items[_head];
		// Clears the slot so the queue holds no reference to a dequeued item.
		_items[_head] = default(T);
		_head = (_head + 1) % _items.Length;
		_count--;
		return true;
	}

	public bool Contains(T item)
	{
		EqualityComparer<T> comparer = EqualityComparer<T>.Default;
		for (int i = 0; i < _count; i++)
		{
			if (comparer.Equals(_items[(_head + i) % _items.Length], item))
			{
				return true;
			}
		}
		return false;
	}
}
