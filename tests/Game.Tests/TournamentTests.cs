/*
 * Drives the tournament and ranking screens end to end: each test signs in through a
 * ServerFixture, builds the screens' GameObject trees by hand with MenuScene helpers, then clicks
 * buttons through UICamera and runs frames until the expected state shows. The builder methods
 * wire each component's fields to named child nodes and to hidden prefab templates. One
 * ParticipantGym is passed to both the leaderboard and the ranking, so the show buttons of both
 * open that same object. Shifting the server's clock ends a season, and comparing the server's
 * request count shows when the client fetches again and when it does not.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// A tournament season through the tier list, its leaderboard screen and the final placing popup, the global
	// ranking, and the gym of another player opened from a ranking or leaderboard row.
	public class TournamentTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance of the class for each test, so each test gets its own
		/// fixture, and Dispose releases it afterwards.
		/// </summary>
		readonly ServerFixture f = new ServerFixture();

		public void Dispose()
		{
			f.Dispose();
		}

		// The read-only gym of another player: its boxer carousel, 3D stage and the player's header.
		static ParticipantGym GymView(GameObject root)
		{
			// The screen starts through MenuScene.Hide, and the tests only count it as opened once
			// its activeSelf turns true after a click.
			GameObject go = MenuScene.Hide(MenuScene.Node("ParticipantGym", root));
			var gym = go.AddComponent<ParticipantGym>();
			gym.scrollView = MenuScene.Node("scroll", go).AddComponent<UIDraggablePanel>();
			GameObject list = MenuScene.Node("list", gym.scrollView.gameObject);
			gym.listView = list.AddComponent<UIGrid>();
			list.AddComponent<UICenterOnChild>();
			// The stage has no parent, so it sits outside the menu tree; its Character3DSelection
			// is given a root transform, a light and a camera.
			gym.stage = MenuScene.Node("stage", null);
			gym.stage.AddComponent<Character3DSelection>().rootTransform = MenuScene.Node("root", gym.stage).transform;
			MenuScene.Node("Light", gym.stage).AddComponent<Light>();
			MenuScene.Node("CameraLarge", gym.stage).AddComponent<Camera>();
			// The boxer entry template: GymNames reads the info/txt_name path built here from each
			// copy, so the two must keep the same node names.
			GameObject item = MenuScene.Hide(MenuScene.Node("BoxerDetails", null));
			item.AddComponent<CharacterSelectionDetails>();
			MenuScene.Button(item, "ibtn_stat");
			GameObject info = MenuScene.Node("info", item);
			foreach (string label in new[] { "txt_name", "txt_nickname", "txt_category" })
				MenuScene.Label(info, label);
			MenuScene.Node("level", item).AddComponent<LevelBar>().value = MenuScene.Label(item, "txt_level");
			MenuScene.Node("belts", item).AddComponent<BeltsList>();
			MenuScene.Node("stats", item).AddComponent<StatsPanel>();
			MenuScene.Node("statistics", item).AddComponent<CharacterCareerPanel>();
			gym.itemPrefab = item;
			// The header's labels hold the shown player's name, rank and points; the tests compare
			// userName with the rival they clicked.
			GameObject header = MenuScene.Node("user", go);
			gym.userDetails = header.AddComponent<ParticipantInfo>();
			gym.userDetails.userName = MenuScene.Label(header, "txt_name");
			gym.userDetails.rank = MenuScene.Label(header, "txt_rank");
			gym.userDetails.points = MenuScene.Label(header, "txt_points");
			gym.userDetails.picture = MenuScene.Node("picture", header).AddComponent<FbPicture>();
			return gym;
		}

		static string[] GymNames(ParticipantGym gym)
		{
			// Only active entries are kept, so hidden template copies do not count as shown
			// boxers.
			return gym.listView.GetComponentsInChildren<CharacterSelectionDetails>().Where(d => d.gameObject.activeSelf)
				.Select(d => d.transform.FindChild("info/txt_name").GetComponent<UILabel>().text).ToArray();
		}

		// The leaderboard screen with its pooled group and participant rows.
		static TournamentView Leaderboard(GameObject root, ParticipantGym gym)
		{
			GameObject go = MenuScene.Hide(MenuScene.Node("Tournament", root));
			var view = go.AddComponent<TournamentView>();
			// The row template has no parent and is spelled as the component it carries; one copy
			// is made per participant.
			GameObject row = MenuScene.Hide(MenuScene.Node("PartecipantRow", null));
			var participant = row.AddComponent<PartecipantRow>();
			row.AddComponent<AlternateRow>().background = row.AddComponent<UISprite>();
			participant.picture = MenuScene.Node("picture", row).AddComponent<FbPicture>();
			participant.userName = MenuScene.Label(row, "txt_name");
			participant.points = MenuScene.Label(row, "txt_points");
			participant.rank = MenuScene.Label(row, "txt_rank");
			// The show button gets a UIEventListener because the tests click it; the player's own
			// row keeps it hidden.
			participant.btnShow = MenuScene.Button(row, "ibtn_show");
			participant.btnShow.AddComponent<UIEventListener>();
			view.rowPrefab = row;
			GameObject group = MenuScene.Hide(MenuScene.Node("GroupRow", null));
			var header = group.AddComponent<TournamentGroupRow>();
			// The cup node holds scaled/img_cup; the second season checks that the promotion
			// group's cup is active.
			header.cup = MenuScene.Node("cup", group).transform;
			MenuScene.Node("img_cup", MenuScene.Node("scaled", header.cup.gameObject)).AddComponent<UISprite>();
			header.groupId = MenuScene.Label(group, "txt_group");
			header.coins = MenuScene.Label(group, "txt_coins");
			header.bucks = MenuScene.Label(group, "txt_bucks");
			view.groupPrefab = group;
			view.posChangedPrefab = MenuScene.Hide(MenuScene.Node("PosChanged", null));
			MenuScene.Label(view.posChangedPrefab, "txt");
			GameObject scroll = MenuScene.Node("scroll_view", go);
			scroll.AddComponent<UIDraggablePanel>();
			GameObject grid = MenuScene.Node("grid", scroll);
			grid.AddComponent<UIGrid>();
			grid.AddComponent<UICenterOnChild>();
			// Participant and group rows are made under this grid, which is where Rows and the
			// group checks look for them.
			view.grid = grid.transform;
			view.playMatch = MenuScene.Button(go, "ibtn_play").GetComponent<UIImageButtonEx>();
			MenuScene.Button(MenuScene.Node("SubMenuBtnRow", go), "ibtn_close");
			view.pageTitle = MenuScene.Label(go, "txt_title");
			view.rowPoolSize = 10;
			view.rowGroupSize = 3;
			// The leaderboard opens the shared gym, the same object the rival check waits on.
			view.participantGymView = gym.gameObject;
			GameObject popup = MenuScene.Hide(MenuScene.Node("TournamentReward", null));
			var reward = popup.AddComponent<TournamentRewardPopup>();
			reward.txtGroup = MenuScene.Label(popup, "txt_group");
			reward.reward = MenuScene.Gain(popup, "reward");
			reward.buttonRedeem = MenuScene.Button(popup, "ibtn_redeem").GetComponent<UIImageButtonEx>();
			// The reward popup is a hidden template; at season end the test finds exactly one
			// TournamentRewardPopup under MenuScene.Root.
			view.tournamentCompletedDlg = popup;
			return view;
		}

		// The fight tab's tournament list, a row per tier, under the fight screens' controller with the leaderboard.
		static TournamentListController TournamentList(GameObject fight, TournamentView leaderboard)
		{
			var controller = fight.AddComponent<TournamentChallengesController>();
			// The controller on the fight node links the tier list to the leaderboard that a
			// selected tier opens.
			controller.tournamentView = leaderboard.gameObject;
			controller.tournamentListView = MenuScene.Hide(MenuScene.Node("TournamentList", fight));
			var list = controller.tournamentListView.AddComponent<TournamentListController>();
			list.listView = MenuScene.Node("grid", list.gameObject).AddComponent<UIGrid>();
			GameObject row = MenuScene.Hide(MenuScene.Node("TournamentItem", null));
			row.AddComponent<GrayWidgets>();
			var item = row.AddComponent<TournamentItem>();
			item.categoryName = MenuScene.Label(row, "txt_name");
			item.timerText = MenuScene.Node("timer", row).AddComponent<TournamentTimer>();
			item.icoLocked = MenuScene.Node("img_lock", row).AddComponent<UISprite>();
			item.icoBelt = MenuScene.Node("img_belt", row).AddComponent<UISprite>();
			item.lockedText = MenuScene.Label(row, "txt_locked");
			item.btnSelect = MenuScene.Button(row, "ibtn_select");
			item.note = MenuScene.Node("note", row);
			list.itemPrefab = row;
			return list;
		}

		static PartecipantRow[] Rows(TournamentView view)
		{
			// GetComponentsInChildren without includeInactive skips inactive rows, so only the
			// rows on show are counted.
			return view.grid.GetComponentsInChildren<PartecipantRow>();
		}

		[Fact]
		public void Tournament_TheListJoinsThePlayersTier_TheBoardShowsTheGroup_AtTheEndThePopupRedeemsTheLastPlacesGroupReward()
		{
			f.SignIn();
			f.Sync();
			MenuScene.TutorialDone();
			Character boxer = f.Hire();
			// Set to 3 so that the later check for 1 shows the season's end changed it.
			boxer.FightItemSlots = 3;
			GameObject root = MenuScene.Menu();
			ParticipantGym gym = GymView(root);
			GameObject fight = MenuScene.Node("TournamentChallenges", root);
			TournamentView view = Leaderboard(fight, gym);
			TournamentListController list = TournamentList(fight, view);

			// The list shows the tiers: the player's first, the ones above locked.
			UIManager.ShowView(list.gameObject, UIManager.OpenMode.Panel);
			TournamentCategory[] tiers = TournamentManager.Instance.categories;
			// Waits for one list row per tier, then runs a frame before the rows' text and icons
			// are read.
			Assert.True(f.RunUntil(() => list.listView.transform.childCount == tiers.Length));
			PlayerLoop.Frame();
			TournamentItem[] items = list.listView.GetComponentsInChildren<TournamentItem>();
			Assert.Equal(tiers.Select(t => TextManager.GetText(t.id)), items.Select(i => i.categoryName.text));
			// Three tiers: the player's is open, the two above it are locked.
			Assert.Equal(new[] { false, true, true }, items.Select(i => i.icoLocked.gameObject.activeSelf));
			Assert.Equal(TextManager.GetFormattedText("TXT_category_lock", TextManager.GetText(tiers[0].id)), items[1].lockedText.text);
			// A locked tier's button does not take the click, and no tournament is joined.
			Assert.False(UICamera.Click(items[1].btnSelect));
			Assert.Null(TournamentManager.Instance.activeTournament);

			// Selecting the player's tier joins its tournament and opens the leaderboard.
			Assert.True(UICamera.Click(items[0].btnSelect));
			// The wait ends only when the leaderboard's grid is active in the hierarchy and holds
			// at least one active row.
			Assert.True(f.RunUntil(() => view.grid.gameObject.activeInHierarchy && Rows(view).Length > 0));
			Assert.False(list.gameObject.activeSelf);
			UserTournament tournament = TournamentManager.Instance.activeTournament;
			Assert.Equal(tiers[0].id, tournament.tier);
			Assert.True(TournamentManager.Instance.TimeLeft() > 0);
			PlayerLoop.Frame();
			// The help panel text is formatted with the last place that still counts for
			// promotion.
			Assert.Equal(TextManager.GetFormattedText("HELP_TOURNAMENTS_LDB", tournament.getMaxPositionForPromotion()),
				UIManager.Instance.Top_UI.transform.FindChild("HelpPanel").GetComponentInChildren<UILabel>().text);
			// CloseTutor returning true shows the tutorial was on screen.
			Assert.True(MenuScene.CloseTutor());

			PartecipantRow[] rows = Rows(view);
			// One row per participant; the player, just joined with no points, ranks last, so with
			// 10 participants the own rank reads "10".
			Assert.Equal(tournament.mParticipants.Count, rows.Length);
			PartecipantRow me = rows.Single(r => r.participant.isPlayer);
			Assert.Equal(PlayerData.Instance.Player.playerName, me.userName.text);
			Assert.Equal(rows.Length.ToString(), me.rank.text);
			Assert.False(me.btnShow.activeSelf);
			// Last place falls in the drop group; the group headers follow the order of
			// tournament.groups.
			Assert.Equal("GROUP_DROP", tournament.getGroup());
			Assert.Equal(tournament.groups.Select(g => TextManager.GetText(g.id)), view.grid.GetComponentsInChildren<TournamentGroupRow>().Select(g => g.groupId.text));

			// A rival's row opens his gym.
			PartecipantRow rival = rows.First(r => !r.participant.isPlayer);
			// Clicking the rival's show button opens the gym filled with the rival's boxers and
			// name.
			Assert.True(UICamera.Click(rival.btnShow));
			Assert.True(f.RunUntil(() => gym.gameObject.activeSelf && GymNames(gym).Length > 0));
			Assert.Equal(rival.participant.name, gym.userDetails.userName.text);
			// Back(1) closes the gym and returns to the leaderboard.
			UIManager.Instance.Back(1);
			Assert.True(f.RunUntil(() => view.gameObject.activeSelf && !gym.gameObject.activeSelf));

			// The season ends on the server's clock; the client's clock follows the next reply.
			int coins = PlayerData.Instance.Credits.Coins;
			// The drop group's coin reward is the amount the redeem step is expected to add.
			TournamentGroup drop = tournament.groups[tournament.getGroupIndex()];
			// The shift puts the server's clock one minute past the season's end; the sync reply
			// then carries the ended season to the client.
			f.Server.TimeShift = tournament.endDate - DateTime.UtcNow + TimeSpan.FromMinutes(1);
			f.Run(PlayerData.Instance.Syncronize());
			Assert.True(f.RunUntil(() => MenuScene.Root.GetComponentsInChildren<TournamentRewardPopup>().Length == 1));
			PlayerLoop.Frame();
			TournamentRewardPopup popup = MenuScene.Root.GetComponentInChildren<TournamentRewardPopup>();
			// While the popup waits the play button is off, and the ended season stays held until
			// it is redeemed.
			Assert.False(view.playMatch.isEnabled);
			// finalGroup is the index of the last group, the drop group the player sat in.
			Assert.Equal(tournament.groups.Length - 1, tournament.finalGroup);
			Assert.Equal(TextManager.GetText(drop.id), popup.txtGroup.text);
			Assert.Equal(UITools.FormatIncString(drop.reward.coins), popup.reward.transform.FindChild("txt_coins").GetComponent<UILabel>().text);
			Assert.Same(tournament, TournamentManager.Instance.activeTournament);
			// Redeeming closes the popup, clears the held tournament, adds the group's coins, sets
			// the boxer's slots to 1 and keeps the tier.
			Assert.True(UICamera.Click(popup.buttonRedeem.gameObject));
			Assert.True(f.RunUntil(() => MenuScene.Root.GetComponentInChildren<TournamentRewardPopup>() == null));
			Assert.Null(TournamentManager.Instance.activeTournament);
			Assert.Equal(coins + drop.reward.coins, PlayerData.Instance.Credits.Coins);
			Assert.Equal(1, boxer.FightItemSlots);
			Assert.Equal(tournament.tier, PlayerData.Instance.CurrentTier);

			// The next season is a new one, joined from the list again; its groups come in the other order.
			f.Server.Data.Groups.Rows.Reverse();
			UIManager.ShowView(list.gameObject, UIManager.OpenMode.Panel);
			Assert.True(f.RunUntil(() => list.gameObject.activeSelf));
			PlayerLoop.Frame();
			// The same items array from the first opening is clicked again, so the list must keep
			// its row objects across openings.
			Assert.True(UICamera.Click(items[0].btnSelect));
			Assert.True(f.RunUntil(() => view.gameObject.activeSelf && TournamentManager.Instance.activeTournament != null));
			Assert.True(TournamentManager.Instance.activeTournament.isRunning);
			// The new season ends later than the redeemed one.
			Assert.True(TournamentManager.Instance.activeTournament.endDate > tournament.endDate);
			TournamentGroupRow promotion = null;
			// includeInactive is true so the last header counts even while hidden; its label must
			// name the promotion group.
			Assert.True(f.RunUntil(() => (promotion = view.grid.GetComponentsInChildren<TournamentGroupRow>(true).LastOrDefault()) != null
				&& promotion.groupId.text == TextManager.GetText("GROUP_PROMOTION")));
			Assert.True(promotion.cup.gameObject.activeSelf);
			Assert.True(promotion.bucks.gameObject.activeSelf);
		}

		[Fact]
		public void Tournament_JoinIsSkippedWhileOneIsHeld_TheRankingIsFetchedAtMostEvery20s()
		{
			f.SignIn();
			f.Sync();
			MenuScene.TutorialDone();
			MenuScene.Menu();
			// A null callback is allowed; RunCommands(1) processes the single join request.
			TournamentManager.Instance.Join(null);
			f.RunCommands(1);
			UserTournament tournament = TournamentManager.Instance.activeTournament;

			// The request count taken here shows that the second join and the ranking call below
			// send nothing while the tournament is held and the last ranking is under 20 seconds
			// old.
			int requests = f.Server.Requests;
			TournamentManager.Instance.Join(null);
			TournamentManager.Instance.Rankings(null);
			PlayerLoop.Run(10);
			Assert.Same(tournament, TournamentManager.Instance.activeTournament);
			Assert.Equal(requests, f.Server.Requests);
			// Runs 20 seconds' worth of frames; with a FrameTime of 0.05 that is 400 frames.
			PlayerLoop.Run((int)(20f / PlayerLoop.FrameTime));
			// A later ranking with one more entrant than the held one replaces the participants.
			int count = tournament.mParticipants.Count;
			// One more bot on the server's side of the player's tournament.
			f.Players().Single().Tournament.Bots.Add(new GameServer.Participant { UserId = "900999", Name = "Late Entry" });
			TournamentManager.Instance.Rankings(null);
			f.RunCommands(1);
			// Exactly one new request, and its reply grows the held participant list by that bot.
			Assert.Equal(requests + 1, f.Server.Requests);
			Assert.Equal(count + 1, tournament.mParticipants.Count);
		}

		// The global ranking screen: category tabs, the pooled leaderboard rows and the player's own row.
		static Ranking RankingView(GameObject root, ParticipantGym gym)
		{
			GameObject go = MenuScene.Hide(MenuScene.Node("Ranking", root));
			var ranking = go.AddComponent<Ranking>();
			ranking.playerDetailsView = gym.gameObject;
			// Ranking rows come from three rows built ahead under the UIArrayListWrapped list; the
			// player's own row sits outside it.
			ranking.scrollView = MenuScene.Node("scroll", go);
			GameObject list = MenuScene.Node("list", ranking.scrollView);
			list.AddComponent<UIArrayListWrapped>();
			for (int i = 0; i < 3; i++)
				RankRowObject(list, "row" + i);
			ranking.playerRow = RankRowObject(go, "player").gameObject;
			GameObject bar = MenuScene.Node("tabs", go);
			ranking.tabs = bar.AddComponent<TabBar>();
			// TabBar keeps its tabs in a private field, so reflection sets two tabs, GLOBAL and
			// LIGHT, each on a button named tab_ plus its name.
			typeof(TabBar).GetField("tabs", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ranking.tabs,
				new[] { "GLOBAL", "LIGHT" }.Select(n => new TabBar.Tab(n, MenuScene.Button(bar, "tab_" + n))).ToArray());
			ranking.tabs.currentTabLabel = MenuScene.Label(bar, "txt_tab");
			MenuScene.Button(bar, "gamecenter");
			// Inactive buttons are included so every tab button is set up, the gamecenter one too.
			foreach (UIImageButtonEx tab in bar.GetComponentsInChildren<UIImageButtonEx>(true))
			{
				tab.pushButton = false;
				tab.pressedSprite = "tab_on";
			}
			return ranking;
		}

		static RankingRow RankRowObject(GameObject parent, string name)
		{
			GameObject go = MenuScene.Node(name, parent);
			var row = go.AddComponent<RankingRow>();
			go.AddComponent<AlternateRow>();
			row.img_bg = go.AddComponent<UISprite>();
			row.playerName = MenuScene.Label(go, "txt_name");
			row.playerRank = MenuScene.Label(go, "txt_rank");
			row.playerPoints = MenuScene.Label(go, "txt_points");
			row.picture = MenuScene.Node("picture", go).AddComponent<FbPicture>();
			row.btnShow = MenuScene.Button(go, "ibtn_show");
			row.btnShow.AddComponent<UIEventListener>();
			return row;
		}

		[Fact]
		public void Ranking_LeadersAndTheOwnRankAreShown_AnotherPlayersRowOpensHisGym_NoRefetchOnReturn()
		{
			f.SignIn();
			f.Sync();
			string rivalName = PlayerData.Instance.Player.playerName;
			// The first sign-in creates the rival with one hired boxer; after CloseSession the
			// second SignIn is the player under test, so the ranking holds two players.
			string rivalBoxer = f.Hire().Name;
			f.Client.CloseSession();
			f.SignIn();
			f.Sync();
			MenuScene.TutorialDone();
			GameObject root = MenuScene.Menu();
			ParticipantGym gym = GymView(root);
			Ranking ranking = RankingView(root, gym);
			RankingRow me = ranking.playerRow.GetComponent<RankingRow>();

			UIManager.ShowView(ranking.gameObject, UIManager.OpenMode.Panel);
			// The player, with 0 points, is second behind the rival.
			Assert.True(f.RunUntil(() => me.playerRank.text == "2"));
			RankingRow[] rows = ranking.scrollView.GetComponentsInChildren<RankingRow>();
			// Only two of the three prebuilt rows are active, since only two players exist.
			Assert.Equal(2, rows.Length);
			Assert.Equal(new[] { rivalName, PlayerData.Instance.Player.playerName }, rows.Select(r => r.playerName.text));
			Assert.Equal(new[] { "1", "2" }, rows.Select(r => r.playerRank.text));
			// The rival's row can open a gym; the player's own cannot.
			Assert.True(rows[0].btnShow.activeSelf);
			Assert.False(rows[1].btnShow.activeSelf);
			Assert.Equal("0", me.playerPoints.text);

			// Opening the gym costs one request; going back and running 10 frames adds none, so
			// the ranking is not fetched again on return.
			int requests = f.Server.Requests;
			Assert.True(UICamera.Click(rows[0].btnShow));
			Assert.True(f.RunUntil(() => gym.gameObject.activeSelf && GymNames(gym).Length > 0));
			Assert.Equal(new[] { rivalBoxer }, GymNames(gym));
			Assert.Equal(rivalName, gym.userDetails.userName.text);
			UIManager.Instance.Back(1);
			Assert.True(f.RunUntil(() => ranking.gameObject.activeSelf));
			PlayerLoop.Run(10);
			Assert.Equal(requests + 1, f.Server.Requests);

			// Switching to LIGHT hides the gamecenter button and fetches that category, one
			// request more, with the player still second.
			Assert.True(UICamera.Click(ranking.tabs.transform.FindChild("tab_LIGHT").gameObject));
			Assert.Equal("LIGHT", ranking.tabs.selection);
			Assert.False(ranking.tabs.transform.FindChild("gamecenter").gameObject.activeSelf);
			Assert.True(f.RunUntil(() => f.Server.Requests == requests + 2 && me.playerRank.text == "2"));
		}
	}
}
