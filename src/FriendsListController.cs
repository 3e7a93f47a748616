using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The friends tab: the player's Facebook friends who play, asked of the SDK each time the tab
/// opens. Selecting a friend opens their gym; the invite buttons open the SDK's invite dialog.
/// </summary>
public class FriendsListController : MonoBehaviour
{
	public UIArrayListWrapped listView;
	public GameObject btnInvite;
	public FacebookFriendSelector friendSelector;
	public GameObject friendGymView;
	public GameObject boxerDetailsView;

	private List<MultiFbSelectObject> listAdapter = new List<MultiFbSelectObject>();

	void Start()
	{
		UIEventListener.Get(btnInvite).onClick = OnFriendInvite;
	}

	void RefreshContents()
	{
		// Emptied while the SDK answers, so friends of an earlier answer are not shown meanwhile.
		listView.Contents = null;
		Singleton<FacebookWrapper>.Instance.getFriends(OnFriendsFetched);
	}

	void OnFriendsFetched()
	{
		listAdapter.Clear();
		foreach (FbUserInfo friend in FacebookWrapper.FriendsCache.Friends)
		{
			MultiFbSelectObject item = new MultiFbSelectObject();
			item.info = friend;
			listAdapter.Add(item);
		}
		listView.Contents = listAdapter;
	}

	void OnFriendInvite(GameObject btn)
	{
		friendSelector.ShowFriendSelector();
	}

	void OnItemSelected(MultiFbSelectObject friend)
	{
		UIManager.Context.SetObject("Friends/Selected", friend.info);
		UIManager.ShowView(friendGymView, UIManager.OpenMode.SubPanel);
	}

	void ShowBoxerDetails(Character boxer)
	{
		UIManager.Context.SetObject("CharacterViewData", boxer);
		UIManager.ShowView(boxerDetailsView, UIManager.OpenMode.SubPanel);
	}
}
