// Stand-in for the game's server: account, player, rewards, shop, market and purchase routes.
using System;
using System.Collections.Generic;
using System.Linq;
using J = GameServer.Json;

namespace GameServer
{
	public partial class Server
	{
		void AddRoutes()
		{
			On("GET /check_version", r => null);
			On("POST /account/register/guest", Register);
			On("POST /account/register/facebook", Register);
			On("POST /account/login/guest", LoginGuest);
			On("POST /account/login/facebook", LoginFacebook);
			On("POST /account/link/facebook", LinkFacebook);
			On("POST /account/bind/facebook", BindFacebook);
			On("GET /me/data", MeData);
			On("GET /me/characters", MeCharacters);
			On("POST /me/slots", r => { Pay(r); r.P.GymSlots++; return Bal(r.P); });
			On("POST /me/upgrade_item", UpgradeItem);
			On("POST /me/character/visual", SetVisual);
			On("POST /me/character/heal/now", r => { var b = MyBoxer(r); Pay(r); b.Injury = null; return Bal(r.P); });
			On("POST /me/character/heal/reduce", r => { var b = MyBoxer(r); b.InjuryEnd = b.InjuryEnd.AddSeconds(-r.Int("reduce_time")); return null; });
			On("POST /me/missions", RedeemMission);
			On("POST /me/placements/*", r => { r.P.Viewed.Add(r.Seg[2]); return null; });
			On("GET /me/placements", r => Data.Placements.Rows.Where(x => !r.P.Viewed.Contains(x[0])).Select(x => (object)J.Obj("uid", x[0],
				"type", Data.Placements.Get(x, "type"), "text", Data.Placements.Get(x, "text"), "link", Data.Placements.Get(x, "link"))).ToList());
			On("POST /me/name", ChangeName);
			On("GET /me/friends/gym", r => Gym(_players.FirstOrDefault(p => p.FbUser != null && p.FbUser == r.Arg("friend_id"))));
			On("GET /users/gym", UserGym);
			On("GET /rewards/me", Rewards);
			On("POST /rewards/me/daily", RedeemDaily);
			On("POST /rewards/me/friends", RedeemFriends);
			On("POST /rewards/me/signin", RedeemSignin);
			On("GET /rewards/me/ads", r => J.Obj("coins", 0, "gems", 0));
			On("POST /rewards/me/ads", r => Bal(r.P));
			On("POST /shop/items/*/*", r => BuyItem(r, r.Seg[3]));
			On("POST /shop/packs/coins/*", BuyCoins);
			On("GET /marketplace/base/market", r => Market(r.P).Select(o => (object)o).ToList());
			On("POST /marketplace/base/hire", Hire);
			On("POST /marketplace/base/buy", Hire);
			On("GET /marketplace/world/browse", r => J.Obj("characterList", World(r.P, r.Arg("category")).Select(s => (object)s.ToMarketJson()).ToList()));
			On("POST /marketplace/world/buy", WorldBuy);
			On("POST /marketplace/sales/sell", Sell);
			On("POST /marketplace/sales/complete", SaleComplete);
			On("POST /marketplace/sales/restore", SaleRestore);
			On("GET /marketplace/sales/status", SaleStatus);
			On("POST /purchases/bucks_packs", r => Purchase(r, false));
			On("POST /purchases/offers", r => Purchase(r, true));
			AddGameRoutes();
		}

		// ---------------------------------------------------------------- helpers

		void Pay(Req r)
		{
			int c = Math.Max(0, r.Int("cost.coins")), g = Math.Max(0, r.Int("cost.gems"));
			if (c > r.P.Coins || g > r.P.Gems) throw new Fail(500, 90);
			r.P.Coins -= c;
			r.P.Gems -= g;
			r.P.ConsCoins += c;
			r.P.ConsGems += g;
			r.P.Add(r.P.Stats, "totalSpentCoins", c);
			r.P.Add(r.P.Stats, "totalSpentGems", g);
		}

		static void Earn(Player p, int coins, int gems)
		{
			p.Coins += coins;
			p.Gems += gems;
			p.EarnCoins += coins;
			p.EarnGems += gems;
			p.Add(p.Stats, "totalCoins", coins);
			p.Add(p.Stats, "totalGems", gems);
		}

