using UnityEngine;

/// <summary>
/// The header of another player's gym (a ranking or tournament row): name, rank, points and picture.
/// </summary>
public class ParticipantInfo : MonoBehaviour
{
	public UILabel userName;
	public UILabel rank;
	public UILabel points;
	public FbPicture picture;

	public void RefreshData(ParticipantDetails participant)
	{
		if (participant == null)
			return;
		UITools.SetLabelText(userName, participant.name, true);
		UITools.SetLabelValue(rank, participant.rank);
		UITools.SetLabelValue(points, participant.points);
		picture.SetPictureForProfile(participant.fbId);
	}
}
