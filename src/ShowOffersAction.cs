/*
 * A game event action that shows a FuseSDK ad when the player is eligible for offers. It counts as
 * completed once the ad closes or display keeps failing. The SDK handlers are attached for each
 * show and detached when the action finishes, and a successful display is recorded with the offers
 * tracker.
 */
using UnityEngine;



public class ShowOffersAction : GameEventAction {
    private bool showingAd;
    private Offers offers;
    private int numRetry; // there is a problem where the plugin calls failed to display when there are 2 ads playing
    public ShowOffersAction() {
        offers = AdsManager.GetOffers();
        numRetry = 0;
    }

    public override void Execute(GameEventsTrigger trigger) {
        // When the player is not eligible, showingAd stays false, so IsCompleted is true at once.
        if (offers.CheckEligibleForOffers(false)) {
            Register();
            FuseSDK.ShowAdForZoneID(string.Empty, null);
            showingAd = true;
        }
    }

    public override bool IsCompleted() {
        return !showingAd;
    }

    private void HandleAdWillClose(){
		Unregister();
		showingAd = false;
	}
	
	/// <summary>
	/// The counter goes past 2 on the third failure, so display is tried at most three times (the
	/// first attempt and two retries). The counter is never reset.
	/// </summary>
	private void HandleAdFailedToDisplay(){
        numRetry++;
        DbgUtil.Warning("failed to display offer. Retry: {0}", numRetry);
        if(numRetry > 2) {
            DbgUtil.Error("Unable to show offer ad");
            Unregister();
            showingAd = false;
        } else {
            FuseSDK.ShowAdForZoneID(string.Empty, null); 
        }
	}
    
    private void Register() {
		FuseSDK.AdFailedToDisplay += HandleAdFailedToDisplay;
		FuseSDK.AdWillClose += HandleAdWillClose;
		FuseSDK.AdDidShow += HandleAdDidShow;
	}

    void HandleAdDidShow (int arg1, int arg2){
		offers.Shown();
	}

    private void Unregister() {
        FuseSDK.AdFailedToDisplay -= HandleAdFailedToDisplay;
		FuseSDK.AdWillClose -= HandleAdWillClose;
		FuseSDK.AdDidShow -= HandleAdDidShow;
	}
}
