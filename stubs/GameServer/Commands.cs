// Game-server stand-in: the answers to the handshake, data requests, deck, economy, rewards and mail.
// Every answer is computed from the request and the player's state.
using Newtonsoft.Json.Linq;

namespace GameServer;

public partial class Server
{
    readonly Dictionary<string, PlayerState> players = new Dictionary<string, PlayerState>(); // by access token
    readonly Dictionary<string, string> tokens = new Dictionary<string, string>();            // device uid -> token
    int playerCount;
    Random rng = new Random();

    /// <summary>Seeds the server's random choices (boards, decks, bot moves, booster units).</summary>
    public int Seed { set { rng = new Random(value); } }

    static string Str(JObject m, string key) => (string)m[key] ?? "";

    void AddCommands()
    {
        On("checkServerStatus", (c, m) => c.Send("serverStatusResponse",
            Maintenance == null ? new { status = "ok", text = "" } : new { status = "maintenance", text = Maintenance }));

        On("registerAccount", (c, m) =>
        {
            string uid = Str(m, "uid");
            if (uid == "") { c.Send("accountRegistrationFailed", new { cause = "noDeviceId" }); return; }
            if (!tokens.TryGetValue(uid, out string token)) tokens[uid] = token = Guid.NewGuid().ToString("N");
            c.Send("accountRegistered", new { accesToken = token, iosglinked = false, isQuestAccount = false, facebooklinked = false });
        });

        On("registerPlayer", (c, m) =>
        {
            string token = Str(m, "accesToken");
            if (token == "") { c.Send("playerRegistrationFailed", new { cause = "noAccessToken" }); return; }
            bool fresh = !players.TryGetValue(token, out PlayerState p);
            if (fresh) p = players[token] = NewPlayer(token);
            bool firstToday = p.day != DateTime.UtcNow.Date;
            Bind(c, p);
            Rankings();
            c.Send("playerRegistered", new { player = p.Json(), game = p.match != null && p.match.Running ? p.match.Json(this) : null,
                nickChangeAllowed = true, firstGameLoginToday = firstToday, purchaseToken = p.pId + ":" + p.buyCounter });
        });

        On("resumeConnection", (c, m) =>
        {
            if (!players.TryGetValue(Str(m, "accesToken"), out PlayerState p)) { c.Send("resumeConnectionFailed", new { cause = "unknownAccessToken" }); return; }
            Bind(c, p);
            c.Send("resumeConnectionOk", new { cause = "" });
        });

        On("requestConfig", (c, m) => c.Send("gameConfig", Config.GameConfig(c.Player)));
        On("requestPlayerData", (c, m) => { Rankings(); c.Send("playerData", new { player = c.Player.Json() }); });
        On("requestPing", (c, m) => c.Send("pingResponse", null));
        On("requestInventoryTiles", (c, m) => c.Send("inventoryTiles", new { collection = c.Player.units, deck = c.Player.deck }));
        On("requestTokenInventory", (c, m) => c.Send("tokenInventory", new { tokenInventory = new Dictionary<string, object>() }));
        On("requestAchievements", (c, m) => c.Send("achievements", new { achievements = c.Player.achievements }));
        On("requestRankings", (c, m) => c.Send("rankings", new { topPlayers = Rankings() }));
        On("requestlastSeasonResults", (c, m) => c.Send("lastSeasonResults", new
        {
            topPlayers = Config.Bots.OrderByDescending(b => b.score).Select((b, i) => new
            { pId = "bot" + (Array.IndexOf(Config.Bots, b) + 1), nick = b.nick, avatar = b.avatar, score = b.score * 9 / 10, rank = i + 1 })
        }));
        On("requestSeasonTimeLeft", (c, m) =>
        {
            DateTime now = DateTime.UtcNow, end = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(1);
            c.Send("seasonTimeLeft", new { timeLeft = (uint)(end - now).TotalSeconds });
        });
        On("requestStreakInfo", (c, m) => c.Send("streakInfo", new { streak = c.Player.winStreak, bestStreak = c.Player.bestStreak }));
        On("requestOnlineFriendCount", (c, m) => c.Send("onlineFriendCount", new { count = players.Values.Count(o => o != c.Player && o.conn != null) }));
        On("requestCampaignDifficulties", (c, m) => c.Send("campaignDifficulties", new
        {
            difficulties = Config.Campaigns.ToDictionary(d => d.id, d => Enumerable.Range(1, (int)d.maxTier).Select(t => Difficulty((uint)t)).ToArray())
        }));
        On("getCurrentSpecialOffer", (c, m) => c.Send("currentSpecialOffer", new
        {
            productId = Config.Boosters.Where(o => o.coins <= c.Player.soft.coins).Select(o => o.productId).LastOrDefault()
        }));
        On("requestProfileInfo", (c, m) =>
        {
            string id = Str(m, "pId");
            PlayerState o = players.Values.FirstOrDefault(x => x.pId == id);
            var row = Rankings().FirstOrDefault(r => r.pId == id);
            c.Send("profileInfo", new { pId = id, nick = row?.nick, avatar = row?.avatar, score = row?.score ?? 0, games = o?.ranking.games ?? 0 });
        });
        On("requestFbFriends", (c, m) => c.Send("fbFriends", new { friends = new string[0], fbIds = m["fbIds"] }));
        On("inviteFriends", (c, m) =>
        {
            int n = (m["inviteIds"] as JArray)?.Count ?? 0;
            if (n == 0) c.Send("friendsInviteFailed", new { cause = "noInvites" });
            else c.Send("friendsInvited", new { count = n, inviteType = Str(m, "inviteType") });
        });
        On("setTutorialInfo", (c, m) =>
        {
            string id = Str(m, "id");
            if (id == "") { c.Send("tutorialInfoSetFailed", new { cause = "emptyKey" }); return; }
            c.Player.keyValues[id] = Str(m, "value");
            c.Send("tutorialInfoSet", new { id });
        });
        On("requestNickRules", (c, m) => c.Send("nickRules", new { minimumLength = 3, maximumLength = 16, allowedCharacters = NickChars }));
        On("reservePlayerNick", (c, m) =>
        {
            string nick = Str(m, "nick"), cause = NickProblem(c.Player, nick);
            if (cause != null) c.Send("playerNickRejected", new { cause, nick });
            else c.Send("playerNickReserved", new { nick });
        });
        On("setPlayerNick", (c, m) =>
        {
            string nick = Str(m, "nick"), cause = NickProblem(c.Player, nick);
            if (cause != null) { c.Send("nickChangeFailed", new { nick, cause }); return; }
            c.Player.nick = nick;
            c.Send("playerNickChanged", new { nick });
        });
        On("setPlayerAvatar", (c, m) =>
        {
            string avatar = Str(m, "avatar");
            if (avatar != "") c.Player.avatar = avatar;
            c.Send("playerAvatarChanged", new { avatar = c.Player.avatar });
        });
        On("inventoryTilesChanged", (c, m) =>
        {
            PlayerState p = c.Player;
            string[] deck = m["deckIds"]?.ToObject<string[]>() ?? new string[0];
            string cause = deck.Length != Config.DeckSize ? "deckSize"
                : deck.Distinct().Count() != deck.Length ? "duplicateUnit"
                : deck.Any(id => !p.units.ContainsKey(id)) ? "unknownUnit"
                : deck.Select(id => p.units[id]).Where(u => u.rarity == 4).GroupBy(u => u.name).Any(g => g.Count() > 1) ? "duplicateEpic"
                : null;
            if (cause != null) { c.Send("inventoryTilesChangeFailed", new { cause, deck = p.deck }); return; }
            p.deck = deck.ToList();
            c.Send("inventoryTilesChangeOk", new { deck = p.deck });
        });
        On("setTermsRead", (c, m) => c.Player.keyValues["termsRead"] = "1");
        On("ratingAsked", (c, m) => c.Player.keyValues["rating"] = Str(m, "result"));
        On("setAdvertShown", (c, m) => c.Player.keyValues["advertShown:" + Str(m, "advertId")] = "1");
        On("setAdvertRemoved", (c, m) => c.Player.keyValues["advertRemoved:" + Str(m, "advertId")] = "1");
        On("addReward", (c, m) =>
        {
            // A reward the client asks for: one more unclaimed reward that pays 10 coins per level.
            uint level = (uint?)m["level"] ?? 1;
            var r = new Reward { rewardId = Str(m, "rewardId"), level = level, league = (string)m["league"] };
            if (r.rewardId == "" || c.Player.rewards.Any(x => x.rewardId == r.rewardId && x.level == level)) return;
            r.pays.Add(new Prize { coins = 10 * Math.Max(1, level) });
            c.Player.rewards.Add(r);
            c.Send("newRewards", new { rewards = c.Player.rewards });
        });

        // Economy.
        On("buyProduct", (c, m) => BuyProduct(c, m));
        On("claimReward", (c, m) =>
        {
            PlayerState p = c.Player;
            string id = Str(m, "rewardId"), league = Str(m, "league");
            uint level = (uint?)m["level"] ?? 0;
            Reward r = p.rewards.FirstOrDefault(x => x.rewardId == id && x.level == level && (league == "" || x.league == league));
            if (r == null) { c.Send("claimRewardFailed", new { cause = "rewardNotFound", rewardId = id }); return; }
            p.rewards.Remove(r);
            foreach (Prize z in r.pays) Grant(p, z);
            string type = Config.Ach(id)?.type;
            if (type == "task") p.Count("tasksClaimed");
            if (type == "quest") p.Count("questsClaimed");
            string quest = Progress(p);
            c.Send("rewardClaimed", new { rewardId = id, level, league = r.league, soft = p.soft, qualLeft = p.qual, rewards = p.rewards });
            if (type == "task" || type == "quest") PushDaily(p, quest);
        });
        On("claimDailyTokens", (c, m) =>
        {
            PlayerState p = c.Player;
            string id = Str(m, "tokenId");
            DateTime now = DateTime.UtcNow;
            if (id != "fast" && id != "slow") { c.Send("claimDailyTokensFailed", new { cause = "unknownToken" }); return; }
            if ((id == "fast" ? p.fastKeyAt : p.slowKeyAt) > now) { c.Send("claimDailyTokensFailed", new { cause = "tokenNotReady" }); return; }
            // The fast key is a common chest key, the slow one an uncommon.
            if (id == "fast") { p.soft.chestTokens.ctCom++; p.fastKeyAt = now.AddSeconds(FastKeySeconds); }
            else { p.soft.chestTokens.ctUnc++; p.slowKeyAt = now.AddSeconds(SlowKeySeconds); }
            p.Count("keys");
            string quest = Progress(p);
            c.Send("dailyTokensClaimed", new { tokenId = id, soft = p.soft, dailyRewards = Config.DailyJson(p) });
            PushDaily(p, quest);
        });
        On("changeQuest", (c, m) =>
        {
            PlayerState p = c.Player;
            string id = Str(m, "questId"), changed = null;
            int i = p.quests.IndexOf(id);
            if (i >= 0 && !p.questChangedToday)
            {
                // The replacement is the next inactive quest after this one in the config's order (wrapping).
                string[] pool = Config.Achievements.Where(a => a.type == "quest").Select(a => a.id).ToArray();
                int at = Array.IndexOf(pool, id);
                string[] free = pool.Skip(at + 1).Concat(pool.Take(at)).Where(q => !p.quests.Contains(q)).ToArray();
                if (free.Length > 0)
                {
                    p.quests[i] = changed = free[0];
                    p.questChangedToday = true;
                }
            }
            Progress(p);
            PushDaily(p, changed);
        });
        On("trainUnit", (c, m) => TrainUnit(c, m));

        // Mail.
        On("sendFeedback", (c, m) =>
        {
            PlayerState p = c.Player;
            string title = Str(m, "title").Trim(), text = Str(m, "text").Trim();
            if (text == "") { c.Send("sendFeedbackFailed", new { cause = "emptyFeedback" }); return; }
            AddMail(p, "playerFeedback", title, text, "shown");
            // The answer carries the whole feedback chat as the server holds it, the new message last.
            c.Send("messageFeedbackSent", new { mail = p.mail.Where(x => x.type == "playerFeedback" || x.type == "feedbackReply").ToArray() });
            Later(1, () =>
            {
                Mail reply = AddMail(p, "feedbackReply", title == "" ? "Re: your feedback" : "Re: " + title,
                    "Thank you, " + p.nick + ". We read your message (" + text.Length + " characters) and will answer it here.", "new");
                p.conn?.Send("newMailMessages", new { mail = new[] { reply } });
            });
        });
        On("setMessageShown", (c, m) =>
        {
            Mail mail = c.Player.mail.FirstOrDefault(x => x.messageId == Str(m, "messageId"));
            if (mail == null) c.Send("setMessageShownFailed", new { cause = "unknownMessage" });
            else mail.status = "shown";
        });
        On("setMessageRemoved", (c, m) =>
        {
            if (c.Player.mail.RemoveAll(x => x.messageId == Str(m, "messageId")) == 0) c.Send("setMessageRemovedFailed", new { cause = "unknownMessage" });
        });
    }

