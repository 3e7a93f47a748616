/*
 * Static helpers for NGUI widgets. Most of them find a child by path under a parent, activate it,
 * and then set the text of a UILabel or the atlas and name of a UISprite below it. Number
 * formatters add signs or percent marks before the text is set. The price and reward fillers treat
 * price_texts and price_icons as numbered slots: they fill slots in order and hide the rest.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class UITools
{
	/// <summary>
	/// Parallel arrays: slot i is the label child price_texts[i] paired with the icon child
	/// price_icons[i]. With two slots, coins and gems can both be shown.
	/// </summary>
	private static readonly string[] price_texts = { "txt_coins", "txt_dollars" };
	private static readonly string[] price_icons = { "img_ico_coins", "img_ico_dollars" };
	#region Set Parent and Render Queue and Layers
	
	/// <summary>
	/// Resets the local position, rotation and scale after reparenting, so the child sits at the
	/// parent's origin. Only the root object takes the parent's layer; its children keep their own
	/// layers.
	/// </summary>
	public static void SetParent(GameObject go, GameObject parent)
	{
		Transform tr = go.transform;
		tr.parent = parent.transform;
		tr.localPosition = Vector3.zero;
		tr.localRotation = Quaternion.identity;
		tr.localScale = Vector3.one;
		go.layer = parent.layer;
	}
	#endregion
	
	#region Labels
	/// <summary>
	/// Uses the path overload, whose notifyChanged defaults to false. The other three overloads
	/// pass false explicitly.
	/// </summary>
	public static void SetLabelTime(Transform parent, string path, int seconds)
	{
        SetLabelText(parent, path, TimerHelper.FormatTime(seconds));
	}
	public static void SetLabelTime(Transform parent, int seconds)
    {
        SetLabelText(parent, TimerHelper.FormatTime(seconds), false);
	}
	public static void SetLabelTime(GameObject label, int seconds)
	{
        SetLabelText(label.transform, TimerHelper.FormatTime(seconds), false);
	}
	public static void SetLabelTime(UILabel label, int seconds)
	{
        SetLabelText(label, TimerHelper.FormatTime(seconds), false);
	}
	
	/// <summary>
	/// A path that is not found is ignored silently. A child that is found is activated even when
	/// it has no UILabel. OnChangeText is broadcast from parent, so every descendant of parent may
	/// receive it. Unlike the other overloads, notifyChanged defaults to false here.
	/// </summary>
	public static void SetLabelText(Transform parent, string path, String text, bool notifyChanged = false)
	{
		Transform tr = parent.FindChild(path);
		if (tr != null)
		{
			if (!tr.gameObject.activeSelf)
			{
				tr.gameObject.SetActive(true);
			}
			UILabel uiLabel = tr.GetComponentInChildren<UILabel>();
			if (uiLabel != null)
			{
				uiLabel.text = text;
				if (notifyChanged)
				{
					parent.BroadcastMessage("OnChangeText", SendMessageOptions.DontRequireReceiver);
				}
			}
			else
			{
				DbgUtil.Error("Unable to find component UILabel children {0} in {1}", path, parent.name);
			}
		}
	}

	/// <summary>
	/// Expects a UILabel under parent. With none, uiLabel is null and the assignment throws.
	/// GetComponentInChildren skips inactive children, which is why parent is activated first.
	/// </summary>
	public static void SetLabelText(GameObject parent, string text, bool notifyChanged = true)
	{
		if (!parent.activeSelf)
		{
			parent.SetActive(true);
		}
		UILabel uiLabel = parent.GetComponentInChildren<UILabel>();
		uiLabel.text = text;
		if (notifyChanged)
		{
			parent.BroadcastMessage("OnChangeText", SendMessageOptions.DontRequireReceiver);
		}
	}

	public static void SetLabelText(Transform parent, string text, bool notifyChanged = true)
	{
		if (!parent.gameObject.activeSelf)
		{
			parent.gameObject.SetActive(true);
		}
		UILabel uiLabel = parent.GetComponentInChildren<UILabel>();
		uiLabel.text = text;
		if (notifyChanged)
		{
			parent.BroadcastMessage("OnChangeText", SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Sends OnChangeText only to the label's own object, not to its children.
	/// </summary>
	public static void SetLabelText(UILabel label, string text, bool notifyChanged = true)
	{
		label.text = text;
		if (notifyChanged)
		{
			label.SendMessage("OnChangeText", SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// The path variants inherit notifyChanged = false. The two variants without a path inherit
	/// true.
	/// </summary>
	public static void SetEmptyText(GameObject parent, string path)
	{
		SetLabelText(parent.transform, path, String.Empty);
	}

	public static void SetEmptyText(Transform parent, string path)
	{
		SetLabelText(parent, path, String.Empty);
	}

	public static void SetEmptyText(GameObject parent)
	{
		SetLabelText(parent.transform, String.Empty);
	}
	
	public static void SetEmptyText(Transform parent)
	{
		SetLabelText(parent, String.Empty);
	}

	public static void SetLocalizedText(Transform parent, string path, String text, int sub = 0)
	{
		// The path variants pass true, so a localized label notifies its listeners even though the
		// path overload defaults to false.
		string localized = TextManager.GetSubText(text, sub);
		SetLabelText(parent, path, localized, true);
	}

	public static void SetLocalizedText(GameObject parent, string path, String text, int sub = 0)
	{
        string localized = TextManager.GetSubText(text, sub);
		SetLabelText(parent.transform, path, localized, true);
	}

	public static void SetLocalizedText(Transform parent, String text, int sub = 0)
	{
        string localized = TextManager.GetSubText(text, sub);

		SetLabelText(parent, localized);
	}

	public static void SetLocalizedText(GameObject parent, String text, int sub = 0)
	{
        string localized = TextManager.GetSubText(text, sub);

		SetLabelText(parent.transform, localized);
	}

	public static void SetLocalizedText(UILabel label, string text, int sub = 0)
	{
        string localized = TextManager.GetSubText(text, sub);
		SetLabelText(label, localized);
	}

	public static void SetLocalizedFormattedText(Transform parent, string path, String text, params object[] values)
	{
		string localized = TextManager.GetFormattedText(text, values);
		SetLabelText(parent, path, localized, true);
	}

	public static void SetLocalizedFormattedText(GameObject parent, String text, params object[] values)
	{
		string localized = TextManager.GetFormattedText(text, values);
		SetLabelText(parent, localized);
	}

	public static void SetLocalizedFormattedText(UILabel label, string text, params object[] values)
	{
		string localized = TextManager.GetFormattedText(text, values);
		SetLabelText(label, localized);
	}

	//
	// Formatted with String.Format
	//
	public static void SetFormattedText(GameObject parent, String formatString, params object[] values)
	{
		// String.Format throws a FormatException if the format names more values than are given.
		string formatted = String.Format(formatString, values);
		SetLabelText(parent, formatted);
	}

	public static void SetFormattedText(Transform parent, string path, String formatString, params object[] values)
	{
		string formatted = String.Format(formatString, values);
		SetLabelText(parent, path, formatted);
	}

	public static void SetFormattedText(UILabel label, string formatString, params object[] values)
	{
		string formatted = String.Format(formatString, values);
		SetLabelText(label, formatted);
	}

	public static void SetLabelValue(GameObject parent, string path, object value)
	{
		// A null value throws here, before any label is touched.
		string str = value.ToString();
		SetLabelText(parent.transform, path, str);
	}

	public static void SetLabelValue(Transform parent, string path, object value)
	{
		string str = value.ToString();
		SetLabelText(parent, path, str);
	}

	public static void SetLabelValue(GameObject parent, object value)
	{
		string str = value.ToString();
		SetLabelText(parent.transform, str);
	}

	public static void SetLabelValue(Transform parent, object value)
	{
		string str = value.ToString();
		SetLabelText(parent, str);
	}

	public static void SetLabelValue(UILabel parent, object value)
	{
		string str = value.ToString();
		SetLabelText(parent, str, false);
	}

	public static void SetLabelPercent(UILabel parent, int value)
	{
		// An input of 25 shows "25%". There is no sign, and no change notification is sent.
		SetLabelText(parent, String.Format("{0}%", value), false);
	}
	#endregion

	public static void SetCharacterName2Row(Transform parent, string path, string name, string alias)
	{
		// Puts the name on one row and the quoted alias on the next. Name N and alias A give N, a
		// newline, then "A".
		string str = String.Format("{0}\n\"{1}\"", name, alias);
		SetLabelText(parent, path, str);
	}
	public static void SetCharacterName2Row(GameObject parent, string name, string alias)
	{
		string str = String.Format("{0}\n\"{1}\"", name, alias);
		SetLabelText(parent, str);
	}
	public static void SetCharacterName1Row(GameObject parent, string name, string alias)
	{
		string str = String.Format("{0} \"{1}\"", name, alias);
		SetLabelText(parent, str);
	}
	public static void SetCharacterName1Row(Transform parent, string path, string name, string alias)
	{
		string str = String.Format("{0} \"{1}\"", name, alias);
		SetLabelText(parent, path, str);
	}

	/// <summary>
	/// Only positive values get a '+'. 5 becomes "+5", while 0 and -3 stay "0" and "-3". The width
	/// of 1 in {0,1} never pads an int, because an int always prints at least one char.
	/// </summary>
	public static string FormatIncString(int value)
	{
		string result;
		if (value > 0)
		{
			result = string.Format("+{0,1}", value);
		}
		else
		{
			result = string.Format("{0,1}", value);
		}
		return result;
	}

	/// <summary>
	/// A positive value gets a leading '-': 5 becomes "-5". Zero and negative values print as they
	/// are, so -3 stays "-3" and is not flipped.
	/// </summary>
	public static string FormatDecString(int value)
	{
		string result;
		if (value > 0)
		{
			result = string.Format("-{0,1}", value);
		}
		else
		{
			result = string.Format("{0,1}", value);
		}
		return result;
	}

	/// <summary>
	/// For every input this gives the same text as FormatIncString: 5 gives "+5", -3 gives "-3", 0
	/// gives "0".
	/// </summary>
	public static string FormatRelValue(int value)
	{
		string result;
		if (value > 0)
		{
			result = string.Format("+{0}", value);
		}
		else if (value < 0)
		{
			result = string.Format("{0}", value);
		}
		else
		{
			result = value.ToString();
		}
		return result;
	}

	/// <summary>
	/// Unlike FormatIncString, zero gets a '+' here: 0 gives "+0%", 10 gives "+10%", -4 gives
	/// "-4%".
	/// </summary>
	public static string FormatIncPercent(int value)
	{
		string result;
		if (value >= 0)
		{
			result = string.Format("+{0}%", value);
		}
		else
		{
			result = string.Format("{0}%", value);
		}
		return result;
	}

	/// <summary>
	/// The path variants inherit notifyChanged = false from the path overload. The variants without
	/// a path pass false explicitly, so no increment label sends OnChangeText.
	/// </summary>
	public static void SetLabelIncrement(Transform parent, string path, int value)
	{
		string str = FormatIncString(value);
		SetLabelText(parent, path, str);
	}

	public static void SetLabelIncrement(GameObject parent,  string path, int value)
	{
		string str = FormatIncString(value);
		SetLabelText(parent.transform, path, str);
	}

	public static void SetLabelIncrement(Transform parent, int value)
	{
		string str = FormatIncString(value);
		SetLabelText(parent, str, false);
	}

	public static void SetLabelIncrement(GameObject parent, int value)
	{
		string str = FormatIncString(value);
		SetLabelText(parent.transform, str, false);
	}

	public static void SetLabelIncrement(UILabel label, int value)
	{
		string str = FormatIncString(value);
		SetLabelText(label, str, false);
	}
	public static void SetLabelDecrement(Transform parent, string path, int value)
	{
		string str = FormatDecString(value);
		SetLabelText(parent, path, str);
	}
	
	public static void SetLabelDecrement(GameObject parent, string path, int value)
	{
		string str = FormatDecString(value);
		SetLabelText(parent.transform, path, str);
	}
	
	public static void SetLabelDecrement(Transform parent, int value)
	{
		string str = FormatDecString(value);
		SetLabelText(parent, str, false);
	}
	
	public static void SetLabelDecrement(GameObject parent, int value)
	{
		string str = FormatDecString(value);
		SetLabelText(parent, str, false);
	}
	
	public static void SetLabelIncrementPercent(Transform parent, string path, int value)
	{
		string str = FormatIncPercent(value);
		SetLabelText(parent, path, str);
	}
	
	public static void SetLabelIncrementPercent(GameObject parent, string path, int value)
	{
		string str = FormatIncPercent(value);
		SetLabelText(parent.transform, path, str);
	}
	
	public static void SetLabelIncrementPercent(Transform parent, int value)
	{
		string str = FormatIncPercent(value);
		SetLabelText(parent, str, false);
	}
	
	public static void SetLabelIncrementPercent(GameObject parent, int value)
	{
		string str = FormatIncPercent(value);
		SetLabelText(parent.transform, str, false);
	}
	
	public static void SetLabelIncrementPercent(UILabel label, int value)
	{
		string str = FormatIncPercent(value);
		SetLabelText(label, str, false);
	}

	//
	//localization currency
	//
	public static void SetLabelCurrency(GameObject parent, float value, string currency)
	{
		// Formats the value through the "TXT_currency" text key and sets it without a change
		// notification.
		string currencyText = TextManager.GetFormattedText("TXT_currency", value);
		SetLabelText(parent.transform, currencyText, false);
	}

	public static void SetLocalizedDate(GameObject parent, string date, string format)
	{
		// Needs at least three '/'-separated parts, which go to the format in order. Fewer parts
		// throw an IndexOutOfRangeException. "a/b/c" passes a, b and c.
		string[] ymd = date.Split(new char[] { '/' });
		string value = TextManager.GetFormattedText(format, ymd[0], ymd[1], ymd[2]);
		SetLabelText(parent.transform, value);
	}

	public static void SetLocalizedDate(GameObject parent, DateTime date, string format)
	{
		// Passes Year, Month and Day as ints, so the format decides any padding.
		string value = TextManager.GetFormattedText(format, date.Year, date.Month, date.Day);
		SetLabelText(parent, value);
	}

	/// <summary>
	/// Gets the UISprite component from sprite path and replace its spriteName.
	/// 
	/// </summary>
	/// <param name="parent">Root in which the sprite path is searched</param>
	/// <param name="spritePath">Path to UISprite component, set active to true. We will call GetComponentInChildren.</param>
	/// <param name="spriteName">Format: atlas/sprite i.e. PhotoAtlas/gesture_pic_1</param>
	/// <param name="searchInDatabase">True:Format: atlasName/spriteName, usually it will be it.False:will only set spriteName.</param>
	public static void ChangeSpriteAtPath(Transform parent, string spritePath, string spriteName, bool searchInDatabase = true)
	{
		// A missing path is ignored silently. A child that is found is activated before the
		// search, because GetComponentInChildren skips inactive objects.
		Transform sprite = parent.FindChild(spritePath);
		if (sprite != null)
		{
			if (!sprite.gameObject.activeSelf)
			{
				sprite.gameObject.SetActive(true);
			}
			UISprite uiSprite = sprite.GetComponentInChildren<UISprite>();
			if (uiSprite != null)
			{
				ChangeSprite(uiSprite, spriteName, searchInDatabase);
			}
			else
			{
				// The format places {1} first, so the log reads the parent name and then the path.
				DbgUtil.Error("cannot find UISprite component in {1}:{0}", spritePath, parent.name);
			}
		}
	}

	public static void ChangeSpriteAtPath(GameObject parent, string spritePath, string spriteName, bool searchInDatabase = true)
	{
		if (parent != null)
		{
			ChangeSpriteAtPath(parent.transform, spritePath, spriteName, searchInDatabase);
		}
	}

	public static void ChangeSprite(Transform sprite, string spriteName, bool searchInDatabase = true, bool makePixelPerfect = true)
	{
		// A null sprite or a null name does nothing. If no active UISprite is found, null is
		// passed on to the UISprite overload.
		if (sprite != null && spriteName != null)
		{
			if (!sprite.gameObject.activeSelf)
			{
				sprite.gameObject.SetActive(true);
			}
			UISprite uiSprite = sprite.GetComponentInChildren<UISprite>();
			ChangeSprite(uiSprite, spriteName, searchInDatabase, makePixelPerfect);
		}
	}

	public static void ChangeSprite(GameObject sprite, string spriteName, bool searchInDatabase = true, bool makePixelPerfect = true)
	{
		if (sprite != null && spriteName != null)
		{
			// Unlike the Transform overload, this one does not activate sprite first; an inactive
			// sprite is changed where it is.
			UISprite uiSprite = sprite.GetComponentInChildren<UISprite>(true);
			ChangeSprite(uiSprite, spriteName, searchInDatabase, makePixelPerfect);
		}
	}

	public static void ChangeSprite(UISprite uiSprite, string spriteName, bool searchInDatabase = true, bool makePixelPerfect = true)
	{
		// A name the database cannot find is logged, and the method returns before anything
		// changes, pixel-perfect sizing included.
		if (searchInDatabase)
		{
			if (GameManager.Instance != null && GameManager.Instance.AtlasDB != null)
			{
				AtlasDatabase.AtlasSprite atSprite = GameManager.Instance.AtlasDB.GetSprite(spriteName);
				if (atSprite == null)
				{
					DbgUtil.Error("Cannot find " + spriteName);
					return;
				}

				uiSprite.atlas = atSprite.atlas;
				uiSprite.spriteName = atSprite.spriteName;
			}
			else
			{
				// Without the database, the part after the first '/' becomes the sprite name and
				// the atlas stays unchanged. "PhotoAtlas/gesture_pic_1" gives "gesture_pic_1". A
				// name without '/' throws.
				string[] name_atlas = spriteName.Split('/');
				uiSprite.spriteName = name_atlas[1];
			}
		}
		else
		{
			// The name is used exactly as given, on the sprite's current atlas.
			uiSprite.spriteName = spriteName;
		}
		// Runs after the name or atlas change, so the widget is resized to the new sprite.
		if (makePixelPerfect)
		{
			uiSprite.MakePixelPerfect();
		}
	}


	public static void FillSinglePrice(GameObject go, VirtualCurrency.Credits price)
	{
		FillSinglePrice(go, price.coins, price.gems);
	}

	public static void FillPrice(GameObject go, VirtualCurrency.Credits price)
	{
		FillPrice(go, price.coins, price.gems);
	}

    public static void FillSinglePrice(GameObject go, int coins, int gems)
    {
        // Only slot 0 is used. Coins win when both amounts are positive. The amount shows with a
        // leading '-' through SetLabelDecrement. With neither amount positive, slot 0 is hidden
        // through SetActive, which ignores missing children.
        if (coins > 0)
        {
            UITools.SetLabelDecrement(go.transform, price_texts[0], coins);
            // The icon names skip the database lookup, so each icon keeps whatever atlas it
            // already has.
            ChangeSpriteAtPath(go.transform, price_icons[0], "ico_coins", false);
        }
        else if (gems > 0)
        {
            UITools.SetLabelDecrement(go.transform, price_texts[0], gems);
            ChangeSpriteAtPath(go.transform, price_icons[0], "ico_dollars", false);
        }
        else
        {
            SetActive(go.transform, price_texts[0], false);
            SetActive(go.transform, price_icons[0], false);
        }
    }

	public static void FillPrice(GameObject go, int coins, int gems)
	{
        FillPrice(go.transform, coins, gems);
	}

	public static void FillPrice(Transform transform, int coins, int gems)
	{		
        // n counts the slots filled so far. Coins 0 and gems 7 put "-7" with the dollars icon in
        // slot 0 and hide slot 1. Both positive amounts put coins in slot 0 and gems in slot 1.
        int n = 0;
		if (coins > 0)
		{
			// SetLabelText activates the slot's label, so a slot hidden by an earlier call is
			// shown again.
			UITools.SetLabelDecrement(transform, price_texts[n], coins);
			ChangeSpriteAtPath(transform, price_icons[n], "ico_coins", false);
            ++n;
		}

		if (gems > 0)
		{ 
			UITools.SetLabelDecrement(transform, price_texts[n], gems);
			ChangeSpriteAtPath(transform, price_icons[n], "ico_dollars", false);
			++n;
		}

        // Hides every slot left unfilled. FindChild is used directly here, so a missing slot child
        // throws, unlike in SetActive.
        for(int i = n; i < price_texts.Length; ++i)
        {
			transform.FindChild(price_texts[i]).gameObject.SetActive(false);
			transform.FindChild(price_icons[i]).gameObject.SetActive(false);
        }
    }

	public static void FillCreditsGain(GameObject go, GenericReward reward)
	{
		FillCreditsGain(go, reward.coins, reward.gems);
	}

	public static void FillCreditsGain(GameObject go, int coins, int gems)
	{
		// Works like FillPrice, but amounts show with a leading '+' through SetLabelIncrement.
		int n = 0;
		if (coins > 0)
		{
			UITools.SetLabelIncrement(go.transform, price_texts[n], coins);
			ChangeSpriteAtPath(go.transform, price_icons[n], "ico_coins", false);
			++n;
		}
		
		if (gems > 0)
		{ 
			UITools.SetLabelIncrement(go.transform, price_texts[n], gems);
			ChangeSpriteAtPath(go.transform, price_icons[n], "ico_dollars", false);
			++n;
		}
		for (int i = n; i < price_texts.Length; ++i)
		{
			go.transform.FindChild(price_texts[i]).gameObject.SetActive(false);
			go.transform.FindChild(price_icons[i]).gameObject.SetActive(false);
		}
	}

	public static void FillSingleCreditsGain(GameObject go, int coins, int gems)
	{
		// The slot-0 counterpart of FillSinglePrice, with '+' amounts. In the hide branch, a
		// missing child throws.
		if (coins > 0)
		{
			UITools.SetLabelIncrement(go.transform, price_texts[0], coins);
			ChangeSpriteAtPath(go.transform, price_icons[0], "ico_coins", false);
		}		
		else if (gems > 0)
		{ 
			UITools.SetLabelIncrement(go.transform, price_texts[0], gems);
			ChangeSpriteAtPath(go.transform, price_icons[0], "ico_dollars", false);
		}
		else
		{
			go.transform.FindChild(price_texts[0]).gameObject.SetActive(false);
			go.transform.FindChild(price_icons[0]).gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// One child per stat, named as the stat: its label shows the gain, and a stat with no gain is
	/// hidden.
	/// </summary>
	public static void FillStatsGains(GameObject go, IDictionary<string, int> gains)
	{
		foreach (string stat in CharacterAttributes.stats)
		{
			int gain;
			// A stat absent from gains leaves gain at 0. A null gains throws.
			gains.TryGetValue(stat, out gain);
			// The label is set before the visibility call because the path overload of
			// SetLabelText activates the child. Swapping the two lines would show stats with no
			// gain.
			SetLabelIncrement(go.transform, stat, gain);
			SetActive(go.transform, stat, gain > 0);
		}
	}

    public static void SetActive(GameObject parent, string child, bool active)
    {
        // A null parent or a missing child does nothing. Unlike the Transform overload, active has
        // no default here.
        if (parent != null)
        {
            Transform tr = parent.transform.FindChild(child);
            if (tr != null)
            {
                tr.gameObject.SetActive(active);
            }
        }
    }

    public static void SetActive(Transform parent, string child, bool active = true)
    {
        if (parent != null)
        {
            Transform tr = parent.FindChild(child);
            if (tr)
            {
                tr.gameObject.SetActive(active);
            }
        }
    }
}
