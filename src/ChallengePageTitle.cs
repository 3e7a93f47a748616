/*
 * Sets the page header either from a challenge, using the text looked up for its description id,
 * or from a category id. A null challenge hides both title objects, and every path turns
 * pageTitle2 off.
 */
using UnityEngine;

public class ChallengePageTitle : MonoBehaviour {
	
	public GameObject pageTitle;
	public GameObject pageTitle2;
	
	// Offset between the 2 titles
	public int pixelOffset = 10;
	
	public void SetTitle (Challenge challenge) {
		if (challenge != null) {
			string nameLeft = TextManager.GetText (challenge.CategoryId);
			string nameRight = TextManager.GetText (challenge.Description.id);
			
			SetTitle (nameLeft, nameRight);
		}
		else {
			pageTitle.SetActive (false);
			pageTitle2.SetActive (false);
		}
	}
	
	public void SetTitle (ChallengeCategory container) {
		UITools.SetLocalizedText (pageTitle, container.id);
		
		pageTitle2.SetActive (false);
	}

	private void SetTitle (string containerName, string challengeName) {

		UITools.SetFormattedText (pageTitle, "|{0}", challengeName);
		
		pageTitle2.SetActive (false);
	}
}
