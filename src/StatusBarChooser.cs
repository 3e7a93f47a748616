/*
 * Chooses which top bar a screen shows. Start finds UIRoot/TopBar and its StatusBar and GymBar
 * children, then requests a selection. The next Update runs SelectCurrentBar, which activates the
 * bar for statusType, deactivates the other and sends it RefreshContents, or hides TopBar for
 * None.
 */
using UnityEngine;

public class StatusBarChooser : MonoBehaviour {
    public StatusType statusType;
    GameObject characterBar = null;
    GameObject gymBar = null;
    GameObject statusBar = null;
    bool refreshOnActivate = false;

    public enum StatusType{
        Character,
        Gym,
        None
    }

    void OnEnable(){
        // The first OnEnable runs before Start, while the bars are still null, so only later
        // re-enables request a refresh here.
        if(characterBar != null && gymBar != null){
            refreshOnActivate = true;
        }
    }
    void Start(){
        GameObject uiRoot = GameObject.Find("UIRoot");
        statusBar = uiRoot.transform.FindChild("TopBar").gameObject;
        characterBar = statusBar.transform.FindChild("StatusBar").gameObject;
        gymBar = statusBar.transform.FindChild("GymBar").gameObject;
        refreshOnActivate = true;
    }

    void Update(){
        if(refreshOnActivate == true){
            SelectCurrentBar();
            refreshOnActivate = false;
        }
    }

    public void SelectCurrentBar(bool forceRefresh = true) {
        switch (statusType) {
            case StatusType.Character:
                if (!statusBar.activeSelf) {
                    statusBar.SetActive(true);
                }
                // With forceRefresh false, a bar that is already active keeps its contents; the
                // default of true refreshes it every time.
                if (!characterBar.activeSelf || forceRefresh) {
                    characterBar.SetActive(true);
                    characterBar.SendMessage("RefreshContents", SendMessageOptions.DontRequireReceiver);
                    refreshOnActivate = false;
                }
                gymBar.SetActive(false);
                break;
            case StatusType.Gym:
                if (!statusBar.activeSelf) {
                    statusBar.SetActive(true);
                }
                if (!gymBar.activeSelf || forceRefresh) {
                    gymBar.SetActive(true);
                    gymBar.SendMessage("RefreshContents", SendMessageOptions.DontRequireReceiver);
                    refreshOnActivate = false;
                }
                characterBar.gameObject.SetActive(false);
                break;
            default:
                statusBar.SetActive(false);
                // When called from Update this flag is cleared right after the method returns;
                // when called from elsewhere it requests one more selection on the next frame.
                refreshOnActivate = true;
                break;
        }
    }
}
