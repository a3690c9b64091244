// The practice match against the built-in AI: a whole match with the AI on both sides through
// MatchController and LocalMatchController, then the rules that LocalMatchController plays by, seen
// in the game data and illegal-move messages it publishes as a server would.
using System.Reflection;
using UnityEngine;

public class LocalMatchTests
{
    [Fact]
    public void PracticeMatch_AiOnBothSides_EndsWithTheEndDialog_ScoresAddUp()
    {
        using var run = new GameRun(true, s => s.Log = false);
        GameRun.DropDestroyedHandlers();
        OfflineDataController.saveTutorialProgress(TutorialPart.Done, TutorialPhase.Done);
        run.Start();
        Assert.True(run.RunUntil(() => GameRun.ActiveScene == "MainMenu", 30));
        DeckEditorController deck = Engine.Instance.deckEditorController;
        deck.requestInventory();
        Assert.True(run.RunUntil(() => deck.deckUnitCount > 0, 10));

        // What the deck editor's confirmed practice match does.
        Engine.Instance.createLocalMatch();
        Engine.Instance.sceneHelper.LoadScene("MatchMaking");
        MatchController match = Engine.Instance.matchController;
        Assert.True(StepUntil(() => GameRun.ActiveScene == "Match" && match.hasGamedata, 30));
        Assert.Equal(MatchController.MatchType.local, match.matchType);
        match.SendAutoplay(true);

        Assert.True(StepUntil(() => GameRun.Find<DialogGameEnd>() != null, 300));
        GameData game = match.gameData;
        Assert.True(match.isGameEnded);
        Assert.Equal("gameEnded", game.gameStatus);
        // It ended when no move was left: no tile in any hand, or no free hex that is not blocked.
        Assert.True(!game.tiles.Values.Any(t => t.status == "hand")
            || !game.board.Values.Any(h => h.tile == null && h.special != "water" && h.special != "mountain"));
        // Every tile counts for its owner, and the starting player has one point more.
        int own = game.tiles.Values.Count(t => t.owner == match.myPlayerNumber);
        Assert.InRange(match.getPlayerScore() - own, 0, 1);
        Assert.Equal(game.tiles.Count + 1, match.getPlayerScore() + match.getOpponentScore());
    }

    [Theory]
    [InlineData("mountain", null, "attemptToPlayToMountain")]
    [InlineData("water", null, "attemptToPlayToWater")]
    [InlineData("mountain", "swimming", "attemptToPlayToMountain")]
    [InlineData("mountain", "flying", null)]
    [InlineData("water", "swimming", null)]
    [InlineData("water", "flying", null)]
    public void BlockingTerrain_TakesOnlyUnitsThatFlyOrSwim(string terrain, string special, string cause)
    {
        using var run = new GameRun(false);
        GameData game = Game(Hex(0, 0, 0, terrain), Hex(0, 1, -1));
        Put(game, Unit("1", 2, "infantry", special, 3, 3, 3, 3, 3, 3), null);

        string illegal;
        GameData sent = Play(game, "1", "0,0,0", out illegal);

        Assert.Equal(cause, illegal);
        Assert.Equal(cause == null ? "1" : null, sent == null ? null : sent.board["0,0,0"].tile);
    }

    [Theory]
    [InlineData("forest", "infantry", null, 1)]
    [InlineData("forest", "ranged", null, -1)]
    [InlineData("hill", "ranged", null, 1)]
    [InlineData("hill", "cavalry", null, -1)]
    [InlineData("plains", "cavalry", null, 1)]
    [InlineData("plains", "infantry", null, -1)]
    [InlineData("fort", "ranged", null, 1)]
    [InlineData("ruins", "cavalry", null, 1)]
    [InlineData("ruins", "cavalry", "flying", -1)]
    [InlineData("swamp", "infantry", null, -1)]
    [InlineData("swamp", "infantry", "swimming", 1)]
    [InlineData("desert", "infantry", "flying", 1)]
    [InlineData("desert", "infantry", null, 0)]
    public void TerrainBonus_ChangesEverySideOnce_NeverBelowOne(string terrain, string type, string special, int change)
    {
        using var run = new GameRun(false);
        GameData game = Game(Hex(0, 0, 0, terrain), Hex(0, 1, -1));
        Put(game, Unit("1", 2, type, special, 1, 2, 3, 4, 5, 6), null);

        string illegal;
        UnitPowers p = Play(game, "1", "0,0,0", out illegal).tiles["1"].power;

        Assert.Null(illegal);
        uint[] expected = new uint[] { 1, 2, 3, 4, 5, 6 }.Select(v => (uint)Math.Max(1, (int)v + change)).ToArray();
        Assert.Equal(expected, new[] { p.n, p.ne, p.se, p.s, p.sw, p.nw });
    }

