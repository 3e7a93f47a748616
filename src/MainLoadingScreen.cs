/*
 * Shows a hint on the loading screen that follows the game's state machine. Each frame Update
 * compares the current state ID with the last one and, only while tips are shown, maps a new ID to
 * a localized text. A database-update callback overwrites the hint with a contents-loading text.
 */
using UnityEngine;
using DG.Tweening;
using FSA;

public class MainLoadingScreen: MonoBehaviour {

	public UILabel hintLabel;

	string lastState = null;
	bool showTips = false;

	public void ShowTips(bool show) {
		showTips = show;
		// Clearing lastState makes the next Update treat the current state as new, so turning tips
		// on refreshes the hint at once.
		lastState = null;

		hintLabel.gameObject.SetActive(showTips);
	}

	void Awake() {
		lastState = null;
		showTips = false;
	}

	void OnDestroy() {
		if (Singleton<GameDatabase>.Instance != null) {
			Singleton<GameDatabase>.Instance.dbFile.onDbUpdated = null;
		}
	}

	void Start() {
		hintLabel.gameObject.SetActive(showTips);

		if (Singleton<GameDatabase>.Instance != null) {
			// The assignment replaces any earlier onDbUpdated handler, and OnDestroy sets it back
			// to null.
			Singleton<GameDatabase>.Instance.dbFile.onDbUpdated = OnAssetLoaded;
		}
	}

	void OnAssetLoaded() {
		if (gameObject.activeSelf && showTips) {
			hintLabel.text = TextManager.GetFormattedText("TXT_load_contents", 1, 1);
		}
	}

	void OnStateChanged(string newState) {
		if (newState == null) {
			return;
		}

		switch(newState) {
		case "Signin":
			hintLabel.text = TextManager.GetText("TXT_load_connecting");
			break;
		case "CheckForUpdate":
			hintLabel.text = TextManager.GetText("TXT_load_checknewdata");
			break;
		case "LoadGameData":
			hintLabel.text = TextManager.GetText("TXT_load_prepare");
			break;
		case "SyncGameState":
		case "IAPInit":
		case "IAPRestore":
			hintLabel.text = TextManager.GetText("TXT_load_synchstate");
			break;
		case "LoadingGame":
		case "SyncTournament":
			hintLabel.text = TextManager.GetText("TXT_load_ready");
			break;
		default:
			hintLabel.text = TextManager.GetText("TXT_load_connecting");
			break;

		}
	}

	void Update() {
		string state = GameManager.Instance.FSM.CurrentStateID;
		if (lastState != state) {
			if (showTips) {
				OnStateChanged(state);
			}
			lastState = state;
		}
	}

}
