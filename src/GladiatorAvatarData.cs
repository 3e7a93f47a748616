/*
 * Asset holding a gladiator avatar's named mount points, each with a reference bone and a local
 * position, rotation and scale.
 */
using System;

using UnityEngine;

using CYTEDEX;
using ZenlaTra.Utils;


[CreateAssetMenu]
public class GladiatorAvatarData : ScriptableObject
{
    /// <summary>
    /// Serializable, so the array can be edited and saved on the asset.
    /// </summary>
    [Serializable]
    public class MountPoint
    {
        public string name;
        public Vector3 pos;
        public Vector3 euler;
        public Vector3 scale;
        public ReferenceBone refBone;
    }

    public MountPoint[] mountPoints;
}