    [Theory]
    [InlineData(5, 4, "infantry", "infantry", true)]
    [InlineData(4, 5, "infantry", "infantry", false)]
    [InlineData(4, 4, "infantry", "cavalry", true)]
    [InlineData(4, 4, "cavalry", "ranged", true)]
    [InlineData(4, 4, "ranged", "infantry", true)]
    [InlineData(4, 4, "cavalry", "infantry", false)]
    [InlineData(4, 4, "infantry", "infantry", false)]
    public void Capture_ByTheFacingSides_TieGoesByUnitType(int attack, int defence, string attacker, string defender, bool captured)
    {
        using var run = new GameRun(false);
        GameData game = Game(Hex(0, 0, 0), Hex(0, 1, -1), Hex(1, 0, -1));
        // The enemy stands north-east of the target hex: the attacker's ne side meets its sw side.
        Put(game, Unit("1", 2, attacker, null, 1, (uint)attack, 1, 1, 1, 1), null);
        Put(game, Unit("2", 1, defender, null, 9, 9, 9, 9, (uint)defence, 9), "0,1,-1");

        string illegal;
        GameData sent = Play(game, "1", "0,0,0", out illegal);

        Assert.Null(illegal);
        Assert.Equal(captured ? 2u : 1u, sent.tiles["2"].owner);
        Assert.Equal(captured ? 2u : 1u, sent.players[1].score);
    }

    [Theory]
    [InlineData(false, true, "gameEnded")]   // the last free hex is taken; the only one left is water
    [InlineData(true, true, "gameStarted")]  // a free hex is left and the computer holds a tile for it
    [InlineData(true, false, "gameEnded")]   // a free hex is left, but no tile in any hand
    public void TheMatchEnds_WhenNoMoveIsLeft(bool freeHexLeft, bool tileLeftInHand, string status)
    {
        using var run = new GameRun(false);
        GameData game = Game(Hex(0, 0, 0), Hex(0, 1, -1, freeHexLeft ? null : "water"), Hex(1, 0, -1), Hex(1, -1, 0),
            Hex(-1, 0, 1, tileLeftInHand ? "mountain" : null));
        Put(game, Unit("1", 2, "infantry", null, 1, 1, 1, 1, 1, 1), null);
        Put(game, Unit("2", 1, "infantry", null, 1, 1, 1, 1, 1, 1), "1,-1,0");
        Put(game, Unit("3", 2, "infantry", null, 1, 1, 1, 1, 1, 1), "1,0,-1");
        Put(game, Unit("4", 1, "infantry", null, 1, 1, 1, 1, 1, 1), tileLeftInHand ? null : "-1,0,1");

        string illegal;
        GameData sent = Play(game, "1", "0,0,0", out illegal);

        Assert.Null(illegal);
        Assert.Equal(status, sent.gameStatus);
        Assert.Equal(1u, sent.activePlayer);
        Assert.Equal((uint)game.tiles.Count + 1, sent.players[0].score + sent.players[1].score);
    }

    [Fact]
    public void AutoplayToggledOrForfeited_DuringTheWait_PlaysNoExtraMove()
    {
        using var run = new GameRun(false);
        GameData game = Game(Hex(0, 0, 0), Hex(0, 1, -1), Hex(1, 0, -1), Hex(1, -1, 0), Hex(0, -1, 1), Hex(-1, 0, 1), Hex(-1, 1, 0));
        for (int i = 1; i <= 6; i++)
        {
            Put(game, Unit(i.ToString(), (uint)(i % 2 + 1), "infantry", null, 1, 1, 1, 1, 1, 1), null);
        }
        game.players[0].autoplay = null;   // the computer, as the local match sets it up
        LocalMatchController local = Local(game);
        var sent = new List<GameData>();
        ServerMessageGameData.OnMessage onData = m => sent.Add(m.game);
        ServerMessageGameData.onMessage += onData;
        try
        {
            // The player moves, turns autoplay on during the computer's wait, and after the
            // computer's move (4 s on) toggles it off and on again during the wait for their own move.
            local.playUnit("1", "0,0,0");
            StepUntil(() => false, 1);
            local.enableAutoplay();
            StepUntil(() => false, 4);
            Assert.Equal(2, sent.Count);
            local.disableAutoplay();
            local.enableAutoplay();
            StepUntil(() => false, 5);
            // Only the player's move, 4 s after the toggle, and nothing after the forfeit.
            Assert.Equal(3, sent.Count);
            Assert.Equal(1u, sent[2].activePlayer);
            local.forfeit();
            StepUntil(() => false, 5);
            Assert.Equal(4, sent.Count);
            Assert.Equal("gameForfeited", sent[3].gameStatus);
        }
        finally
        {
            ServerMessageGameData.onMessage -= onData;
        }
    }

