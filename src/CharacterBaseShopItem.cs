/*
 * Shows one market offer as a shop tile and keeps it current frame by frame. RefreshData binds an
 * offer and fills the stats and level widgets. UpdatStatus picks the layout: tutorial, hired,
 * expired or on sale with a countdown. Update ticks the countdown while the offer is live and
 * redraws the layout when the hired flag changes. A buy click is passed up the hierarchy as
 * "OnBuyItem" with this tile's GameObject.
 */
using UnityEngine;

public class CharacterBaseShopItem : MonoBehaviour {
    private CharacterBase _product;

    public GameObject price;
    public GameObject btnBuy;
    public GameObject timer;
    private GameObject _timeLabel;

	/// <summary>
	/// Snapshots of the offer's flags from the last UpdatStatus; Update compares them with the live
	/// values to detect changes.
	/// </summary>
	private bool _expired;
	private bool _hired;

	/// <summary>
	/// Created in Awake so RefreshData can reset it even if called before Start.
	/// </summary>
	private TimerHelper _timerHelper;


    // Use this for initialization
    void Awake() {
		_timerHelper = new TimerHelper();
	}

    void Start() {
        btnBuy.AddComponent<UIEventListener>().onClick = (GameObject a) => {
            SendMessageUpwards("OnBuyItem", gameObject);
        };
        // The countdown label is found by the child name "txt_timer" under the timer object.
        _timeLabel = timer.transform.FindChild("txt_timer").gameObject;
    }

    public CharacterBase product {
        get {
            return _product;
        }
    }

    public CharacterBase item {
        get {
            return _product;
        }
    }

    public void RefreshData(CharacterBase shopItem) {
        // Rebinding the same offer is skipped, so the widgets are not refilled every call.
        if (_product!=shopItem) {
            _product = shopItem;
			// Resetting to zero makes the next UpdateTimer see a change and write the label.
			_timerHelper.SetTime(0);
            UpdatStatus();

            gameObject.GetComponentInChildren<StatsPanel>().RefreshData(_product);
            gameObject.GetComponentInChildren<LevelBar>().RefreshData(_product);
        }
    }

    public void UpdatStatus() {
		_expired = _product.expired;
		_hired = _product.hired;
		// Branch order matters: a tutorial offer ignores hired and expired, and hired wins over
		// expired. In tutorial mode only the "LIGHT" offer shows its buy button, disabled once the
		// confirm-buy phase is done.
		if (_product.tutorial) {
			UITools.SetActive(this.transform, "status", false);
			timer.SetActive(false);
			btnBuy.SetActive(_product.Weight=="LIGHT");
			if (btnBuy.activeSelf && SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsPhaseCompleted(TutorialPhase.Step6_ConfirmBuy)) {
				btnBuy.GetComponent<UIImageButtonEx>().isEnabled = false;
			}
			UITools.FillSinglePrice(price, _product.price);
		} else if (_hired) {
			UITools.SetActive(this.transform, "status", true);
			UITools.SetLocalizedText(this.transform, "status", "TXT_hired", 0);
			timer.SetActive(false);
			btnBuy.SetActive(false);
			price.SetActive(false);
		} else if (_expired) {
			UITools.SetActive(this.transform, "status", true);
			UITools.SetLocalizedText(this.transform, "status", "TXT_expired", 0);
			timer.SetActive(false);
			btnBuy.SetActive(false);
			price.SetActive(false);
		} else {
			UITools.SetActive(this.transform, "status", false);
			timer.SetActive(true);
			btnBuy.SetActive(true);
			price.SetActive(true);
			UITools.FillSinglePrice(price, _product.price);
		}
	}

    // Update is called once per frame
    void Update() {
		// The countdown only runs for a non-tutorial offer that is neither hired nor already seen
		// as expired, since only such an offer has a running timer.
		if (_product.tutorial==false && !_product.hired && !_expired) {
			UpdateTimer();
		}
		if (_hired != _product.hired) {
			UpdatStatus();
		}
	}

	private void UpdateTimer() {
		int timeInSecs = _product.timer.RemainingSeconds;
		// The label is rewritten only when the whole-second value changes, not every frame.
		if(_timerHelper.isTimeChanged(timeInSecs)) {
			_timerHelper.SetTime(timeInSecs);
			_timerHelper.FormatTime(_timeLabel);
		}
		// When the offer expires UpdatStatus sets _expired, which stops further calls here from
		// Update.
		if (_product.expired) {
			UpdatStatus();
		}
	}



}
