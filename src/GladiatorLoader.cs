/*
 * Loads gladiator and equipment prefabs from Resources asynchronously and turns them into pooled
 * instances through request objects. Loads are started by path and never duplicated while one is
 * in flight. Each frame, Update moves finished loads into an ArcCache and polls every pending
 * request. A polled request asks for an instance: the first successful attempt instantiates the
 * cached prefab into a recycle bin under the asset's name, and a later poll pops it from there, so
 * an instance usually appears a frame or two after its load completes. A full-gladiator request
 * waits for its body and equipment requests, then mounts the equipment on the body.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A request is polled by the loader's Update until keepWaiting turns false. MoveNext returns
/// isDone, so its callers poll it until it returns true; it is not meant to be yielded.
/// </summary>
public abstract class LoadAssetRequest : IEnumerator
{
    private GameObject loadedAsset;
    public readonly string assetPath;
    public readonly string assetName;
    private bool cancelled;
    

    protected abstract bool keepWaiting { get; }

    public LoadAssetRequest(string theAsset, string theAssetPath) {
        assetPath = theAssetPath;
        assetName = theAsset;
    }


    public object Current
    {
        get { return null; }
    }


    public void Reset() { }


    public bool isCancelled {
        get { return cancelled; }
    }


    public bool isDone {
        // Done as soon as any of three holds: the request was cancelled, an asset was produced, or
        // there is no name to load.
        get { return isCancelled || asset != null || assetName == null; }
    }


    public bool MoveNext()
    {
        return isDone;
    }

    public GameObject asset {
        get  { return loadedAsset; }
        protected set { loadedAsset = value; }
    }

    public void Cancel() {
        cancelled = true;
    }


    /// <summary>
    /// Returns true while the request should stay in the loader's pending list. A cancelled request
    /// runs OnCancelled here and is then dropped. Otherwise the answer comes from keepWaiting,
    /// whose getters in this file also fetch and store the asset.
    /// </summary>
    internal bool Update()
    {
        if (cancelled)
        {
            this.OnCancelled();
            return false;
        }

        return this.keepWaiting;
    }

    protected virtual void OnCancelled() { }
}


public class GladiatorLoader : SingletonMonobehavior<GladiatorLoader> {
	/// <summary>
	/// Supplied from outside through SetGladiatorBin and needed before any gladiator request is
	/// polled, since GetAssetInternal pops from it.
	/// </summary>
	RecycleBin<GameObject> gladiatorBin;
	RecycleBin<GameObject> weaponsBin;
	RecycleBin<GameObject> shieldsBin;
	RecycleBin<GameObject> helmetsBin;
	RecycleBin<GameObject> armoursBin;
	/// <summary>
	/// Resource loads in flight, keyed by asset path, so a path already loading isn't requested
	/// again.
	/// </summary>
	Dictionary<string, ResourceRequest> loadingRequests;
	ArcCache<Object> loadedAssets;
    List<LoadAssetRequest> pendingRequests;
    /// <summary>
    /// Keys of finished loads are collected during the dictionary walk and removed afterwards,
    /// because a Dictionary can't be changed while it is enumerated.
    /// </summary>
    List<string> toRemove;

	public int prefabCacheSize = 20;
	public int gladiatorCacheSize = 15;
	public int equipmentCacheSize = 10;

	protected override void Awake() {
		base.Awake();
		weaponsBin = new RecycleBin<GameObject>(equipmentCacheSize, "Weapons");
		shieldsBin = new RecycleBin<GameObject>(equipmentCacheSize, "Shields");
		helmetsBin = new RecycleBin<GameObject>(equipmentCacheSize, "Helmets");
		armoursBin = new RecycleBin<GameObject>(equipmentCacheSize, "Armours");

		loadedAssets = new ArcCache<Object>(prefabCacheSize);
		loadingRequests = new Dictionary<string, ResourceRequest>();
		pendingRequests = new List<LoadAssetRequest>();
        toRemove = new List<string>();
    }
	
	void OnDestroy() {
		weaponsBin.Clear();
		shieldsBin.Clear();
		helmetsBin.Clear();
		armoursBin.Clear();
		loadedAssets.Clear();
	}

    public void SetGladiatorBin(RecycleBin<GameObject> bin) {
		gladiatorBin = bin;
	}

	public LoadAssetRequest LoadFullGladiatorAsync(AbstractCharacter character) {
        // Index 0 must be the body request: ConfigureAvatar reads the body from requests[0] and
        // treats every later entry as equipment.
        List<LoadAssetRequest> theRequests = new List<LoadAssetRequest>(6);

        theRequests.Add(LoadGladiatorAsync(character.Model));

        for (EquipmentClass equipClass = EquipmentClass.FIRST; equipClass < EquipmentClass.NUMCLASSES; equipClass++) {
			string itemModel = character.visualItems.GetByItemClass(equipClass).item.model;
			// Classes with no model add no request, and ConfigureAvatar leaves their slots
			// untouched.
			if(string.IsNullOrEmpty(itemModel)) {
				continue;
			}

            theRequests.Add(LoadEquipmentAsync(itemModel, equipClass, character));
        }
        LoadGladiatorFullRequest req = new LoadGladiatorFullRequest(character.Model, theRequests);
        // The child requests are already in pendingRequests ahead of this one, so the backward
        // poll in Update checks this request before them each frame.
        pendingRequests.Add(req);
        return req;
	}

	public LoadAssetRequest LoadGladiatorAsync(string model) {
        Debug.LogFormat("Loading gladiator {0}", model);
		string assetPath;
		// The folder is chosen by the model name's first letter: a name starting with "M" loads
		// from Male, anything else from Female.
		if(model.StartsWith("M")) {
			assetPath = "Models/Gladiators/Male/" + model;
		} else {
			assetPath = "Models/Gladiators/Female/" + model;
		}

		LoadAssetFromResources(assetPath);

        LoadGladiatorRequest req = new LoadGladiatorRequest(model, assetPath);
        pendingRequests.Add(req);
        return req;
	}

	public LoadAssetRequest LoadEquipmentAsync(string asset, EquipmentClass equipClass, AbstractCharacter character) {
		if (asset != null) {
            Debug.LogFormat("Loading equipment {0} class {1}", asset, equipClass);
            string assetName;
			// Armour, gauntlets and greaves have per-gender file names, built by GetArmourName.
			if(equipClass == EquipmentClass.GAUNTLET ||
			   equipClass == EquipmentClass.GREAVE ||
			   equipClass == EquipmentClass.ARMOUR) {
				assetName = GetArmourName(asset, character);
			} else {
				assetName = asset;
			}

			string assetPath = GetAssetPath(assetName, equipClass);
			LoadAssetFromResources(assetPath);

            LoadEquipmentRequest req = new LoadEquipmentRequest(assetName, assetPath, equipClass);
            pendingRequests.Add(req);
            return req;
        }
        return null;
	}

    public RecycleBin<GameObject> GetBinForClass(EquipmentClass equipClass) {
		switch(equipClass) {
			case EquipmentClass.WEAPON:
				return weaponsBin;
			case EquipmentClass.FIRST:
				return shieldsBin;
			case EquipmentClass.HELMET:
				return helmetsBin;
		}
		// Armour, gauntlets, greaves and any other class share armoursBin.
		return armoursBin;
	}

    public string GetAssetPath(string assetName, EquipmentClass equipClass) {
        string assetPath = null;
        switch (equipClass) {
            case EquipmentClass.WEAPON:
                assetPath = "Models/Weapons/" + assetName;
                break;
            case EquipmentClass.FIRST:
                assetPath = "Models/Shields/" + assetName;
                break;
            case EquipmentClass.HELMET:
                assetPath = "Models/Helmets/" + assetName;
                break;
            case EquipmentClass.ARMOUR:
                assetPath = "Models/Armours/" + assetName;
                break;
            case EquipmentClass.GAUNTLET:
                assetPath = "Models/Armours/" + assetName;
                break;
            case EquipmentClass.GREAVE:
                assetPath = "Models/Armours/" + assetName;
                break;
        }

        return assetPath;
    }

    public string GetArmourName(string asset, AbstractCharacter character) {
        if (asset == null)
            return null;

        if (character.Model.EndsWith("fat")) {
            // Example: Gender M and asset Chain give "M_Chain", or "M_Chain_F" when the model name
            // ends in "fat".
            return string.Format("{0}_{1}_F", character.Gender, asset);
        }

        return string.Format("{0}_{1}", character.Gender, asset);
    }

    public void DisposeEquipments(GladiatorAvatar avatar) {
		for(EquipmentClass equipClass = EquipmentClass.FIRST; equipClass < EquipmentClass.NUMCLASSES; equipClass++) {
			// Mounting null empties each slot and parks the old item inactive in its class bin.
			avatar.SetEquipment(null, equipClass, GetBinForClass(equipClass));
		}
	}

	public void DisposeGladiator(GameObject gladiator) {
		if(gladiator != null) {
			GladiatorAvatar avatar = gladiator.GetComponent<GladiatorAvatar>();
			for(EquipmentClass equipClass = EquipmentClass.FIRST; equipClass < EquipmentClass.NUMCLASSES; equipClass++) {
				avatar.SetEquipment(null, equipClass, GetBinForClass(equipClass));
			}

            gladiator.SetActive(false);
			// The body is unparented and its animator controller cleared before pooling, so it
			// carries no scene parent or animation state into its next use.
			gladiator.transform.parent = null;
            gladiator.GetComponent<Animator>().runtimeAnimatorController = null;

            // Adding may destroy the oldest pooled body if the bin goes over its size.
            gladiatorBin.Add(avatar.gameObject);
		}
	}

    private void LoadAssetFromResources(string assetPath) {
        if (loadedAssets.Contains(assetPath)) {
            return;
        }

        ResourceRequest req;
        if (loadingRequests.TryGetValue(assetPath, out req)) {
            return;
        }

        Debug.LogFormat("Loading asset {0} from resources", assetPath);
        req = Resources.LoadAsync(assetPath);
        loadingRequests.Add(assetPath, req);
    }


    private void Update()
    {
        // The keys list are the file path of the new asset
        foreach(KeyValuePair<string, ResourceRequest> keyvalue in loadingRequests) {
			ResourceRequest req = keyvalue.Value;
			// A finished load is cached even if its asset is null. Instantiate then throws in
			// GetAssetInternal, which logs the error and returns null.
			if(req.isDone) {
				loadedAssets.Add(keyvalue.Key, req.asset);
                toRemove.Add(keyvalue.Key);
			}
		}

        foreach (string remove in toRemove) {
            loadingRequests.Remove(remove);
        }
        toRemove.Clear();

        // Walks backwards so RemoveAt doesn't shift entries still to be visited.
        for (int i = pendingRequests.Count - 1; i >= 0; i--)
        {
            if (!pendingRequests[i].Update()) {
                pendingRequests.RemoveAt(i);
            }
        }
    }


    internal GameObject GetGladiatorAsset(string assetName, string assetPath) {
        // Gladiator instances are not marked DontDestroyOnLoad, while equipment instances are,
        // through the default argument.
        return GetAssetInternal(assetName, assetPath, gladiatorBin, false);
    }

    internal GameObject GetEquipmentAsset(string assetName, string assetPath, EquipmentClass itemClass) {
        return GetAssetInternal(assetName, assetPath, GetBinForClass(itemClass));
    }

    internal GameObject ConfigureAvatar(IList<LoadAssetRequest> requests) {
        GameObject newAsset = requests[0].asset;
        // The body may have been parked inactive in its bin.
        if (!newAsset.activeSelf) {
            newAsset.SetActive(true);
        }

        GladiatorAvatar avatar = newAsset.GetComponent<GladiatorAvatar>();
        for(int i = 1; i < requests.Count; i++) {
            LoadEquipmentRequest req = requests[i] as LoadEquipmentRequest;
            // Every entry after index 0 is cast to LoadEquipmentRequest. The item that was in each
            // slot goes to that class's bin.
            avatar.SetEquipment(req.asset, req.itemClass, GetBinForClass(req.itemClass));
        }

        return newAsset;
    }

    private GameObject GetAssetInternal(string assetName, string assetPath, RecycleBin<GameObject> bin, bool dontDestroy = true) {
        // A pooled instance with a matching name is reused first. Names match because newly
        // created instances are renamed to assetName below.
        GameObject newAsset = bin.Pop(assetName);
        if (newAsset != null) {
            return newAsset;
        }

        if (loadedAssets.Contains(assetPath)) {
            Object prefabObject = loadedAssets.Lookup(assetPath);
            try {
                newAsset = Instantiate(prefabObject) as GameObject;
            } catch (System.Exception e) {
                Debug.LogException(e);
                Debug.LogErrorFormat("Cannot load {0} from resources", assetPath);
                return null;
            }

            if (dontDestroy) {
                DontDestroyOnLoad(newAsset);
            }
            newAsset.name = assetName;
            // The new instance goes into the bin instead of being returned, so the caller gets
            // null now and pops it on its next poll.
            bin.Add(newAsset);
        } else {
            // The prefab may have been dropped from the ArcCache since its load finished, so the
            // load is started again and the caller keeps waiting.
            LoadAssetFromResources(assetPath);
        }
        
            
        return null;
    }



    private class LoadEquipmentRequest : LoadAssetRequest
    {
        public readonly EquipmentClass itemClass;
        private LoadAssetRequest assetRequest;

        public LoadEquipmentRequest(string theAsset, string theAssetPath, EquipmentClass theClass) : base(theAsset, theAssetPath) {
            itemClass = theClass;
        }

        protected override bool keepWaiting
        {
            get
            {
                // An empty name ends polling with no asset.
                if (string.IsNullOrEmpty(assetName)) {
                    return false;
                }

                // This getter has a side effect: each poll tries to fetch an instance and stores
                // the result in asset.
                asset = GladiatorLoader.Instance.GetEquipmentAsset(assetName, assetPath, itemClass);
                return asset == null;
            }
        }
    }

    private class LoadGladiatorRequest : LoadAssetRequest
    {
        public LoadGladiatorRequest(string theAsset, string theAssetPath) : base(theAsset, theAssetPath) {
        }

        protected override bool keepWaiting
        {
            get
            {
                asset = GladiatorLoader.Instance.GetGladiatorAsset(assetName, assetPath);
                return asset == null;
            }
        }
    }

    private class LoadGladiatorFullRequest : LoadAssetRequest
    {
        private List<LoadAssetRequest> assetRequests;

        /// <summary>
        /// assetPath is null because this request only gathers the others.
        /// </summary>
        public LoadGladiatorFullRequest(string theAsset, List<LoadAssetRequest> allRequests) : base(theAsset, null) {
            assetRequests = allRequests;
        }

        protected override bool keepWaiting
        {
            get
            {
                bool finished = true;
                for(int i = 0; i < assetRequests.Count; i++) {
                    // Cancelled children count as done here, since isDone includes isCancelled.
                    finished &= assetRequests[i].isDone;
                }

                if (finished) {
                    asset = GladiatorLoader.Instance.ConfigureAvatar(assetRequests);
                    assetRequests.Clear();
                }
                return !finished;
            }
        }

        protected override void OnCancelled()
        {
            // Cancels each child, so each one returns false on its next Update and leaves the
            // pending list without producing an instance.
            foreach(LoadAssetRequest req in assetRequests) {
                req.Cancel();
            }
            assetRequests.Clear();
        }
    }
}
