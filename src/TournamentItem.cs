/*
 * Draws one tournament category in a list, in one of three states: completed, locked or current.
 * Each Set method toggles the lock icon, timer, select button, note and lock text, sets the belt
 * icon and localized name, then grays or colors the widgets. A click on the select button shows an
 * alert naming the required earlier category while the lock icon is visible, and otherwise sends
 * OnTournamentSelected up the hierarchy.
 */
using UnityEngine;

public class TournamentItem : MonoBehaviour
{
	public UILabel categoryName;
	public TournamentTimer timerText;
	public UISprite icoLocked;
	public UISprite icoBelt;
	public UILabel lockedText;
	public GameObject btnSelect;
	public GameObject note;
	/// <summary>
	/// Kept so OnTournamentLocked can find the category before it in the manager's list.
	/// </summary>
	TournamentCategory theCategory;

	private void Start() {
		btnSelect.AddComponent<UIEventListener>().onClick = delegate(GameObject a) {
			// The lock icon is checked at click time, so the click follows whichever Set method
			// ran last.
			if (icoLocked.gameObject.activeSelf) {
				OnTournamentLocked();
			}
			else {
				this.SendMessageUpwards("OnTournamentSelected", SendMessageOptions.RequireReceiver);
			}
		};
	}

	public void SetCompleted(TournamentCategory category) {
		icoLocked.gameObject.SetActive(false);
		timerText.gameObject.SetActive(false);
		// A completed category shows no select button, timer or note, and is grayed.
		btnSelect.SetActive(false);
		note.SetActive(false);

		theCategory = category;

		lockedText.gameObject.SetActive(false);
		UITools.ChangeSprite(icoBelt, category.icon, true, true);
		UITools.SetLocalizedText(categoryName, category.id);
		GetComponent<GrayWidgets>().SetGray();
	}

	public void SetLocked(TournamentCategory category, TournamentCategory prevCategory) {
		icoLocked.gameObject.SetActive(true);
		timerText.gameObject.SetActive(false);
		btnSelect.SetActive(true);
		btnSelect.GetComponent<UIImageButtonEx>().isEnabled = false;
		UITools.SetActive(btnSelect, "text", false);
		note.SetActive(false);

		theCategory = category;

		UITools.ChangeSprite(icoBelt, category.icon, true, true);
		// A null prevCategory hides the lock text entirely.
		if (prevCategory != null) {
			lockedText.gameObject.SetActive(true);
			string categoryName = TextManager.GetText(prevCategory.id);
			UITools.SetLocalizedFormattedText(lockedText, "TXT_category_lock", categoryName);
		}
		else {
			lockedText.gameObject.SetActive(false);
		}
		UITools.SetLocalizedText(categoryName, category.id);
		GetComponent<GrayWidgets>().SetGray();
	}

	public void SetCurrent(TournamentCategory category, Challenge running) {
		btnSelect.SetActive(true);
		icoLocked.gameObject.SetActive(false);
		timerText.gameObject.SetActive(true);
		lockedText.gameObject.SetActive(false);
		btnSelect.GetComponent<UIImageButtonEx>().isEnabled = true;
		UITools.SetActive(btnSelect, "text", true);
		// The note is shown only when a running challenge is passed in.
		note.SetActive(running != null);

		theCategory = category;

		UITools.ChangeSprite(icoBelt, category.icon, true, true);
		UITools.SetLocalizedText(categoryName, category.id);
		GetComponent<GrayWidgets>().SetFullColor();
	}

	private void OnTournamentLocked() {
		TournamentCategory[] categories = Singleton<TournamentManager>.Instance.categories;
		string prevId = null;

		// Stops at Length - 2 so categories[i + 1] stays in range; if theCategory is first or
		// absent, prevId stays null and is passed to GetText as is.
		for (int i = 0; i < categories.Length - 1; i++) {
			if (categories[i + 1] == theCategory) {
				prevId = categories[i].id;
				break;
			}
		}
		string categoryName = TextManager.GetText(prevId);
		string requiredCategoryText = TextManager.GetFormattedText("TXT_category_required", categoryName);
		// The alert names "OnDialogClosed" as its close handler.
		UIManager.ShowAlert(requiredCategoryText, null, "OnDialogClosed");
	}
}
