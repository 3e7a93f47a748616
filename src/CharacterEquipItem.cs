/*
 * Draws one row of the equipment list from an EquippedItem: the icon, the stat-boost icons, an
 * upgrade-level bar and the equipped marker. Data can arrive through RefreshData before Start has
 * run, so drawing waits on the started flag, and Start draws whatever was stored. A tap on a row
 * that is not already equipped sends OnItemEquipped up the hierarchy with this row's object.
 */
using System;
using UnityEngine;
using BC_Json;

public class CharacterEquipItem : ListElementBehavior {
    public UnityEngine.GameObject statBoost;
    public UISprite icon;
    public UnityEngine.GameObject barSmall;

    private bool started = false;
    public CharacterEquipController.EquippedItem equipData;

    void Start() {
        UIEventListener.Get(gameObject).onClick = (go) => {
            // Taps on the row already worn send nothing.
            if (!equipData.equipped)
                gameObject.SendMessageUpwards("OnItemEquipped", gameObject);
        };
        started = true;
        Refresh();
    }

    public override void RefreshData(object data) {
        // Data of any other type casts to null, and Refresh then returns without drawing.
        equipData = data as CharacterEquipController.EquippedItem;
        if (started)
            Refresh();
    }

    public void Refresh() {
        if (equipData == null)
            return;
        if (equipData.visual.item.id.EndsWith("000")) {
            // Placeholder for default blank item
            statBoost.SetActive(false);
            barSmall.SetActive(false);
            if (equipData.visual.item.icon != null) {
                icon.enabled = true;
                UITools.ChangeSprite(icon, equipData.visual.item.icon);
            } else {
                icon.enabled = false;
            }
        } else {
            icon.gameObject.SetActive(true);
            icon.enabled = true;
            UITools.ChangeSprite(icon, equipData.visual.item.icon);
            FillActions();
            FillLevelBar();
        }
        SetEquipped(equipData.equipped);
    }

    public void SetEquipped(bool equip) {
        if (equip) {
            UITools.SetActive(transform, "txt_tap", false);
            UITools.SetActive(transform, "equipped", true);
        } else {
            UITools.SetActive(transform, "equipped", false);
            UITools.SetActive(transform, "txt_tap", true);
        }
    }

    private void SetItemScale(EquipmentClass itemClass) {
        Vector3 tmpScale = icon.transform.parent.localScale;
        tmpScale.x = 0.5f;
        tmpScale.y = 0.5f;
		
        icon.transform.parent.localScale = tmpScale;
    }

    protected void FillActions() {
        // stat counts the boost icons shown across all actions, so each set stat takes the next
        // child: two actions with two and one stats set fill children 0 to 2, and the loop after
        // hides the rest.
        int stat = 0;
        if (equipData.visual.item.actions == null || equipData.visual.item.actions.Count == 0) {
            statBoost.SetActive(false);
        } else {
            statBoost.SetActive(true);
            foreach (var action in equipData.visual.item.actions) {
                for (int n = 0; n < CharacterAttributes.numStats; n++) {
                    if (action.descriptor.IsStatSet(n)) {
                        var iconBoost = statBoost.transform.GetChild(stat);
                        iconBoost.gameObject.SetActive(true);
                        iconBoost.GetComponent<StatModifierIcon>().percentage = true;
                        // The value is picked from the action's upgrade values by the item's
                        // current level, so that array needs an entry for every level the item can
                        // reach.
                        iconBoost.GetComponent<StatModifierIcon>().SetData(action.descriptor.stats[n], action.updgradeValues[equipData.visual.itemLevel]);
                        stat++;
                    }
                }
            }
            for (; stat < statBoost.transform.childCount; stat++) {
                statBoost.transform.GetChild(stat).gameObject.SetActive(false);
            }
        }
    }

    protected void FillLevelBar() {
        if (equipData.visual.updgradable) {
            barSmall.SetActive(true);
            barSmall.GetComponent<ConsumableBar>().FillActiveBars( equipData.visual.itemLevel);
        } else {
            barSmall.SetActive(false);
        }
    }
}
