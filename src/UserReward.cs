/*
 * Parses a single pending reward, and a user's whole bonus state, from JSON objects. UserReward
 * reads the reward type, prize id, chain level and originating user. UserBonusData reads the bonus
 * counters, ad credits, daily and install rewards, and a list of friend rewards. It also reports
 * whether any reward other than ad credits is pending.
 */
using BC_Json;
using System.Collections;
using System.Collections.Generic;

public class UserReward : JsonParsable
{
    /// <summary>
    /// These values are compared against the rewardType field parsed from the server reply.
    /// </summary>
    public static readonly string FRIEND_INSTALL = "friend_install";
    public static readonly string FRIEND_REWARD = "friend";
    public static readonly string DAILY_REWARD = "daily";
    public static readonly string ADS_REWARD = "ads";

    public string rewardType;
    public string rewardId;
    public string rewardUser;
    public int chainLevel;

    public UserReward() { }

    public void ParseFromJSON(object data)
    {
        BC_Json.JsonObject obj = data as BC_Json.JsonObject;
        rewardType = obj.ParseString("rewardType", null);
        // The prize field supplies rewardId. Missing string fields become null, and a missing
        // chainLevel becomes 0.
        rewardId = obj.ParseString("prize", null);
        chainLevel = obj.ParseInt("chainLevel", 0);
        rewardUser = obj.ParseString("rewardUser", null);
    }
}

public class UserBonusData : JsonParsable
{
    public int friendBonusLevel;
    public int friendBonusAdded;

    public UserReward dailyReward;
    public UserReward firstInstallReward;
    public GenericReward adsRewards;
    public List<UserReward> friendsReward;

    public UserBonusData()
    {
        friendBonusLevel = 0;
        friendBonusAdded = 0;
        friendsReward = new List<UserReward>();
        adsRewards = new GenericReward();
    }

    /// <summary>
    /// Zeroes the counters and ad credits and empties the friend list.
    /// </summary>
    public void Clear()
    {
        friendBonusLevel = 0;
        friendBonusAdded = 0;
        adsRewards.coins = 0;
        adsRewards.gems = 0;
        friendsReward.Clear();
    }

    public void ParseFromJSON(object data)
    {
        BC_Json.JsonObject obj = data as BC_Json.JsonObject;

        friendBonusLevel = obj.ParseInt("friendBonusLevel", 0);
        friendBonusAdded = obj.ParseInt("friendBonusAdded", 0);
        // The ad credits and the daily and install rewards are replaced on every parse.
        adsRewards = obj.ParseFromJSON<GenericReward>("ads");
        dailyReward = obj.ParseFromJSON<UserReward>("daily");
        firstInstallReward = obj.ParseFromJSON<UserReward>("install");

        // Friend rewards are appended to the existing list, which only Clear empties. A missing
        // friends key leaves the list unchanged.
        IList<object> rewards = obj.GetList("friends");
        if (rewards != null)
        {
            foreach (object item in rewards)
            {
                UserReward reward = new UserReward();
                reward.ParseFromJSON(item);
                friendsReward.Add(reward);
            }
        }
    }

    public bool HasRewardPending
    {
        // Ad credits do not count toward a pending reward.
        get { return firstInstallReward != null || dailyReward != null || friendsReward.Count > 0; }
    }
}
