/*
 * Runs a 3D character preview stage. It loads one character model asynchronously under
 * rootTransform, attaches equipment to it, and moves the model and an orthographic camera. Callers
 * only record what they want through ChangeCharacter, SetEquipment and Zoom. Each frame, Update
 * eases the zoom, swaps the character when the wanted and requested characters differ, and
 * advances pending equipment requests. InitRenderStage must run before Zoom, ShowCharacter or
 * HideCharacter, because these use mainCamera; ResetRenderStage turns the stage off and cancels
 * pending equipment. Loaded models go back to the shared loader, which gets this object's recycle
 * bin in Start and loses it in OnDestroy.
 */
using UnityEngine;

public class Character3DSelection : MonoBehaviour {

	public float rotationSpeed	= 0.5f;
	public float smoothingTime	= 0.5f;

	public float fovSpeed = 0.1f;
	public float rotSpeed = 0.1f;
	public float posSpeed = 0.1f;

	public Transform rootTransform;
	public RuntimeAnimatorController menuAnimController;

	Camera mainCamera;
	Camera uiMainCamera;
	string requestedCategory;
	bool onlyIdle;

	private GladiatorLoader loader;
	RecycleBin<GameObject> loadedGladiators;

	// camera transition
	bool smootCameraChange = false;
	float wantedPos;
	float wantedAngle;
	float wantedFov;
	
	LoadAssetRequest currentCharacterRequest = null;
	AbstractCharacter requestedCharacter = null;
	AbstractCharacter wantedCharacter = null;

	/// <summary>
	/// Both arrays are indexed by (int)EquipmentClass, with one slot per class. equipmentsRequest
	/// holds the load in progress for a class, and wantedEquipments holds the item queued next for
	/// it.
	/// </summary>
	SetEquipmentRequest[] equipmentsRequest = new SetEquipmentRequest[(int)EquipmentClass.NUMCLASSES];
	VisualItem[] wantedEquipments = new VisualItem[(int)EquipmentClass.NUMCLASSES];

	void Start () {
		// This bin is handed to the loader below so that disposed gladiators land in it, and it is
		// detached from the loader again in OnDestroy.
		loadedGladiators = new RecycleBin<GameObject> (10, "Gladiators");
		loader = SingletonMonobehavior<GladiatorLoader>.Instance;
		// Creates the loader singleton when no instance exists yet, then reads it again.
		if (loader == null) {
			SingletonMonobehavior<GladiatorLoader>.CreateInstance ();
			loader = SingletonMonobehavior<GladiatorLoader>.Instance;
		}
        loader.SetGladiatorBin(loadedGladiators);
	}

	public Camera currentCamera{
		get{ 
			return mainCamera;
		}
	}

	public void ResetRenderStage(){
		if (mainCamera) {
			mainCamera.enabled = false;			
			mainCamera = null;
		}

		transform.FindChild ("Light").GetComponent <Light>().enabled = false;

		ResetWantedEquipments ();
		wantedCharacter = null;
		smootCameraChange = false;
		onlyIdle = true;
	}

	void ResetWantedEquipments(){
		for (int i = 0; i < wantedEquipments.Length; i++) {
			wantedEquipments[i] = null;
		}
		for (int i = 0; i < equipmentsRequest.Length; i++)	{
			if (equipmentsRequest[i] != null){
				equipmentsRequest[i].Cancel();
				equipmentsRequest[i] = null;
			}
		}
	}

	public void InitRenderStage (string mainCameraName, bool useOnlyIdle = true) {
		// Puts the model back at the origin with no rotation before the named child camera is
		// enabled.
		SetCharacterTransform (Vector3.zero, Vector3.zero);
		mainCamera = transform.FindChild (mainCameraName).GetComponent <Camera>();
		mainCamera.enabled = true;

		transform.FindChild ("Light").GetComponent <Light>().enabled = true;

		wantedCharacter = null;
		smootCameraChange = false;
		onlyIdle = useOnlyIdle;
	}

