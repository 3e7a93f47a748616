/*
 * Holds a character offered for purchase: its price, expiry, id and template id, filled from a
 * JSON object by FromJSON. FromJSON also sets the inherited weight and model, and takes gender
 * from the first character of the model string. It picks the level XP chart by weight and loads
 * the level and per-stat XP. Expiry is reported only through an attached ManagedTimer, not the
 * parsed expire date. SetHired marks the character hired and stops that timer, so a timer must be
 * assigned before SetHired is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BC_Json;

public class CharacterBase : AbstractCharacter
{
    public VirtualCurrency.Credits price;
    public DateTime expire;
    public string id;
    public string templateId;
    private bool _tutorial = false;
    private bool _hired = false;
    private ManagedTimer _timer = null;

    public CharacterBase(XpTable xpTable) : base(xpTable)
    {
        price = VirtualCurrency.Zero;
        id = null;
        templateId = null;
        _tutorial = false;
        _timer = null;
        _hired = false;
    }

    /// <summary>
    /// The copy gets no id of its own and records the source's id as its template id.
    /// </summary>
    private CharacterBase(CharacterBase other)
    {
        id = null;
        price = other.price;
        templateId = other.id;
        Copy(other);
    }

    public void FromJSON(JsonObject json)
    {
        id = json.ParseString("id");
        templateId = json.ParseString("templateId");
        expire = json.ParseTime("expire");
        price.coins = json.ParseInt("coins", 0);
        price.gems = json.ParseInt("gems", 0);
        _weight = json.ParseString("weight");
        _model = json.ParseString("model");
        _gender = _model[0];
        _tutorial = json.ParseBool("tutorial", false);
        _hired = json.ParseBool("hired", false);
        _level.SetXpTable(_xpTable.GetChart(_weight));
        _level.SetCurrentXp(json.ParseInt("xp", 0));

        // Stat XP is matched by position, so the JSON stats list must hold at least as many
        // entries as CharacterAttributes.stats, in the same order.
        IList<object> jsonStats = json.GetList("stats");
        for (int i = 0; i < CharacterAttributes.stats.Length; i++)
        {
            _stats[CharacterAttributes.stats[i]].SetCurrentXp(BC_Json.utils.ParseInt(jsonStats[i], 0));
        }

        SetDefaultVisuals();
    }

    public bool tutorial
    {
        get
        {
            return _tutorial;
        }
    }
    /// <summary>
    /// Stays false while no timer is assigned, whatever the expire field says.
    /// </summary>
    public bool expired
    {
        get
        {
            if (_timer != null)
            {
                return _timer.Completed;
            }
            return false;
        } 
    }
    public bool hired
    {
        get
        {
			return _hired; 
		}
    }

    public void SetHired()
    {
        _hired = true;
        _timer.Stop();
	}

    public ManagedTimer timer
    {
        get
        {
            return _timer;
        }

        set
        {
            _timer = value;
        }
    }
}
