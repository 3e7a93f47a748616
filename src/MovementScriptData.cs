using UnityEngine;

[CreateAssetMenu]
public class MovementScriptData : ScriptableObject
{
	/// <summary>
	/// Serialized defaults only; values saved in the asset override them.
	/// </summary>
	public float strifeBlend = 0.5f;
	public float kErrorClamp = 5.0f;
	
	/// <summary>
	/// A value of 0 turns the range check off, so the fighter always engages.
	/// </summary>
	public float engageRange = 0.0f;	// range to start walking towards the opponent (infinity, ignored if 0)
	public float engageDist = 0.0f;		// final distance to keep from the opponent once the engage range is reached
	public float looakAtOffset = 0.0f;
	public float strifeDamp = 0.0f;
	public float strifeTimer = 0.0f;
	
	public float minHitStrength = 0.0f;
	public float maxHitStrength = 0.0f;
}