	public void UpdateBoxerAnim(){
		// Returns when no model is parented yet; otherwise the first child is taken as the loaded
		// character.
		if (rootTransform.childCount == 0)
			return;
		
		Transform boxer = rootTransform.GetChild(0);
		Animator a = boxer.GetComponent <Animator>();
		
		if (a.runtimeAnimatorController == null){
			a.runtimeAnimatorController = menuAnimController;
		}
		// Training plays only when the requested character is training and the stage was
		// initialised with useOnlyIdle false; every other case plays Idle.
		if (!requestedCharacter.IsTraining() || onlyIdle) {
			a.Play ("Idle");
		} else {
			a.Play("Training");
		}
	}

	public void HideCharacter(){
		// Without an active camera the stage is off, so visibility is left as it is.
		if (mainCamera != null)
			rootTransform.gameObject.SetActive (false);
	}
	
	public void ShowCharacter(){
		if (mainCamera != null)
			rootTransform.gameObject.SetActive (true);
	}

	public Camera ActivateCamera(string cameraName, bool activate){
		Camera cam = transform.FindChild (cameraName).GetComponent <Camera>();
		cam.enabled = activate;
		return cam;
	}

	/// <summary>
	/// The fov argument is applied as the camera's orthographicSize. With smooth set, only the
	/// targets are stored and Update eases toward them; otherwise they are applied at once.
	/// </summary>
	public void Zoom(float rotY, float posY, float fov, bool smooth = false){
		Vector3 rot = rootTransform.transform.localRotation.eulerAngles;
		Vector3 pos = rootTransform.transform.localPosition;

		rot.y = rotY;
		pos.y = posY;
		wantedPos = posY;
		wantedAngle = rotY;
		wantedFov = fov;

		if (smooth) {
			smootCameraChange = true;
		} else {
			mainCamera.orthographicSize = fov;
			SetCharacterTransform (pos, rot);
		}
	}
	
	public void ChangeCharacter (AbstractCharacter character){
		wantedCharacter = character;
	}

	public void SetEquipment (VisualItem visual){
		GladiatorAvatar avatar = GetCurrentAvatar ();
		if (avatar == null) {
			return;
		}
		
		// Ignored when no avatar is loaded. A later call for the same equipment class replaces an
		// item that UpdateSwitchEquipments has not yet picked up.
		wantedEquipments[(int)visual.item.equipmentClass] = visual;
	}

	void ResetPendingEquip(){
	}

	void SetCharacterTransform(Vector3 pos, Vector3 rot){
		rootTransform.localPosition = pos;
		rootTransform.localEulerAngles = rot;
	}
	
	void SmoothZoom(){
		Vector3 characterRotation = rootTransform.transform.localEulerAngles;
		Vector3 characterPos = rootTransform.transform.localPosition;
		
		// Each frame closes a fraction of the remaining gap equal to Time.deltaTime times the
		// speed. For example, rotSpeed 0.1 at 60 fps closes about 0.17% per frame.
		characterRotation.y = Mathf.Lerp (characterRotation.y, wantedAngle, Time.deltaTime * rotSpeed);
		characterPos.y = Mathf.Lerp (characterPos.y, wantedPos, Time.deltaTime * posSpeed);
		float cameraFov = Mathf.Lerp (mainCamera.orthographicSize,  wantedFov, Time.deltaTime * fovSpeed);
		
		// Once the angle is within 1 degree and the position and size are within 0.01, the values
		// snap to the targets and the transition ends. Without the snap, Lerp would keep
		// approaching the targets and never reach them exactly.
		if ( Mathf.Abs (characterRotation.y - wantedAngle) < 1f &&
		    Mathf.Abs (characterPos.y - wantedPos) < 0.01f &&
		    Mathf.Abs (cameraFov - wantedFov) < 0.01f) {
			
			characterRotation.y = wantedAngle;
			characterPos.y = wantedPos;
			cameraFov = wantedFov;
			
			smootCameraChange = false;
		}
		
		mainCamera.orthographicSize = cameraFov;
		SetCharacterTransform (characterPos, characterRotation);
	}
	
