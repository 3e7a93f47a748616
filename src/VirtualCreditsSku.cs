/*
 * One row of the credits shop list. The scroll list passes a CreditsSKU to RefreshData. Start
 * wires the row's redeem button so that a click sends OnBuyCreditSku up the hierarchy with this
 * row. RefreshInfo lays out the row as a free or paid pack, including the discount badge and the
 * price label.
 */
using CYTEDEX;
using ZenlaTra.NGUITools;
using ZenlaTra.Utils;
using UnityEngine;

using btnutil = ZenlaTra.NGUITools;

public class VirtualCreditsSku : MonoBehaviour
{
    CreditsSKU creditSku;

    public CreditsSKU sku { get { return creditSku; } }

    /// <summary>
    /// RefreshData can run before Start, so the row redraws only once Start has found its children.
    /// </summary>
    bool started;

    void Start()
    {
        started = true;

        Transform buyBtn = transform.FindChild("ibtn_redeem");
        UIEventListener.Get(buyBtn.gameObject).onClick = (btn) => 
            { 
                // SendMessageUpwards reaches OnBuyCreditSku on an ancestor, such as the credits
                // shop panel.
                SendMessageUpwards("OnBuyCreditSku", this); 
        };

        RefreshInfo();
    }

    public void RefreshData(object shopSku)
    {
        // A value that is not a CreditsSKU leaves creditSku null, and RefreshInfo then changes
        // nothing.
        creditSku = shopSku as CreditsSKU;
        if (started) RefreshInfo();
    }
    
    void RefreshInfo()
    {
        if (creditSku != null)
        {
            UITools.ChangeSpriteAtPath(transform, "img_cont/img_coin2", creditSku.icon);

            GameObject paid = transform.FindChild("paid").gameObject;
            GameObject free = transform.FindChild("free").gameObject;
            UILabel info = transform.FindChild("ibtn_redeem/text").GetComponent<UILabel>();
            UIWidget ico = transform.FindChild("ibtn_redeem/img_icon").GetComponent<UIWidget>();

            // Free packs hide the paid group and both discount badges, show the free-pack tag and
            // label the button with localized "free" text.
            if (creditSku.isFree)
            {
                free.SetActive(true);
                paid.SetActive(false);

                ico.enabled = false;
                info.pivot = UIWidget.Pivot.Center;
                UITools.ChangeSprite(free, sku.credits_icon);      // Get Image icon depending on Credits (Credits owns the icons)
                UITools.SetLocalizedText(info, "TXT_free");

                UITools.SetActive(transform, "discount_bucks", false);
                UITools.SetActive(transform, "discount_coins", false);

                UITools.SetActive(transform, "freepack", true);
            }
            else
            {
                free.SetActive(false);
                paid.SetActive(true);

                ico.gameObject.SetActive(true);
                UITools.ChangeSprite(paid, sku.credits_icon); // Get Image icon depending on Credits (Credits owns the icons)
                UITools.SetLabelIncrement(paid, creditSku.quantity);

                UITools.SetActive(transform, "freepack", false);

                // The badge appears only when the discount is non-zero and marked for display, and
                // its colour follows the pack's currency.
                if (sku.discount != 0 && sku.showDiscount)
                {
                    if (creditSku.type == VirtualCurrency.Type.Gems)
                    {
                        UITools.SetActive(transform, "discount_bucks");
                        UITools.SetActive(transform, "discount_coins", false);
                        UITools.SetLabelIncrementPercent(transform, "discount_bucks/txt_value", sku.discount);
                    }
                    else
                    {
                        UITools.SetActive(transform, "discount_bucks", false);
                        UITools.SetActive(transform, "discount_coins");
                        UITools.SetLabelIncrementPercent(transform, "discount_coins/txt_value", sku.discount);
                    }
                }
                else
                {
                    UITools.SetActive(transform, "discount_bucks", false);
                    UITools.SetActive(transform, "discount_coins", false);
                }
                
                // Gem packs show a centred price with no icon, while coin packs right-align the
                // price beside the icon.
                if (creditSku.type == VirtualCurrency.Type.Gems)
                {
                    ico.enabled = false;
                    info.text = sku.localizedPrice;
                    info.pivot = UIWidget.Pivot.Center;
                    info.MarkAsChanged();
                }
                else
                {
                    ico.enabled = true;
                    info.text = sku.localizedPrice;
                    info.pivot = UIWidget.Pivot.Right;
                    info.MarkAsChanged();
                }
            }
        }
    }
}
