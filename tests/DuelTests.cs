// An online duel against the game-server stand-in's bot: matchmaking, a move dragged onto the board,
// the rest on autoplay, and the end: the battle-log entry, the ranking and the coins the stand-in
// computed; a move next to an enemy gives the turn back in order, and a combat without defenders
// does not hold it; each unit's neighbouring enemies are the enemies in the slots around it; the
// hand's focus and the opponent's hand.
using System.Reflection;
using UnityEngine;

public class DuelTests
{
    [Fact]
    public void DuelPlayedToItsEnd_WritesBattleLogAndNewRanking()
    {
        using GameRun run = GameRun.DoneWithTutorial(setup: s =>
        {
            s.MatchmakingDelay = 0.1;
            s.FirstMoveDelay = 0.1;
            s.BotDelay = 0.05;
        });
        run.Start();
        Assert.True(run.RunUntil(() => GameRun.ActiveScene == "MainMenu" && OfflineDataController.loadConfig() != null, 30), "no main menu");
        // A later launch, as after the tutorial: the saved config gives the player's league at once.
        run.Restart();
        Assert.True(run.RunUntil(() => GameRun.ActiveScene == "MainMenu" && Engine.Instance.playerController.ongoingEvent != null, 30), "no league");
        uint coinsBefore = Engine.Instance.playerController.player.soft.coins;

        PlayerHandHandler hand = StartDuel(run);
        MatchController match = Engine.Instance.matchController;
        Assert.Equal(MatchController.MatchType.PVP, match.matchType);

        // One move dragged to a hex the game's own check allows; the stand-in answers with the board.
        Tile tile = hand.handTiles.Find(t => t != null && t.Status == TileStatus.hand);
        BoardHex hex = match.board.Values.First(h => match.IsMoveLegal(match.GetUnit(tile.tileId), h));
        GameRun.Drag(tile.tileId, hex.boardHexId);
        Assert.True(run.RunUntil(() => match.gameData.tiles[tile.tileId].status == "board", 5), "the move did not reach the board");
        Assert.Equal(hex.boardHexId, match.gameData.tiles[tile.tileId].location.boardHexId);

        // The rest on autoplay, from the HUD's toggle.
        GameRun.Find<HudController>().buttonAutoplay.isOn = true;
        Assert.True(run.RunUntil(() => match.isGameEnded, 20), "the duel did not end");
        Assert.True(match.isAutoplay);
        Assert.Equal("gameEnded", match.gameData.gameStatus);

        // The ranking and the battle-log entry as the stand-in computed them.
        Ranking end = match.endRanking;
        bool won = match.hasPlayerWon();
        Assert.StartsWith(won ? "win" : "lose", end.lastResult);
        Assert.Equal(1u, end.games);
        Assert.Equal(end.score, Engine.Instance.playerController.player.ranking.score);
        LogItem entry = Assert.Single(OfflineDataController.loadBattleLog().games);
        Assert.Equal(end.lastResult, entry.result);
        Assert.Equal(end.score, entry.playerNewScore);
        Assert.Equal((int)end.score - (int)end.previousScore, entry.scoreChange);
        Assert.Equal(match.getOpponentName(), entry.opponentName);

        // The end reward, paid with the finalized game.
        MatchReward reward = Assert.Single(match.endRewards);
        Assert.Equal(won ? "duelWin" : "duelLoss", reward.rewardId);
        Assert.True(run.RunUntil(() => Engine.Instance.playerController.player.soft.coins == coinsBefore + reward.coins, 5), "no game finalized");
    }

    [Fact]
    public void MoveNextToAnEnemy_TurnComesBack_NeighbouringEnemiesAreTheAdjacentOnes()
    {
        using GameRun run = GameRun.AtMainMenu(s => { s.Seed = 1; s.MatchmakingDelay = 0.1; s.FirstMoveDelay = 0.1; s.BotDelay = 0.05; });
        PlayerHandHandler hand = StartDuel(run);
        MatchController match = Engine.Instance.matchController;

        // The drop by hand is ready at once; the enemy next to it brings a fight into the queue.
        Func<BoardHex, bool> enemy = h => h.tile != null && match.gameData.tiles[h.tile].owner != match.myPlayerNumber;
        Tile tile = hand.handTiles.Find(t => t != null && t.Status == TileStatus.hand);
        BoardHex hex = match.board.Values.First(h => match.IsMoveLegal(match.GetUnit(tile.tileId), h)
            && match.board.Values.Any(e => enemy(e) && Adjacent(e, h)));
        int onBoard = match.board.Values.Count(h => h.tile != null);
        GameRun.Drag(tile.tileId, hex.boardHexId);

        // The bot answers; then the player's turn shows as such.
        Assert.True(run.RunUntil(() => match.board.Values.Count(h => h.tile != null) == onBoard + 2 && match.isPlayerTurn && match.animationCount == 0, 10), "no answer of the bot");
        Assert.True(run.RunUntil(() => hand.handTiles.Exists(t => t != null && t.drag.dragEnabled), 5), "the hand stays disabled");
        Assert.NotEqual("Opponent is playing...", GameRun.Find<HudController>().OpponentTurnBar.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);

        // The enemy units next to each unit on the board are those in the slots around its own.
        MatchSceneController scene = GameRun.Find<MatchSceneController>();
        foreach (TerrainSlot slot in scene.mBoardSlots.Where(s => s.GetComponentInChildren<Tile>() != null))
        {
            Tile unit = slot.GetComponentInChildren<Tile>();
            IEnumerable<string> enemies = scene.mBoardSlots.Where(s => Adjacent(match.board[s.boardId], match.board[slot.boardId])).Select(s => s.GetComponentInChildren<Tile>())
                .Where(t => t != null && t.ownerId != unit.ownerId).Select(t => t.tileId);
            Assert.Equal(enemies.Order(), scene.getNeighboringEnemyUnits(unit).Select(t => t.tileId).Order());
        }
    }

