/*
 * Shows the KO recovery panel. Show stores the offered KO item, fills its energy value and
 * sponsored badge, and turns on the camera's black bars; Hide clears the item and turns them off.
 * Using a sponsored item first shows the offeredBy banner and an ad, subscribing to AdsManager
 * events that OnAdsClosed removes; other items go straight to PlayAnimation. PlayAnimation flies
 * the item icon to the player's KO bar, restores the icon, then calls simulation.UseKoRestore with
 * the stored item.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

using System.Collections.Generic;

public class HUDRecovery : MonoBehaviour
{ 
    public GameObject koRecoveryItem;    
    public GameObject txtCriticalKo;
    public BoxingSimulation simulation;

    public GameObject offeredBy;
    public Transform playerEnergyBar;
    public Transform playerKoBar;

    public float tweenPosTime = 0.6f;
    public float tweenScaleTime =1f;

    /// <summary>
    /// Item offered by the last Show. It is read when the item is used and cleared by Hide.
    /// </summary>
    private ShopItem _currentKoItem;

    private Vector3 localEnergyItemPos;
    private Vector3 localKoItemPos;
    private bool initialized = false;
    private bool isShown = false;

    private bool isSponsored = false;



    /// <summary>
    /// Saves the icon's resting local position so PlayAnimation can put it back after the fly-in
    /// tween.
    /// </summary>
    void Start()
    {
        localKoItemPos = koRecoveryItem.transform.localPosition;
        isShown = false;
    }

    void OnDestroy()
    {
    }

    public void SetSimulation(BoxingSimulation sim)
    {
        simulation = sim;
    }

    public bool IsShown
    {
        get { return isShown; }
    }

    public void Show(ShopItem koItem, bool sponsored)
    {
        _currentKoItem = koItem;
        isSponsored = sponsored;

        //back button is enabled
        UITools.SetActive(transform, "btn_next", true);

        //ready to fille with data
        koRecoveryItem.SetActive(true);
        UITools.SetActive(koRecoveryItem, "ibtn_use", true);
        txtCriticalKo.SetActive(true);

        isShown = true;

        // Fills the panel after isSponsored is set, since SetEnergyValue reads that flag for the
        // sponsored badge.
        SetEnergyValue(koRecoveryItem, koItem);

        //show black bars
        GameCamera camera = simulation.cameraMng.GetCurrentCamera();
        // The black bars are a HUDBlack component on the current game camera. Without a camera an
        // error is logged and the panel still shows.
        if (camera != null)
        {
            HUDBlack blacks = camera.GetComponent<HUDBlack>();
            if (blacks != null)
            {
                blacks.enabled = true;
            }
        }
        else
        {
            DbgUtil.Error("NO CURRENT CAMERA???");
        }

    }

    public void Hide()
    {
        _currentKoItem = null;
        isShown = false;
        //back button is disabled
        UITools.SetActive(transform, "btn_next", false);

        GameCamera camera = simulation.cameraMng.GetCurrentCamera();
        if (camera != null)
        {
            HUDBlack blacks = camera.GetComponent<HUDBlack>();
            if (blacks != null)
            {
                blacks.enabled = false;
            }
        }

        HideChildrens();
    }

    void HideChildrens()
    {
        txtCriticalKo.SetActive(false);
        koRecoveryItem.SetActive(false);
    }


    /// <summary>
    /// Shows the first upgrade value of the item's first action as an increment percentage, so
    /// actions and updgradeValues each need at least one entry. The sponsored badge and its
    /// analytics event follow isSponsored.
    /// </summary>
    void SetEnergyValue(GameObject obj, ShopItem item)
    {
        Transform energy = obj.transform.FindChild("energy");
        UITools.SetLabelIncrementPercent(energy, "txt_value", item.actions[0].updgradeValues[0]);
        if (isSponsored)
        {
            UITools.SetActive(obj, "sponsored", true);
            Analytics.SendDesignEvent(Analytics.EventArea.GP, "FIGHT_EQUIP", "SponsoredView", item.weight_category, item.id);
        }
        else
        {
            UITools.SetActive(obj, "sponsored", false);
        }
        UITools.SetActive(obj, "ibtn_buy", true);
    }

    #region Button handlers
    /// <summary>
    /// Branches on the item's own sponsored flag, not on the isSponsored value passed to Show.
    /// </summary>
    void OnUseKORecharge()
    {
        if (_currentKoItem.sponsored)
        {
            StartCoroutine(ShowVideo());
        }
        else
        {
            StartCoroutine(PlayAnimation());
        }
    }

  
    IEnumerator ShowVideo()
    {
        Analytics.SendDesignEvent(Analytics.EventArea.GP, "FIGHT_EQUIP", "SponsoredUse", _currentKoItem.weight_category, _currentKoItem.id);
        yield return new WaitForSeconds(0.1f);
        offeredBy.SetActive(true);        
        yield return new WaitForSeconds(1.0f);
       
        SingletonMonobehavior<AdsManager>.Instance.onAdOpened += OnAdsShown;
        SingletonMonobehavior<AdsManager>.Instance.onAdClosed  += OnAdsClosed;
        // If ShowTag returns false, OnAdsClosed runs at once so the handlers are removed and the
        // outcome is checked.
        if (!AdsManager.ShowTag(AdsManager.TAG_KORECOVERY))
        {
            OnAdsClosed();
        }
    }

    void OnAdsShown()
    {        
        offeredBy.SetActive(false);
    }

    /// <summary>
    /// Both handlers are unsubscribed first, so each ad attempt leaves none attached. Only a
    /// completed video grants the item. A failure shows an alert, and a cancel leaves the panel as
    /// it is.
    /// </summary>
    void OnAdsClosed()
    {
        SingletonMonobehavior<AdsManager>.Instance.onAdClosed -= OnAdsClosed;
        SingletonMonobehavior<AdsManager>.Instance.onAdOpened -= OnAdsShown;
        offeredBy.SetActive(false);
        if (AdsManager.IsVideoCompleted())
        {
            Analytics.SendDesignEvent(Analytics.EventArea.GP, "MONEY_ADS", "Vungle", "SponsoredItem");
            StartCoroutine(PlayAnimation());
        }
        else if (AdsManager.IsFailed())
        {
            UIManager.ShowLocalizedAlert("TXT_ads_not_shown", null, "OnDialogClosed");
        }
        else
        {
            //Cancelled
        }        
    }
    #endregion

    /// <summary>
    /// Move and scale start together at time 0, so the sequence lasts the longer of tweenPosTime
    /// and tweenScaleTime: 1 s with the defaults. The KO bar's world position is converted into
    /// this panel's local space for DOLocalMove.
    /// </summary>
    IEnumerator PlayAnimation()
    {
        //hide energy text while animating
        txtCriticalKo.SetActive(false);
        UITools.SetActive(koRecoveryItem, "ibtn_use", false);

        Vector3 pos = transform.InverseTransformPoint (playerKoBar.position);
        Tweener tw1 = koRecoveryItem.transform.DOLocalMove(pos, tweenPosTime);
        Tweener tw2 = koRecoveryItem.transform.DOScale(new Vector3(0.1f, 0.1f, 1), tweenScaleTime);
        Sequence seq = DOTween.Sequence();
        seq.Insert(0.0f, tw1);
        seq.Insert(0.0f, tw2);
        seq.Play();

        yield return seq.WaitForCompletion();

        //hide the invetory item icon, reset its size
        koRecoveryItem.transform.localScale = Vector3.one; 
        koRecoveryItem.SetActive(false);
        koRecoveryItem.transform.localPosition = localKoItemPos;

        // The UnityEngine.Object bool check also skips a destroyed simulation.
        if (simulation)
        { 
            simulation.UseKoRestore(_currentKoItem);
        }
    }

}