    /// <summary>This socket now carries the player's game messages and pushes.</summary>
    void Bind(Conn c, PlayerState p)
    {
        c.Player = p;
        p.conn = c;
        NewDay(p);
    }

    void Disconnected(Conn c)
    {
        if (c.Player != null && c.Player.conn == c) c.Player.conn = null;
    }

    PlayerState NewPlayer(string token)
    {
        int n = ++playerCount;
        var p = new PlayerState { token = token, pId = "p" + n, nick = "Player" + (1000 + n) };
        foreach (string name in Config.StarterDeck) p.deck.Add(p.AddUnit(name, "old").tileId);
        foreach (string name in Config.StarterExtra) p.AddUnit(name, "old");
        p.ranking.league = Config.LeagueOf(0);
        foreach (var a in Config.Achievements.Where(a => a.type == "real")) p.achievements[a.id] = new Achievement();
        AddMail(p, "info", "Welcome", "Welcome, " + p.nick + "! Build your deck of " + Config.DeckSize + " units and climb the leagues.", "new");
        Mail gift = AddMail(p, "eventFinalreward", "Season gift", "A gift for the start of the season: claim it below.", "new");
        var reward = new MailReward { rewardId = "mail_" + gift.messageId, level = 1 };
        reward.pays.Add(new Prize { coins = 200 });
        reward.pays.Add(new Prize { qual = 20 });
        reward.rewards = reward.pays.Select(Config.PrizeJson).ToArray();
        gift.rewardInfo = reward;
        p.rewards.Add(reward);
        return p;
    }