    [Fact]
    public void CombatWithoutDefenders_DoesNotHoldTheNextTurnChange()
    {
        using GameRun run = GameRun.AtMainMenu(s => { s.Seed = 1; s.MatchmakingDelay = 0.1; s.FirstMoveDelay = 0.1; s.BotDelay = 0.05; });
        PlayerHandHandler hand = StartDuel(run);
        MatchController match = Engine.Instance.matchController;

        // A combat unit with no defender list, queued ahead of the units of the next move.
        var queue = (List<BoardUnit>)typeof(MatchController).GetField("mNewAnimations", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(match);
        queue.Add(new BoardUnit(null, null, "combat", match.myPlayerNumber));
        // Away from the enemy, so that no fight of the move itself gives the hand back.
        Tile tile = hand.handTiles.Find(t => t != null && t.Status == TileStatus.hand);
        BoardHex hex = match.board.Values.First(h => match.IsMoveLegal(match.GetUnit(tile.tileId), h)
            && !match.board.Values.Any(e => e.tile != null && Adjacent(e, h)));
        GameRun.Drag(tile.tileId, hex.boardHexId);

        Assert.True(run.RunUntil(() => match.isPlayerTurn && match.animationCount == 0 && match.gameData.tiles[tile.tileId].status == "board", 10), "the animations of the move wait");
        Assert.True(run.RunUntil(() => hand.handTiles.Exists(t => t != null && t.drag.dragEnabled), 5), "the turn change waits");
    }

    [Fact]
    public void DuelOnAutoplay_HandFocusScalesTheRow_OpponentHandKeepsItsPlaceAndCount()
    {
        using GameRun run = GameRun.AtMainMenu(s => { s.Seed = 1; s.MatchmakingDelay = 0.1; s.FirstMoveDelay = 0.1; s.BotDelay = 0.05; });
        PlayerHandHandler hand = StartDuel(run);
        MatchController match = Engine.Instance.matchController;
        OpponentHandHandler opponent = GameRun.Find<OpponentHandHandler>();
        Vector3 opponentPlace = opponent.transform.position;

        // A move and the bot's answer; the turn change lays the hand out around its focus (x 0).
        Tile tile = hand.handTiles.Find(t => t != null && t.Status == TileStatus.hand);
        GameRun.Drag(tile.tileId, match.board.Values.First(h => match.IsMoveLegal(match.GetUnit(tile.tileId), h)).boardHexId);
        Assert.True(run.RunUntil(() => match.isPlayerTurn && match.animationCount == 0 && hand.handTiles.Exists(t => t != null && t.drag.dragEnabled), 10), "no turn of the player");
        Transform[] slots = hand.handTiles.Where(t => t != null && t.Status == TileStatus.hand).Select(t => t.transform.parent).OrderBy(s => s.position.x).ToArray();
        Transform nearest = slots.OrderBy(s => Math.Abs(s.position.x)).First();
        Assert.True(slots.All(s => s == nearest || s.localScale.x < nearest.localScale.x), "the focus shows on no slot");
        for (int i = 1; i < slots.Length; i++)
        {
            Assert.True(slots[i].position.x - slots[i - 1].position.x >= 0.1f, "slots overlap");
        }

        // The rest on autoplay: the opponent's hand never holds more tiles than it has, nor moves.
        int most = 0;
        GameRun.Find<HudController>().buttonAutoplay.isOn = true;
        Assert.True(run.RunUntil(() => { most = Math.Max(most, opponent.handTiles.Count); return match.isGameEnded; }, 30), "the duel did not end");
        Assert.InRange(most, 1, 4);
        Assert.Equal(opponentPlace, opponent.transform.position);
        // Every opponent tile on the board shows the unit played there.
        foreach (TerrainSlot slot in GameRun.Find<MatchSceneController>().mBoardSlots.Where(s => s.GetComponentInChildren<Tile>() != null))
        {
            Tile shown = slot.GetComponentInChildren<Tile>();
            Assert.Equal(match.board[slot.boardId].tile, shown.tileId);
        }
    }

    /// <summary>Whether the two hexes are next to each other on the board.</summary>
    static bool Adjacent(BoardHex a, BoardHex b) => Math.Abs(a.x - b.x) + Math.Abs(a.y - b.y) + Math.Abs(a.z - b.z) == 2;

    /// <summary>Starts a duel and runs until the player's turn with the hand enabled (after the versus screen).</summary>
    static PlayerHandHandler StartDuel(GameRun run)
    {
        Engine.Instance.createDuelMatch();
        Engine.Instance.sceneHelper.LoadScene("MatchMaking");
        MatchController match = Engine.Instance.matchController;
        PlayerHandHandler hand = null;
        Assert.True(run.RunUntil(() => GameRun.ActiveScene == "Match" && match.isPlayerTurn
            && (hand = GameRun.Find<PlayerHandHandler>()) != null && hand.handTiles.Exists(t => t != null && t.drag.dragEnabled), 20), "no turn of the player");
        return hand;
    }
}
