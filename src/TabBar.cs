/*
 * Keeps one current tab among a serialized set of button tabs. It toggles the button states and
 * writes the current tab's name as localized text into a label. When a button is clicked or a tab
 * is activated by name, it fires tabEventDelegate with (name, false) for the tab left and (name,
 * true) for the tab entered. SetCurrentSelection and ResetBarState change the selection without
 * firing the event, and Start selects tabDefault if nothing is selected yet.
 */
using UnityEngine;
using System;
/*
 * Mode / Tab switch class
 * offers common switch handling for a set of buttons / tabs
 */ 
public class TabBar : MonoBehaviour{
	[System.Serializable]
	public class Tab {
		public GameObject btn;
		public string tabName;

		public Tab(string name, GameObject go){
			btn= go;
			tabName= name;
		}
		public void SetCurrent( bool current ){
			UIImageButtonEx imgBtn= btn.GetComponent<UIImageButtonEx>();
			// Marking a tab current also re-enables its button, even if it was disabled before.
			imgBtn.isEnabled = true;
			imgBtn.SetToggleState( current );
		}
		public void SetEnable( bool enable ){
			UIImageButtonEx imgBtn= btn.GetComponent<UIImageButtonEx>();
			imgBtn.isEnabled = enable;
		}
	};
	/// <summary>
	///  ie. Tab bar listener should register tab event delegate
	/// </summary>
	public event Action<string,bool> tabEventDelegate;
	[SerializeField]
	private Tab[] tabs;
	private Tab currentTab;
	public UILabel currentTabLabel;
	public string tabDefault;
	public string selection{
		// Before any selection, the default name is reported although no tab is marked current.
		get { return currentTab != null ? currentTab.tabName : tabDefault; }
	}
	#region MonoBehavior methods
	void Start(){
		if( currentTab== null && tabDefault != null){
			SetCurrentSelection(tabDefault);
		}
	}
	#endregion
	private Tab GetTab(string name){
		return Array.Find( tabs, obj => obj.tabName == name);
	}
	private Tab GetTabByObject( GameObject btn ){
		return Array.Find(tabs, obj => obj.btn == btn);
	}
	public void ResetBarState(){
		foreach( Tab t in tabs){
			t.SetCurrent(false);
			t.SetEnable(true);
		}
		currentTab = null;
		SetCurrentSelection(tabDefault);
	}
	public void ActivateTabByName( string tab ){
		Tab t = GetTab(tab);
		ActivateTab(t);
	}

	public void EnableTabByName( string tab, bool enable ){
		Tab t = GetTab(tab);
		t.SetEnable( enable );
	}

	public void SetCurrentSelection(string tab ){
		if (string.IsNullOrEmpty(tab)) {
			// A null or empty name falls back to the first tab in the array.
			tab = tabs[0].tabName;
		}

		// Selecting the tab that is already current does nothing.
		if( currentTab==null || currentTab.tabName!= tab){

			if( currentTab != null){
				currentTab.SetCurrent(false);
			}
			currentTab = GetTab(tab);
			// For an unknown name, the previous tab has already been unmarked and currentTab stays
			// null, so selection reports tabDefault again.
			if( currentTab==null){
				DbgUtil.Error("Cannot find tab {0}", tab);
				return;
			}
			currentTab.SetCurrent(true);
			UITools.SetLocalizedText(currentTabLabel,currentTab.tabName);
		}
	}

	public void EnableTabs(Predicate<string> pred, bool skipCurrent = true){
		foreach( Tab t in tabs ){
			// With skipCurrent true, the current tab keeps its enabled state, and the predicate
			// decides only for the other tabs by name.
			if(t != currentTab || !skipCurrent){
				t.SetEnable( pred( t.tabName));
			}
		}
	}

	private void OnButtonActivated( GameObject go ){
		// The tab is found by reference equality between its btn and the given object.
		ActivateTab(GetTabByObject(go));
	}

	/// <summary>
	/// Unlike SetCurrentSelection, this runs even for the tab that is already current, so listeners
	/// then get false and then true for the same name.
	/// </summary>
	private void ActivateTab( Tab tab ){
		if( currentTab != null ){
			currentTab.SetCurrent(false);
			if( tabEventDelegate != null ){
				tabEventDelegate( currentTab.tabName, false);
			}
		}
		currentTab = tab;
		currentTab.SetCurrent(true);
		UITools.SetLocalizedText(currentTabLabel,currentTab.tabName);

		if( tabEventDelegate != null){
			tabEventDelegate( tab.tabName, true);
		}
	}
}
