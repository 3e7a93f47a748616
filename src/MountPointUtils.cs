/*
 * Rebinds skinned meshes to a different skeleton by matching bones by name, and copies one set of
 * mount points onto another. BindBones maps every transform under a root by name, and Remap then
 * swaps each renderer's bones for their same-named counterparts. Copy makes the destination list
 * match the source in count, names, bones and node local poses.
 */
using UnityEngine;

using System.Collections.Generic;

using DataModel;

public static class MountPointUtils
{
    public static void BindSkinned(Transform target, Transform newRoot)
    {
        SkinnedMeshRenderer[] rendereds = target.GetComponentsInChildren<SkinnedMeshRenderer>();
        if (rendereds.Length > 0) 
        {
            BindBones(rendereds, newRoot);
        }
    }

    public static void BindBones(SkinnedMeshRenderer[] renderers, Transform rootBone)
    {
        // This map is needed to redirect bones
        if (rootBone != null && renderers != null && renderers.Length > 0) 
        {
            // Every name in the hierarchy becomes a key; Dictionary.Add throws if two transforms
            // under rootBone share a name.
            Dictionary<string, Transform> map = new Dictionary<string, Transform>(54);
            MapBonesRecursive(map, rootBone);
            foreach (SkinnedMeshRenderer skinned in renderers)
            {
                // Each renderer is remapped against the same map of the target skeleton.
                Remap(map, skinned);
            }
        }
    }

    public static void MapBonesRecursive(Dictionary<string, Transform> map, Transform t)
    {
        map.Add(t.name, t);
        for (int i = 0; i < t.childCount; ++i)
            MapBonesRecursive(map, t.GetChild(i));
    }

    public static void Remap(Dictionary<string, Transform> map, SkinnedMeshRenderer skinned)
    {
        if (skinned != null)
        {
            // Build new bone references
            List<Transform> newBones = new List<Transform>();
            foreach (Transform t in skinned.bones)
            {
                // Missing bones are logged but not added, which leaves newBones shorter than the
                // original list.
                if (map.ContainsKey(t.name))
                {
                    newBones.Add(map[t.name]);
                }
                else
                {
                    Debug.LogErrorFormat("Missing bone: {0}", t.name);
                }
            }

            // Commits only when every bone was found, so a renderer with any missing bone keeps
            // its old binding unchanged.
            if (newBones.Count == skinned.bones.Length)
            {
                skinned.bones = newBones.ToArray();
                // The renderer's root bone is swapped for the same-named bone from the map.
                skinned.rootBone = map[skinned.rootBone.name];
            }
        }
    }

    public static void Copy(MountPoints dest, MountPoints source)
    {
        for (int i = 0, count = source.mountPoints.Count; i < count; ++i)
        {
            MountPoint srcMount = source.mountPoints[i];

            MountPoint destMount;
            // Missing destination entries are created; existing ones are reused and updated in
            // place.
            if (i >= dest.mountPoints.Count)
            {
                destMount = dest.AddMountPoint(srcMount.name, srcMount.bone);
            }
            else
            {
                destMount = dest.mountPoints[i];
                // A root mount point's node is the avatar itself, so a bone mount needs a node of its own.
                if (destMount.bone == ReferenceBone.Root && srcMount.bone != ReferenceBone.Root)
                    destMount.nodeObject = new GameObject("MP_" + srcMount.name);

                destMount.name = srcMount.name;
                destMount.SetBone(srcMount.bone);
            }

            // Setup mount point go pos and rot
            destMount.nodeObject.name = srcMount.nodeObject.name;
            Transform t = destMount.nodeObject.transform;

            // Local values are copied, so each node takes the source offset relative to its new
            // parent bone.
            t.localPosition = srcMount.nodeObject.transform.localPosition;
            t.localRotation = srcMount.nodeObject.transform.localRotation;
        }

        // Trims surplus entries from the end backward, so each removal leaves the lower indices
        // valid.
        for (int i = dest.mountPoints.Count - 1; i >= source.mountPoints.Count; --i)
            dest.RemoveAt(i);
    }
}
