using UnityEngine;

/// <summary>
/// One element of a list; the list hands it the data item it shows.
/// </summary>
public abstract class ListElementBehavior : MonoBehaviour
{
	public abstract void RefreshData(object data);
}
