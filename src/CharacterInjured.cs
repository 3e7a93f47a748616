using UnityEngine;

/// <summary>
/// Injury marker over the centred roster slot; a tap asks to heal that slot's boxer now.
/// </summary>
public class CharacterInjured : MonoBehaviour
{
	public GameObject item;

	void OnClick()
	{
		if (item != null)
			SendMessageUpwards("OnHealNow", item);
	}
}
