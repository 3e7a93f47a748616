/*
 * Shows one tournament participant as a ranking row and forwards taps on its button up the
 * hierarchy as a request to show that participant's gym. SetData only stores the participant and
 * raises a flag; labels, colors and row style are filled in by Refresh, run from Start or the next
 * Update, which then clears the flag.
 */
using UnityEngine;

public class PartecipantRow : MonoBehaviour {
	public TournamentPartecipant participant;
	public FbPicture picture;
	public UILabel userName;
	public UILabel points;
	public UILabel rank;
	public GameObject btnShow;

	public Color32 meFontColor = new Color32(255, 255, 255, 255);
	public Color32 normalColor = new Color32(49, 3, 6, 255);

	/// <summary>
	/// Raised by SetData and cleared by Refresh, so the row is redrawn once per new participant
	/// rather than every frame.
	/// </summary>
	private bool updateRow = false;

	void Start()
	{
		if (updateRow) {
			Refresh();		
		}

		btnShow.GetComponent<UIEventListener>().onClick = ShowDetails;

		// The tutorial check runs only once, in Start, and only if the button is already active at
		// that moment.
		if (btnShow.activeSelf) {
			if(SingletonMonobehavior<Tutorial>.Instance.TutorialInProgress)
			{ btnShow.GetComponent<UIImageButtonEx>().isEnabled = false; } else { btnShow.GetComponent<UIImageButtonEx>().isEnabled = true; }
		}
	}
	
	public void SetData(TournamentPartecipant data) {
		updateRow = true;
		participant = data;
	}

	private void Refresh() {
		if(participant != null) {
			userName.text = participant.name;
			points.text = participant.points.ToString();
			rank.text = participant.rank.ToString();
			picture.SetPictureForProfile(participant.fbId);

			// The player's own row gets the highlight color and no details button. Other rows
			// alternate style by rank parity, e.g. rank 3 gives SetAlt(true) and rank 4 gives
			// SetAlt(false).
			if (participant.isPlayer == true) 
			{
				gameObject.GetComponent<AlternateRow>().SetMe();
				userName.color = meFontColor;
				rank.color = meFontColor;
				points.color = meFontColor;
				btnShow.SetActive(false);
			} 
			else 
			{
				btnShow.SetActive(true);
				userName.color = normalColor;
				rank.color = normalColor;
				points.color = normalColor;
				gameObject.GetComponent<AlternateRow>().SetAlt((participant.rank % 2) != 0 );
			}
		}
		// Cleared even when participant is null, so a null SetData leaves the previous contents on
		// screen.
		updateRow = false;
	}

	void ShowDetails(GameObject go)
	{
		// RequireReceiver makes Unity report an error if no ancestor handles ShowParticipantsGym.
		SendMessageUpwards("ShowParticipantsGym", participant, SendMessageOptions.RequireReceiver);
	}

	void Update () {
		if (updateRow) {
			Refresh();
		}
	}
}
