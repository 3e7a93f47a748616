/*
 * Holds the user's account data and reads or writes it as JSON, either from a PlayerPrefs key or
 * from server replies. ParseFromJSON replaces the stored fields and then runs Validate.
 * UpdateFromJSON refreshes only the name, fb user id, access count and segments, and does not
 * revalidate. A profile is valid only with a real name, a nonzero user id and a nonce.
 */
using UnityEngine;
using System.Collections.Generic;

public class UserProfile : JsonParsable
{
	public const string NeedSignin = "__REGISTER__";
	
	public const string kUserProfile = "profile@gladiators";
	public const string kDebugProfiles = "debug_profiles@gladiators";

	public string 	playerName;
	public string 	nonce;
	public string 	fbUserID;
	public string 	invitedByUser;

	public System.DateTime created;
	public System.DateTime updated;

	public ulong userID;
	public int  accessCount;
	
	public HashSet<string> segments;

	private bool valid = false;
	
	public UserProfile ()
	{
		Reset();
	}

	public void Reset()
	{
		// The NeedSignin marker keeps a reset profile invalid until a real name is parsed.
		playerName = NeedSignin;
		userID = 0;
		accessCount = 0;
		invitedByUser = null;
		fbUserID = null;
		nonce = null;
		valid = false;
		segments = new HashSet<string>();
	}

	public bool IsValid
	{
		get{ return valid; }
		set{ valid = value; }
	}

	public void Validate()
	{
		if(playerName == null || playerName == NeedSignin)
		{
			valid = false;
			return;
		}
		
		if(playerName.Length == 0)
		{
			valid = false;
			return;
		}
		
		if(userID == 0)
		{
			valid = false;
			return;
		}
		
		if(nonce == null)
		{
			valid = false;
			return;
		}
		
		valid = true;
	}
	
	public void AddSegment( string segment )
	{
		segments.Add( segment );
	}
	
	public void LoadFromPrefs(string profileKey = null)
	{
		if(profileKey == null)
		{
			profileKey = kUserProfile;
		}
		
		// With no stored key, the fields keep their current values.
		if( PlayerPrefs.HasKey(profileKey) )
		{
			var jsonStr = PlayerPrefs.GetString(profileKey);
			var data = BC_Json.op.Deserialize(jsonStr);
			ParseFromJSON(data);
		}
	}
	
	public void SaveToPrefs(string profileKey = null)
	{
		if(profileKey == null)
		{
			profileKey = kUserProfile;
		}
		
		var data = SaveToJSON();
		string jsonStr = BC_Json.op.Serialize(data);
		PlayerPrefs.SetString(profileKey, jsonStr);
		PlayerPrefs.Save();
	}

	public void ParseFromJSON(object data)
	{
		var jdata = data as BC_Json.JsonObject;
		playerName = jdata.ParseString("username", null);
		userID = jdata.ParseULong("user_id", 0);
		nonce = jdata.ParseString("nonce", null);
		fbUserID = jdata.ParseString("fb_user", null);
		// A missing invited_by key clears any earlier inviter instead of keeping it.
		if(jdata.ContainsKey("invited_by")){
			invitedByUser = jdata.ParseString("invited_by", null);
		} 
		else {
			invitedByUser = null;
		}
		
		accessCount = jdata.ParseInt("access_count", 0);
		created = jdata.ParseTime("created");
		updated = jdata.ParseTime("updated");
		UpdateSegments(jdata);
		Validate();
	}

	// update local data from server info 
	public void UpdateFromJSON(object data)
	{
		var jdata = data as BC_Json.JsonObject;
		playerName = jdata.ParseString("username", null);
		fbUserID = jdata.ParseString("fb_user", null);
		accessCount = jdata.ParseInt("access_count", 0);
		UpdateSegments(jdata);
	}

	public Dictionary<string, object> SaveToJSON()
	{
		// Segments and validity are not written, so a profile loaded from prefs gets segments only
		// from later server data.
		var root = new Dictionary<string, object>();
		root["username"] = playerName;
		root["user_id"] = userID;
		root["invited_by"] = invitedByUser;
		root["nonce"] = nonce;
		root["fb_user"] = fbUserID;
		root["access_count"] = accessCount;

		root["created"] = DateTimeUtils.ToTimeFormat(created);
		root["updated"] = DateTimeUtils.ToTimeFormat(updated);
		return root;
	}

	void UpdateSegments(BC_Json.JsonObject jsonData)
	{
		if( jsonData.ContainsKey("segments") )
		{
			System.Collections.Generic.IList<object> segsStr = jsonData.GetList("segments");
			if( segsStr != null )
			{
				// Segments are added to the existing set and never removed, so a segment the
				// server drops stays until Reset; duplicates collapse in the HashSet.
				foreach(object seg in segsStr)
				{
					segments.Add(seg as string);
				}
			}
		}
	}
}