    Mail AddMail(PlayerState p, string type, string title, string text, string status)
    {
        var mail = new Mail { messageId = p.pId + "_m" + p.nextMailId++, type = type, title = title, text = text, status = status, timeStamp = Config.Now() };
        p.mail.Add(mail);
        return mail;
    }

    /// <summary>A new day (UTC) clears the day's counts and quest change and picks the day's quests.</summary>
    void NewDay(PlayerState p)
    {
        DateTime day = DateTime.UtcNow.Date;
        if (p.day == day) return;
        p.day = day;
        p.today.Clear();
        p.questChangedToday = false;
        var pool = Config.Achievements.Where(a => a.type == "quest").Select(a => a.id).ToList();
        p.quests = pool.OrderBy(_ => rng.Next()).Take(Config.ActiveQuests).ToList();
    }

    /// <summary>
    /// Adds the rewards that the player's counts have reached (achievement levels, today's tasks and
    /// active quests) and returns the id of a quest finished just now, if any.
    /// </summary>
    string Progress(PlayerState p)
    {
        string finished = null;
        foreach (var a in Config.Achievements)
        {
            if (a.type == "real")
            {
                Achievement got = p.achievements[a.id];
                got.current = p.Total(a.counter);
                while (got.level < a.limits.Length && got.current >= a.limits[got.level])
                {
                    got.level++;
                    var r = new Reward { rewardId = a.id, level = got.level };
                    r.pays.Add(new Prize { qual = a.pays[got.level - 1] });
                    p.rewards.Add(r);
                }
            }
            else if ((a.type == "task" || p.quests.Contains(a.id)) && p.Today(a.counter) >= a.limits[0] && p.Today("done:" + a.id) == 0)
            {
                p.today["done:" + a.id] = 1;
                var r = new Reward { rewardId = a.id, level = 1 };
                r.pays.Add(new Prize { tokens = new Tokens { ctCom = a.pays[0] } });
                p.rewards.Add(r);
                if (a.type == "quest") finished = a.id;
            }
        }
        return finished;
    }

