using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pooled list of item objects under this object (usually a UIGrid). Add reuses the pooled item
/// at the next position when it came from the same prefab; Clear starts filling from the top again,
/// destroying the pool only when destroyItemsOnClear is set or the clear is forced. Count and the
/// enumeration cover the whole pool.
/// </summary>
public class BasicList : MonoBehaviour, IEnumerable
{
	public GameObject itemPrefab;
	public bool clearOnDisable = true;
	public bool destroyItemsOnClear = true;

	private List<GameObject> _items = new List<GameObject>();
	private List<GameObject> _sources = new List<GameObject>();
	private int _next;

	public int Count
	{
		get { return _items.Count; }
	}

	public GameObject GetItem(int index)
	{
		return _items[index];
	}

	public GameObject Add()
	{
		return Add(itemPrefab);
	}

	public GameObject Add(GameObject prefab)
	{
		if (_next < _items.Count && _sources[_next] != prefab)
		{
			DestroyFrom(_next);
		}
		if (_next == _items.Count)
		{
			_items.Add(NGUITools.AddChild(gameObject, prefab));
			_sources.Add(prefab);
		}
		GameObject item = _items[_next++];
		item.SetActive(true);
		UIGrid grid = GetComponent<UIGrid>();
		if (grid != null)
		{
			grid.repositionNow = true;
		}
		return item;
	}

	public void Clear(bool force)
	{
		if (destroyItemsOnClear || force)
		{
			DestroyFrom(0);
		}
		_next = 0;
	}

	public void DisableRange(int from, int to)
	{
		for (int i = from; i < to && i < _items.Count; i++)
		{
			_items[i].SetActive(false);
		}
	}

	/// <summary>
	/// Lays the items out again and scrolls back to the start; restrict also pulls the content
	/// back within the panel at once.
	/// </summary>
	public void ResetPosition(bool restrict)
	{
		UIGrid grid = GetComponent<UIGrid>();
		if (grid != null)
		{
			grid.Reposition();
		}
		UIDraggablePanel panel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		if (panel != null)
		{
			panel.ResetPosition();
			if (restrict)
			{
				panel.RestrictWithinBounds(true);
			}
		}
	}

	public void CenterTo(int index)
	{
		UICenterOnChild center = GetComponentInChildren<UICenterOnChild>();
		if (center != null && index >= 0 && index < _items.Count)
		{
			center.CenterTo(_items[index]);
		}
	}

	public IEnumerator GetEnumerator()
	{
		return _items.GetEnumerator();
	}

	void OnDisable()
	{
		if (clearOnDisable)
		{
			Clear(false);
		}
	}

	private void DestroyFrom(int index)
	{
		for (int i = index; i < _items.Count; i++)
		{
			_items[i].SetActive(false);
			Destroy(_items[i]);
		}
		_items.RemoveRange(index, _items.Count - index);
		_sources.RemoveRange(index, _sources.Count - index);
	}
}
