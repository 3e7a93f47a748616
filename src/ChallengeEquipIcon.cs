/*
 * Shows an equipped challenge item. SetItem swaps in the item's small icon and fills or hides a
 * consumable bar depending on the item class. UsetItem plays a one-second white-to-red pulse on
 * the icon. Setting test in the inspector triggers that pulse once on the next frame.
 */
using UnityEngine;
using System.Collections;

public class ChallengeEquipIcon : MonoBehaviour {
	public	GameObject barSmall;
	public	GameObject icon;

	private bool consumeOnce;
	public bool test;
	
	public void SetItem(ShopItem item) {
		UITools.ChangeSprite(icon, item.icon_small, true, true);
		// With no bar assigned, it falls back to the child named consum_bar_small, which must
		// exist, and switches that bar to its small-icon form.
		if (barSmall == null) {
			barSmall = transform.FindChild("consum_bar_small").gameObject;
			barSmall.GetComponent<ConsumableBar>().bigIcon = false;

		}
		if (item.itemClass == ShopItemClass.CollectFightingBoost) {
			ItemAction action = item.actions[0];
			barSmall.GetComponent<ConsumableBar>().UpdateBar(action.updgradeValues[0]);
		} else if (item.itemClass == ShopItemClass.CollectStatsBoost) {
			barSmall.GetComponent<ConsumableBar>().UpdateBar(item.actions);
		} else
			barSmall.SetActive(false);
	}

	void Update() {
		if (test) {
			test = false;
			UsetItem();
		}
	}

	/// <summary>
	/// Runs only while the object is active, so UsetItem checks activeSelf before starting it.
	/// </summary>
	IEnumerator ConsumeItem() {

		yield return null;
		UISprite img = icon.GetComponent<UISprite>();
		float animduration = 1; // take 1 second
		float period = (2f*Mathf.PI) / animduration;
		float animTime = 0;
		
		while (animduration >= 0f ) {
			animduration -= Time.deltaTime;
			animTime += Time.deltaTime;
			
			// Because the absolute sine repeats every half period, one second gives two pulses. At
			// 0.25 s the icon is fully red and at 0.5 s it is back to white.
			float t = Mathf.Abs(Mathf.Sin(period * animTime));
			Color color = Color.Lerp(Color.white, Color.red, t);
			img.tint = color;
			yield return null;
		}
	}

	public void UsetItem() {
		if (gameObject.activeSelf) {
			StartCoroutine(ConsumeItem());
		}
	}
}
