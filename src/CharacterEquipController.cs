/*
 * Drives the screen where a character's visual items are chosen. Start wires the buttons and
 * category tabs, caches the list view and the shared VisualItemChanger, then RefreshContents opens
 * an edit session on the current character, prepares the 3D render stage and fills the list.
 * Switching tabs rebuilds the list for the new equipment class. A tap on an item arrives as an
 * OnItemEquipped message sent up from the row, and it updates the list, the changer and the 3D
 * model. OnBack posts pending changes to the server before leaving.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterEquipController : MonoBehaviour {
    public UnityEngine.GameObject stage;
    public UnityEngine.GameObject upgradeShop;
    public UnityEngine.GameObject visualShop;
    public UnityEngine.GameObject btnBack;
    public UnityEngine.GameObject btnUpgrade;
    public UnityEngine.GameObject btnShop;
    public UnityEngine.GameObject scrollList;

    public StatusBar statusBar;
    public TabBar itemCateogories;

	public Vector3 shoesZoom;
	public Vector3 pantsZoom;
	public Vector3 glovesZoom;
	public Vector3 chestZoom;
	public Vector3 backZoom;
	public Vector3 armsZoom;

    private List<EquippedItem> listAdapter;
    private MultiColWrapped listView;
    /// <summary>
    /// Keeps RefreshContents from doing anything until Start has cached listView and visualChanger.
    /// </summary>
    private bool started = false;
    private VisualItemChanger visualChanger;
    /// <summary>
    /// Equipment class of the selected tab; list rows, equip calls and the default item all use it,
    /// so it is updated before the list is rebuilt.
    /// </summary>
    private EquipmentClass currentClass;

    public class EquippedItem {
        public VisualItem    visual;
        public EquipmentClass itemClass;
        public bool          equipped;
    }

    void Start() {
        btnBack.AddComponent<UIEventListener>().onClick = (go) => { OnBack(); };
        btnUpgrade.AddComponent<UIEventListener>().onClick = OnBtnUpgrade;
        btnShop.AddComponent<UIEventListener>().onClick = OnBtnShop;
        // The default tab is activated before the delegate is attached, so this first activation
        // does not rebuild the list; RefreshContents below does the first fill.
        itemCateogories.ActivateTabByName(itemCateogories.tabDefault);
        itemCateogories.tabEventDelegate += OnVisualItemCategoryChanged;
        listAdapter = new List<EquippedItem>(16);
        listView = scrollList.GetComponentInChildren<MultiColWrapped>();
        visualChanger = Singleton<CharacterManager>.Instance.VisualChanger;
        currentClass = Equipments.GetVisualTypeByCategory(itemCateogories.selection);
        started = true;
        RefreshContents();
    }

    private void OnVisualItemCategoryChanged(string tab, bool active) {
        // Events with active false are ignored, so only the newly activated tab rebuilds the list.
        if (!active)
            return;
        currentClass = Equipments.GetVisualTypeByCategory(itemCateogories.selection);
        RefreshVisualItems();
        ZoomCategory(true);
    }

    private void OnClosing() {
        // Need to cleanup renderer texture
        GetComponentInChildren<UIBoxerTexture>().Release();
        stage.GetComponentInChildren<Character3DSelection>().ResetRenderStage();
    }

    private void OnChangePanel() {
        visualChanger.EndEdit();
    }

    private void RefreshContents() {
        if (started) {
            // Starts an edit session on the current character; visualChanger.character is read
            // from here on, and OnChangePanel closes the session with EndEdit.
            visualChanger.BeginEdit(CharacterManager.CurrentCharacter(), statusBar);
            stage.GetComponentInChildren<Character3DSelection>().InitRenderStage("CameraEquip", true);
            stage.GetComponent<Character3DSelection>().ChangeCharacter(visualChanger.character);
            GetComponentInChildren<UIBoxerTexture>().Init(stage.GetComponentInChildren<Character3DSelection>().currentCamera);
            RefreshVisualItems();
            ZoomCategory(false);
        }
    }

    private void RefreshVisualItems() {
        listAdapter.Clear();
        Character character = visualChanger.character;
        List<VisualItem> visuals = Singleton<PlayerData>.Instance.Inventory.FilterVisual(itemCateogories.selection, character.Weight);
        // Each entry below is compared with this using ==, so the equipped row is found only if an
        // entry matches it.
        VisualItem equipped = visualChanger.GetEquipped(currentClass);

        int idx = 0;
        bool canUpgrade = false;
        // The class default goes first, so index 0 is the row highlighted when no entry matches
        // the equipped item.
        visuals.Insert(0, CharacterManager.GetDefaultItem(character.Weight, currentClass));
        for (int n = 0; n < visuals.Count; n++) {
            EquippedItem equip = new EquippedItem();
            equip.equipped      = equipped == visuals[n];
            equip.itemClass     = currentClass;
            equip.visual        = visuals[n];
            if (equip.equipped) {
                idx = n;
            }
            listAdapter.Add(equip);
            // The upgrade button is shown if any listed item can be upgraded; null entries are
            // skipped.
            canUpgrade |= equip.visual != null && equip.visual.canUpgrade;
        }
        listView.SetContents(listAdapter);
        // MoveTo receives half the row index: an equipped item at index 5 gives 2, one at index 0
        // gives 0.
        listView.MoveTo(idx / 2);
        btnUpgrade.SetActive(canUpgrade);
        Analytics.SendDesignEvent(Analytics.EventArea.GP, "BOXER_EQUIP", "View", CharacterManager.CurrentCategory(), itemCateogories.selection);
    }

    private void OnBtnShop(GameObject btn) {
        string category = itemCateogories.selection;
        UIManager.Context.SetString("Shop/Category", category);
        UIManager.Context.SetString("Shop/WeightCategory", CharacterManager.CurrentCharacter().Weight);
        UIManager.ShowView(visualShop, UIManager.OpenMode.SubPanel);
    }

    private void OnBtnUpgrade(GameObject btn) {
        string category = itemCateogories.selection;
        UIManager.Context.SetString("Shop/Category", category);
        UIManager.Context.SetString("Shop/WeightCategory", CharacterManager.CurrentCharacter().Weight);
        UIManager.ShowView(upgradeShop, UIManager.OpenMode.SubPanel);
        Analytics.SendDesignEvent(Analytics.EventArea.GP, "UPGRADEVIEW", CharacterManager.CurrentCategory(), itemCateogories.selection);
    }

    private void OnBack() {
        if (!gameObject.activeSelf || !enabled)
            return;
        if (visualChanger.HasPendingChanges) {
            visualChanger.ReportFinalAnalytics();
            Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CHARACTER_STATS_CHANGED);
            // The server is called only when the session has changes, and the view goes back after
            // the request completes; otherwise it goes back at once.
            var cmd = new ChallengeCommand(HttpVerb.Post, "/me/character/visual");
            string[] visualItems = visualChanger.AllEquipped();
            cmd.SetArg("character_id",  visualChanger.character.id);
            cmd.SetArg("code", visualChanger.character.Model);
            // The bound is 1 + 4 + 1 = 6, one argument per name in slotsNames, each taken from the
            // same index of AllEquipped, which must hold at least six entries.
            for ( int n = 0; n < CharacterAttributes.minItemSlot + CharacterAttributes.maxItemSlot + 1; n++) {
                cmd.SetArg(CharacterAttributes.slotsNames[n], visualItems[n]);
            }
            cmd.OnComplete += (obj) => { UIManager.Instance.Back(); };
            cmd.Send();
        } else {
            UIManager.Instance.Back();
        }
    }

    private void OnItemEquipped(GameObject equipItem) {
        var visual = equipItem.GetComponent<CharacterEquipItem>();
        // Marks as equipped only the rows whose visual is the tapped one, then Refresh redraws
        // them.
        listAdapter.ForEach(obj => obj.equipped = obj.visual == visual.equipData.visual);
        listView.Refresh();
        var item = visual.equipData.visual;
        visualChanger.Equip(currentClass, item);
        visualChanger.ReportEquipAnalytics(currentClass, item);
        stage.GetComponentInChildren<Character3DSelection>().SetEquipment(item);
        listView.GetComponent<UICenterOnChild>().Recenter(equipItem.transform.parent.gameObject, false);
    }

	/// <summary>
	/// Every category zooms to chestZoom; smooth is true on a tab switch and false on the first
	/// fill.
	/// </summary>
	private void ZoomCategory( bool smooth ) {
        stage.GetComponent<Character3DSelection>().Zoom(chestZoom.x, chestZoom.y, chestZoom.z, smooth );
	}
}
