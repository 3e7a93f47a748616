/*
 * Shows the coins and gems balances through two CurrencyFx objects, which are ticked from this
 * Update. A change arrives either as a CREDITS_CHANGED event or as a gain message sent by a
 * BonusAnimations bonus. Each change spawns a popup with the amount near the label and animates
 * the label toward the balance read from PlayerData, so that balance must already be updated. The
 * buttons open the credits shop when no tutorial is running.
 */
using UnityEngine;

public class CashPanel : MonoBehaviour, EventPublisher.Listener {
    public GameObject coinsBtn, bucksBtn;
    public Vector3 coinsPopupOffset, bucksPopupOffset;
    public CurrencyFx coinsFx, gemsFx;


    public bool testAnim = false;
    public int testStartCoins = 0;
    public int testEndCoins = 0;
    public bool testGems = false;

    public PopupSpawner spawner;

    public void Start() {
        UIEventListener.Get(bucksBtn).onClick = delegate (GameObject obj) {
            ShowPopup("gems");
        };
        UIEventListener.Get(coinsBtn).onClick = delegate (GameObject obj) {
            ShowPopup("coins");
        };


        EventPublisher.Register(this, GameEvent.CREDITS_CHANGED);
        Refresh();
    }

    public void OnDestroy() {
        EventPublisher.Unregister(this);
    }

    void Refresh() {
        coinsFx.SetCurrentValue(Singleton<PlayerData>.Instance.Credits.Coins);
        gemsFx.SetCurrentValue(Singleton<PlayerData>.Instance.Credits.Gems);
    }

    void UpdateCoins(int amount) {
        // The label's world position is converted into the spawner's local space before the offset
        // is added.
        Vector3 pos = spawner.transform.InverseTransformPoint(coinsFx.label.transform.position) + coinsPopupOffset;

        spawner.Spawn(pos, UITools.FormatRelValue(amount));
        coinsFx.StartAnim(Singleton<PlayerData>.Instance.Credits.Coins);
    }

    void UpdateBucks(int amount) {
        Vector3 pos = spawner.transform.InverseTransformPoint(gemsFx.label.transform.position) + bucksPopupOffset;

        spawner.Spawn(pos, UITools.FormatRelValue(amount));

        gemsFx.StartAnim(Singleton<PlayerData>.Instance.Credits.Gems);
    }

    public void ShowPopup(string currency) {
        // Does nothing while this panel is hidden or while either tutorial is running.
        if (gameObject.activeInHierarchy && !SingletonMonobehavior<Tutorial>.Instance.TutorialInProgress && !Singleton<BettingManager>.Instance.IsTutorialRunning) {
            UIManager.Context.SetString("CreditShopFrom", "moneyshop");
            Shorcuts.GoToCreditsShop(currency);
        }
    }

    void Update() {
        //test animations
        if (testAnim) {
            testAnim = false;
            // Test path: for example, start 100 and end 250 sets the shown value to 100, stores a
            // new balance, and passes the delta 150 to the update.
            if (testGems) {
                gemsFx.SetCurrentValue(testStartCoins);
                Singleton<PlayerData>.Instance.Credits.Initialize(0, testEndCoins);
                UpdateBucks(testEndCoins - testStartCoins);
            } else {
                coinsFx.SetCurrentValue(testStartCoins);
                Singleton<PlayerData>.Instance.Credits.Initialize(testEndCoins, 0);
                UpdateCoins(testEndCoins - testStartCoins);
            }
        }

        coinsFx.Update();
        gemsFx.Update();
    }

    //EventPublisher.Listener members
    public void OnPublisherEvent(GameEvent eventID, params object[] param) {
        // param[0] is the currency name and param[1] a boxed int; any name other than "coins" is
        // treated as gems.
        string type = param[0] as string;
        int amount = (int)param[1];
        if (type == "coins") {
            UpdateCoins(amount);
        } else {
            UpdateBucks(amount);
        }
    }

    /// <summary>
    /// These receive the message names that BonusAnimations.BonusAction.Execute sends.
    /// </summary>
    public void OnCoinsGainAction(BonusAnimations.BonusAction action) {
        UpdateCoins(action.actionGain);
    }

    public void OnGemsGainAction(BonusAnimations.BonusAction action) {
        UpdateBucks(action.actionGain);
    }
}
