/*
 * Lets the player name and hire a base boxer offered in the market. Start wires the buy and cancel
 * buttons. RefreshContents takes the selected product from the UI context, shows it through the
 * edit camera's render texture and fills both fields with a random name and alias for the
 * product's gender. OnBuyBoxer checks the fields, sends analytics for edited values and posts a
 * hire request. The reply goes to HandleBuySuccess, which adds the parsed character and charges
 * the price, or to HandleBuyFailure, which shows an alert. RefreshContents must have run before a
 * buy, since it sets product.
 */
using UnityEngine;
using BC_Json;

public class BoxerEditPopup : MonoBehaviour {

    public ChangeNameInputField boxerName;
    public ChangeNameInputField boxerNick;
    public GameObject btnBuy;
    public GameObject btnCancel;
    public GameObject btnNation;
    public UIBoxerTexture boxerTexture;
    public Character3DSelection stage;
    public AudioClip boughtClip;

	/// <summary>
	/// The offer being hired, read from the "Market/Base/product" context entry; the buy handlers
	/// and both server callbacks read it.
	/// </summary>
	private CharacterBase product;
    /// <summary>
    /// The generated name, alias and nation are kept so ValidateInput can tell which values the
    /// player changed.
    /// </summary>
    private string origName;
	private string origAlias;
	private string origCountry;

    // Use this for initialization
    void Start() {
        // Clicks go through a UIEventListener added here, so the popup only reacts to its buttons
        // after Start has run.
        btnBuy.AddComponent<UIEventListener>().onClick = (GameObject go) => {
            OnBuyBoxer();
        };
        btnCancel.AddComponent<UIEventListener>().onClick = (GameObject go) => {
            DismissDialog();
        };
    }

    void RefreshContents() {
        product = UIManager.Context.GetObject("Market/Base/product") as CharacterBase;
        // Turns the edit camera on and binds its output to the texture; OnClosing turns the same
        // camera off and releases the texture, so the two must stay paired.
        boxerTexture.Init(stage.ActivateCamera("CameraEditBoxer", true));

        string name, alias;
        NameDatabase ndb = Singleton<GameDatabase>.Instance.NameDB;
        // Both out values come from the name database for the product's gender, which makes them
        // the defaults the player edits.
        ndb.GetRandomName(product.Gender, out name, out alias);

        origName = name;
        origAlias = alias;

        boxerName.text = name;
        // The field caps keep input within the maximum lengths, so ValidateInput's upper-bound
        // branches return false without an alert.
        boxerName.maxChars = CharacterAttributes.MAX_NAME_CHARS;
        boxerNick.text = alias;
        boxerNick.maxChars = CharacterAttributes.MAX_NICK_CHARS;
    }

    void OnClosing() {
        stage.ActivateCamera("CameraEditBoxer", false);
        boxerTexture.Release();
    }

    void DismissDialog() {
        UIManager.CloseView(gameObject);
    }

	private void SelectRandomNation() {
        base.GetComponentInChildren<NationPicker>().SetContents(Singleton<GameDatabase>.Instance.Nations);
		Nation countryId = RandomUtils.sample(Singleton<GameDatabase>.Instance.Nations, 0);
        // Only the nation id is kept, since ValidateInput compares ids.
        origCountry = countryId.id;
		// The picker's list must be filled by SetContents before a selection from it is set.
		base.GetComponentInChildren<NationPicker>().SetCurrentSelection(countryId);
	}

	/// <summary>
	/// Length rules are checked in order: name minimum, name maximum, nick minimum; the first
	/// failing one returns false. A name one character shorter than MIN_NAME_CHARS shows the
	/// formatted alert and stops there. Only when every check passes does it send one analytics
	/// event per edited field, tagged as a tutorial step while the tutorial is incomplete and as a
	/// market event otherwise, then return true.
	/// </summary>
	private bool ValidateInput(string newName, string newNick, string country) {
		if (newName.Length<CharacterAttributes.MIN_NAME_CHARS) {
			string mess = TextManager.GetFormattedText("TXT_error_boxer_name_length", CharacterAttributes.MIN_NAME_CHARS);
			UIManager.ShowAlert(mess, null, "OnDialogClosed");
			return false;
		} else if (newName.Length>CharacterAttributes.MAX_NAME_CHARS) {
            // This case should never happen because of the limit set on the input field.
			return false;
		} else if (newNick.Length<CharacterAttributes.MIN_NICK_CHARS) {
			string mess = TextManager.GetFormattedText("TXT_error_boxer_nick_length", CharacterAttributes.MIN_NICK_CHARS);
			UIManager.ShowAlert(mess, null, "OnDialogClosed");
			return false;
		} else if (newName.Length>CharacterAttributes.MAX_NAME_CHARS) {
            // This case should never happen because of the limit set on the input field.
			return false;
		}

        if (origName!=newName) {
            if (!Singleton<PlayerData>.Instance.Tutorial.Completed) {
                Analytics.SendDesignEvent(Analytics.EventArea.NULL, "TUTORIAL", "Step5.2_op_ChangeName");
			} else {
                Analytics.SendDesignEvent(Analytics.EventArea.NULL, "MARKET_LOCAL", "ChangeName");
			}
        }
        if (origAlias!=newNick) {
			if (!Singleton<PlayerData>.Instance.Tutorial.Completed) {
                Analytics.SendDesignEvent(Analytics.EventArea.NULL, "TUTORIAL", "Step5.3_op_ChangeNick");
			} else {
                Analytics.SendDesignEvent(Analytics.EventArea.NULL, "MARKET_LOCAL", "ChangeNick");
			}
        }
        if (origCountry!=country) {
			if (!Singleton<PlayerData>.Instance.Tutorial.Completed) {
                Analytics.SendDesignEvent(Analytics.EventArea.NULL, "TUTORIAL", "Step5.1_op_ChangeCountry");
			} else {
                Analytics.SendDesignEvent(Analytics.EventArea.NULL, "MARKET_LOCAL", "ChangeCountry");
			}
        }
        return true;
	}