    /// <summary>
    /// Pushes the achievements' progress, then the daily state and the unclaimed rewards; a quest id
    /// names a quest whose progress changed.
    /// </summary>
    void PushDaily(PlayerState p, string questId)
    {
        p.conn?.Send("achievements", new { achievements = p.achievements });
        p.conn?.Send("dailyRewards", new { dailyRewards = Config.DailyJson(p), changedQuestId = questId, rewards = p.rewards });
    }

    /// <summary>Hands out a prize; returns the units it added.</summary>
    List<Unit> Grant(PlayerState p, Prize z)
    {
        p.soft.coins += z.coins;
        p.qual += z.qual;
        if (z.tokens != null)
            foreach (string kind in new[] { "ctCom", "ctUnc", "ctRare", "ctEpic" }) p.soft.chestTokens[kind] += z.tokens[kind];
        var added = new List<Unit>();
        for (int i = 0; i < z.number; i++)
        {
            string name = z.tile;
            if (name == null)
            {
                string[] names = Config.NamesOf(z.randomRarity);
                name = names[rng.Next(names.Length)];
            }
            added.Add(p.AddUnit(name, "new"));
        }
        return added;
    }

    const string NickChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_";

    string NickProblem(PlayerState p, string nick)
    {
        if (nick.Length < 3) return "nickTooShort";
        if (nick.Length > 16) return "nickTooLong";
        if (nick.Any(ch => NickChars.IndexOf(ch) < 0)) return "nickInvalidCharacters";
        if (players.Values.Any(o => o != p && string.Equals(o.nick, nick, StringComparison.OrdinalIgnoreCase))
            || Config.Bots.Any(b => string.Equals(b.nick, nick, StringComparison.OrdinalIgnoreCase))) return "nickTaken";
        return null;
    }

