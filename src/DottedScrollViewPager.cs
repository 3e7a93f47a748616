using UnityEngine;

/// <summary>
/// Page dots for a paged scroll view: this object's children are the dots, one per page (the
/// children of the centring grid); the centred page's dot shows the active sprite.
/// </summary>
public class DottedScrollViewPager : MonoBehaviour
{
	public UICenterOnChild pages;
	public string activeSprite;
	public string inactiveSprite;

	protected void LateUpdate()
	{
		if (pages == null)
		{
			return;
		}
		int pageCount = pages.transform.childCount;
		GameObject centered = pages.centeredObject;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform dot = transform.GetChild(i);
			dot.gameObject.SetActive(i < pageCount);
			UISprite sprite = dot.GetComponent<UISprite>();
			if (sprite != null && i < pageCount)
			{
				sprite.spriteName = pages.transform.GetChild(i).gameObject == centered ? activeSprite : inactiveSprite;
			}
		}
	}
}
