/*
 * Shows another participant's boxers in a centering, scrollable list, with a 3D preview of the
 * centered one. Start builds a fixed pool of rows sized by the configured slot count, reads the
 * participant from the UI context, requests that user's gym from the server and hides the list
 * until the reply arrives. ConfigureGym parses each returned character, fills rows in order, hides
 * the spare rows and prepares the render stage and its texture. Centering a different row swaps
 * the character on the stage. Only the reply to the latest gym request is applied.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BC_Json;

public class ParticipantGym : MonoBehaviour {
	public UIDraggablePanel scrollView;
	public UIGrid listView;
	public List<Character> listAdapter;
	public GameObject stage;
	public GameObject itemPrefab;
	public ParticipantInfo userDetails = null;
	
	/// <summary>
	/// RefreshContents does nothing until Start sets this, since it relies on the row pool and the
	/// boxer texture that Start prepares.
	/// </summary>
	private bool started = false;
	private ParticipantDetails participant;
	private UIBoxerTexture boxerTexture;
	private AsyncCommand gymRequest;
	
	// Initialize the scrollview
	void Start () {
		listAdapter = new List<Character>(10);
		listView.GetComponentInChildren<UICenterOnChild>().onFinished = OnSelectionChanged;
		
		// Force one initialization before any refresh
		started = true;
		boxerTexture = GetComponentInChildren<UIBoxerTexture>();
		InitList ();
		RefreshContents();
	}
	
	private void RefreshContents()
	{
		if (!started) {
			return;
		}
		
		// The participant must already be stored in the UI context under "Participant"; a value of
		// another type becomes null through the as cast.
		participant = UIManager.Context.GetObject ("Participant") as ParticipantDetails;
		userDetails.RefreshData (participant);
		
		listAdapter.Clear();
		
		GetGym();		
		DisableAllChildrens();
	}
	
	private void InitList()
	{
		BoxerSlots slotsConfig = Singleton<GameDatabase> .Instance.BoxerSlotsConfig;
		int total =slotsConfig.numSlots;
		
		for (var count = 0; count < total; count++) {
			Vector3 pos =this.listView.transform.localPosition ;
			// Rows are created once here and reused on every refresh; ConfigureGym only toggles
			// and refills them.
			GameObject child = Instantiate (itemPrefab, pos, Quaternion.identity) as GameObject;
			child.transform.parent = this.listView.transform;
			child.transform.localScale = Vector3.one;
			child.layer = this.gameObject.layer;
		}
		this.listView.Reposition ();
		// The list stays hidden until a non-empty gym reply arrives.
		this.listView.gameObject.SetActive (false);
	}
	
	void OnChangePanel() {
		if (boxerTexture != null) {
			boxerTexture.Release();
		}
		
		stage.GetComponent<Character3DSelection>().ResetRenderStage();
	}
	
	void OnSelectionChanged() {
		// Reads the boxer stored on whichever row UICenterOnChild reports as centered and puts it
		// on the 3D stage.
		GameObject center = listView.GetComponent<UICenterOnChild>().centeredObject;
		Character character = center.GetComponent<CharacterSelectionDetails>().boxer;
		stage.GetComponent<Character3DSelection>().ChangeCharacter(character);
	}
	
	private void GetGym() {
		ChallengeCommand command = new ChallengeCommand(HttpVerb.Get, "/users/gym");
		command.SetArg("user_id", participant.userId);
		gymRequest = command;
		// The reply is applied only if its command is still the one stored in gymRequest, so a
		// reply to an older request, replaced by a later GetGym, is ignored.
		command.OnComplete += (AsyncCommand obj) => { if (obj == gymRequest) ConfigureGym(obj.GetJsonList()); };
		command.Send();
		
		// The preview is hidden while the request is pending; ConfigureGym turns it back on only
		// for a non-empty reply.
		if (boxerTexture != null) {
			boxerTexture.gameObject.SetActive(false);
		}
	}
	
	private void ConfigureGym(IList<object> data) {
		if (data != null && data.Count > 0) {
			foreach (var i in data) {
				JsonObject characterData = i as JsonObject;
				Character boxer = CharacterManager.ParseCharacter(characterData, false, false);				
				listAdapter.Add(boxer);		
			}
			
			listView.gameObject.SetActive (true);
			// Rows are filled by index; e.g. 3 characters with 5 slots: rows 0 to 2 are shown and
			// sent RefreshData, rows 3 and 4 are hidden.
			for (int i = 0; i < listAdapter.Count; i++) {
				listView.transform.GetChild(i).gameObject.SetActive(true);
				listView.transform.GetChild(i).SendMessage("RefreshData",listAdapter[i]);		
			}
			for (int i = listAdapter.Count; i < listView.transform.childCount; i++) {
				listView.transform.GetChild(i).gameObject.SetActive(false);
			}
			
			stage.GetComponent<Character3DSelection>().InitRenderStage("CameraLarge", true);
			if (boxerTexture != null) {
				boxerTexture.gameObject.SetActive(true);
				// The texture is bound to the stage camera only after InitRenderStage has set that
				// camera up.
				boxerTexture.Init(stage.GetComponent<Character3DSelection>().currentCamera);
			}
			
			listView.Reposition();
			listView.GetComponent<UICenterOnChild>().Recenter(null, true);
		} else if (boxerTexture != null) {
			boxerTexture.gameObject.SetActive(false);
		}
	}
	
	private void DisableAllChildrens()
	{
		// Only the list container is hidden; each row keeps its own active state until the next
		// ConfigureGym.
		listView.gameObject.SetActive (false);
	}
}