		static Dictionary<string, object> Bal(Player p, params object[] more)
		{
			var d = J.Obj(more);
			d["balance"] = p.Balance();
			return d;
		}

		Boxer MyBoxer(Req r, string key = "character_id")
		{
			var b = r.P.Boxer(r.Arg(key));
			if (b == null) throw new Fail(500, 404);
			UpdateEnergy(b);
			return b;
		}

		void UpdateEnergy(Boxer b)
		{
			b.Recharge(Seconds(Now), Data.Conf("ENERGYMAX", 10), Data.Conf("ENERGYRATE", 300));
		}

		void UseEnergy(Boxer b, int n)
		{
			UpdateEnergy(b);
			if (n <= 0) return;
			if (b.Energy < n) throw new Fail(500, 91);
			if (b.Energy >= Data.Conf("ENERGYMAX", 10)) b.RegenStart = Seconds(Now);
			b.Energy -= n;
		}

		string[] Item(string id)
		{
			// Product ids carry the weight initial: "L_HELMET_001" is raw id HELMET_001 of weight LIGHT.
			return Data.Items.Rows.FirstOrDefault(row => id != null && id.Length > 2 && Data.Items.Get(row, "weight_category") != null
				&& Data.Items.Get(row, "weight_category")[0] == id[0] && row[0] == id.Substring(2));
		}

		// A boxer made from a template row of Server/DB_BoxerTemplates.txt at a level.
		Boxer FromTemplate(string[] t, int level, string id, Random rnd)
		{
			var tb = Data.Templates;
			var b = new Boxer
			{
				Id = id, Template = tb.Get(t, "id"), Weight = tb.Get(t, "weight"), Model = tb.Get(t, "model"),
				Gender = tb.Get(t, "gender") ?? "M", Created = Now, Energy = Data.Conf("ENERGYMAX", 10)
			};
			b.LevelXp = Data.XpFor(b.Weight, level);
			for (int i = 0; i < GameData.StatNames.Length; i++)
				b.Stats[i] = Data.XpFor(GameData.StatNames[i], level) + tb.Int(t, GameData.StatNames[i]);
			var names = b.Gender == "F" && Data.FemaleNames.Length > 1 ? Data.FemaleNames : Data.MaleNames;
			if (names.Length > 1)
			{
				string[] a = names[rnd.Next(names.Length)].Split(';'), c = names[rnd.Next(names.Length)].Split(';');
				b.Name = a[0] + " " + c[Math.Min(1, c.Length - 1)];
				b.Alias = a[Math.Min(2, a.Length - 1)];
			}
			else b.Name = b.Alias = b.Template;
			return b;
		}

		List<string[]> TemplatesOf(string weight)
		{
			return Data.Templates.Rows.Where(t => Data.Templates.Get(t, "weight") == weight).ToList();
		}

		Boxer Opponent(string weight, int level, string id, Random rnd)
		{
			var list = TemplatesOf(weight);
			if (list.Count == 0) list = Data.Templates.Rows;
			return FromTemplate(list[rnd.Next(list.Count)], Math.Max(1, level), id, rnd);
		}

		// ---------------------------------------------------------------- account

		object Register(Req r)
		{
			var p = new Player { Id = _nextUser++, Created = Now, Updated = Now, AccessCount = 1 };
			p.Nonce = "n" + Rand(p.Id, "nonce").Next().ToString("x");
			p.Name = "Gym" + p.Id;
			p.Uuid = r.Arg("uuid");
			p.InvitedBy = r.Arg("friend_id");
			p.FbUser = r.Arg("fbUserToken") != null ? r.Arg("fbUserId") : null;
			p.Coins = Data.Conf("START_COINS", 500);
			p.Gems = Data.Conf("START_GEMS", 10);
			p.GymSlots = Data.Slots.Rows.Count(x => Data.Slots.Int(x, "locked") == 0);
			if (p.GymSlots == 0) p.GymSlots = Data.Conf("START_SLOTS", 2);
			p.InstallPending = p.InvitedBy != null;
			_players.Add(p);
			OpenSession(r, p);
			var d = p.Profile();
			d["new_user"] = true;
			d["new_platform"] = false;
			d["multi_device"] = false;
			d["gp"] = p.GymPower;
			d["stats"] = p.Stats;
			d["starting_coins"] = p.Coins;
			d["starting_gems"] = p.Gems;
			return d;
		}

