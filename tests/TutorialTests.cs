// The tutorial: a new player (empty data folder) starts in part one on the 7-hex board; a move the
// match or the tutorial refuses leaves the board as it was (a closed slot shows its hint), a legal
// capture wins, opens the win dialog and saves part two; its Continue starts part two once.

public class TutorialTests
{
    [Fact]
    public void PartOne_LegalMoveWins_IllegalMoveIsRefused_SavesPartTwo()
    {
        using var run = new GameRun(true, s => s.Log = false);
        run.Start();
        PlayerHandHandler hand = null;
        Assert.True(run.RunUntil(() => GameRun.ActiveScene == "Match"
            && (hand = GameRun.Find<PlayerHandHandler>()) != null
            && hand.handTiles.Exists(t => t.tileId == "1" && t.drag.dragEnabled), 30));
        TutorialMatchController tutorial = GameRun.Find<TutorialMatchController>();
        MatchController match = Engine.Instance.matchController;
        Assert.Equal(TutorialPart.One, tutorial.currentPart);
        Assert.Equal(TutorialPhase.PlayerOne, tutorial.currentPhase);

        // Refused: the match onto the enemy's hex, the tutorial's own check with its cause.
        Tile tile = hand.handTiles.Find(t => t.tileId == "1");
        Assert.False(match.validateMove(tile, "0,0,0"));
        string cause = null;
        ServerMessageIllegalMove.OnMessage onIllegal = m => cause = m.cause;
        ServerMessageIllegalMove.onMessage += onIllegal;
        try
        {
            tutorial.playerPlayUnit(1, "1", "0,0,0");
        }
        finally
        {
            ServerMessageIllegalMove.onMessage -= onIllegal;
        }
        Assert.Equal("hexAlreadyOccupied", cause);
        // A slot the part closes: the hint shows and the tile goes back to the hand.
        GameRun.Drag("1", "-1,0,1");
        Assert.Equal(SmartLocalization.LanguageManager.Instance.GetTextValue("tutorial_tip_higher"), GameRun.Find<TutorialHudController>().hintText.text);
        run.RunUntil(() => false, 0.5f);
        Assert.Equal(TileStatus.hand, tile.Status);
        Assert.Equal(TutorialPhase.PlayerOne, tutorial.currentPhase);

        // Legal: next to the enemy with the stronger side facing it, which captures and wins.
        GameRun.Drag("1", "1,-1,0");
        Assert.True(run.RunUntil(() => OfflineDataController.loadTutorialData().part == TutorialPart.Two, 15));
        Assert.Equal(TileStatus.board, tile.Status);
        Assert.Equal(2u, match.gameData.tiles["2"].owner);
        Assert.True(run.RunUntil(() => GameRun.Find<DialogTutorial>() != null, 5));

        // Continue tapped twice during the dialog's go-away wait: part two starts once.
        string printed = run.Type("click buttonYes", "click buttonYes", "wait 3");
        Assert.Single(printed.Split(Environment.NewLine), l => l.Contains("1btnContinue") && l.StartsWith("GameAnalytics"));
    }
}
