using UnityEngine;

/// <summary>
/// Speech balloon showing one localised text.
/// </summary>
public class TextBaloon : MonoBehaviour
{
	public void SetLocalizedText(string key)
	{
		UITools.SetLocalizedText(gameObject, key);
	}
}
