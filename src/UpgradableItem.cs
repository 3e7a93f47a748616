/*
 * Shows one item's upgrade panel: a level bar, the icon, current and next-level stat values, and
 * either an upgrade button with a price or a fully-upgraded marker. Child objects are looked up by
 * name in Start, so Refresh only works after Start has run. RefreshData called earlier just stores
 * the item, and Start then draws it. Clicking the upgrade button sends OnUpdgradeItem up the
 * hierarchy with this object.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpgradableItem : MonoBehaviour
{
	public VisualItem visual;
	public GameObject icon;
	public int maxIconHeight = 340;
    GameObject btnUpgrade;
	GameObject fullUpgrade;
    GameObject levelBar;
    GameObject currentStats;
    GameObject upgradedStats;
    GameObject price;

	/// <summary>
	/// Set in Start so that RefreshData waits to draw until the child references exist.
	/// </summary>
	bool started;

	void Awake()
	{
		started = false;
	}

	// Use this for initialization
	void Start ()
	{
		started = true;
		btnUpgrade = transform.FindChild( "ibtn_upgrade" ).gameObject;
		fullUpgrade = transform.FindChild( "fullUpgrade" ).gameObject;
		levelBar = transform.FindChild( "levelBar" ).gameObject;
		currentStats = transform.FindChild( "currentStats" ).gameObject;
		upgradedStats = transform.FindChild( "upgradedStats" ).gameObject;
		price = transform.FindChild( "price" ).gameObject;
		UIEventListener.Get( btnUpgrade ).onClick = delegate(GameObject go) {
			SendMessageUpwards( "OnUpdgradeItem", gameObject );
		};
		Refresh();
	}

	public void RefreshData( VisualItem v )
	{
		visual = v;
		if( started )
			Refresh();
	}
	
	public void Refresh()
	{
		if( visual == null )
			return;

		levelBar.GetComponent<ConsumableBar>().FillActiveBars( visual.itemLevel );
		FillUpgradableActions( visual.item.actions );
		UpdateIcon();
		if( visual.canUpgrade ) {
			fullUpgrade.SetActive( false );
			btnUpgrade.SetActive( true );
			price.SetActive( true );
			// Shows the price of the next level, not the current one.
			UITools.FillSinglePrice( price, visual.proxy.GetUpgradePrice( visual.nextLevel ) );

		} else {
		    fullUpgrade.SetActive( true );
			btnUpgrade.SetActive( false );
            price.SetActive( false );
		}
	}

	public void PlayUpgradeAnimation()
	{
		// Shows the flash child and plays its tween forward; OnFlashFinished hides it again when
		// the tween ends.
		Transform t = transform.FindChild( "flash" );
		t.gameObject.SetActive( true );
		UITweener tween = t.GetComponent<UITweener>() as UITweener;
		tween.Play( true );
		tween.onFinished = OnFlashFinished;
		tween.Reset();
	}

	void UpdateIcon()
	{
		// Actualiza el icono de la bbdd
		UITools.ChangeSprite( icon, visual.proxy.Details.icon, true, true );
		
		Vector3 scale = icon.transform.localScale;
		// Caps the height and keeps the aspect ratio. Example: a 200×400 scale with maxIconHeight
		// 340 gives ratio 0.5 and becomes 170×340; smaller icons keep their scale.
		if( scale.y > maxIconHeight ) {
			float p = scale.x/scale.y;
			
			scale.y = maxIconHeight;
			scale.x = p * maxIconHeight;

			icon.transform.localScale = scale;
		}
	}
	
	/// <summary>
	/// Each stat set in an action's descriptor fills the next stat slot, counted across all
	/// actions, with that action's upgrade value at the current level. When the item can be
	/// upgraded, a paired slot also shows the next level's value. Slots left unused among the first
	/// two are hidden.
	/// </summary>
	protected void FillUpgradableActions( List<ItemAction> itemActions )
    {
        int count = 0;
        if (visual.canUpgrade )
        {
    		// count is still 0 here, so this toggles img_arrow0.
    		UITools.SetActive( transform, "img_arrow" + count, true );
    		int actualLevel = visual.itemLevel;
    		int upgradedLevel = visual.nextLevel;
    		upgradedStats.SetActive( true );
            for (int c = 0; c < itemActions.Count; c++)
            {
                ItemAction itAct = itemActions[c];
                for (int s = 0; s < CharacterAttributes.numStats; s++)
                {
					if (itAct.descriptor.IsStatSet((CharacterAttributes.EStats) s)) {
				        Transform at = currentStats.transform.GetChild( count );
						// The upgraded slot index alternates with the number of actions. With one
						// action, the first stat goes to child 1 and the second to child 0; with
						// two actions, the first stat goes to child 0.
						Transform at2 = upgradedStats.transform.GetChild( ( itemActions.Count + count ) % 2 );
						at.gameObject.SetActive( true );
						at2.gameObject.SetActive( true );
						at.GetComponent<StatModifierIcon>().percentage = true;
						at.GetComponent<StatModifierIcon>().SetData( CharacterAttributes.stats[s], itAct.updgradeValues[actualLevel] );
						at2.GetComponent<StatModifierIcon>().percentage = true;
						at2.GetComponent<StatModifierIcon>().SetData( CharacterAttributes.stats[s], itAct.updgradeValues[upgradedLevel] );
						++count;
					}
                }
            }
			// Hides the slots left over of the first two; after one filled stat only slot 1 is
			// hidden.
			for (; count < 2; ++count )
			{
				currentStats.transform.GetChild( count ).gameObject.SetActive( false );
				upgradedStats.transform.GetChild( ( itemActions.Count + count ) % 2 ).gameObject.SetActive( false );
			}

        } else {
    		UITools.SetActive( transform, "img_arrow" + count, false );
            for (int c = 0; c < itemActions.Count; c++)
            {
                ItemAction itAct = itemActions[c];
                for (int s = 0; s < CharacterAttributes.numStats; s++)
                {
					if (itAct.descriptor.IsStatSet((CharacterAttributes.EStats) s)) {
				        Transform at = currentStats.transform.GetChild( count );
						at.gameObject.SetActive( true );
						at.GetComponent<StatModifierIcon>().percentage = true;
						at.GetComponent<StatModifierIcon>().SetData( CharacterAttributes.stats[s], itAct.updgradeValues[visual.itemLevel] );
						++count;
					}
                }
            }
			for (; count < 2; ++count )
				currentStats.transform.GetChild( count ).gameObject.SetActive( false );
			upgradedStats.SetActive( false );
		}
	}

	void OnFlashFinished( UITweener tw )
	{
		tw.gameObject.SetActive( false );
	}


}