    class RankRow { public string pId, nick, avatar; public uint score, league; public int rank; }

    /// <summary>Every player and server bot by score, best first.</summary>
    List<RankRow> Rankings()
    {
        var rows = players.Values.Select(p => new RankRow { pId = p.pId, nick = p.nick, avatar = p.avatar, score = p.ranking.score })
            .Concat(Config.Bots.Select((b, i) => new RankRow { pId = "bot" + (i + 1), nick = b.nick, avatar = b.avatar, score = b.score }))
            .OrderByDescending(r => r.score).ToList();
        for (int i = 0; i < rows.Count; i++) { rows[i].rank = i + 1; rows[i].league = Config.LeagueOf(rows[i].score); }
        foreach (PlayerState p in players.Values) p.ranking.currentRank = (uint)rows.FindIndex(r => r.pId == p.pId) + 1;
        return rows;
    }

    void BuyProduct(Conn c, JObject m)
    {
        PlayerState p = c.Player;
        string productId = Str(m, "productId");
        uint counter = (uint?)m["buyCounter"] ?? 0;
        void Fail(string cause) => c.Send("purchaseFailed", new { cause, productId });

        if (m["receipt"] is JObject || Str(m, "receiptId") != "") { Fail("unpaid"); return; }
        if (counter != p.buyCounter)
        {
            // A resend of the purchase just made gets the same answer again; anything else is out of step.
            if (counter + 1 == p.buyCounter && p.lastPurchase != null && Str(m, "productId") == (string)JObject.FromObject(p.lastPurchase)["productId"])
                c.Send("PurchaseSuccessful", p.lastPurchase);
            else Fail("wrongBuyCounter");
            return;
        }
        string[] currencies = { "qual", "coins", "abilityPoints", "ctCom", "ctUnc", "ctRare", "ctEpic" };
        string currency = currencies.FirstOrDefault(k => ((uint?)m[k] ?? 0) > 0);
        uint paid = currency == null ? 0 : (uint)m[currency];
        uint Balance(string k) => k == "qual" ? p.qual : k == "coins" ? p.soft.coins : k == "abilityPoints" ? p.soft.abilityPoints : p.soft.chestTokens[k];

        var product = new JObject { ["productId"] = productId };
        string productType;
        Action hand;
        if (productId == "coins" || productId == "abilityPoints")
        {
            // Coins and ability points bought with qual at the config's rates.
            if (currency != "qual") { Fail("wrongCurrency"); return; }
            uint amount = paid * (productId == "coins" ? Config.CoinsPerQual : Config.AbilityPointsPerQual);
            product[productId] = amount;
            productType = "currency";
            hand = () => { if (productId == "coins") p.soft.coins += amount; else p.soft.abilityPoints += amount; };
        }
        else
        {
            Offer offer = Config.FindOffer(productId);
            if (offer == null) { Fail("unknownProduct"); return; }
            string priceIn = offer.coins > 0 ? "coins" : offer.abilityPoints > 0 ? "abilityPoints" : offer.ctCom > 0 ? "ctCom"
                : offer.ctUnc > 0 ? "ctUnc" : offer.ctRare > 0 ? "ctRare" : offer.ctEpic > 0 ? "ctEpic" : null;
            if (priceIn == null) { Fail("unpaid"); return; }   // priced in money: there is no store here
            uint price = priceIn == "coins" ? offer.coins : priceIn == "abilityPoints" ? offer.abilityPoints : (uint)JObject.FromObject(offer)[priceIn];
            if (currency != priceIn || paid != price) { Fail("wrongPrice"); return; }
            productType = offer.type;
            if (offer.chest != null)
            {
                hand = () =>
                {
                    var inside = new JArray();
                    foreach (Prize z in offer.chest)
                    {
                        List<Unit> units = Grant(p, z);
                        if (z.tokens != null) inside.Add(JObject.FromObject(new { productId = "chestCt", chestTokens = z.tokens }, Json));
                        else if (units.Count > 0) inside.Add(JObject.FromObject(new { productId = "chestBooster", booster = units }, Json));
                        else inside.Add(JObject.FromObject(new { productId = "chestCurrency", coins = z.coins, qual = z.qual }, Json));
                    }
                    product["chest"] = inside;
                    p.Count("chests");
                };
            }
            else
            {
                hand = () =>
                {
                    var units = offer.booster.Select(r =>
                    {
                        string[] names = Config.NamesOf(r, offer.move);
                        if (names.Length == 0) names = Config.NamesOf(r);
                        return p.AddUnit(names[rng.Next(names.Length)], "new");
                    }).ToList();
                    product["booster"] = JArray.FromObject(units, Json);
                };
            }
        }
        if (currency != null && Balance(currency) < paid)
        {
            Fail(currency == "coins" ? "notEnoughCoins" : currency == "qual" ? "notEnoughQual" : currency == "abilityPoints" ? "notEnoughAbilityPoints" : "notEnoughKeys");
            return;
        }
        if (currency == "qual") p.qual -= paid;
        else if (currency == "coins") p.soft.coins -= paid;
        else if (currency == "abilityPoints") p.soft.abilityPoints -= paid;
        else if (currency != null) p.soft.chestTokens[currency] -= paid;
        hand();
        p.buyCounter++;
        p.lastPurchase = new { buyCounter = p.buyCounter, soft = p.soft, products = product, productId, qualLeft = p.qual, productType };
        c.Send("PurchaseSuccessful", p.lastPurchase);
        if (productType == "chest")
        {
            string quest = Progress(p);
            PushDaily(p, quest);
        }
    }

