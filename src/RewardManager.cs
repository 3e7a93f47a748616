/*
 * Keeps the player's pending rewards (daily, friend-chain, friend-install and accumulated ad
 * credits) along with the daily and friend bonus tables from the game database. Initialize must
 * run before anything indexes those tables. Syncronize builds a GET command whose completion
 * replaces the pending rewards and sets the flags that control whether the reward chains are
 * shown. RedeemReward posts a reward to the endpoint for its type. On completion, the returned
 * balance is credited and the reward leaves the pending set.
 */
using UnityEngine;
using BC_Json;
using System.Collections.Generic;
using System.Text;

public class RewardManager : Singleton<RewardManager>
{
    /// <summary>
    /// One row of a bonus table read from CSV. Coins and gems fall back to 0 through GetInt's
    /// default argument, and icon is read with TryGetString.
    /// </summary>
    public class Bonus : CSVImport
    {
        public string id;
        public int coins;
        public int gems;
        public string icon;
        public string item1;
        public string item2;

        public Bonus() { }

        public virtual void FromCSV(CSVImporter importer)
        {
            id = importer.GetString("id");
            coins = importer.GetInt("coins", 0);
            gems = importer.GetInt("gems", 0);
            icon = importer.TryGetString("icon");
        }
    }

    public class FriendBonus : Bonus
    {
        public int num_friends;

        public FriendBonus() { }

        /// <summary>
        /// Friend rows read the shared columns first, then the friend count, which defaults to 0.
        /// </summary>
        public override void FromCSV(CSVImporter importer)
        {
            base.FromCSV(importer);
            num_friends = importer.GetInt("num_friends", 0);
        }
    }

    /// <summary>
    /// Carries the redeemed reward, so the completion handler knows which one to credit and remove.
    /// </summary>
    private class RedeemUserReward : ChallengeCommand
    {
        public UserReward reward;

        public RedeemUserReward(UserReward userReward, string path) : base(HttpVerb.Post, path) { reward = userReward; }
    }

    private bool showDailyBonus;
    private bool showFriendBonus;

    private UserBonusData bonusData;

    private List<Bonus> dailyBonus;
    private List<FriendBonus> friendBonus;

    public RewardManager()
    {
        showDailyBonus = false;
        showFriendBonus = false;
        bonusData = new UserBonusData();
    }

    public void ResetState()
    {
        showDailyBonus = false;
        showFriendBonus = false;
        bonusData.Clear();
    } 

    public void Initialize()
    {
        dailyBonus = Singleton<GameDatabase>.Instance.DailyBonusRewards;
        friendBonus = Singleton<GameDatabase>.Instance.FriendsBonusRewards;
    }