		void OpenSession(Req r, Player p)
		{
			if (p.Token != null) _sessions.Remove(p.Token);
			p.Token = "t" + p.Id + "-" + (_nextId++);
			_sessions[p.Token] = p;
			p.Updated = Now;
			r.P = p;
		}

		object Login(Req r, Player p, bool newPlatform)
		{
			if (p == null) throw new Fail(1);
			p.AccessCount++;
			bool multi = p.Uuid != null && r.Arg("uuid") != null && p.Uuid != r.Arg("uuid");
			p.Uuid = r.Arg("uuid") ?? p.Uuid;
			OpenSession(r, p);
			var d = p.Profile();
			d["new_user"] = false;
			d["new_platform"] = newPlatform;
			d["multi_device"] = multi;
			d["gp"] = p.GymPower;
			d["stats"] = p.Stats;
			return d;
		}

		object LoginGuest(Req r)
		{
			ulong id;
			ulong.TryParse(r.Arg("user_id"), out id);
			var p = _players.FirstOrDefault(x => x.Id == id && x.Nonce == r.Arg("nonce"));
			return Login(r, p, false);
		}

		object LoginFacebook(Req r)
		{
			var p = _players.FirstOrDefault(x => x.FbUser != null && x.FbUser == r.Arg("fbUserId"));
			if (p == null) return Register(r);
			return Login(r, p, false);
		}

		object LinkFacebook(Req r)
		{
			ulong id;
			ulong.TryParse(r.Arg("user_id"), out id);
			var p = _players.FirstOrDefault(x => x.Id == id && x.Nonce == r.Arg("nonce"));
			if (p == null) throw new Fail(1);
			if (_players.Any(x => x != p && x.FbUser == r.Arg("fbUserId"))) throw new Fail(10);
			p.FbUser = r.Arg("fbUserId");
			if (p.InvitedBy == null) p.InvitedBy = r.Arg("friend_id");
			return Login(r, p, true);
		}

		object BindFacebook(Req r)
		{
			Player p;
			if (r.Token == null || !_sessions.TryGetValue(r.Token, out p)) throw new Fail(500, 401);
			if (_players.Any(x => x != p && x.FbUser == r.Arg("fbUserId"))) throw new Fail(11);
			p.FbUser = r.Arg("fbUserId");
			if (r.Arg("friend_id") != null && p.InvitedBy == null) { p.InvitedBy = r.Arg("friend_id"); p.InstallPending = true; }
			return J.Obj("new_platform", false, "multi_device", false);
		}

		// ---------------------------------------------------------------- player

		object MeData(Req r)
		{
			var p = r.P;
			int wins = p.Stat("totalArenaWins");
			var missions = p.Missions.Where(m => Data.Missions.Find(Data.Missions.Headers.FirstOrDefault() ?? "id", m.Key) != null)
				.ToDictionary(m => m.Key, m => m.Value);
			return J.Obj("inventory", p.Inventory.Select(kv => (object)J.Obj("id", kv.Key, "level", kv.Value)).ToList(),
				"balance", J.Obj("coins", p.Coins, "gems", p.Gems),
				"scores", p.Scores, "stats", p.Stats,
				"tutorial", J.Obj("completed", p.TutorialDone),
				"locks", J.Obj("MARKET", wins >= Data.Conf("MARKET_UNLOCK_EVENT", 1) ? 1 : 0, "BETTING", wins >= Data.Conf("BETTING_UNLOCK_EVENT", 2) ? 1 : 0),
				"gymSlots", p.GymSlots, "gymPower", p.GymPower, "tier", p.Tier, "offers", p.Offers,
				"trophies", p.Trophies, "missions", missions);
		}