    void TrainUnit(Conn c, JObject m)
    {
        PlayerState p = c.Player;
        string id = Str(m, "updateId");
        string[] sacs = m["sacrificeIds"]?.ToObject<string[]>() ?? new string[0];
        Powers priority = (m["directionPriority"] as JObject)?.ToObject<Powers>()
            ?? new Powers { sw = 1, s = 2, se = 3, nw = 4, n = 5, ne = 6 };
        void Fail(string cause) => c.Send("unitTrainFailed", new { cause, tileId = id });

        if (!p.units.TryGetValue(id, out Unit unit)) { Fail("unknownUnit"); return; }
        if (sacs.Length == 0) { Fail("noSacrifices"); return; }
        if (sacs.Distinct().Count() != sacs.Length || sacs.Contains(id)) { Fail("duplicateSacrifice"); return; }
        if (sacs.Any(s => !p.units.ContainsKey(s))) { Fail("unknownSacrifice"); return; }
        if (sacs.Any(p.deck.Contains)) { Fail("sacrificeInDeck"); return; }
        if (sacs.Any(s => p.units[s].rarity > unit.rarity)) { Fail("sacrificeTooRare"); return; }
        if (unit.level >= Config.MaxLevel) { Fail("maxLevel"); return; }

        // The game's own training rule (DeckEditorController.GetSacrificeInfo), on a copy.
        Unit trained = unit.CopyTo(new Unit());
        if (trained.trainDirections == null) trained.trainDirections = new Powers();
        int cost = 0;
        foreach (string s in sacs)
        {
            cost += Training.Apply(p.units[s], trained, priority);
            if (trained.level >= Config.MaxLevel) break;
        }
        if (p.soft.coins < cost) { Fail("notEnoughCoins"); return; }
        p.soft.coins -= (uint)cost;
        trained.Recount();
        p.units[id] = trained;
        foreach (string s in sacs) p.units.Remove(s);
        p.Count("trainings");
        p.Count("sacrificed", sacs.Length);
        p.level = 1 + (uint)(p.Total("games") + p.Total("trainings")) / 5;
        string quest = Progress(p);
        c.Send("unitTrained", new { trainedUnit = trained, saccedUnitIds = sacs, soft = p.soft, progress = new { level = p.level }, cost });
        PushDaily(p, quest);
    }
}

