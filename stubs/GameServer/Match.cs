// Game-server stand-in: matches against the server bot. The board, the move rules and the capture
// rule are the game's own (LocalMatchController, MatchController): terrain changes a unit once when it
// is placed, each side is compared with the facing side of an enemy neighbour, the higher wins and a
// tie goes infantry > cavalry > ranged > infantry.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer;

class Hex
{
    public string boardHexId, special, tile;
    public int x, y, z;
}

class Side
{
    public uint playerNumber, score;
    public string nick, avatar, autoplay = "disabled";
    public int handSize;
    public Ranking ranking;
    public object[] endRewards, advRewards;
}

class Match
{
    // The 17 hexes in the order MatchController.mHexCoords lists them.
    static readonly int[][] Coords = {
        new[] { -2, 0, 2 }, new[] { -2, 1, 1 }, new[] { -1, 1, 0 }, new[] { -1, 2, -1 }, new[] { 0, 2, -2 }, new[] { -1, -1, 2 },
        new[] { -1, 0, 1 }, new[] { 0, 0, 0 }, new[] { 0, 1, -1 }, new[] { 1, 1, -2 }, new[] { 0, -2, 2 }, new[] { 0, -1, 1 },
        new[] { 1, -1, 0 }, new[] { 1, 0, -1 }, new[] { 2, 0, -2 }, new[] { 1, -2, 1 }, new[] { 2, -1, -1 } };
    // Neighbour offsets (x, y, z) and the side of the neighbour that faces each direction.
    static readonly (string dir, int dx, int dy, int dz, string facing)[] Around = {
        ("sw", 0, -1, 1, "ne"), ("ne", 0, 1, -1, "sw"), ("se", 1, 0, -1, "nw"), ("nw", -1, 0, 1, "se"), ("n", -1, 1, 0, "s"), ("s", 1, -1, 0, "n") };

    public string id, campaignId, campaignGameId, difficulty;
    public uint tier, human, bot, activePlayer, starting;
    public string gameStatus = "playersFull";
    public PlayerState player;
    public Dictionary<string, Hex> board = new Dictionary<string, Hex>();
    public Dictionary<string, MatchUnit> tiles = new Dictionary<string, MatchUnit>();
    public Side[] players = new Side[2];
    public int turn;
    public DateTime turnStarted = DateTime.UtcNow;
    public bool autoplay, finalized;
    public uint botScore;

    public bool Running => gameStatus == "playersFull" || gameStatus == "gameStarted";
    public Side Human => players[human - 1];
    public Side Bot => players[bot - 1];

    public Match(Random rng)
    {
        int blocking = rng.Next(2, 5), bonus = rng.Next(2, 5);
        string[] bonusTerrain = { "forest", "hill", "plains", "ruins", "swamp", "desert", "fort" };
        var order = Enumerable.Range(0, Coords.Length).OrderBy(_ => rng.Next()).ToList();
        for (int i = 0; i < Coords.Length; i++)
        {
            int[] c = Coords[i];
            var hex = new Hex { boardHexId = c[0] + "," + c[1] + "," + c[2], x = c[0], y = c[1], z = c[2] };
            int at = order.IndexOf(i);
            if (at < blocking) hex.special = rng.Next(2) == 0 ? "mountain" : "water";
            else if (at < blocking + bonus) hex.special = bonusTerrain[rng.Next(bonusTerrain.Length)];
            board[hex.boardHexId] = hex;
        }
    }

    /// <summary>Deals a side's units: four in hand, the rest in the deck, in a shuffled order.</summary>
    public void Deal(uint owner, IEnumerable<Unit> units, Random rng)
    {
        int n = 0;
        foreach (Unit u in units.OrderBy(_ => rng.Next()))
        {
            var mu = u.CopyTo(new MatchUnit());
            mu.tileId = (tiles.Count + 1).ToString();
            mu.owner = owner;
            mu.status = n++ < 4 ? "hand" : "deck";
            tiles[mu.tileId] = mu;
        }
    }

    public int HandSize(uint owner) => tiles.Values.Count(t => t.owner == owner && t.status == "hand");

    public void Recount()
    {
        foreach (Side s in players)
        {
            s.handSize = HandSize(s.playerNumber);
            s.score = (uint)tiles.Values.Count(t => t.owner == s.playerNumber) + (s.playerNumber == starting ? 1u : 0u);
        }
    }

