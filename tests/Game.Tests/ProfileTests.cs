/*
 * Checks the models that read server JSON: a user profile's validity rules and which of its fields
 * survive a save to and a load from player prefs, match results written with ToJSON and read back,
 * and bonus data across two parses in a row. Every input goes through Json, so the parsers see the
 * deserializer's output rather than hand-built dictionaries.
 */
using System.Collections.Generic;
using System.IO;
using BC_Json;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ProfileTests
	{
		static object Json(string text)
		{
			return op.Deserialize(text);
		}

		[Fact]
		public void Profile_FromServerIsValid_AndSurvivesPlayerPrefs()
		{
			PlayerLoop.Reset();
			// A fresh random directory for each run keeps prefs saved by an earlier run out of the
			// load; the finally deletes it with all its contents, even when the save or load
			// throws.
			string dataPath = Path.Combine(Path.GetTempPath(), "Game.Tests-" + Path.GetRandomFileName());
			PlayerLoop.DataPath = dataPath;
			UserProfile profile = new UserProfile();
			// user_id 9007199254740993 is one past 2^53, which a double cannot hold exactly, so
			// the exact ulong comparison after the load fails if any parse or save step passes the
			// id through a double.
			profile.ParseFromJSON(Json("{\"username\":\"rocky\",\"user_id\":9007199254740993,\"nonce\":\"n1\"," +
				"\"access_count\":4,\"created\":\"2016-03-01T10:20:30Z\",\"segments\":[\"payer\"]}"));
			Assert.True(profile.IsValid);

			UserProfile loaded = new UserProfile();
			try
			{
				profile.SaveToPrefs();
				PlayerLoop.Reset();
				loaded.LoadFromPrefs(null);
			}
			finally
			{
				PlayerLoop.DataPath = null;
				Directory.Delete(dataPath, true);
			}

			Assert.True(loaded.IsValid);
			Assert.Equal("rocky", loaded.playerName);
			Assert.Equal(9007199254740993UL, loaded.userID);
			Assert.Equal("n1", loaded.nonce);
			Assert.Equal(4, loaded.accessCount);
			Assert.Equal(profile.created, loaded.created);
			// segments is found on profile, the parsed one, but is empty on loaded: the prefs
			// round trip keeps name, id, nonce, access count and creation time, but not segments.
			Assert.Contains("payer", profile.segments);
			Assert.Empty(loaded.segments);
		}

		[Theory]
		[InlineData("{\"user_id\":1,\"nonce\":\"n\"}")]
		[InlineData("{\"username\":\"__REGISTER__\",\"user_id\":1,\"nonce\":\"n\"}")]
		[InlineData("{\"username\":\"\",\"user_id\":1,\"nonce\":\"n\"}")]
		[InlineData("{\"username\":\"rocky\",\"user_id\":0,\"nonce\":\"n\"}")]
		[InlineData("{\"username\":\"rocky\",\"user_id\":1}")]
		public void Profile_WithoutNameIdOrNonceIsInvalid(string json)
		{
			UserProfile profile = new UserProfile();
			// IsValid is forced true before parsing, so each case shows that ParseFromJSON clears
			// it, not merely that it starts out false.
			profile.IsValid = true;
			profile.ParseFromJSON(Json(json));

			Assert.False(profile.IsValid);
		}

		[Fact]
		public void MatchResults_RoundTripThroughJson()
		{
			ChallengeMatchResults results = new ChallengeMatchResults();
			results.playerScore = 870;
			results.numRoundsWon = 2;
			results.injuryFlags = 5;
			results.winner = 0;
			results.ko = true;
			results.roundResults.Add(new ChallengeRoundResults { winner = 0, adversaryKO = true });
			results.roundResults.Add(new ChallengeRoundResults { winner = 1, playerKO = true });

			Dictionary<string, object> json = results.ToJSON();
			// match_id was never set, so ToJSON leaves its key out, and ParseFromJSON gives -1
			// when the key is missing; injuryFlags is written under the key "flags".
			Assert.False(json.ContainsKey("match_id"));
			Assert.Equal(5, json["flags"]);

			ChallengeMatchResults parsed = new ChallengeMatchResults();
			parsed.ParseFromJSON(Json(op.Serialize(json)));

			Assert.Equal(870, parsed.playerScore);
			Assert.Equal(2, parsed.numRoundsWon);
			Assert.Equal(5, parsed.injuryFlags);
			Assert.Equal(0, parsed.winner);
			Assert.True(parsed.ko);
			Assert.Equal(-1, parsed.match_id);
			Assert.Equal(2, parsed.roundResults.Count);
			Assert.True(parsed.roundResults[0].adversaryKO);
			Assert.True(parsed.roundResults[1].playerKO);
			Assert.Equal(1, parsed.roundResults[1].winner);
		}

		[Fact]
		public void BonusData_AppendsFriendRewards_AndReportsPending()
		{
			UserBonusData bonus = new UserBonusData();
			Assert.False(bonus.HasRewardPending);

			bonus.ParseFromJSON(Json("{\"friendBonusLevel\":2,\"ads\":{\"coins\":5}," +
				"\"friends\":[{\"rewardType\":\"friend\",\"prize\":\"P1\",\"rewardUser\":\"u1\",\"chainLevel\":3}]}"));
			// This parse has no friendBonusLevel, yet the level ends at 0 rather than 2, while
			// friendsReward keeps P1 and gains P2: the level is reset on each parse and the
			// friends list is appended to, with prize stored as rewardId.
			bonus.ParseFromJSON(Json("{\"friends\":[{\"rewardType\":\"friend\",\"prize\":\"P2\"}]}"));

			Assert.True(bonus.HasRewardPending);
			Assert.Null(bonus.dailyReward);
			Assert.Equal(0, bonus.friendBonusLevel);
			Assert.Equal(2, bonus.friendsReward.Count);
			Assert.Equal("P1", bonus.friendsReward[0].rewardId);
			Assert.Equal(3, bonus.friendsReward[0].chainLevel);
			Assert.Equal("P2", bonus.friendsReward[1].rewardId);
		}
	}
}
