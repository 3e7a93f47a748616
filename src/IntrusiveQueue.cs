/// <summary>
/// A node links itself into one IntrusiveQueue at a time.
/// </summary>
public class IntrusiveListNode<T> where T : IntrusiveListNode<T>
{
	public int index;
	internal T next;
}

/// <summary>
/// FIFO over nodes that carry their own link; Dequeue gives null when empty.
/// </summary>
public class IntrusiveQueue<T> where T : IntrusiveListNode<T>
{
	private T _head;
	private T _tail;
	private int _count;

	public int Count
	{
		get { return _count; }
	}

	public void Enqueue(T item)
	{
		item.next = null;
		if (_tail == null)
		{
			_head = item;
		}
		else
		{
			_tail.next = item;
		}
		_tail = item;
		_count++;
	}

	public T Dequeue()
	{
		T item = _head;
		if (item != null)
		{
			_head = item.next;
			if (_head == null)
			{
				_tail = null;
			}
			item.next = null;
			_count--;
		}
		return item;
	}
}