    /// <summary>Why the move is illegal, or null.</summary>
    public string Illegal(uint who, string tileId, string hexId)
    {
        if (!Running) return "illegalGameState";
        if (activePlayer != who) return "notPlayersTurn";
        if (hexId == null || !board.TryGetValue(hexId, out Hex hex)) return "illegalBoardHexId";
        if (tileId == null || !tiles.TryGetValue(tileId, out MatchUnit tile)) return "illegalTileId";
        if (tile.owner != who) return "attemptToPlayOpponentsTile";
        if (tile.status != "hand") return "tileNotInHand";
        if (hex.tile != null) return "hexAlreadyOccupied";
        if (hex.special == "mountain" && tile.special != "flying") return "attemptToPlayToMountain";
        if (hex.special == "water" && tile.special != "flying" && tile.special != "swimming") return "attemptToPlayToWater";
        return null;
    }

    /// <summary>Terrain change of a unit placed on a hex: +1 or -1 on every side (never below 1).</summary>
    static int Terrain(string hex, string type, string special)
    {
        switch (hex)
        {
            case "hill": return type == "ranged" ? 1 : type == "cavalry" ? -1 : 0;
            case "forest": return type == "infantry" ? 1 : type == "ranged" ? -1 : 0;
            case "plains": return type == "cavalry" ? 1 : type == "infantry" ? -1 : 0;
            case "fort": return 1;
            case "desert": return special == "flying" ? 1 : special == "swimming" ? -1 : 0;
            case "swamp": return special == "swimming" ? 1 : special == null ? -1 : 0;
            case "ruins": return special == null ? 1 : special == "flying" ? -1 : 0;
        }
        return 0;
    }

    static uint Shift(uint power, int change) => (uint)Math.Max(1, (int)power + change);

    static bool Wins(int attack, int defend, string attacker, string defender) =>
        attack > defend || attack == defend && (attacker == "infantry" && defender == "cavalry"
            || attacker == "cavalry" && defender == "ranged" || attacker == "ranged" && defender == "infantry");

    /// <summary>The enemy units around a hex that a unit placed there would capture.</summary>
    public List<MatchUnit> Captures(MatchUnit unit, Hex hex)
    {
        int change = Terrain(hex.special, unit.type, unit.special);
        var won = new List<MatchUnit>();
        foreach (var a in Around)
        {
            Hex n = board.Values.FirstOrDefault(h => h.x == hex.x + a.dx && h.y == hex.y + a.dy && h.z == hex.z + a.dz);
            if (n?.tile == null) continue;
            MatchUnit enemy = tiles[n.tile];
            if (enemy.owner != unit.owner && Wins((int)Shift(unit.power[a.dir], change), (int)enemy.power[a.facing], unit.type, enemy.type))
                won.Add(enemy);
        }
        return won;
    }

    /// <summary>Plays a legal move: terrain, placing, a card drawn, captures, the turn passed, scores, the end.</summary>
    public void Play(string tileId, string hexId)
    {
        MatchUnit unit = tiles[tileId];
        Hex hex = board[hexId];
        List<MatchUnit> won = Captures(unit, hex);
        int change = Terrain(hex.special, unit.type, unit.special);
        foreach (string d in Powers.Dirs) unit.power[d] = Shift(unit.power[d], change);
        unit.totalPower = unit.strength = unit.power.Sum();
        hex.tile = tileId;
        unit.status = "board";
        MatchUnit next = tiles.Values.FirstOrDefault(t => t.owner == unit.owner && t.status == "deck");
        if (next != null) next.status = "hand";
        foreach (MatchUnit enemy in won) enemy.owner = unit.owner;
        activePlayer = activePlayer == 1 ? 2u : 1u;
        turn++;
        turnStarted = DateTime.UtcNow;
        Recount();
        bool handsEmpty = !tiles.Values.Any(t => t.status == "hand");
        bool hexLeft = board.Values.Any(h => h.tile == null && h.special != "water" && h.special != "mountain");
        gameStatus = handsEmpty || !hexLeft || HandSize(activePlayer) == 0 ? "gameEnded" : "gameStarted";
    }

