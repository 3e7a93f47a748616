using UnityEngine;

/// <summary>
/// Bone a mount point hangs from: the humanoid bone of the same value, or Root for the avatar's
/// own object.
/// </summary>
public enum ReferenceBone
{
	Root = -1,
	Hips = (int)HumanBodyBones.Hips,
	LeftFoot = (int)HumanBodyBones.LeftFoot,
	RightFoot = (int)HumanBodyBones.RightFoot,
	Head = (int)HumanBodyBones.Head
}