	void OnBuyBoxer() {
        string newName = boxerName.text;
        string newNick = boxerNick.text;

        // The nation passed here is the same fixed id later sent as the "nation" argument.
        if (ValidateInput(newName, newNick, "NAT_Italy")) {
			// hire the base character
			if (product.tutorial) {
                // A tutorial offer advances the tutorial to its confirm-buy step before the
                // request goes out, not when the server replies.
                SingletonMonobehavior<Tutorial>.Instance.MainTutorial.DoStep(TutorialPhase.Step6_ConfirmBuy);
			}

            ChallengeCommand cc = new ChallengeCommand(HttpVerb.Post, "/marketplace/base/hire");
            cc.SetArg("character", product.id);
            cc.SetArg("name", newName);
            cc.SetArg("alias", newNick);
            cc.SetArg("nation", "NAT_Italy");
            // The client sends the price it last showed, taken from GameActivities.LastPrice, with
            // the hire request.
            cc.SetArg("cost.coins", GameActivities.LastPrice.coins);
            cc.SetArg("cost.gems", GameActivities.LastPrice.gems);
            cc.OnComplete += HandleBuySuccess;
            cc.OnFailure += HandleBuyFailure;
            cc.Send();
        }
    }

    /// <summary>
    /// Parses the new character and the updated balance from one reply, registers the character,
    /// charges the price under the key "LOCAL_" plus the product weight (weight "LIGHT" gives
    /// "LOCAL_LIGHT"), publishes CHARACTER_BOUGTH and closes the view.
    /// </summary>
    void HandleBuySuccess(AsyncCommand command) {
		JsonObject json = command.GetJsonObject();
		ServerBalance balance = ServerBalance.ParseFromJSON(json);
		Character ch = CharacterManager.ParseCharacter(json.GetObject("character"), true, true);
        ch.SetDefaultVisuals();
        Singleton<CharacterManager>.Instance.AddCharacter(ch);
        // Tutorial hires are left out of the player's market buy stats.
        if (!product.tutorial) {
        	Singleton<PlayerData>.Instance.Stats.UpdateBaseMarketBuy(ch.Weight);
        }
		GameActivities.ApplyPriceCost("Market", "LOCAL_" + product.Weight, balance);

        NGUITools.PlaySound(boughtClip);
        // The new boxer becomes the current one only if none is selected yet, for example on the
        // first hire.
        if (CharacterManager.CurrentCharacter() == null) {
            CharacterManager.SetCurrent(ch);
        }
        Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CHARACTER_BOUGTH, ch);
        DismissDialog();

        // Marking the offer hired, showing the tutor hint and the buy analytics happen only after
        // the tutorial is completed.
        if (Singleton<PlayerData>.Instance.Tutorial.Completed) {
            product.SetHired();
            SingletonMonobehavior<Tutorial>.Instance.ShowTutor(TutorText.HELP_BOXER_HIRED);
			Analytics.SendValueEvent(Analytics.EventArea.GP, "MARKET_LOCAL", "Buy", product.Weight);
		}
        Analytics.Source("energy", ch.energy.value, "Market", ch.Weight);
    }

    void HandleBuyFailure(AsyncCommand command) {
        int error = command.Status;
		// A MARKET_NO_PRODUCT status means the offer is no longer available; any other status is
		// logged and sent to the generic server error dialog.
		switch (error) {
		case (int)RemoteResult.MARKET_NO_PRODUCT:
			// Show marketplace out of date, refresh
			UIManager.ShowAlert(TextManager.GetText("TXT_shop_not_avail"), null, "OnDialogClosed");
			break;
		default:
			DbgUtil.Error("Unexpected error code " + error);
			GameManager.Instance.ShowServerErrorDialog();
			break;
		}

    }
}