		object MeCharacters(Req r)
		{
			var p = r.P;
			foreach (var b in p.Boxers) UpdateEnergy(b);
			return J.Obj("characters", p.Boxers.Select(b => (object)b.ToJson(false)).ToList(),
				"sales", p.Sales.Where(s => !s.Collected).Select(s => (object)s.ToJson()).ToList(),
				"trainings", p.Trainings.Select(t => (object)t.ToJson()).ToList(),
				"minigames", MiniStatus(p), "energy", new Dictionary<string, object>());
		}

		object UpgradeItem(Req r)
		{
			string id = r.Arg("item");
			if (!r.P.Inventory.ContainsKey(id)) throw new Fail(2003);
			Pay(r);
			r.P.Inventory[id] = Math.Min(5, r.Int("itemLevel"));
			r.P.Add(r.P.Stats, "totalVisualUpgrade", 1);
			return Bal(r.P);
		}

		object SetVisual(Req r)
		{
			var b = MyBoxer(r);
			for (int i = 0; i < 6; i++)
			{
				string v = r.Arg("slot" + i);
				b.Visual[i] = string.IsNullOrEmpty(v) || !r.P.Inventory.ContainsKey(v) ? null : v;
			}
			return null;
		}

		object RedeemMission(Req r)
		{
			string id = r.Arg("mission");
			var t = Data.Missions;
			var row = t.Rows.FirstOrDefault(x => x[0] == id);
			if (row == null) throw new Fail(2003);
			if (r.P.Missions.ContainsKey(id)) return Bal(r.P);
			r.P.Missions[id] = 1;
			Earn(r.P, t.Int(row, "reward.coins", t.Int(row, "coins")), t.Int(row, "reward.gems", t.Int(row, "gems")));
			return Bal(r.P);
		}

		object ChangeName(Req r)
		{
			string name = (r.Arg("nick") ?? "").Trim();
			if (name.Length < 3 || _players.Any(x => x != r.P && x.Name == name)) throw new Fail(2005);
			r.P.Name = name;
			return J.Obj("username", name);
		}

		List<object> Gym(Player p)
		{
			if (p == null) return new List<object>();
			return p.Boxers.Where(b => !b.OnSale).Select(b => (object)b.ToJson(true)).ToList();
		}

		object UserGym(Req r)
		{
			ulong id;
			if (ulong.TryParse(r.Arg("user_id"), out id) && _players.Any(x => x.Id == id)) return Gym(_players.First(x => x.Id == id));
			var rnd = Rand("gym", r.Arg("user_id"));
			var list = new List<object>();
			foreach (string w in GameData.Weights)
				list.Add(Opponent(w, 1 + rnd.Next(3), r.Arg("user_id") + "-" + w, rnd).ToJson(true));
			return list;
		}

		// ---------------------------------------------------------------- rewards

		object Rewards(Req r)
		{
			var p = r.P;
			var today = Now.Date;
			object daily = null;
			if (Data.Daily.Rows.Count > 0 && p.LastDaily.Date < today)
			{
				int level = p.LastDaily.Date == today.AddDays(-1) ? (p.DailyChain + 1) % Data.Daily.Rows.Count : 0;
				daily = J.Obj("rewardType", "daily", "prize", Data.Daily.Rows[level][0], "chainLevel", level, "rewardUser", null);
			}
			object install = null;
			if (p.InstallPending && Data.Friends.Rows.Count > 0)
				install = J.Obj("rewardType", "friend_install", "prize", Data.Friends.Rows[0][0], "chainLevel", 0, "rewardUser", p.InvitedBy);
			return J.Obj("friendBonusLevel", p.FriendLevel, "friendBonusAdded", 0, "ads", J.Obj("coins", 0, "gems", 0),
				"daily", daily, "install", install, "friends", new List<object>());
		}

		object RedeemDaily(Req r)
		{
			var p = r.P;
			var today = Now.Date;
			if (Data.Daily.Rows.Count == 0 || p.LastDaily.Date >= today) throw new Fail(2003);
			int level = p.LastDaily.Date == today.AddDays(-1) ? (p.DailyChain + 1) % Data.Daily.Rows.Count : 0;
			var row = Data.Daily.Rows[level];
			p.LastDaily = Now;
			p.DailyChain = level;
			Earn(p, Data.Daily.Int(row, "coins"), Data.Daily.Int(row, "gems"));
			return Bal(p);
		}

