using UnityEngine;

/// <summary>
/// What a weapon or shield prefab is made of and how big it is, for its sounds and hit effects.
/// </summary>
public class ItemProperties : MonoBehaviour
{
	public enum PropMaterial
	{
		Wood,
		Metal,
	}

	public enum Dimension
	{
		Small,
		Normal,
		Large,
	}

	public PropMaterial surface;
	public Dimension dimension;
}
