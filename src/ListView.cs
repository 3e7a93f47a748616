using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the items of a ListAdapter in a scroll view, one item object (from itemPrefab) per data
/// item, each receiving its data through "RefreshData". Tracks the centred item (-1 for none) and
/// calls onCentered when it changes or is recentred.
/// </summary>
public class ListView : MonoBehaviour
{
	public GameObject itemPrefab;
	public bool autoCenter;
	public Action onCentered;

	private ListAdapter _adapter;
	private Transform _container;
	private UICenterOnChild _center;
	private List<GameObject> _items = new List<GameObject>();
	private int _centered = -1;

	public int centeredItem
	{
		get { return _centered; }
	}

	public ListAdapter adapter
	{
		get { return _adapter; }
		set
		{
			if (_adapter != null)
			{
				_adapter.onDataSetChanged -= OnDataSetChanged;
				_adapter.onDataSetInvalidated -= OnDataSetInvalidated;
			}
			_adapter = value;
			if (_adapter != null)
			{
				_adapter.onDataSetChanged += OnDataSetChanged;
				_adapter.onDataSetInvalidated += OnDataSetInvalidated;
				OnDataSetChanged(true);
			}
			else
			{
				OnDataSetInvalidated();
			}
		}
	}

	/// <summary>
	/// Items go under the scroll view's grid (or the scroll view itself when it has none).
	/// </summary>
	public void SetScrollView(GameObject scrollView)
	{
		UIGrid grid = scrollView.GetComponentInChildren<UIGrid>();
		_container = grid != null ? grid.transform : scrollView.transform;
		_center = scrollView.GetComponentInChildren<UICenterOnChild>();
		if (_center != null)
		{
			_center.onFinished = OnCenterFinished;
		}
		if (_adapter != null)
		{
			OnDataSetChanged(true);
		}
	}

	public GameObject GetObject(int index)
	{
		return _items[index];
	}

	/// <summary>
	/// Centres the item at index; -1 keeps the current centred position. The index is clamped to
	/// the items shown.
	/// </summary>
	public void Recenter(int index, bool immediate)
	{
		int count = ShownCount();
		if (index < 0)
		{
			index = _centered;
		}
		index = Mathf.Min(Mathf.Max(index, 0), count - 1);
		if (_center != null && index >= 0)
		{
			_center.Recenter(_items[index], immediate);
		}
		SetCentered(index);
	}

	/// <summary>
	/// With force every item is given its data again; otherwise only items new to the view.
	/// </summary>
	private void OnDataSetChanged(bool force)
	{
		if (_container == null)
		{
			return;
		}
		int count = _adapter.Count;
		for (int i = 0; i < count; i++)
		{
			bool created = i >= _items.Count;
			if (created)
			{
				_items.Add(NGUITools.AddChild(_container.gameObject, itemPrefab));
			}
			GameObject item = _items[i];
			item.SetActive(true);
			if (force || created)
			{
				item.SendMessage("RefreshData", _adapter.GetItem(i), SendMessageOptions.DontRequireReceiver);
			}
		}
		for (int i = count; i < _items.Count; i++)
		{
			_items[i].SetActive(false);
		}
		UIGrid grid = _container.GetComponent<UIGrid>();
		if (grid != null)
		{
			grid.Reposition();
		}
		if (autoCenter || _centered >= count)
		{
			Recenter(_centered, true);
		}
	}

	private void OnDataSetInvalidated()
	{
		foreach (GameObject item in _items)
		{
			item.SetActive(false);
		}
		if (_centered >= 0)
		{
			SetCentered(-1);
		}
	}

	private void OnCenterFinished()
	{
		int index = _center.centeredObject != null ? _items.IndexOf(_center.centeredObject) : -1;
		if (index != _centered)
		{
			SetCentered(index);
		}
	}

	private int ShownCount()
	{
		return _adapter != null && _container != null ? Mathf.Min(_adapter.Count, _items.Count) : 0;
	}

	private void SetCentered(int index)
	{
		_centered = index;
		if (onCentered != null)
		{
			onCentered();
		}
	}
}
