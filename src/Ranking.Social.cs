/*
 * UserScores keeps integer scores keyed by a level string, filled from a JSON object or one at a
 * time, and returns 0 for any missing key, including the "GLOBAL" entry read by GetGlobalScore.
 */
using System.Collections.Generic;

using UnityEngine;
using BC_Json;

public class UserScores : JsonParsable
{
    Dictionary<string, int> _scores;
    public UserScores(int capacity)
    {
        _scores = new Dictionary<string, int>(capacity);
    }

    public void ParseFromJSON(object data)
    {
        JsonObject jsonScores = data as JsonObject;
        if (jsonScores != null)
        {
            foreach (System.Collections.Generic.KeyValuePair<string, object> kvp in jsonScores)
            {
                // Assigning through the indexer overwrites existing keys without clearing the
                // others, so keys absent from the JSON keep their old values; an unparsable value
                // is stored as 0.
                _scores[kvp.Key] = utils.ParseInt(kvp.Value, 0);
            }
        }
    }

    public void SetScore(string lvl, int value)
    {
        _scores[lvl] = value;
    }

    public int GetScore(string lvl)
    {
        int ret;
        if (_scores.TryGetValue(lvl, out ret))
        {
            return ret;
        }
        return 0;
    }

    public int GetGlobalScore()
    {
        int ret;
        if (_scores.TryGetValue("GLOBAL", out ret))
        {
            return ret;
        }
        return 0;
    }

    public void Clear()
    {
        _scores.Clear();
    }
}