	void Update(){
		if (smootCameraChange) {
			SmoothZoom();
		}
		// Character switching runs first, so equipment loading uses the requestedCharacter set in
		// this same frame.
		UpdateSwitchCharacter ();
		UpdateSwitchEquipments ();
	}
	
	void OnDestroy(){
		DisposeCharacter ();
        loader.SetGladiatorBin (null);
	}

	void UpdateSwitchCharacter(){
		// While a load is pending, no new switch starts; a change to wantedCharacter is handled
		// after this request finishes.
		if (currentCharacterRequest != null) {
			if (currentCharacterRequest.isDone) {
				GameObject assetCharacter = currentCharacterRequest.asset;
				if (assetCharacter != null){
					assetCharacter.transform.parent = rootTransform;
					assetCharacter.transform.localPosition = Vector3.zero;
					assetCharacter.transform.localRotation = Quaternion.identity;
				}
				
				// The model is shown only if the caller still wants this character. If the wanted
				// character changed in the meantime, the next Update disposes this model and loads
				// the new one.
				if (wantedCharacter != null && wantedCharacter == requestedCharacter){
					ShowCharacter ();
					UpdateBoxerAnim ();
				}
				
				currentCharacterRequest = null;
			}
		} else if (wantedCharacter != requestedCharacter) {
			// When a model exists, disposing also clears requestedCharacter, which is then set to
			// wantedCharacter. A null wantedCharacter leaves the stage empty.
			DisposeCharacter ();
			HideCharacter ();
			if(wantedCharacter != null){
				currentCharacterRequest = loader.LoadFullGladiatorAsync (wantedCharacter);
			}
			
			requestedCharacter = wantedCharacter;
		}
	}
	
	void DisposeCharacter(){
		if (rootTransform.childCount > 0) {
			Transform oldBoxer = rootTransform.GetChild(0);
			// Unparented before disposal, so that childCount and GetChild(0) no longer find it.
			oldBoxer.parent = null;
			requestedCharacter = null;
			loader.DisposeGladiator (oldBoxer.gameObject);
		}
	}
	
	GladiatorAvatar GetCurrentAvatar(){
		if (rootTransform.childCount == 0) 
			return null;
		
		return rootTransform.GetComponentInChildren<GladiatorAvatar> ();
	}
	
	GameObject GetCurrentObject(){
		if (rootTransform.childCount == 0) 
			return null;
		
		return rootTransform.GetChild (0).gameObject;
	}
	
	void SetEquipmentInternal(VisualItem visual, GameObject go){
		GladiatorAvatar avatar = GetCurrentAvatar ();

		if (avatar != null) {
			avatar.SetEquipment (go, visual.item.equipmentClass, loader.GetBinForClass(visual.item.equipmentClass), false);
		}
	}
	
	void UpdateSwitchEquipments(){
		if (requestedCharacter == null) {
			return;
		}
		
		// Advances each running request first; a request that reports no further step is finished
		// and its slot is freed.
		for(int i = 0; i < equipmentsRequest.Length; i++){
			SetEquipmentRequest r = equipmentsRequest[i];
			
			if (r != null && !r.MoveNext ()){
				equipmentsRequest[i] = null;
			}
		}
		
		for (int i = 0; i < wantedEquipments.Length; i++){
			VisualItem newEquipment = wantedEquipments [i];
			
			if (newEquipment == null)
				continue;
			
			// A free slot starts loading the queued item for requestedCharacter against the
			// current model. A busy slot keeps the queued item waiting, unless that item is the
			// one already in progress, in which case it is dropped as a duplicate.
			if (equipmentsRequest[i] == null){
				LoadAssetRequest r = loader.LoadEquipmentAsync (newEquipment.item.model, newEquipment.item.equipmentClass, requestedCharacter);
				equipmentsRequest[i] = new SetEquipmentRequest(wantedEquipments[i], r, GetCurrentObject ());
				wantedEquipments[i] = null;
			}else if(newEquipment == equipmentsRequest[i].visual){
				wantedEquipments[i] = null;
			}
		}
	}
}