    /// <summary>
    /// A move for a side: "easy" plays any legal move, "normal" the best one half of the time, harder
    /// levels the move that captures most (then the best terrain).
    /// </summary>
    public (string tileId, string hexId) Choose(uint who, string level, Random rng)
    {
        var moves = new List<(string tile, string hex, int value)>();
        foreach (MatchUnit t in tiles.Values.Where(t => t.owner == who && t.status == "hand"))
            foreach (Hex h in board.Values)
                if (Illegal(who, t.tileId, h.boardHexId) == null)
                    moves.Add((t.tileId, h.boardHexId, 10 * Captures(t, h).Count + 3 * Terrain(h.special, t.type, t.special) + rng.Next(3)));
        if (moves.Count == 0) return (null, null);
        bool best = level != "easy" && (level != "normal" || rng.Next(2) == 0);
        var pick = best ? moves.OrderByDescending(m => m.value).First() : moves[rng.Next(moves.Count)];
        return (pick.tile, pick.hex);
    }

    /// <summary>The gameData the player sees: everything but the bot's hand.</summary>
    public object Json(Server server)
    {
        int left = Math.Max(0, server.TurnSeconds - (int)(DateTime.UtcNow - turnStarted).TotalSeconds);
        return new
        {
            activePlayer, myPlayerNumber = human, gameStatus, board,
            tiles = tiles.Where(t => !(t.Value.owner == bot && t.Value.status == "hand")).ToDictionary(t => t.Key, t => t.Value),
            players, turnTimeLeft = Running ? left : 0, campaignGameId
        };
    }
}

public partial class Server
{
    /// <summary>Seconds from matchmaking to the match (the player can cancel until then).</summary>
    public double MatchmakingDelay { get; set; } = 2;
    /// <summary>Seconds before the first move of a match that the server makes (the client shows the versus screen first).</summary>
    public double FirstMoveDelay { get; set; } = 3.5;
    int matchCount;

    void AddMatchCommands()
    {
        On("startmatchMaking", (c, m) =>
        {
            PlayerState p = c.Player;
            if (p.match != null && p.match.Running) { SendGame(p, c); return; }
            if (p.searching) return;
            if (p.deck.Count == 0) { c.Send("matchMakingFailed", new { cause = "NoDeck" }); return; }
            p.searching = true;
            int serial = ++p.searchSerial;
            Later(MatchmakingDelay, () =>
            {
                if (!p.searching || p.searchSerial != serial) return;
                p.searching = false;
                StartMatch(p, null);
            });
        });
        On("endMatchMaking", (c, m) =>
        {
            PlayerState p = c.Player;
            if (!p.searching && p.match != null && p.match.Running) { c.Send("endMatchMakingFailed", new { cause = "matchAlreadyStarted" }); return; }
            p.searching = false;
            c.Send("matchMakingEnded", null);
        });
        On("playCampaign", (c, m) =>
        {
            PlayerState p = c.Player;
            if (p.match != null && p.match.Running) { SendGame(p, c); return; }
            CampaignDef def = Config.Campaigns.FirstOrDefault(d => d.id == Str(m, "campaignId"));
            if (def == null) { c.Send("playCampaignFailed", new { cause = "unknownCampaign" }); return; }
            if (!Config.IsUnlocked(p, def)) { c.Send("playCampaignFailed", new { cause = "campaignLocked" }); return; }
            if (p.deck.Count == 0) { c.Send("playCampaignFailed", new { cause = "NoDeck" }); return; }
            StartMatch(p, def);
        });
        On("cancelPlayCampaign", (c, m) =>
        {
            PlayerState p = c.Player;
            if (p.match != null && p.match.Running && p.match.campaignId != null && p.match.turn == 0) p.match = null;
            c.Send("playCampaignCancelled", null);
        });
        On("playTile", (c, m) =>
        {
            PlayerState p = c.Player;
            Match g = p.match;
            string tileId = Str(m, "gameTileId"), hexId = Str(m, "boardHexId");
            if (g == null) { c.Send("illegalMove", new { cause = "noGame" }); return; }
            // A resent move that is already on the board is answered with the game as it is.
            if (g.board.TryGetValue(hexId, out Hex hex) && hex.tile == tileId) { SendGame(p, c); return; }
            string cause = g.Illegal(g.human, tileId, hexId);
            if (cause != null) { c.Send("illegalMove", new { cause }); return; }
            Move(g, tileId, hexId);
        });
        On("enableAutoplay", (c, m) =>
        {
            Match g = c.Player.match;
            if (g != null && g.Running)
            {
                g.autoplay = true;
                g.Human.autoplay = "enabled";
                if (g.activePlayer == g.human) Schedule(g, BotDelay, g.human);
            }
            c.Send("autoplayEnabled", null);
        });
        On("disableAutoplay", (c, m) =>
        {
            Match g = c.Player.match;
            if (g != null && g.Running)
            {
                g.autoplay = false;
                g.Human.autoplay = "disabled";
            }
            c.Send("autoplayDisabled", null);
        });
        On("forfeitGame", (c, m) =>
        {
            Match g = c.Player.match;
            if (g == null) return;
            if (g.Running)
            {
                g.gameStatus = "gameForfeited";
                g.Recount();
                g.Bot.score += g.Human.score;
                g.Human.score = 0;
                End(g);
                SendGame(c.Player, c);
                AfterEnd(g);
            }
            else SendGame(c.Player, c);
        });
        On("requestTimeLeft", (c, m) =>
        {
            Match g = c.Player.match;
            if (g == null || !g.Running) { c.Send("timeLeftUnavailable", new { cause = "noGame" }); return; }
            c.Send("timeLeft", new { timeLeft = Math.Max(0, TurnSeconds - (int)(DateTime.UtcNow - g.turnStarted).TotalSeconds), activePlayer = g.activePlayer });
        });
        On("finalizeGame", (c, m) =>
        {
            PlayerState p = c.Player;
            if (p.match == null || p.match.Running) return;
            bool campaign = p.match.campaignId != null;
            p.match.finalized = true;
            p.match = null;
            c.Send("gameFinalized", new { soft = p.soft, qualLeft = p.qual });
            // The client reads campaign progress from the player's data only: a campaign game sends it anew.
            if (campaign) { Rankings(); c.Send("playerData", new { player = p.Json() }); }
        });
        On("sendEmote", (c, m) =>
        {
            // The bot answers an emote with the same one.
            PlayerState p = c.Player;
            if (p.match != null && p.match.Running) Later(1, () => p.conn?.Send("emote", new { emoteId = Str(m, "emoteId") }));
        });
    }

