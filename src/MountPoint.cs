/*
 * A named attachment point on an animated avatar. nodeObject is the transform that attached
 * objects are parented to, gameObject is whatever is currently attached, and rootTransform carries
 * the Animator used to find human bones. SetBone moves the node under the chosen bone and keeps
 * its local offset.
 */
using System;
using UnityEngine;

[Serializable]
public class MountPoint
{
    public string name;
    public ReferenceBone bone;

    public GameObject nodeObject;
    public GameObject gameObject;   // Note: Gladiator should be unaccessible (it will be destroyed)
    public Transform rootTransform; // Note: Gladiator should be here

    public Transform GetRootBone()
    {
        // Requires an Animator on rootTransform, and returns its hips bone as the skeleton root.
        Animator a = rootTransform.GetComponent<Animator>();
        return a.GetBoneTransform(HumanBodyBones.Hips);
    }

    public void SetBone(ReferenceBone b)
    {
        // bone is recorded before any check, so it is already set even if the Animator lookup
        // below fails.
        bone = b;

        // Saved before reparenting, because assigning parent keeps the world pose and would alter
        // these local values.
        Vector3 pos = nodeObject.transform.localPosition;
        Quaternion rot = nodeObject.transform.localRotation;

        // For Root only the bone is recorded and the node stays where it is.
        if (b != ReferenceBone.Root)
        {
            Animator animator = rootTransform.GetComponent<Animator>();
            if (animator == null)
            {
                Debug.LogError("Cannod find Animator component. Cannot map human bones");
                return;
            }

            // Casts ReferenceBone to HumanBodyBones, so the two enums share numbering for every
            // bone except Root.
            Transform bone3d = animator.GetBoneTransform((HumanBodyBones)b);
            nodeObject.transform.parent = bone3d;

            // Restore local pos and rot
            nodeObject.transform.localPosition = pos;
            nodeObject.transform.localRotation = rot;
        }
    }
}
