/*
 * Shows a selected friend's boxers in a centering grid with a 3D preview stage. Start builds one
 * row per boxer slot and then calls RefreshContents, which reads the selected friend from the UI
 * context, prepares the render stage and, if the friend changed, requests that friend's gym
 * characters. The reply fills listAdapter, shows one row per character and hides the rest. When
 * centering finishes, the centered row's boxer is shown on the stage.
 */
using System;
using System.Collections.Generic;
using BC_Json;

public class FriendCharactersList : UnityEngine.MonoBehaviour
{
	public UIDraggablePanel scrollView;
	public SelectedFriendInfo friendsDetails;
	public FbUserInfo currentFriend { get { return friendData; } }
	
	public UIGrid listView;
	public UnityEngine.GameObject itemPrefab;
	
	public List<Character> listAdapter;
	public UnityEngine.GameObject stage;
	
	// internal vars
	FbUserInfo friendData = null;
	/// <summary>
	/// Only the reply to the request stored here is parsed, so a reply to an earlier request made
	/// for a previous friend is dropped.
	/// </summary>
	AsyncCommand friendRequest = null;
	/// <summary>
	/// RefreshContents returns early until Start sets this, because listAdapter and the rows do not
	/// exist before then.
	/// </summary>
	bool started = false;
	bool refreshData;
	
	void Start()
	{
		listAdapter = new List<Character>(10);
		// The centering callback is what keeps the 3D stage in step with the row the user scrolls
		// to.
		listView.GetComponentInChildren<UICenterOnChild>().onFinished = OnSelectionChanged;
		
		started = true;
		
		InitList();
		RefreshContents();
	}
	
	void InitList()
	{
		BoxerSlots slots = Singleton<GameDatabase>.Instance.BoxerSlotsConfig;
		
		// Rows are created once and reused for every friend; ParseCharacters only toggles and
		// refills them.
		for (int c=0;c<slots.numSlots;c++)
		{
			UnityEngine.Vector3 pos = listView.transform.localPosition;

			var item = UnityEngine.Object.Instantiate(itemPrefab, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity) as UnityEngine.GameObject;
			item.transform.parent = listView.transform;
			item.transform.localScale = UnityEngine.Vector3.one;
			item.transform.localPosition = UnityEngine.Vector3.zero;
			item.layer = gameObject.layer;
		}
		
		listView.Reposition();
		// The grid stays hidden until characters arrive.
		listView.gameObject.SetActive(false);
	}
	
	void RefreshContents()
	{
		if (! started)
			return;
		
		Analytics.SendDesignEvent (Analytics.EventArea.GP, "FRIENDS", "Friends", "FriendDetails", "View" );

		FbUserInfo data = UIManager.Context.GetObject("Friends/Selected") as FbUserInfo;
		// This is a reference comparison: the same friend object skips the request and only
		// recenters the existing rows.
		refreshData = (data != friendData);
		friendData = data;
		
		stage.GetComponent<Character3DSelection>().InitRenderStage("CameraLarge", true);
		GetComponentInChildren<UIBoxerTexture>().Init(stage.GetComponent<Character3DSelection>().currentCamera);
		
		friendsDetails.RefreshData(data);
		
		if(refreshData)
		{
			listAdapter.Clear();
			GetFriendCharacters();
			// Keeps the grid hidden while the request is pending, so rows from the previous friend
			// are not shown.
			DisableAllChildrens();
		}
		else
		{
			listView.GetComponent<UICenterOnChild>().Recenter(null, true);
		}
	}
	
	void GetFriendCharacters()
	{
		var descr = new ChallengeCommand(HttpVerb.Get, "/me/friends/gym");
		descr.SetArg("friend_id", friendData.fbUserId);
		friendRequest = descr;
		descr.OnComplete += (obj) =>
		{
			// Replies that arrive after a newer request was sent are ignored.
			if (obj != friendRequest)
				return;
			ParseCharacters(obj.GetJsonList());
		};

		descr.Send();
	}
	
	void OnChangePanel()
	{
		GetComponentInChildren<UIBoxerTexture>().Release();
		stage.GetComponent<Character3DSelection>().ResetRenderStage();
	}
	
	void OnSelectionChanged()
	{
		UnityEngine.GameObject currentSelected = listView.GetComponent<UICenterOnChild>().centeredObject;
		Character selectedCharacter = currentSelected.GetComponent<CharacterSelectionDetails>().boxer;
		stage.GetComponent<Character3DSelection>().ChangeCharacter(selectedCharacter);
	}
	
	void ParseCharacters(List<object> data)
	{
		// A null or empty reply leaves the grid hidden and listAdapter empty.
		if(data == null || data.Count <= 0)
			return;
		
		foreach(object obj in data)
		{
			var dic = obj as JsonObject;
			
			Character charInfo = CharacterManager.ParseCharacter(dic, false, false);

			listAdapter.Add(charInfo);
		}
	
		listView.gameObject.SetActive(true);
		
		// Row i receives the character at listAdapter[i] through its RefreshData message.
		for(int i = 0; i < listAdapter.Count; ++i)
		{
			listView.transform.GetChild(i).gameObject.SetActive(true);
			listView.transform.GetChild(i).SendMessage("RefreshData", listAdapter[i]);
		}
			
		// With 5 slots and 3 characters, rows 3 and 4 are hidden.
		for(int i = listAdapter.Count; i < listView.transform.childCount; ++i)
		{
			listView.transform.GetChild(i).gameObject.SetActive(false);
		}

		listView.Reposition();
		// Centering on a row fires OnSelectionChanged, which puts that boxer on the stage.
		listView.GetComponent<UICenterOnChild>().Recenter(null, true);
	}
	
	void DisableAllChildrens()
	{
		listView.gameObject.SetActive(false);
	}
}
