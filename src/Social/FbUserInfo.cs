/*
 * Fills a user from a parsed JSON dictionary. Get returns null for a missing key or a
 * non-dictionary level, so absent fields stay null and the silhouette flag stays false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// A Facebook user from a Graph answer: {"id","name","picture":{"data":{"is_silhouette"}}}.
/// </summary>
public class FbUserInfo : JsonParsable
{
	public class PictureInfo
	{
		public bool silhouette;
	}

	public string fbUserId;
	public string name;
	public PictureInfo picture = new PictureInfo();
	public bool inviteSent;

	public void ParseFromJSON(object data)
	{
		IDictionary<string, object> json = data as IDictionary<string, object>;
		// Input that is not a dictionary leaves every field as it was.
		if (json == null)
			return;

		object id = Get(json, "id");
		// Converted with the invariant culture, so a numeric id such as 123 becomes "123".
		fbUserId = id != null ? Convert.ToString(id, CultureInfo.InvariantCulture) : null;
		name = Get(json, "name") as string;

		IDictionary<string, object> pic = Get(Get(json, "picture") as IDictionary<string, object>, "data") as IDictionary<string, object>;
		object silhouette = Get(pic, "is_silhouette");
		picture.silhouette = silhouette is bool && (bool)silhouette;
	}

	static object Get(IDictionary<string, object> json, string key)
	{
		object value;
		if (json != null && json.TryGetValue(key, out value))
			return value;
		return null;
	}
}
