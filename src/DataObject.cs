using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Key/value store for the UI context and the player's device-local data. Missing keys read as
/// null, 0 or false. Only string, int and bool values survive SaveToPrefs/LoadFromPref.
/// </summary>
public class DataObject
{
	private Dictionary<string, object> _data = new Dictionary<string, object>();
	private bool _dirty;

	public bool IsDirty()
	{
		return _dirty;
	}

	public bool HasKey(string key)
	{
		return _data.ContainsKey(key);
	}

	public void RemoveKey(string key)
	{
		if (_data.Remove(key))
		{
			_dirty = true;
		}
	}

	public void Clear()
	{
		_data.Clear();
		_dirty = true;
	}

	public object GetObject(string key)
	{
		object value;
		_data.TryGetValue(key, out value);
		return value;
	}

	public T GetObject<T>(string key) where T : class
	{
		return GetObject(key) as T;
	}

	public string GetString(string key)
	{
		object value = GetObject(key);
		return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	public int GetInt(string key)
	{
		object value = GetObject(key);
		return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
	}

	public bool GetBool(string key)
	{
		object value = GetObject(key);
		return value != null && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
	}

	public void SetObject(string key, object value)
	{
		_data[key] = value;
		_dirty = true;
	}

	public void SetString(string key, string value)
	{
		SetObject(key, value);
	}

	public void SetInt(string key, int value)
	{
		SetObject(key, value);
	}

	public void SetBool(string key, bool value)
	{
		SetObject(key, value);
	}

	/// <summary>
	/// Replaces the contents with the JSON object stored under prefsKey; with no stored value the
	/// store is left empty.
	/// </summary>
	public void LoadFromPref(string prefsKey)
	{
		_data.Clear();
		if (PlayerPrefs.HasKey(prefsKey))
		{
			IDictionary<string, object> stored = BC_Json.op.Deserialize(PlayerPrefs.GetString(prefsKey)) as IDictionary<string, object>;
			if (stored != null)
			{
				foreach (KeyValuePair<string, object> pair in stored)
				{
					object value = pair.Value;
					// JSON numbers may come back as long or double; ints are what was saved.
					if (value is IConvertible && !(value is string) && !(value is bool))
					{
						value = Convert.ToInt32(value, CultureInfo.InvariantCulture);
					}
					_data[pair.Key] = value;
				}
			}
		}
		_dirty = false;
	}

	public void SaveToPrefs(string prefsKey)
	{
		Dictionary<string, object> stored = new Dictionary<string, object>();
		foreach (KeyValuePair<string, object> pair in _data)
		{
			if (pair.Value is string || pair.Value is int || pair.Value is bool)
			{
				stored[pair.Key] = pair.Value;
			}
		}
		PlayerPrefs.SetString(prefsKey, BC_Json.op.Serialize(stored));
		_dirty = false;
	}
}
