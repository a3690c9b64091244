// Game-server stand-in: the fixed game data (unit table, offers, achievements, quests and tasks,
// campaigns, event, training table, server bots) and the config message built from it for a player.
using Newtonsoft.Json;

namespace GameServer;

class Offer
{
    public string productId, type;
    public uint quantity, coins, abilityPoints, ctCom, ctUnc, ctRare, ctEpic;
    public float euros;
    // Server side: the booster's unit rarities and movement, or the chest's contents.
    [JsonIgnore] public uint[] booster;
    [JsonIgnore] public string move;
    [JsonIgnore] public Prize[] chest;
}

class AchDef
{
    public string id, type, goTarget, counter;
    public uint[] limits;
    public uint[] pays; // qual per level for achievements, keys per level for tasks and quests
}

class CampaignDef
{
    public string id, opponent;
    public string[] prerequisites;
    public uint maxTier;
    public Prize[][] first;
    public Prize[] normal;
}

static class Config
{
    public static uint Now() => (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    // Units: the name tells rarity (com, unc, rare, epic), movement (walk, swim, fly) and type (inf, ran, cav).
    public static readonly string[] UnitNames = {
        "com_walk_inf1", "com_walk_inf2", "com_walk_ran1", "com_walk_cav1", "com_fly_cav1", "com_swim_inf1",
        "unc_walk_cav1", "unc_walk_ran1", "unc_swim_inf1", "unc_swim_cav1", "unc_fly_ran1",
        "rare_walk_cav1", "rare_walk_inf1", "rare_fly_inf1", "rare_swim_ran1",
        "epic_walk_inf1", "epic_fly_cav1" };
    public static readonly string[] StarterDeck = { "com_walk_inf1", "com_walk_ran1", "com_walk_cav1", "unc_walk_cav1", "rare_walk_inf1", "epic_walk_inf1" };
    public static readonly string[] StarterExtra = { "com_walk_inf1", "com_walk_inf2", "com_fly_cav1", "com_swim_inf1", "unc_swim_inf1", "epic_walk_inf1" };
    // The category that a unit's origin names (the deck editor's category filter): these are beasts, the rest humanoid.
    static readonly string[] NonHumanoid = { "com_fly_cav1", "unc_swim_cav1", "unc_fly_ran1", "rare_swim_ran1", "epic_fly_cav1" };
    public const int DeckSize = 6;
    static readonly string[] RarityNames = { "com", "unc", "rare", "epic" };

    public static uint RarityOf(string name) => (uint)Array.IndexOf(RarityNames, name.Split('_')[0]) + 1;
    public static string[] NamesOf(uint rarity, string move = null) =>
        UnitNames.Where(n => RarityOf(n) == rarity && (move == null || n.Split('_')[1] == move)).ToArray();

    /// <summary>A unit of the table at a level: its rarity's power budget (12, 15, 18, 21, one less for a
    /// swimmer or flyer) spread over the sides the same way for every copy, plus one point per level.</summary>
    public static Unit MakeUnit(string name, uint level)
    {
        string[] part = name.Split('_');
        uint rarity = RarityOf(name);
        var u = new Unit
        {
            name = name, rarity = rarity, level = 1, exp = MinExp(rarity, 1),
            type = part[2].StartsWith("inf") ? "infantry" : part[2].StartsWith("ran") ? "ranged" : "cavalry",
            special = part[1] == "swim" ? "swimming" : part[1] == "fly" ? "flying" : null,
            origin = NonHumanoid.Contains(name) ? "nonHumanoid" : "humanoid",
            power = new Powers { n = 1, ne = 1, se = 1, s = 1, sw = 1, nw = 1 },
            trainDirections = new Powers()
        };
        uint budget = 9 + 3 * rarity - (u.special == null ? 0u : 1u);
        var rnd = new Random((int)Hash(name));
        for (uint left = budget - 6; left > 0; left--)
        {
            string dir = Powers.Dirs[rnd.Next(6)];
            if (u.power[dir] < 6) u.power[dir]++; else left++;
        }
        for (; u.level < level; u.level++) u.power[Powers.Dirs[rnd.Next(6)]]++;
        u.exp = MinExp(rarity, u.level);
        u.Recount();
        u.maxTotalPower = u.maxStrength = budget + 20;
        return u;
    }

    static uint Hash(string s)
    {
        uint h = 2166136261;
        foreach (char c in s) h = (h ^ c) * 16777619;
        return h & 0x7fffffff;
    }

    // Training: expLimits[rarity-1][level-1] is the exp that level needs (levels 1..21).
    public const int MaxLevel = 21, SimilarBonusMult = 2, SacCost = 5;
    public static readonly int[][] ExpLimits = Enumerable.Range(1, 4)
        .Select(r => Enumerable.Range(1, MaxLevel).Select(l => 100 * r + 5 * r * (l - 1) * l).ToArray()).ToArray();
    public static uint MinExp(uint rarity, uint level) => (uint)ExpLimits[rarity - 1][level - 1];
    public const uint CoinsPerQual = 10, AbilityPointsPerQual = 2;

    // Shop: boosters (coins), ability boosters (ability points), qual (money: never paid here), chests (keys).
    public static readonly Offer[] Boosters = {
        new Offer { productId = "comBooster", type = "booster", quantity = 3, coins = 200, booster = new uint[] { 1, 1, 1 } },
        new Offer { productId = "uncBooster", type = "booster", quantity = 3, coins = 500, booster = new uint[] { 1, 1, 2 } },
        new Offer { productId = "rareBooster", type = "booster", quantity = 3, coins = 1000, booster = new uint[] { 1, 2, 3 } },
        new Offer { productId = "epicBooster", type = "booster", quantity = 3, coins = 2500, booster = new uint[] { 2, 3, 4 } } };
    public static readonly Offer[] Abilities = {
        new Offer { productId = "flyBooster", type = "booster", quantity = 2, abilityPoints = 40, booster = new uint[] { 1, 2 }, move = "fly" },
        new Offer { productId = "swimBooster", type = "booster", quantity = 2, abilityPoints = 40, booster = new uint[] { 1, 2 }, move = "swim" } };
    public static readonly Offer[] Qual = Enumerable.Range(1, 6).Select(i => new Offer
    {
        productId = "qual" + i, type = "qual", quantity = new uint[] { 10, 55, 120, 250, 650, 1400 }[i - 1],
        euros = new[] { 0.99f, 4.99f, 9.99f, 19.99f, 49.99f, 99.99f }[i - 1]
    }).ToArray();
    public static readonly Offer[] Chests = {
        new Offer { productId = "comChest", type = "chest", quantity = 1, ctCom = 1, chest = new[] { new Prize { coins = 50 }, new Prize { randomRarity = 1, number = 1 } } },
        new Offer { productId = "uncChest", type = "chest", quantity = 1, ctUnc = 1, chest = new[] { new Prize { coins = 100 }, new Prize { tokens = new Tokens { ctCom = 2 } }, new Prize { randomRarity = 2, number = 1 } } },
        new Offer { productId = "rareChest", type = "chest", quantity = 1, ctRare = 1, chest = new[] { new Prize { coins = 200, qual = 10 }, new Prize { tokens = new Tokens { ctUnc = 1 } }, new Prize { randomRarity = 3, number = 2 } } },
        new Offer { productId = "epicChest", type = "chest", quantity = 1, ctEpic = 1, chest = new[] { new Prize { coins = 500, qual = 25 }, new Prize { tokens = new Tokens { ctRare = 1 } }, new Prize { randomRarity = 4, number = 2 } } } };
    public static Offer FindOffer(string id) => Boosters.Concat(Abilities).Concat(Qual).Concat(Chests).FirstOrDefault(o => o.productId == id);

    // Achievements ("real"), daily tasks and quests. counter names the player's count each one reads.
    public static readonly AchDef[] Achievements = {
        new AchDef { id = "rac_wins", type = "real", goTarget = "pvpGame", counter = "wins", limits = new uint[] { 1, 3, 5, 10, 25, 50 }, pays = new uint[] { 5, 10, 15, 20, 30, 50 } },
        new AchDef { id = "rac_games", type = "real", goTarget = "pvpGame", counter = "games", limits = new uint[] { 1, 5, 10, 25, 50, 100 }, pays = new uint[] { 5, 10, 15, 20, 30, 50 } },
        new AchDef { id = "rac_league", type = "real", goTarget = "pvpGame", counter = "league", limits = new uint[] { 2, 4, 6, 8, 11, 14 }, pays = new uint[] { 10, 15, 20, 30, 40, 60 } },
        new AchDef { id = "rac_train", type = "real", goTarget = "deckEditor", counter = "trainings", limits = new uint[] { 1, 3, 5, 10, 20, 50 }, pays = new uint[] { 5, 10, 15, 20, 30, 50 } },
        new AchDef { id = "rac_campaign", type = "real", goTarget = "pvpGame", counter = "campaignWins", limits = new uint[] { 1, 2, 3, 5, 8, 12 }, pays = new uint[] { 5, 10, 15, 20, 30, 50 } },
        new AchDef { id = "tac_claimChest", type = "task", goTarget = "chests", counter = "chests", limits = new uint[] { 1 }, pays = new uint[] { 1 } },
        new AchDef { id = "tac_claimKeys", type = "task", goTarget = "chests", counter = "keys", limits = new uint[] { 2 }, pays = new uint[] { 1 } },
        new AchDef { id = "tac_quests", type = "task", goTarget = "quests", counter = "questsClaimed", limits = new uint[] { 1 }, pays = new uint[] { 1 } },
        new AchDef { id = "tac_sacrifice", type = "task", goTarget = "deckEditor", counter = "sacrificed", limits = new uint[] { 2 }, pays = new uint[] { 1 } },
        new AchDef { id = "tac_stars", type = "task", goTarget = "pvpGame", counter = "stars", limits = new uint[] { 3 }, pays = new uint[] { 1 } },
        new AchDef { id = "tac_tasks", type = "task", goTarget = "tasks", counter = "tasksClaimed", limits = new uint[] { 3 }, pays = new uint[] { 2 } },
        new AchDef { id = "q_play2", type = "quest", goTarget = "pvpGame", counter = "games", limits = new uint[] { 2 }, pays = new uint[] { 2 } },
        new AchDef { id = "q_win1", type = "quest", goTarget = "pvpGame", counter = "wins", limits = new uint[] { 1 }, pays = new uint[] { 2 } },
        new AchDef { id = "q_stars4", type = "quest", goTarget = "pvpGame", counter = "stars", limits = new uint[] { 4 }, pays = new uint[] { 3 } },
        new AchDef { id = "q_campaign1", type = "quest", goTarget = "quests", counter = "campaignGames", limits = new uint[] { 1 }, pays = new uint[] { 2 } },
        new AchDef { id = "q_train1", type = "quest", goTarget = "deckEditor", counter = "trainings", limits = new uint[] { 1 }, pays = new uint[] { 2 } },
        new AchDef { id = "q_chest1", type = "quest", goTarget = "chests", counter = "chests", limits = new uint[] { 1 }, pays = new uint[] { 2 } } };
    public static AchDef Ach(string id) => Achievements.FirstOrDefault(a => a.id == id);
    public const int ActiveQuests = 3;

    // Campaigns: each needs one finished tier of its prerequisites.
    public static readonly CampaignDef[] Campaigns = {
        new CampaignDef { id = "campaign1", opponent = "Bandit Chief", prerequisites = new string[0], maxTier = 3,
            first = new[] { new[] { new Prize { coins = 100 } }, new[] { new Prize { coins = 150 }, new Prize { qual = 5 } }, new[] { new Prize { tile = "unc_walk_ran1", number = 1 } } },
            normal = new[] { new Prize { coins = 30 } } },
        new CampaignDef { id = "campaign2", opponent = "Marsh Witch", prerequisites = new[] { "campaign1" }, maxTier = 3,
            first = new[] { new[] { new Prize { coins = 150 } }, new[] { new Prize { qual = 10 } }, new[] { new Prize { tile = "unc_swim_cav1", number = 1 } } },
            normal = new[] { new Prize { coins = 40 } } },
        new CampaignDef { id = "campaign3", opponent = "Sky Warden", prerequisites = new[] { "campaign2" }, maxTier = 5,
            first = Enumerable.Range(1, 5).Select(t => new[] { new Prize { coins = 100u * (uint)t } }).ToArray(),
            normal = new[] { new Prize { coins = 50 } } },
        new CampaignDef { id = "campaign4", opponent = "Iron Duke", prerequisites = new[] { "campaign2", "campaign3" }, maxTier = 5,
            first = Enumerable.Range(1, 5).Select(t => new[] { new Prize { qual = 10u * (uint)t } }).ToArray(),
            normal = new[] { new Prize { coins = 60 } } } };
    public static readonly string[] Difficulties = { "easy", "normal", "hard", "expert", "master" };

    // The league event: minimum score of each league, the best (league 1) first.
    public static readonly int[] EventLeagues = Enumerable.Range(0, 17).Select(i => 1600 - 100 * i).ToArray();
    public static readonly string[] BoostedUnits = { "com_walk_cav1", "unc_swim_cav1" };
    public static uint LeagueOf(uint score) => (uint)Array.FindIndex(EventLeagues, l => score >= l) + 1;
    // What a league pays (index league - 1): each league climbed pays AdvanceQual (Match.End); the
    // season's end pays coins by league, and qual too in the top four.
    public const uint AdvanceQual = 20;
    static object[][] AdvanceRewards() => EventLeagues.Select((_, i) => i == 0 ? new object[0]
        : new[] { PrizeJson(new Prize { qual = AdvanceQual }) }).ToArray();
    static object[][] FinalRewards() => EventLeagues.Select((_, i) => (i < 4
        ? new[] { new Prize { coins = 50u * (uint)(EventLeagues.Length - i) }, new Prize { qual = 10u * (uint)(4 - i) } }
        : new[] { new Prize { coins = 50u * (uint)(EventLeagues.Length - i) } }).Select(PrizeJson).ToArray()).ToArray();

    // Server bots: opponents in duels and rows of the rankings.
    public static readonly (string nick, string avatar, uint score)[] Bots = {
        ("Arden", "avatar3", 1450), ("Brisa", "avatar5", 1210), ("Corvin", "avatar2", 980), ("Dalia", "avatar6", 760),
        ("Egon", "avatar4", 520), ("Fenna", "avatar7", 310), ("Gorm", "avatar8", 150), ("Hilde", "avatar2", 40) };

    public static object PrizeJson(Prize z) => new { coins = z.coins, qual = z.qual, tile = z.tile, number = z.number, rarity = z.tile == null ? 0 : RarityOf(z.tile) };

    /// <summary>The gameConfig message for a player: the fixed data plus the player's mail.</summary>
    public static object GameConfig(PlayerState p)
    {
        return new
        {
            beVersion = 1.0, latestTermsVersion = "1", maxPlayerAiLevel = 5, minSeasonGames = 10, upgradeSteps = MaxLevel - 1,
            minStarScores = new Dictionary<string, uint> { { "1Star", 7 }, { "2Star", 8 }, { "3Star", 9 } },
            achievements = Achievements.ToDictionary(a => a.id, a => new
            {
                a.type, a.goTarget,
                data = a.limits.Select(l => new { limit = l }),
                rewards = a.pays.Select(v => new[] { a.type == "real" ? (object)new { qual = v } : new { chestTokens = v } })
            }),
            mail = p.mail,
            trainInfo = new { expLimits = ExpLimits, similarBonusMult = SimilarBonusMult, sacCost = SacCost },
            campaignDefinitions = Campaigns.ToDictionary(c => c.id, c => new
            {
                c.maxTier,
                prequisites = new { campaignIds = c.prerequisites },
                rewards = new { first = c.first.Select(t => t.Select(PrizeJson)), normal = c.normal.Select(PrizeJson) }
            }),
            currentEvent = new
            {
                texts = new { title = "Autumn League", text = "Win duels to climb from league 17 to league 1. Boosted units are this season's favourites." },
                eventLeagues = EventLeagues,
                topRewardAwardees = new[] { 1, 4, 5, 10 },
                boostedUnits = BoostedUnits.Select(n => new { tile = n }),
                advanceRewards = AdvanceRewards(),
                finalRewards = FinalRewards()
            },
            offers = new { boosters = Boosters, abilities = Abilities, qual = Qual, chests = Chests },
            costs = new { coinsPerQual = CoinsPerQual, abilityPointsPerQual = AbilityPointsPerQual },
            unitMaxValues = new { }, unlockPrequisities = new { }, tileDefinitions = new { }
        };
    }

    /// <summary>The first campaign that is open and not finished to its last tier, else the first one.</summary>
    public static string NextCampaign(PlayerState p)
    {
        foreach (var c in Campaigns)
            if (IsUnlocked(p, c) && (p.campaign.TryGetValue(c.id, out uint t) ? t : 0) < c.maxTier) return c.id;
        return Campaigns[0].id;
    }

    public static bool IsUnlocked(PlayerState p, CampaignDef c) =>
        c.prerequisites.All(id => p.campaign.TryGetValue(id, out uint t) && t > 0);

    public static uint SecondsToMidnight() => (uint)(DateTime.UtcNow.Date.AddDays(1) - DateTime.UtcNow).TotalSeconds;

    /// <summary>The player's dailyRewards: active quests, the task counts of today and the two key timers.</summary>
    public static object DailyJson(PlayerState p)
    {
        uint left = SecondsToMidnight();
        var tasks = new Dictionary<string, object> { { "timeLeft", left } };
        foreach (var a in Achievements.Where(a => a.type == "task")) tasks[a.id] = new { current = p.Today(a.counter) };
        DateTime now = DateTime.UtcNow;
        return new
        {
            quests = new { timeLeft = left, changedToday = p.questChangedToday, active = p.quests.ToDictionary(q => q, q => new { current = p.Today(Ach(q).counter) }) },
            tasks,
            dailyTokens = new
            {
                slow = new { timeLeft = Math.Max(0, (int)Math.Ceiling((p.slowKeyAt - now).TotalSeconds)) },
                fast = new { timeLeft = Math.Max(0, (int)Math.Ceiling((p.fastKeyAt - now).TotalSeconds)) }
            }
        };
    }
}
