/*
 * Component on an attachable object that parents it under a mount point's node and rebinds its
 * skinned meshes to the bones of the new host. Detach undoes this and rebinds to its own
 * hierarchyRoot. position and rotation describe the grip point in the object's local space, and
 * Attach applies them negated and inverted.
 */
using UnityEngine;


public class MountHandle : MonoBehaviour
{
    /// <summary>
    /// The object's own skeleton, used for rebinding on Detach and for bone renaming.
    /// </summary>
    public Transform hierarchyRoot;
    
    MountPoint attachedTo;

    public Vector3 position = Vector3.zero;
    public Quaternion rotation = Quaternion.identity;

    void Awake()
    {
        attachedTo = null;
    }

    void OnEnable()
    {
    }

    public MountPoint mountPoint {
        get { return attachedTo; } 
        set { attachedTo = value; }
    }

    public void Detach()
    {
        // Does nothing when not attached, so calling it twice is harmless.
        if (attachedTo != null)
        {
            transform.parent = null;

            SkinnedMeshRenderer[] rendereds = GetComponentsInChildren<SkinnedMeshRenderer>();
            if (rendereds.Length > 0) 
            {
                MountPointUtils.BindBones(rendereds, hierarchyRoot);
            }

            // Clears the mount's reference as well, so the mount point shows up as empty.
            attachedTo.gameObject = null;
            attachedTo = null;
        }
    }

    public void Attach(MountPoint to)
    {
        Transform t = transform;
        
        to.gameObject = gameObject;

        // With an identity rotation, a handle position of (0,1,0) yields localPosition (0,-1,0),
        // which puts the grip point on the node's origin.
        t.parent = to.nodeObject.transform;
        t.localPosition = -position;
        t.localRotation = Quaternion.Inverse(rotation);
        attachedTo = to;

        SkinnedMeshRenderer[] rendereds = GetComponentsInChildren<SkinnedMeshRenderer>();
        if (rendereds.Length > 0) 
        {
            // Skinned meshes are rebound to the host's hips bone so they deform with the host
            // skeleton.
            MountPointUtils.BindBones(rendereds, to.GetRootBone());
        }
    }

    /// <summary>
    /// World-space location of the grip point.
    /// </summary>
    public Vector3 handlePos { get { return transform.TransformPoint(position); } }

    
    public void RenameBones() 
    {
        RenameBonesRecursive(hierarchyRoot);
    }

    public static void RenameBonesRecursive(Transform t)
    {
        // The prefix check makes repeated calls harmless: a transform named "Hips" becomes
        // "mixamorig:Hips" once and keeps that name after that.
        if (!t.name.StartsWith("mixamorig:"))
            t.name = "mixamorig:" + t.name;

        for (int i = 0; i < t.childCount; ++i)
            RenameBonesRecursive(t.GetChild(i));
    }
}