    /// <summary>
    /// The player's move through LocalMatchController.playUnit on the given match state; the game
    /// data it publishes (null when refused) and the cause of a refusal.
    /// </summary>
    static GameData Play(GameData game, string tileId, string hexId, out string illegalCause)
    {
        LocalMatchController local = Local(game);
        GameData sent = null;
        string cause = null;
        ServerMessageGameData.OnMessage onData = m => sent = m.game;
        ServerMessageIllegalMove.OnMessage onIllegal = m => cause = m.cause;
        ServerMessageGameData.onMessage += onData;
        ServerMessageIllegalMove.onMessage += onIllegal;
        try
        {
            local.playUnit(tileId, hexId);
            StepUntil(() => sent != null || cause != null, 1);
        }
        finally
        {
            ServerMessageGameData.onMessage -= onData;
            ServerMessageIllegalMove.onMessage -= onIllegal;
        }
        illegalCause = cause;
        return sent;
    }

    /// <summary>A LocalMatchController on that match state, with the hand sizes from the tiles in hand.</summary>
    static LocalMatchController Local(GameData game)
    {
        LocalMatchController local = new GameObject("LocalMatch").AddComponent<LocalMatchController>();
        typeof(LocalMatchController).GetField("demoGameData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(local, game);
        foreach (MatchPlayer player in game.players)
        {
            player.handSize = game.tiles.Values.Count(t => t.owner == player.playerNumber && t.status == "hand");
        }
        return local;
    }

    /// <summary>Steps the main loop in game time (no waiting in real time) until the condition holds.</summary>
    static bool StepUntil(Func<bool> condition, float gameSeconds)
    {
        for (float t = 0f; t < gameSeconds; t += 0.25f)
        {
            EngineLoop.Step(0.25f);
            if (condition()) return true;
        }
        return condition();
    }

    /// <summary>The player (number 2) to move; the computer (1) started; nobody on autoplay. Local
    /// sets the hand sizes from the tiles in hand.</summary>
    static GameData Game(params BoardHex[] hexes)
    {
        GameData game = new GameData();
        game.board = hexes.ToDictionary(h => h.boardHexId);
        game.tiles = new Dictionary<string, MatchUnit>();
        game.players = new[] {
            new MatchPlayer { playerNumber = 1, nick = "AI", autoplay = "disabled" },
            new MatchPlayer { playerNumber = 2, nick = "Player", autoplay = "disabled" },
        };
        game.myPlayerNumber = 2;
        game.activePlayer = 2;
        game.gameStatus = "gameStarted";
        return game;
    }

    static BoardHex Hex(int x, int y, int z, string special = null)
    {
        return new BoardHex { boardHexId = x + "," + y + "," + z, x = x, y = y, z = z, special = special };
    }

    static MatchUnit Unit(string id, uint owner, string type, string special, uint n, uint ne, uint se, uint s, uint sw, uint nw)
    {
        MatchUnit unit = new MatchUnit { tileId = id, owner = owner, type = type, special = special, rarity = 1, level = 1 };
        unit.power = new UnitPowers { n = n, ne = ne, se = se, s = s, sw = sw, nw = nw };
        unit.totalPower = unit.sumPower();
        return unit;
    }

    /// <summary>The unit in the hand (hex null) or on that hex of the board.</summary>
    static void Put(GameData game, MatchUnit unit, string hexId)
    {
        unit.status = hexId == null ? "hand" : "board";
        game.tiles[unit.tileId] = unit;
        if (hexId != null)
        {
            game.board[hexId].tile = unit.tileId;
            unit.location = game.board[hexId];
        }
    }
}