/// <summary>The game's training arithmetic (as DeckEditorController computes its preview).</summary>
static class Training
{
    /// <summary>Trains up with one sacrifice; returns its coin cost.</summary>
    public static int Apply(Unit sac, Unit up, Powers priority)
    {
        int rounded = (int)Math.Ceiling(sac.exp / 10.0f - 0.5f);
        uint tsv = (uint)(sac.name == up.name ? rounded * Config.SimilarBonusMult : rounded), tmsv = (uint)rounded;
        int cost = Config.SacCost * (int)Math.Ceiling((float)tsv);
        float[] mult = { 0.3f, 0.25f, 0.2f, 0.15f, 0.1f };
        Powers clone = sac.power.Clone();
        float cent = 100.0f * tmsv;
        for (int i = 0; i < mult.Length; i++)
        {
            string best = Strongest(clone, priority);
            clone[best] = clone[best] - 1;
            float part = cent * mult[i];
            up.trainDirections[best] += (uint)Math.Ceiling(part);
        }
        up.exp += tsv;
        up.exp = Math.Min(up.exp, Config.MinExp(up.rarity, Config.MaxLevel));
        var order = new List<(string dir, int str)> { ("nw", (int)sac.power.nw), ("n", (int)sac.power.n), ("ne", (int)sac.power.ne),
            ("sw", (int)sac.power.sw), ("s", (int)sac.power.s), ("se", (int)sac.power.se) };
        order.Sort((a, b) => a.str - b.str);
        int secondary = 1;
        while (up.level < Config.MaxLevel && up.exp >= Config.MinExp(up.rarity, up.level + 1))
        {
            up.level++;
            string dir = Strongest(up.trainDirections, priority);
            if (up.trainDirections[dir] > 0)
            {
                up.power[dir]++;
                up.trainDirections[dir] = 0;
            }
            else
            {
                up.power[order[secondary].dir]++;
                if (++secondary >= order.Count) secondary = 1;
            }
        }
        return cost;
    }

    static string Strongest(Powers powers, Powers priority)
    {
        int max = 0;
        var maxDirs = new List<string>();
        foreach (string dir in new[] { "sw", "s", "se", "nw", "n", "ne" })
        {
            uint v = powers[dir];
            if (v > max) { max = (int)v; maxDirs.Clear(); maxDirs.Add(dir); }
            else if (v == max) maxDirs.Add(dir);
        }
        int pick = 0, min = 100;
        if (maxDirs.Count > 1)
            for (int i = 0; i < maxDirs.Count; i++)
                if (priority[maxDirs[i]] < min) { pick = i; min = (int)priority[maxDirs[i]]; }
        return maxDirs[pick];
    }
}
