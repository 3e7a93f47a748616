using System.Collections;
using UnityEngine;

/// <summary>
/// Spawns short-lived text popups (gains, hit ranks) as children of this object; each rises and
/// fades out over its lifetime, then is destroyed. Positions are in this object's local space.
/// </summary>
public class PopupSpawner : MonoBehaviour
{
	// A popup: an object with a UILabel.
	public GameObject popupPrefab;
	public float duration = 1f;
	public Vector3 rise = new Vector3(0f, 40f, 0f);

	public void Spawn(Vector3 localPos, string text)
	{
		if (popupPrefab == null)
		{
			DbgUtil.Warning("PopupSpawner {0} has no popup prefab", name);
			return;
		}
		GameObject popup = NGUITools.AddChild(gameObject, popupPrefab);
		popup.transform.localPosition = localPos;
		UILabel label = popup.GetComponentInChildren<UILabel>();
		if (label != null)
		{
			label.text = text;
		}
		StartCoroutine(Animate(popup, label));
	}

	public void Spawn(Vector3 localPos, QTERank rank)
	{
		Spawn(localPos, rank.ToString());
	}

	public void SpawnLocal(Vector3 worldPos, Vector3 offset, int delta)
	{
		Spawn(transform.InverseTransformPoint(worldPos) + offset, UITools.FormatRelValue(delta));
	}

	private IEnumerator Animate(GameObject popup, UILabel label)
	{
		Vector3 start = popup.transform.localPosition;
		for (float t = 0f; t < duration; t += Time.deltaTime)
		{
			float k = t / duration;
			popup.transform.localPosition = start + rise * k;
			if (label != null)
			{
				label.alpha = 1f - k;
			}
			yield return null;
		}
		Destroy(popup);
	}
}
