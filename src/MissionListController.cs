using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The missions view: the player's missions in table order; a completed one shows its redeem
/// button on its row.
/// </summary>
public class MissionListController : MonoBehaviour
{
	public UIArrayListWrapped listView;

	void RefreshContents()
	{
		listView.Contents = new List<Mission>(Singleton<MissionManager>.Instance.Missions.Values);
	}
}