		object RedeemFriends(Req r)
		{
			int level = r.Int("level");
			if (level < 0 || level >= Data.Friends.Rows.Count || level < r.P.FriendLevel) throw new Fail(2003);
			var row = Data.Friends.Rows[level];
			r.P.FriendLevel = level + 1;
			Earn(r.P, Data.Friends.Int(row, "coins"), Data.Friends.Int(row, "gems"));
			return Bal(r.P);
		}

		object RedeemSignin(Req r)
		{
			if (!r.P.InstallPending || Data.Friends.Rows.Count == 0) throw new Fail(2003);
			r.P.InstallPending = false;
			var row = Data.Friends.Rows[0];
			Earn(r.P, Data.Friends.Int(row, "coins"), Data.Friends.Int(row, "gems"));
			return Bal(r.P);
		}

		// ---------------------------------------------------------------- shop

		object BuyItem(Req r, string id)
		{
			var p = r.P;
			var row = Item(id);
			if (row == null || Data.Items.Get(row, "remove") != null) throw new Fail(2003, 0, J.Obj("remove", true, "coins", Prices(row, "coins"), "gems", Prices(row, "gems")));
			var t = Data.Items;
			string type = t.Get(row, "itemType"), cat = t.Get(row, "category");
			Boxer b = r.Arg("character_id") != null ? MyBoxer(r) : null;
			Pay(r);
			int value = t.Int(row, "action1value.0", t.Int(row, "action1value"));
			if (type == "VISUAL")
			{
				if (!p.Inventory.ContainsKey(id)) p.Inventory[id] = 0;
				p.Add(p.Stats, cat, 1);
			}
			else if (cat == "ICI_BAR" && b != null)
			{
				int max = Data.Conf("ENERGYMAX", 10);
				b.Energy += value * max / 100;
				if (b.Energy >= max) b.RegenStart = 0;
				p.Add(p.Stats, id.EndsWith("FREE") ? "totalSponsoredEnergy" : "totalEnergyPacks", 1);
			}
			else if (cat == "ICI_DRINK_TRA" && b != null)
			{
				string training = r.Arg("training_id") ?? "";
				if (!b.Boosts.ContainsKey(training)) b.Boosts[training] = new List<string>();
				b.Boosts[training].Add(id);
				p.Add(p.Stats, "totalTrainingBoots", 1);
			}
			else if (b != null)
			{
				b.FightItems.Add(id);
				p.Add(p.Stats, "totalEquipFight", 1);
			}
			return Bal(p);
		}

		// An item's price per level (coins.0, coins.1, ...): the client indexes them after a refused purchase.
		List<int> Prices(string[] row, string col)
		{
			return Data.Items.Headers.Where(h => h.StartsWith(col + ".")).Select(h => row == null ? 0 : Data.Items.Int(row, h)).ToList();
		}

		object BuyCoins(Req r)
		{
			var t = Data.Credits;
			var row = t.Find(t.Headers.FirstOrDefault() ?? "id", r.Seg[3]);
			if (row == null) throw new Fail(2003);
			Pay(r);
			var reply = Bal(r.P); // the balance the cost leaves: the client adds the pack to it itself
			Earn(r.P, t.Int(row, "quantity"), 0);
			r.P.EarnCoins = 0;
			r.P.Add(r.P.Stats, "totalMoneyPacks", 1);
			return reply;
		}

