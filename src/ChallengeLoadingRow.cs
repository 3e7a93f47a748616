/*
 * Fills one row of the loading animation with a match number, the opponent's name, head, level bar
 * and gym, or with "--" placeholders.
 */
using UnityEngine;

public class ChallengeLoadingRow : MonoBehaviour 
{
	const string empty_details = "--";

	public void RefreshContents(Character character, int match)
	{
		// The match index is zero-based, so match 0 is displayed as number 1.
		UITools.SetLocalizedFormattedText(transform, "txt_match", "TXT_match_num", match + 1);
		UITools.SetCharacterName1Row(transform, "txt_name", character.Name, character.Alias);
		transform.FindChild("tex_head").GetComponent<SnapTexture>().SetBoxer(character.Model);
		transform.FindChild("level").GetComponent<LevelBar>().RefreshData( character );

		SetGymDetails(character);
	}

	public void SetGymDetails(Character character)
	{
        UITools.SetLocalizedText(transform, "txt_gym", "TXT_gym");
		// A null gym name falls back to a fixed label text.
		if (character.GymName != null)
		{
			UITools.SetLabelText(transform, "txt_gym_name", character.GymName, false);
		}
		else
		{
            UITools.SetLabelText(transform, "txt_gym_name", "Reludo", false);
		}
		// Re-run after the texts change so the relative layout uses the new label sizes.
		GetComponent<TextRelativeLayout>().DoLayout();
	}

	public void HideDetails(int match)
	{
		UITools.SetLocalizedFormattedText(transform, "txt_match", "TXT_match_num", match + 1);
		UITools.SetCharacterName1Row(transform, "txt_name", empty_details, empty_details);
		UITools.SetLabelText(transform, "gym_name", empty_details);
		transform.FindChild("tex_head").GetComponent<SnapTexture>().SetPlaceholder();
		transform.FindChild("level").GetComponent<LevelBar>().ResetBar();
	}
}