    static string Difficulty(uint tier) => Config.Difficulties[Math.Min(Config.Difficulties.Length, (int)tier) - 1];

    void SendGame(PlayerState p, Conn c = null) => (c ?? p.conn)?.Send("gameData", new { game = p.match.Json(this) });

    /// <summary>A match against a server bot: a duel, or a campaign game when def is set.</summary>
    void StartMatch(PlayerState p, CampaignDef def)
    {
        var g = new Match(rng) { id = "g" + ++matchCount, player = p };
        g.human = (uint)rng.Next(1, 3);
        g.bot = 3 - g.human;
        g.starting = g.activePlayer = (uint)rng.Next(1, 3);
        var bot = Config.Bots.OrderBy(b => Math.Abs((int)b.score - (int)p.ranking.score)).ThenBy(_ => rng.Next()).First();
        uint extraLevels = 0;
        if (def != null)
        {
            uint done = p.campaign.TryGetValue(def.id, out uint t) ? t : 0;
            g.campaignId = def.id;
            g.campaignGameId = "c" + g.id;
            g.tier = Math.Min(done + 1, def.maxTier);
            g.difficulty = Difficulty(g.tier);
            extraLevels = g.tier - 1;
            bot = (def.opponent, "avatar" + (Array.IndexOf(Config.Campaigns, def) + 3), p.ranking.score);
        }
        else g.difficulty = "normal";
        g.botScore = bot.score;
        g.players[g.human - 1] = new Side { playerNumber = g.human, nick = p.nick, avatar = p.avatar };
        g.players[g.bot - 1] = new Side { playerNumber = g.bot, nick = bot.nick, avatar = bot.avatar };
        List<Unit> own = p.deck.Select(id => p.units[id]).ToList();
        g.Deal(g.human, own, rng);
        // The bot mirrors the deck: a unit of the same rarity and level for each (higher levels in later campaign tiers).
        g.Deal(g.bot, own.Select(u =>
        {
            string[] names = Config.NamesOf(u.rarity);
            return Config.MakeUnit(names[rng.Next(names.Length)], Math.Min(Config.MaxLevel, u.level + extraLevels));
        }).ToList(), rng);
        g.Recount();
        p.match = g;
        SendGame(p);
        Schedule(g, FirstMoveDelay, g.activePlayer);
    }

    /// <summary>
    /// The server moves for a side after the delay when it is the bot, or the player on autoplay; and
    /// the player's turn times out after TurnSeconds, when the server switches them to autoplay and
    /// moves for them.
    /// </summary>
    void Schedule(Match g, double delay, uint who)
    {
        int turn = g.turn;
        if (who == g.bot || g.autoplay)
            Later(delay, () =>
            {
                if (g.turn == turn && g.Running && g.player.match == g && (who == g.bot || g.autoplay)) AutoMove(g);
            });
        else
            Later(TurnSeconds + 0.5, () =>
            {
                if (g.turn == turn && g.Running && g.player.match == g)
                {
                    g.autoplay = true;
                    g.Human.autoplay = "enabled";
                    AutoMove(g);
                }
            });
    }