		object Purchase(Req r, bool offer)
		{
			var p = r.P;
			string order = r.Arg("orderId") ?? "", sku = r.Arg("sku") ?? "";
			if (p.Orders.Contains(order)) throw new Fail(1004);
			if (!offer)
			{
				var t = Data.Credits;
				var row = t.Rows.FirstOrDefault(x => x.Contains(sku));
				if (row == null) throw new Fail(1003);
				p.Orders.Add(order);
				Earn(p, 0, t.Int(row, "quantity"));
				return Bal(p);
			}
			var o = Data.Offers;
			var pack = o.Rows.FirstOrDefault(x => o.Get(x, "sku_android") == sku || o.Get(x, "sku_apple") == sku || x[0] == sku);
			if (pack == null) throw new Fail(1003);
			p.Orders.Add(order);
			string offerId = pack[0];
			int bucks = o.Int(pack, "bucks", o.Int(pack, "gems"));
			Earn(p, 0, bucks);
			var items = new List<object>();
			int visuals = o.Int(pack, "numVisuals");
			foreach (var row in Data.Items.Rows)
			{
				if (items.Count >= visuals) break;
				string id = (Data.Items.Get(row, "weight_category") ?? "L")[0] + "_" + row[0];
				if (Data.Items.Get(row, "itemType") == "VISUAL" && Data.Items.Get(row, "for_offer") != null && !p.Inventory.ContainsKey(id))
				{
					p.Inventory[id] = 0;
					items.Add(id);
				}
			}
			object character = null;
			var tpl = Data.Templates.Find("id", o.Get(pack, "templateId"));
			if (tpl != null)
			{
				var b = FromTemplate(tpl, Data.Templates.Int(tpl, "level", 1), NewId("b"), Rand(p.Id, order));
				b.Owner = p;
				p.Boxers.Add(b);
				character = b.ToJson(false);
			}
			p.Offers.Add(offerId);
			return Bal(p, "offerID", offerId, "bucks", bucks, "items", items, "character", character);
		}

		// ---------------------------------------------------------------- local market

		long MarketPeriod()
		{
			return Seconds(Now) / Math.Max(60, Data.Conf("MARKET_SECONDS", 86400));
		}

		List<Dictionary<string, object>> Market(Player p)
		{
			long period = MarketPeriod();
			int len = Math.Max(60, Data.Conf("MARKET_SECONDS", 86400));
			var expire = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((period + 1) * len);
			bool tutorial = p.Stat("totalMarketBaseBuy") == 0 && p.Boxers.Count == 0;
			var list = new List<Dictionary<string, object>>();
			foreach (string w in GameData.Weights)
			{
				var templates = TemplatesOf(w);
				var rnd = Rand("market", p.Id, period, w);
				for (int i = 0; i < Data.Conf("MARKET_OFFERS", 2) && templates.Count > 0; i++)
				{
					bool free = tutorial && w == "LIGHT" && i == 0;
					var t = free ? templates.OrderBy(x => Data.Templates.Int(x, "level", 1)).First() : templates[rnd.Next(templates.Count)];
					string id = "m" + period + "-" + w[0] + i;
					int level = Data.Templates.Int(t, "level", 1);
					list.Add(J.Obj("id", id, "templateId", Data.Templates.Get(t, "id"), "expire", J.Time(expire),
						"coins", free ? 0 : Data.Templates.Int(t, "coins"), "gems", free ? 0 : Data.Templates.Int(t, "gems"),
						"weight", w, "model", Data.Templates.Get(t, "model"), "tutorial", free, "hired", p.Orders.Contains(id),
						"xp", Data.XpFor(w, level),
						"stats", GameData.StatNames.Select(s => (object)(Data.XpFor(s, level) + Data.Templates.Int(t, s))).ToList()));
				}
			}
			return list;
		}

		object Hire(Req r)
		{
			var p = r.P;
			string id = r.Arg("character");
			var offer = Market(p).FirstOrDefault(o => (string)o["id"] == id);
			if (offer == null || (bool)offer["hired"]) throw new Fail(2003);
			Pay(r);
			var tpl = Data.Templates.Find("id", (string)offer["templateId"]);
			var b = FromTemplate(tpl, Data.Templates.Int(tpl, "level", 1), NewId("b"), Rand(p.Id, id));
			b.Owner = p;
			b.Name = r.Arg("name") ?? b.Name;
			b.Alias = r.Arg("alias") ?? b.Alias;
			b.Nation = r.Arg("nation") ?? b.Nation;
			p.Boxers.Add(b);
			p.Orders.Add(id);
			p.Add(p.Stats, "totalMarketBaseBuy", 1);
			p.Add(p.Stats, "totalBoxer" + b.Weight, 1);
			return Bal(p, "character", b.ToJson(false));
		}

