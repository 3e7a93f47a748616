/*
 * Builds a character's named mount points from its avatar data and swaps equipment instances in
 * and out of them. SetAvatar or UpdateAvatar rebuilds the points. SetEquipment maps an equipment
 * class or slot name to a point and hands off to MountItem, which detaches the current item and
 * then attaches the new instance through its MountHandle.
 */
using UnityEngine;

public class GladiatorAvatar : MountPoints {
	const string WEAPON_SLOT = "WEAPON";
	const string SHIELD_SLOT = "SHIELD";
	const string HELMET_SLOT = "HELMET";
	const string ARMOUR_SLOT = "ARMOUR";
	const string GAUNTLET_SLOT = "GAUNTLETS";
	const string GREAVE_SLOT = "GREAVES";

    [HideInInspector]
	public GladiatorAvatarData avatar = null;
	bool disableHairWithHelmet = true;
	
	public void SetAvatar(GladiatorAvatarData data) {
		// The old points are cleared only when different data is assigned.
		if(avatar != data) {
			if(mountPoints != null) {
				mountPoints.Clear();
			}
		}

		avatar = data;
		SetupMountPoints();
	}

	public void UpdateAvatar() {
		if(mountPoints != null) {
			mountPoints.Clear();
		}
		SetupMountPoints();
	}

	public void SetupMountPoints() {
		if(avatar == null)
			return;
		
		foreach (GladiatorAvatarData.MountPoint avatarMP in avatar.mountPoints) {
			MountPoint mp = AddMountPoint(avatarMP.name, avatarMP.refBone);
			// Root points reuse this object as their node, so its own position and rotation are
			// left alone.
			if(avatarMP.refBone != ReferenceBone.Root) {
				mp.nodeObject.transform.localPosition = avatarMP.pos;
				mp.nodeObject.transform.localRotation = Quaternion.Euler(avatarMP.euler);
			}
		}
	}

	public GameObject GetItem(EquipmentClass equipClass) {
		// Returns null while no points exist, for example before any avatar data has been set.
		if(mountPoints != null && mountPoints.Count > 0) {
			MountPoint mp = GetMountPoint(equipClass);
			return mp.gameObject;
		}
		return null;
	}

	public void SetEquipment(GameObject prefab, EquipmentClass equipClass, RecycleBin<GameObject> bin = null, bool destroy = false) {
		MountPoint mp = GetMountPoint(equipClass);
		MountItem(prefab, mp, destroy, bin);
	}

	public void SetEquipment(GameObject prefab, string mpName, RecycleBin<GameObject> bin = null, bool destroy = false) {
		MountPoint mp = GetMP(mpName);
		MountItem(prefab, mp, destroy, bin);
	}
	
	public MountPoint GetMountPoint(EquipmentClass equipClass) {

		switch(equipClass) {
			case EquipmentClass.WEAPON:
				return GetMP(WEAPON_SLOT);
			// FIRST is the shield slot. Classes with no case here get null.
			case EquipmentClass.FIRST:
				return GetMP(SHIELD_SLOT);
			case EquipmentClass.HELMET:
				return GetMP(HELMET_SLOT);
			case EquipmentClass.ARMOUR:
				return GetMP(ARMOUR_SLOT);
			case EquipmentClass.GAUNTLET:
				return GetMP(GAUNTLET_SLOT);
			case EquipmentClass.GREAVE:
				return GetMP(GREAVE_SLOT);
		}

		return null;
	}

	public void EnableColliders(bool enable) {
		Collider col = GetComponent<Collider>();
		col.enabled = enable;
	}

	public void EnableItemColliders(bool enable) {
		foreach(MountPoint mp in mountPoints) {
			EnableItemCollider(mp.gameObject, enable);
		}
	}

	void EnableItemCollider(GameObject obj, bool enable) {
		// Items in inactive hierarchies are skipped, so their collider state stays as it was.
		if(obj != null && obj.activeInHierarchy) {
			Collider[] cols = obj.GetComponentsInChildren<Collider>();
			foreach(Collider col in cols) {
				col.enabled = enable;
			}
		}
	}

	public void MountItem(GameObject prefab, MountPoint mp, bool destroyInstance, RecycleBin<GameObject> bin) {
		GameObject mountedObject = mp.gameObject;
		if(mountedObject != null) {
			mountedObject.GetComponent<MountHandle>().Detach();
			mp.gameObject = null;

			// With neither destroyInstance nor a bin, the old item is only detached and stays
			// active in the scene.
			if(destroyInstance) {
				// Application.isEditor is also true in play mode inside the editor, so there the
				// removal is immediate as well.
				if(Application.isEditor) {
					Object.DestroyImmediate(mountedObject);
				} else {
					Destroy(mountedObject);
				}
			} else if(bin != null) {
				mountedObject.SetActive(false);
				bin.Add(mountedObject);
			}
		}

		if(prefab != null) {
			MountHandle inst = prefab.GetComponent<MountHandle>();
			inst.Attach(mp);
			if(!prefab.activeSelf) {
				prefab.SetActive(true);
			}
		}

		if(disableHairWithHelmet && mp.name == HELMET_SLOT) {
			Transform t = transform.FindChild("Hair");
			if(t != null) {
				// The Hair child is hidden while a helmet is mounted and shown again when the slot
				// is emptied with a null prefab.
				t.gameObject.SetActive(prefab == null);
			}
		}
	}
}
