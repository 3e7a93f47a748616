/*
 * Drives one marketplace row for a WorldMarketData entry: price, name, alias with weight, level
 * bar, head snapshot, a promotion badge and a sale state. Start wires the buy and info buttons to
 * send OnMarketBuy or OnMarketInfo up the hierarchy with this row's object, but only while the
 * item's end date is still ahead of ChallengeClient.Now. RefreshData stores a new item and redraws
 * at once only after Start has run; before that, Start performs the redraw. The state shown
 * follows a fixed priority: sold, then hired, then a live countdown, then expired.
 */
using System;
using UnityEngine;


public class CharacterMarketplaceItem : MonoBehaviour
{
	/// <summary>
	/// Refresh and the button checks read this without a null check, so it must be assigned before
	/// either runs.
	/// </summary>
	WorldMarketData _item = null;
	
	public GameObject btnBuy = null;
	public GameObject btnInfo = null;
	public GameObject imgHead = null;
	public GameObject txtBoxerName = null;	
	public GameObject txtNick = null;
	public GameObject expired = null;
	public GameObject txtTimer = null;
	public GameObject boxerLevel = null;
	public GameObject price = null;

	// Color used to rpaint the background of expired items.
	public Color hiredColor = Color.white;
	/// <summary>
	/// Tints the overlay for both sold and expired rows; hiredColor is used only for hired rows.
	/// </summary>
	public Color soldColor = Color.white;
	
	/// <summary>
	/// Assigning through this property does not redraw; use RefreshData for that.
	/// </summary>
	public WorldMarketData item 
	{ 
		get 
		{
			return _item;
		}
		set 
		{
			_item = value;
		}
	}
	

	public Action<GameObject> onBuy = null;
	public Action<GameObject> onInfo = null;

	private bool started = false;
	
	void Start()
	{
		btnBuy.AddComponent<UIEventListener>().onClick = delegate(GameObject a)
		{
			if (ItemNotExpired()) SendMessageUpwards("OnMarketBuy", gameObject);
		};
	
		btnInfo.AddComponent<UIEventListener>().onClick = delegate(GameObject a)
		{
			if (ItemNotExpired()) SendMessageUpwards("OnMarketInfo", gameObject);
		};
	
		started = true;
		
		UITools.SetLocalizedText(txtTimer,"txt_expire","TXT_time_left");
		if (_item != null) Refresh();
	}
	
	public void RefreshData(WorldMarketData shopItem) {
		// Passing the same object again is a no-op, so an unchanged reference never triggers a
		// redraw.
		if (shopItem != _item) {
			_item = shopItem;
			if (started) Refresh();
		}
	}
	
	public bool ItemNotExpired() {
		// An end date 30 seconds after Now gives 30 and lets the click through; an end date at or
		// before Now gives zero or less and blocks it.
		float remaning = (float)(_item.endDate - ChallengeClient.Now).TotalSeconds;
		return remaning > 0f;
	}
	
	/// <summary>
	/// SetSold, SetHired and SetExpired differ only in overlay tint and text key; each hides the
	/// buy button and timer and shows the overlay.
	/// </summary>
	public void SetSold() 
	{
		btnBuy.SetActive(false);
		txtTimer.SetActive(false);
		expired.SetActive(true);
		expired.GetComponentInChildren<UISprite>().color = soldColor;
		UITools.SetLocalizedText(expired, "TXT_sold");		
	}
	
	public void SetHired() 
	{
		btnBuy.SetActive(false);
		txtTimer.SetActive(false);
		expired.SetActive(true);
		expired.GetComponentInChildren<UISprite>().color = hiredColor;
		UITools.SetLocalizedText(expired, "TXT_hired");
	}

	public void SetExpired()
	{
		btnBuy.SetActive(false);
		txtTimer.SetActive(false);
		expired.SetActive(true);
		expired.GetComponentInChildren<UISprite>().color = soldColor;
		UITools.SetLocalizedText(expired, "TXT_expired");
	}
	
	public void Refresh()
	{
		UITools.FillSinglePrice(price, _item.price);

		UITools.SetLabelText(txtBoxerName, _item.character.Name, true);
		
		string weight = TextManager.GetText(_item.character.Weight);
		
		UITools.SetLocalizedFormattedText(txtNick, "TXT_market_nick_row", new object[] {
			_item.character.Alias,
			weight
		});
	
		boxerLevel.GetComponent<LevelBar>().RefreshData(_item.character);
		imgHead.GetComponent<SnapTexture>().SetBoxer(_item.character.Model);

		// If has promocode, show the applicable promocode pastilla
		if (_item.promoCode != null)
		{
			// Index 0 shows the yellow badge, 1 the green and 2 the bronze; any other index hides
			// all three.
			int promoIndex = Singleton<GameDatabase>.Instance.Promotions.GetPromotionIndexById(_item.promoCode);
			switch(promoIndex)
			{
				case 0 :
					UITools.SetActive(transform, "img_promobronze", false);
					UITools.SetActive(transform, "img_promogreen",   false);
					UITools.SetActive(transform, "img_promoyellow",  true);
				break;
				
				case 1 :
					UITools.SetActive(transform, "img_promobronze", false);
					UITools.SetActive(transform, "img_promogreen",   true);
					UITools.SetActive(transform, "img_promoyellow",  false);
				break;
				
				case 2 :
					UITools.SetActive(transform, "img_promobronze",  true);
					UITools.SetActive(transform, "img_promogreen",   false);
					UITools.SetActive(transform, "img_promoyellow",  false);
				break;
				
				default :
					UITools.SetActive(transform, "img_promobronze", false);
					UITools.SetActive(transform, "img_promogreen",   false);
					UITools.SetActive(transform, "img_promoyellow",  false);
				break;
			}
		}
		else
		{
			UITools.SetActive(transform, "img_promobronze", false);
			UITools.SetActive(transform, "img_promogreen",   false);
			UITools.SetActive(transform, "img_promoyellow",  false);
		}

		if (item.sold)
		{
			SetSold();
		} 
		else if (item.hired)
		{
			SetHired();	
		} 
		else if (DateTimeUtils.DeltaSeconds(_item.endDate, ChallengeClient.Now) > 0.01f)
		{
			btnBuy.SetActive(true);
			expired.SetActive(false);
			txtTimer.SetActive(true);
			txtTimer.GetComponent<TextRelativeLayout>().DoLayout();
			txtTimer.GetComponentInChildren<Timer>().StartTimer(_item.endDate);
		}
		else 
		{
			SetExpired();
		}
	}
	
	void OnTimerExpired()
	{
		// Sold or hired rows keep their overlay when the countdown ends; only rows still open
		// switch to expired.
		if (!item.sold && !item.hired)
		{
			SetExpired();
		}	
	}
}
