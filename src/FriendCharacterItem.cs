/// <summary>
/// Fills one list row for a friend's boxer. RefreshData stores the FriendCharacter and sets the
/// name, the nick (alias plus localized weight), the level bar and the boxer texture, but skips all
/// of that when the same object is passed again. A click sends ShowBoxerDetails upward with that
/// character and is ignored if no ancestor handles it.
/// </summary>
public class FriendCharacterItem : ListElementBehavior
{
	public SnapTexture boxerTexture;
	public UnityEngine.GameObject boxerName;
	public UnityEngine.GameObject boxerNick;
	public LevelBar boxerLevel;
	
	public FriendCharacter info;
	
	public override void RefreshData (object data)
	{
		if (info != data)
		{
			info = data as FriendCharacter;			
			string weight = TextManager.GetText(info.character.Weight);
				
			UITools.SetLabelText(boxerName, info.character.Name, true);
			UITools.SetLocalizedFormattedText(boxerNick, "TXT_market_nick_row", info.character.Alias, weight);
				
			boxerLevel.RefreshData(info.character);
			boxerTexture.SetBoxer(info.character.Model);
		}
	}
	
	void OnInfoClicked()
	{
		SendMessageUpwards("ShowBoxerDetails", info.character, UnityEngine.SendMessageOptions.DontRequireReceiver);
	}
}
