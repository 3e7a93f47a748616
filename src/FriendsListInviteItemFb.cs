/// <summary>
/// Drives one row of a friend invite list. RefreshData binds the row to a MultiFbSelectObject,
/// setting the name and either the profile picture or, for silhouettes, a placeholder, but only
/// when a different object arrives; the check mark is updated every time. Pressing the check sends
/// OnItemSelected upward unless an invite was already sent. The check is tinted gray once invited,
/// white when selected, and shown empty otherwise.
/// </summary>
public class FriendsListInviteItemFb : ListElementBehavior
{
	public MultiFbSelectObject multiSelectObject;
	
	public UILabel fbName;
	public FbPicture picture;
	public UnityEngine.GameObject checkOff;
	public UnityEngine.GameObject checkOn;
	
	public readonly UnityEngine.Color invitedGrayColor = new UnityEngine.Color(0.4f, 0.4f, 0.4f, 1f);
	
	public override void RefreshData(object data)
	{
		MultiFbSelectObject multiFbSelect = data as MultiFbSelectObject;
		if (multiFbSelect != multiSelectObject)
		{
			multiSelectObject = multiFbSelect;
			UITools.SetLabelText (fbName, multiSelectObject.info.name, true);
			
			if(!multiSelectObject.info.picture.silhouette)
				picture.SetPictureForProfile(multiSelectObject.info.fbUserId);
			else
				picture.SetPlaceholder();
		}
		
		UpdateCheckStatus();
	}
	
	void OnInvite (UnityEngine.GameObject btn)
	{
		SendMessageUpwards("OnFriendInvite", gameObject);
	}
	
	void OnCheckPressed(UnityEngine.GameObject go)
	{
		if(!multiSelectObject.info.inviteSent)
		{
			SendMessageUpwards("OnItemSelected", multiSelectObject);			
			UpdateCheckStatus();
		}
	}
	
	void UpdateCheckStatus()
	{
		if(multiSelectObject.info.inviteSent)
		{
			checkOff.SetActive(false);
			checkOn.SetActive(true);				
			checkOn.GetComponent<UISprite>().tint = invitedGrayColor;
		}
		else if(multiSelectObject.selected)
		{
			checkOff.SetActive(false);
			checkOn.SetActive(true);				
			checkOn.GetComponent<UISprite>().tint = UnityEngine.Color.white;
		}
		else
		{
			checkOff.SetActive(true);
			checkOn.SetActive(false);								
		}
	}
}
