/*
 * Holds a component's list of named attachment points, each tied to a reference bone. A point on
 * the Root bone uses this GameObject itself as its node, while any other point gets a new empty
 * GameObject. Only those created nodes are destroyed when points are cleared or removed.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class MountPoints : MonoBehaviour {
	[HideInInspector]
	public List<MountPoint> mountPoints = new List<MountPoint>();

	public MountPoint GetMP(string name) {
		if(mountPoints != null) {
			foreach(MountPoint mp in mountPoints) {
				// Points whose node has been destroyed are skipped, and the first live match wins.
				if(mp.nodeObject != null && mp.name == name) {
					return mp;
				}
			}
		}
		return null;
	}

	public void Clear() {
		if(mountPoints != null) {
			foreach(MountPoint mp in mountPoints) {
				if(mp.nodeObject != null && mp.bone != ReferenceBone.Root) {
					Destroy(mp.nodeObject);
				}
			}
			
			mountPoints.Clear();
		}
	}

	public Transform GetRootBone() {
		Animator animator = GetComponent<Animator>();
		return animator.GetBoneTransform(HumanBodyBones.Hips);
	}

	public MountPoint AddMountPoint(string name = "", ReferenceBone refBone = ReferenceBone.Root) {
		MountPoint mp = new MountPoint();

		if(refBone != ReferenceBone.Root) {
			GameObject mpgo = new GameObject("MP_" + name);
			mpgo.transform.localPosition = Vector3.zero;
			mpgo.transform.localRotation = Quaternion.identity;
			mpgo.transform.localScale = Vector3.one;
			mpgo.layer = this.gameObject.layer;
			mp.nodeObject = mpgo;
		} else {
			mp.nodeObject = this.gameObject;
		}
		
		mp.name = name;
		mp.rootTransform = this.transform;
		mp.SetBone(refBone);
		mountPoints.Add(mp);
		return mp;
	}

	public void RemoveAt(int index) {
		if(mountPoints[index].bone == ReferenceBone.Root) {
			// Root mount points reuse this game object as their node, so it is left in place.
		} else if(Application.isEditor) {
			// Destroy doesn't work in edit mode, and this component also runs there.
			Object.DestroyImmediate(mountPoints[index].nodeObject);
		} else {
			Destroy(mountPoints[index].nodeObject);
		}

		mountPoints.RemoveAt(index);
	}
}