    void AutoMove(Match g)
    {
        var (tileId, hexId) = g.Choose(g.activePlayer, g.activePlayer == g.bot ? g.difficulty : "hard", rng);
        if (tileId != null) Move(g, tileId, hexId);
    }

    void Move(Match g, string tileId, string hexId)
    {
        g.Play(tileId, hexId);
        if (!g.Running) End(g);
        SendGame(g.player);
        if (g.Running) Schedule(g, BotDelay, g.activePlayer);
        else AfterEnd(g);
    }

    /// <summary>The end: result and stars, the ranking (duels), rewards, and the counts that rewards read.</summary>
    void End(Match g)
    {
        PlayerState p = g.player;
        Side me = g.Human, other = g.Bot;
        bool won = me.score > other.score;
        uint Stars(uint score) => score >= 9 ? 3u : score >= 8 ? 2u : score >= 7 ? 1u : 0u;
        uint stars = won ? Stars(me.score) : Stars(other.score);
        string result = (won ? "win" : "lose") + stars;
        var rewards = new List<object>();
        var advance = new List<object>();

        Ranking mine = p.ranking.Clone();
        mine.previousScore = mine.score;
        mine.lastResult = result;
        Ranking theirs = new Ranking { score = g.botScore, previousScore = g.botScore, lastResult = (won ? "lose" : "win") + stars, league = Config.LeagueOf(g.botScore) };
        if (g.campaignId == null)
        {
            int change = won ? 10 + 5 * (int)stars : -(5 + 5 * (int)stars);
            mine.score = (uint)Math.Max(0, (int)mine.score + change);
            mine.games++;
            uint league = Config.LeagueOf(mine.score);
            if (league < mine.league)
            {
                var z = new Prize { qual = Config.AdvanceQual * (mine.league - league) };
                Grant(p, z);
                advance.Add(new { coins = z.coins, qual = z.qual, tile = z.tile, number = z.number });
            }
            mine.league = league;
            theirs.score = (uint)Math.Max(0, (int)g.botScore - change);
            uint coins = won ? 20 + 10 * stars : 10;
            p.soft.coins += coins;
            if (won) p.soft.abilityPoints += 5;
            rewards.Add(new { rewardId = won ? "duelWin" : "duelLoss", coins, qual = 0 });
            p.ranking = mine;
            if (won) p.winStreak++; else p.winStreak = 0;
            p.bestStreak = Math.Max(p.bestStreak, p.winStreak);
            if (won) p.Count("wins");
            if (won) p.Count("stars", (int)stars);
        }
        else
        {
            CampaignDef def = Config.Campaigns.First(d => d.id == g.campaignId);
            p.Count("campaignGames");
            if (won)
            {
                uint done = p.campaign.TryGetValue(def.id, out uint t) ? t : 0;
                Prize[] pays = done < g.tier ? def.first[g.tier - 1] : def.normal;
                // Each prize once: coins and qual as end rewards, units as advance rewards (an end reward holds no unit).
                foreach (Prize z in pays)
                {
                    Grant(p, z);
                    if (z.tile == null) rewards.Add(new { rewardId = def.id + "_tier" + g.tier, coins = z.coins, qual = z.qual });
                    else advance.Add(new { coins = z.coins, qual = z.qual, tile = z.tile, number = z.number });
                }
                p.campaign[def.id] = Math.Max(done, g.tier);
                p.Count("campaignWins");
            }
        }
        p.Count("games");
        p.level = 1 + (uint)(p.Total("games") + p.Total("trainings")) / 5;
        me.ranking = mine;
        other.ranking = theirs;
        me.endRewards = rewards.ToArray();
        me.advRewards = advance.ToArray();
    }

    /// <summary>After the last gameData: the daily state, new rewards, and now and then a rating question.</summary>
    void AfterEnd(Match g)
    {
        PlayerState p = g.player;
        int before = p.rewards.Count;
        string quest = Progress(p);
        PushDaily(p, quest);
        if (p.rewards.Count > before) p.conn?.Send("newRewards", new { rewards = p.rewards });
        if (!p.ratingAsked && p.Total("wins") >= 3)
        {
            p.ratingAsked = true;
            p.conn?.Send("askForRating", null);
        }
    }
}
