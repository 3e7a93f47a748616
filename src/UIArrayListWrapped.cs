using System.Collections;
using UnityEngine;

/// <summary>
/// List over a fixed set of row objects (this object's children) that are reused for the items:
/// the rows show a window of the contents starting at the first visible item, each row receiving
/// its item through "RefreshData"; rows past the end are hidden.
/// </summary>
public class UIArrayListWrapped : MonoBehaviour
{
	private IList _contents;
	private int _firstRow;

	public IList Contents
	{
		get { return _contents; }
		set
		{
			_contents = value;
			_firstRow = 0;
			Refresh();
		}
	}

	/// <summary>
	/// Scrolls so that the given row of items comes first, as far as the contents allow.
	/// </summary>
	public void MoveTo(int row)
	{
		_firstRow = row;
		Refresh();
	}

	public void Refresh()
	{
		int rows = transform.childCount;
		int columns = Columns;
		int count = _contents != null ? _contents.Count : 0;
		int contentRows = (count + columns - 1) / columns;
		_firstRow = Mathf.Max(0, Mathf.Min(_firstRow, contentRows - rows));
		for (int r = 0; r < rows; r++)
		{
			Transform row = transform.GetChild(r);
			int index = (_firstRow + r) * columns;
			if (columns == 1)
			{
				Bind(row, index, count);
				continue;
			}
			row.gameObject.SetActive(index < count);
			for (int c = 0; c < columns && c < row.childCount; c++)
			{
				Bind(row.GetChild(c), index + c, count);
			}
		}
	}

	public void EnableChildrens(bool enable)
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.SetActive(enable);
		}
	}

	/// <summary>
	/// Items per row.
	/// </summary>
	protected virtual int Columns
	{
		get { return 1; }
	}

	private void Bind(Transform element, int index, int count)
	{
		bool shown = index < count;
		element.gameObject.SetActive(shown);
		if (shown)
		{
			element.SendMessage("RefreshData", _contents[index], SendMessageOptions.DontRequireReceiver);
		}
	}
}