    /// <summary>
    /// Ad credits accumulate until ConsumeAdsReward zeroes them. For example, 10 coins and then 5
    /// coins leave 15 pending.
    /// </summary>
    public void AddAdsReward(VirtualCurrency.Credits reward)
    {
        bonusData.adsRewards.coins += reward.coins;
        bonusData.adsRewards.gems += reward.gems;
        Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.REWARDS_AVAILABLE);
    }

    public void GenerateInstallReward(string otherUser)
    {
        bonusData.firstInstallReward = new UserReward();
        bonusData.firstInstallReward.chainLevel = 0;
        bonusData.firstInstallReward.rewardType = UserReward.FRIEND_INSTALL;
        // Uses the first row of the friend bonus table, so Initialize must already have loaded a
        // non-empty table.
        bonusData.firstInstallReward.rewardId = friendBonus[0].id;
        bonusData.firstInstallReward.rewardUser = otherUser;
        Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.REWARDS_AVAILABLE);
    }

    public void ConsumeAdsReward()
    {
        bonusData.adsRewards.coins = 0;
        bonusData.adsRewards.gems = 0;
    }

    public AsyncCommand Syncronize()
    {
        // The command is returned without being sent, so the caller must send it. Its completion
        // handler then overwrites the pending rewards.
        ChallengeCommand cmd = new ChallengeCommand(HttpVerb.Get,"/rewards/me");
        cmd.OnComplete += HandleUserRewardCmdOnComplete;
        return cmd;
    }

    public ChallengeCommand RedeemReward(UserReward reward)
    {
        ChallengeCommand cmd;

        // The reward type picks the endpoint. Install rewards go to the sign-in endpoint with the
        // friend user, daily rewards to the daily endpoint, and every other type to the friends
        // endpoint with the chain level.
        if (reward.rewardType == UserReward.FRIEND_INSTALL)
        {
            cmd = new RedeemUserReward(reward,"/rewards/me/signin");
            cmd.SetArg("friend", reward.rewardUser);
            cmd.OnComplete += HandleSigninRewardOnComplete;
            cmd.Send();
            Analytics.SendDesignEvent(Analytics.EventArea.GP, dailyBonus[reward.chainLevel].coins, dailyBonus[reward.chainLevel].gems, "BONUS", "FriendsBonusFB");
        }
        else if (reward.rewardType == UserReward.DAILY_REWARD)
        {
            cmd = new RedeemUserReward(reward,"/rewards/me/daily");
            cmd.OnComplete += HandleRedeemCmdOnComplete;
            cmd.Send();
            Analytics.SendDesignEvent(Analytics.EventArea.GP, dailyBonus[reward.chainLevel].coins, dailyBonus[reward.chainLevel].gems,"BONUS", "DailyBonusRedeem", reward.rewardId);
        }
        else
        {
            cmd = new RedeemUserReward(reward,"/rewards/me/friends");
            cmd.SetArg("level", reward.chainLevel);
            cmd.OnComplete += HandleRedeemCmdOnComplete;
            cmd.Send();
            Analytics.SendDesignEvent(Analytics.EventArea.GP, friendBonus[reward.chainLevel].coins, friendBonus[reward.chainLevel].gems,"BONUS", "FriendsBonusRedeem", reward.rewardId);

            if (reward.chainLevel == 1)
            {
                Analytics.SendFTE("FriendsBonusRedeem", false);
            }
        }

        // The command is returned after Send has already been called on it.
        return cmd;
    }

    //---------------------------------------------------------------------
    // Properties
    //---------------------------------------------------------------------

    public bool ShowDailyChain { get { return showDailyBonus; } set { showDailyBonus = value; } }
    public bool ShowFriendsChain { get { return showFriendBonus; } set { showFriendBonus = value; } }
    public Bonus FriendInstallBonus { get { return friendBonus[0]; } }

    public UserReward FbReward { get { return bonusData.firstInstallReward; } }
    public UserReward DailyReward { get { return bonusData.dailyReward; } }
    public GenericReward AdsRewards { get { return bonusData.adsRewards; } }
    /// <summary>
    /// True when either the coin or the gem ad balance is above zero.
    /// </summary>
    public bool HasAdsRewardPending { get { return bonusData.adsRewards.coins > 0 || bonusData.adsRewards.gems > 0; } }
    public List<UserReward> FriendRewards { get { return bonusData.friendsReward; } }
    public bool ShowRewardChains { get { return showDailyBonus || showFriendBonus; } }

    public Bonus FindFriendBonusById(string bonusId)
    {
        // Find returns null when no row has the given id.
        return friendBonus.Find((obj) => obj.id == bonusId);
    }

    public Bonus FindDailyBonusById(string bonusId)
    {
        return dailyBonus.Find((obj) => obj.id == bonusId);
    }

    public UserBonusData BonusData { get { return bonusData; } }
    public List<Bonus> DailyChain { get { return dailyBonus; } }
    public List<FriendBonus> FriendChain { get { return friendBonus; } }

    //---------------------------------------------------------------------
    // Reward redeem commands
    //---------------------------------------------------------------------

    private void ApplyUserReward(UserReward reward, ServerBalance balance)
    {
        // Reward types other than install, daily and friend credit nothing here.
        if (reward.rewardType == UserReward.FRIEND_INSTALL)
        {
            GameActivities.ApplyCreditsGains(balance, "BonusLogin", "RedeemFBBonus");
        }
        else if (reward.rewardType == UserReward.DAILY_REWARD)
        {
            GameActivities.ApplyCreditsGains(balance, "BonusDaily", reward.rewardId);
        }
        else if (reward.rewardType == UserReward.FRIEND_REWARD)
        {
            GameActivities.ApplyCreditsGains(balance, "BonusFriends", reward.rewardId);
        }
    }

    /// <summary>
    /// Parses rows into a new list until ParseRow reports no further row. An input without rows
    /// yields an empty list.
    /// </summary>
    private List<T> LoadBonusData<T>(string data) where T : CSVImport, new()
    {
        List<T> bonus = new List<T>();
        CSVImporter importer = new CSVImporter(data, true, true);
        T row;

        while (importer.ParseRow<T>(out row))
        {
            bonus.Add(row);
        }

        return bonus;
    }

    private void RemoveReward(UserReward reward)
    {
        // Rewards are matched by reference, so only the exact objects held in bonusData match.
        // Anything that is neither the daily nor the install reward is removed from the friends
        // list, and List.Remove does nothing if it is absent.
        if(reward == bonusData.dailyReward)
        {
            bonusData.dailyReward = null;
        }
        else if(reward == bonusData.firstInstallReward)
        {
            bonusData.firstInstallReward = null;
        }
        else
        {
            bonusData.friendsReward.Remove(reward);
        }
    }

    //---------------------------------------------------------------------
    // Command callbacks
    //---------------------------------------------------------------------
    private void HandleUserRewardCmdOnComplete(AsyncCommand command)
    {
        bonusData.ParseFromJSON(command.Result);
        showDailyBonus = bonusData.dailyReward != null;
        // The friends chain is shown when a daily reward or any friend reward is pending, so a
        // lone daily reward sets both flags.
        showFriendBonus = (bonusData.dailyReward != null || bonusData.friendsReward.Count > 0);
    }

    private void HandleRedeemCmdOnComplete(AsyncCommand command)
    {
        RedeemUserReward cmd = command as RedeemUserReward;
        ServerBalance balance = ServerBalance.ParseFromJSON(command.GetJsonObject());

        // The balance is credited before the reward is dropped from the pending set.
        ApplyUserReward(cmd.reward, balance);
        RemoveReward(cmd.reward);
    }

    private void HandleSigninRewardOnComplete(AsyncCommand command)
    {
        RedeemUserReward cmd = command as RedeemUserReward;
        ServerBalance balance = ServerBalance.ParseFromJSON(command.GetJsonObject());

        ApplyUserReward(cmd.reward, balance);
        RemoveReward(cmd.reward);
    }

}