		// ---------------------------------------------------------------- world market and sales

		List<Sale> _botSales = new List<Sale>();

		List<Sale> World(Player p, string weight)
		{
			long day = Seconds(Now) / 86400;
			var start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddDays(day);
			var list = _players.Where(x => x != p).SelectMany(x => x.Sales)
				.Where(s => s.Boxer.Weight == weight && !s.Sold && s.End > Now).ToList();
			var rnd = Rand("world", day, weight);
			for (int i = 0; i < Data.Conf("WORLD_LISTINGS", 2); i++)
			{
				string id = "w" + day + "-" + weight[0] + i;
				var s = _botSales.FirstOrDefault(x => x.Id == id);
				var templates = TemplatesOf(weight);
				if (s == null && templates.Count > 0)
				{
					var t = templates[rnd.Next(templates.Count)];
					int level = Data.Templates.Int(t, "level", 1) + rnd.Next(3);
					s = new Sale { Id = id, Boxer = FromTemplate(t, level, id, rnd), Coins = Data.Templates.Int(t, "coins") * level,
						Gems = Data.Templates.Int(t, "gems"), Start = start, End = start.AddDays(1),
						Promotion = Data.Promotions.Rows.Count > 0 ? Data.Promotions.Rows[0][0] : "" };
					_botSales.Add(s);
				}
				if (s == null) continue;
				if (!s.Sold) list.Add(s);
			}
			return list;
		}

		object WorldBuy(Req r)
		{
			var p = r.P;
			string id = r.Arg("sale_id");
			var s = _players.SelectMany(x => x.Sales).Concat(_botSales).FirstOrDefault(x => x.Id == id);
			if (s == null || s.Seller == p) throw new Fail(2003);
			if (s.Sold || s.End <= Now) throw new Fail(2004);
			Pay(r);
			s.Sold = true;
			var b = s.Boxer.Copy(NewId("b"));
			b.Owner = p;
			b.Created = Now;
			p.Boxers.Add(b);
			p.Add(p.Stats, "totalMarketWorldBuy", 1);
			p.Add(p.Stats, "totalBoxer" + b.Weight, 1);
			if (s.Seller != null) s.Seller.Add(s.Seller.Stats, "totalMarketSold", 1);
			return Bal(p, "character", b.ToJson(false));
		}

		object Sell(Req r)
		{
			var p = r.P;
			var b = MyBoxer(r, "character");
			if (b.OnSale) throw new Fail(2004);
			int coins = Math.Max(Data.Conf("SELL_MIN_COINS", 0), Math.Min(Data.Conf("SELL_MAX_COINS", 1000000), r.Int("coins")));
			Pay(r);
			b.OnSale = true;
			var s = new Sale { Id = NewId("s"), Boxer = b, Seller = p, Coins = coins, Promotion = r.Arg("promotion"), Start = Now,
				End = Now.AddSeconds(Data.Conf("MARKETPLACE_WORLD_SECONDS", 86400)) };
			p.Sales.Add(s);
			p.Add(p.Stats, "totalMarketSell", 1);
			return Bal(p, "sale_status", s.ToJson());
		}

		Sale MySale(Req r)
		{
			var s = r.P.Sales.FirstOrDefault(x => x.Id == r.Arg("sale_id") && !x.Collected);
			if (s == null) throw new Fail(2004);
			return s;
		}

		object SaleComplete(Req r)
		{
			var s = MySale(r);
			if (!s.Sold) throw new Fail(2004);
			s.Collected = true;
			r.P.Sales.Remove(s);
			r.P.Boxers.Remove(s.Boxer);
			r.P.Challenges.Remove(s.Boxer.Id);
			Earn(r.P, s.Coins, s.Gems);
			return Bal(r.P);
		}

		object SaleRestore(Req r)
		{
			var s = MySale(r);
			if (s.Sold) throw new Fail(2004);
			r.P.Sales.Remove(s);
			s.Boxer.OnSale = false;
			return null;
		}

		object SaleStatus(Req r)
		{
			var s = MySale(r);
			return J.Obj("status", s.Sold ? "sold" : s.End <= Now ? "expired" : "running");
		}
	}
}
