/*
 * Holds the widgets that draw one shop row and its stat displays. ConsumableBar colours a fixed
 * set of child bars, yellow for the filled share and blue for the rest. ShopBaseItem draws a
 * ShopProductProxy: icon, description, level limit, price or free label, and stats bar. If data
 * arrives before Start, drawing waits until Start. StatModifierIcon shows a stat's icon and signed
 * value, and StatBoostIcon adds a fill sprite.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConsumableBar : MonoBehaviour
{
	const string YELLOW_BIG = "bar_yellowbig";
	const string YELLOW_SMALL = "bar_yellow";
	const string BLUE_BIG = "bar_bluebig";
	const string BLUE_SMALL = "bar_blue";
	
	public bool bigIcon = true;
	public void UpdateBar(int value)
	{
		// value is a percentage of the children. For example, 45 with 10 bars gives ceil(4.5) = 5
		// yellow bars, and 0 gives none. Values above 100 ask for more bars than there are
		// children.
		int numBarActive = Mathf.CeilToInt(value * 0.01f * transform.childCount);
		FillActiveBars(numBarActive);
	}
	
	public void FillActiveBars(int numBarActive)
	{
		int i;
		for (i= 0; i < numBarActive; i++) 
		{
			Transform bar = transform.GetChild(i);
			if(bigIcon)
				UITools.ChangeSprite(bar,YELLOW_BIG , false, false);
			else
				UITools.ChangeSprite(bar, YELLOW_SMALL, false, false);
		}
		// i carries on from the first loop, so every child past the filled ones is set blue.
		for (;i < transform.childCount; i++)
		{
			Transform bar = transform.GetChild(i);
			if(bigIcon)
				UITools.ChangeSprite(bar, BLUE_BIG, false, false);
			else
				UITools.ChangeSprite(bar, BLUE_SMALL, false, false);
		}
	}

	/// <summary>
	/// Averages each action's first upgrade value with integer division: 30 and 45 give 75 / 2 =
	/// 37. An empty list keeps 0, since the division is skipped.
	/// </summary>
	public void UpdateBar(List<ItemAction> actions)
	{
		int barFill = 0;
		for(int j = 0; j < actions.Count; j++ )
		{
			ItemAction action = actions[j];
			barFill += action.updgradeValues[0];
		}

		if(actions.Count > 0)
			barFill /= actions.Count;
		
		UpdateBar(barFill);
	}
}

public class ShopBaseItem : MonoBehaviour
{
	protected ShopProductProxy proxy = null;
	protected GameObject flashSprite = null;

	public GameObject animPrefab;
	public GameObject imgIcon;
	public GameObject price;
	public GameObject btnBuy;
	public GameObject boxerLevel;
	public GameObject txtDesc;
	public GameObject statsBar;
	
	/// <summary>
	/// When both prices show, gems sit at the left and coins at the right. A single price is
	/// centred.
	/// </summary>
	static readonly Vector3 leftPrice = new Vector3(0,0,0);
	static readonly Vector3 rightPrice = new Vector3(285,0,0);
	static readonly Vector3 centerPos = new Vector3(128,0,0);

	bool started = false;

	void Start()
	{
		flashSprite = transform.FindChild("flash").gameObject;
		started = true;
		Refresh();
	}
	
	public ShopProductProxy product {get{ return proxy;}}
	public ShopItem item{get{return proxy.Details;}}
	
	/// <summary>
	/// Before Start this only stores the proxy, and Start's Refresh draws it.
	/// </summary>
	public void RefreshData(ShopProductProxy shopProduct)
	{
		proxy = shopProduct;
		if(started)Refresh();
	}
	
	public virtual void FillDescription(ShopItem shopItem)
	{
		if(txtDesc != null)
		{
			UITools.SetLocalizedText(txtDesc, shopItem.item_base_id);
		}
	}
	
	public virtual void Refresh()
	{
		if(proxy == null) return;

		ShopItem shopItem = proxy.Details;
		UITools.ChangeSprite(imgIcon, shopItem.icon, true, true);

		if(txtDesc != null)
		{
			FillDescription(shopItem);
		}

		if(boxerLevel != null)
		{
			boxerLevel.SetActive(item.limit_level > 0);			
			if(item.limit_level > 0)
				UITools.SetLabelValue(boxerLevel, "txt_boxer_level", item.limit_level);
		}
		btnBuy.SetActive(true);
		// Free products hide the price, show the "sponsored" child and label the button TXT_free.
		if(!proxy.IsFree)
		{
			price.SetActive(true);
			UITools.SetActive(transform, "sponsored", false);
			UITools.SetLocalizedText(btnBuy, "TXT_buy");
			FillPrice(proxy.price);
		}
		else
		{
			price.SetActive(false);
			UITools.SetActive(transform, "sponsored", true);
			UITools.SetLocalizedText(btnBuy, "TXT_free");
		}
		
		if(statsBar != null)
		{
			statsBar.GetComponent<ConsumableBar>().UpdateBar(item.actions);
		}
	}
	
	protected void FillPrice(VirtualCurrency.Credits itemPrice)
	{
		Transform elPrice = price.transform.FindChild("coins");
		Transform gemPrice = price.transform.FindChild("dollars");

		price.SetActive(true);
		// When both coins and gems are 0, the last branch runs and shows a gem price of 0.
		if(itemPrice.coins > 0 && itemPrice.gems > 0 )
		{
			elPrice.gameObject.SetActive(true);
			gemPrice.gameObject.SetActive(true);
			gemPrice.localPosition = leftPrice;
			elPrice.localPosition = rightPrice;
			UITools.SetLabelDecrement(elPrice, "txt_coins", itemPrice.coins);
			UITools.SetLabelDecrement(gemPrice, "txt_dollars", itemPrice.gems);
		}
		else if(itemPrice.coins > 0)
		{
			gemPrice.gameObject.SetActive(false);
			elPrice.gameObject.SetActive(true);
			elPrice.localPosition = centerPos;
			UITools.SetLabelDecrement(elPrice, "txt_coins", itemPrice.coins);
		}
		else
		{
			elPrice.gameObject.SetActive(false);
			gemPrice.gameObject.SetActive(true);
			gemPrice.localPosition = centerPos;
			UITools.SetLabelDecrement(gemPrice, "txt_dollars", itemPrice.gems);
		}
	}
	
	/// <summary>
	/// Takes stat children in order, one for each stat set in each action's descriptor, showing
	/// updgradeValues[itemLevel]. Two actions with two stats each use children 0 to 3, and the rest
	/// are hidden. stats must have enough children for all set stats.
	/// </summary>
	protected void FillUpgradableActions(GameObject stats, List<ItemAction> itemActions, int itemLevel)
	{
		int count = 0;
		for(int j = 0; j < itemActions.Count; j++ )
		{
			ItemAction action = itemActions[j];
			for(int i = 0; i < CharacterAttributes.numStats; i++)
			{
				if(action.descriptor.IsStatSet(i))
				{
					Transform t = stats.transform.GetChild(count);

					t.gameObject.SetActive(true);
					t.GetComponent<StatModifierIcon>().percentage = true;
					t.GetComponent<StatModifierIcon>().SetData(CharacterAttributes.stats[i], action.updgradeValues[itemLevel]);
					count ++;
				}
			}		
		}

		for (; count < stats.transform.childCount; count++)
		{
			stats.transform.GetChild(count).gameObject.SetActive(false);
		}
	}
	public void PlayBoughtAnimation()
	{
		if( flashSprite != null )
		{
			flashSprite.SetActive(true);		
			UITweener t = flashSprite.GetComponent<UITweener>();
			t.onFinished = OnFlashFinished;
			t.Play(true);
			t.Reset();
		}
	}
	
	/// <summary>
	/// Hides the flash again, so it is visible only while the tween plays.
	/// </summary>
	void OnFlashFinished(UITweener tw)
	{
		tw.gameObject.SetActive(false);
	}
}


public class StatModifierIcon : MonoBehaviour
{
	public UILabel txtValue;
	public UISprite imgIcon;
	public bool percentage;

	protected virtual void Start()
	{
		// Falls back to the first child label when none is assigned.
		if(!txtValue)
			txtValue = GetComponentInChildren<UILabel>();
	}
	public virtual void SetValue(int value)
	{		
		if(txtValue)
		{
			if(percentage)
				UITools.SetLabelIncrementPercent(txtValue, value);
			else
				UITools.SetLabelIncrement(txtValue, value);
		}
	}
	
	public void SetIcon(string stat)
	{
		string icon = IconMapping.stats_icons[stat];
		UITools.ChangeSprite(imgIcon, icon, false, true);
	}
	
	public void SetData(string stat, int value)
	{
		SetIcon(stat);
		SetValue(value);
	}
}

public class StatBoostIcon : StatModifierIcon
{
	public UIFilledSprite fillSprite;
	public int minVisiblePixels = 10;
	public int lowPercentBound = 10;

	protected override void Start()
	{
		base.Start();
		if(!fillSprite)
			fillSprite = GetComponentInChildren<UIFilledSprite>();
	}

	public override void SetValue(int value)
	{
		base.SetValue(value);

		if(fillSprite != null)
		{
			// min turns a pixel minimum into a fill fraction. For example, 10 pixels with a y
			// scale of 100 gives 0.1.
			float min = minVisiblePixels / imgIcon.transform.localScale.y;

			float calculatedFill = value * .01f;
			// For value 4 with bound 10, this gives sqrt(0.4) * 0.01 ≈ 0.0063, which the clamp
			// below raises to min.
			if(value < lowPercentBound)
				calculatedFill = Mathf.Sqrt(calculatedFill * lowPercentBound) * .01f;

			// Keeps the fill between min and 1, so 150 shows as full.
			float maxFill = Mathf.Clamp(calculatedFill, min, 1);

			fillSprite.fillAmount = maxFill; 
		}
	}
	
}
