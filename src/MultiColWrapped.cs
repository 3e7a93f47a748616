using System.Collections;
using UnityEngine;

/// <summary>
/// UIArrayListWrapped whose rows hold several items side by side: each row's children are its
/// cells, as many per row as the first row has.
/// </summary>
public class MultiColWrapped : UIArrayListWrapped
{
	public void SetContents(IList contents)
	{
		Contents = contents;
	}

	protected override int Columns
	{
		get { return transform.childCount > 0 ? Mathf.Max(1, transform.GetChild(0).childCount) : 1; }
	}
}
