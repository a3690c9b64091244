// Game-server stand-in: the in-memory state of one player (one per access token) and the unit,
// currency and reward shapes that the client reads (field names as the game's data classes hold them).
namespace GameServer;

class Powers
{
    public static readonly string[] Dirs = { "n", "ne", "se", "s", "sw", "nw" };
    public uint n, ne, se, s, sw, nw;

    public uint this[string dir]
    {
        get { switch (dir) { case "n": return n; case "ne": return ne; case "se": return se; case "s": return s; case "sw": return sw; case "nw": return nw; } return 0; }
        set { switch (dir) { case "n": n = value; break; case "ne": ne = value; break; case "se": se = value; break; case "s": s = value; break; case "sw": sw = value; break; case "nw": nw = value; break; } }
    }

    public uint Sum() => n + ne + se + s + sw + nw;
    public Powers Clone() => (Powers)MemberwiseClone();
}

class Unit
{
    public string tileId, name, type, special, origin, age;
    public uint rarity, level, exp, strength, maxStrength, totalPower, maxTotalPower, timeStamp;
    public int sacValue;
    public Powers power, trainDirections;

    public T CopyTo<T>(T u) where T : Unit
    {
        u.tileId = tileId; u.name = name; u.type = type; u.special = special; u.origin = origin; u.age = age;
        u.rarity = rarity; u.level = level; u.exp = exp; u.strength = strength; u.maxStrength = maxStrength;
        u.totalPower = totalPower; u.maxTotalPower = maxTotalPower; u.timeStamp = timeStamp; u.sacValue = sacValue;
        u.power = power.Clone(); u.trainDirections = trainDirections?.Clone();
        return u;
    }

    /// <summary>Totals after a power change; the sacrifice value is the exp the training reads (exp / 10, rounded).</summary>
    public void Recount()
    {
        totalPower = strength = power.Sum();
        sacValue = (int)Math.Ceiling(exp / 10.0 - 0.5);
    }
}

class MatchUnit : Unit
{
    public uint owner;
    public string status;
}

class Tokens
{
    public uint ctCom, ctUnc, ctRare, ctEpic;

    public uint this[string kind]
    {
        get { switch (kind) { case "ctCom": return ctCom; case "ctUnc": return ctUnc; case "ctRare": return ctRare; case "ctEpic": return ctEpic; } return 0; }
        set { switch (kind) { case "ctCom": ctCom = value; break; case "ctUnc": ctUnc = value; break; case "ctRare": ctRare = value; break; case "ctEpic": ctEpic = value; break; } }
    }
}

class Soft
{
    public uint coins, abilityPoints;
    public Tokens chestTokens = new Tokens();
}

class Ranking
{
    public uint score, previousScore, games, league, currentRank;
    public string lastResult;
    public Ranking Clone() => (Ranking)MemberwiseClone();
}

/// <summary>What a reward pays: coins, qual, chest tokens, number units of a tile name, or number random
/// units of a rarity.</summary>
class Prize
{
    public uint coins, qual, number, randomRarity;
    public Tokens tokens;
    public string tile;
}

/// <summary>An unclaimed reward as the client lists it, and (server side only) what it pays.</summary>
class Reward
{
    public string rewardId, league;
    public uint level;
    [Newtonsoft.Json.JsonIgnore] public List<Prize> pays = new List<Prize>();
}

class MailReward : Reward
{
    public object[] rewards;
}

class Mail
{
    public string messageId, type, status, title, text;
    public uint timeStamp;
    public MailReward rewardInfo;
}

class Achievement
{
    public uint level;
    public int current;
}

/// <summary>
/// One player: account, currencies, units and deck, progress, rewards, mail, and the match they play.
/// </summary>
class PlayerState
{
    public string token, pId, nick, avatar = "avatar1", group = "default";
    public uint qual = 50, buyCounter, level = 1;
    public Soft soft = new Soft { coins = 1000, abilityPoints = 100, chestTokens = new Tokens { ctCom = 2, ctUnc = 1 } };
    public Ranking ranking = new Ranking();
    public Dictionary<string, Unit> units = new Dictionary<string, Unit>();
    public List<string> deck = new List<string>();
    public Dictionary<string, uint> campaign = new Dictionary<string, uint>();
    public Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();
    public List<Reward> rewards = new List<Reward>();
    public List<Mail> mail = new List<Mail>();
    public Dictionary<string, string> keyValues = new Dictionary<string, string>();
    public int nextUnitId = 1, nextMailId = 1, winStreak, bestStreak;
    public bool ratingAsked;

    // Daily state: counters of today, the active quests, the key claim times.
    public DateTime day;
    public Dictionary<string, int> today = new Dictionary<string, int>(), totals = new Dictionary<string, int>();
    public List<string> quests = new List<string>();
    public bool questChangedToday;
    public DateTime fastKeyAt, slowKeyAt;

    // Connection and play.
    public Server.Conn conn;
    public Match match;
    public bool searching;
    public int searchSerial;
    public object lastPurchase;

    public Unit AddUnit(string name, string age, uint level = 1)
    {
        Unit u = Config.MakeUnit(name, level);
        u.tileId = "u" + nextUnitId++;
        u.age = age;
        u.timeStamp = Config.Now();
        units[u.tileId] = u;
        return u;
    }

    public int Today(string counter) => today.TryGetValue(counter, out int v) ? v : 0;
    public int Total(string counter) => counter == "league" ? Config.EventLeagues.Length + 1 - (int)ranking.league
        : totals.TryGetValue(counter, out int v) ? v : 0;

    public void Count(string counter, int by = 1)
    {
        today[counter] = Today(counter) + by;
        totals[counter] = (totals.TryGetValue(counter, out int v) ? v : 0) + by;
    }

    /// <summary>The player as the client's Player class reads it.</summary>
    public object Json()
    {
        return new
        {
            pId, nick, avatar, group, qual, buyCounter, soft,
            progress = new { level },
            ranking,
            dailyRewards = Config.DailyJson(this),
            achievements,
            rewards,
            campaign,
            nextCampaign = match?.campaignId ?? Config.NextCampaign(this)
        };
    }
}
