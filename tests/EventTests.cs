// The league event, rankings, battle log and profile: the player's league from the config's event
// and the ranking (with the event scene's reward rows), the current rank from the rankings, the
// reward tier in the top league, the event scene's battle-log and rankings rows after a duel, the
// battle log's newest 20 games, and a nick change through the game-server stand-in.

public class EventTests
{
    [Fact]
    public void OngoingEventFollowsConfigAndRanking_RankingsSetTheRank()
    {
        using GameRun run = GameRun.AtMainMenu();
        PlayerController players = Engine.Instance.playerController;
        EventInfo info = Engine.Instance.connection.config.currentEvent;

        // The event scene: a new player (score 0) sits in the last league, between the last two
        // minimum scores, and the window shows it with its rewards from the config.
        Engine.Instance.sceneHelper.LoadScene("EventScene");
        Assert.True(run.RunUntil(() => GameRun.Find<EventWindow>() != null && GameRun.Find<EventWindow>().progress.text != "", 5), "no event window");
        OngoingLeagueEventInfo league = players.ongoingEvent;
        Assert.Equal(info.texts.title, league.name);
        Assert.Equal(info.boostedUnits, league.boostedUnits);
        Assert.Equal(info.eventLeagues.Length, league.leagueLevel);
        Assert.Equal(info.eventLeagues[^2], league.eventLeagueMaxScore);
        Assert.Equal(info.eventLeagues[^1], league.eventLeagueMinScore);
        EventWindow window = GameRun.Find<EventWindow>();
        Assert.Equal("0/" + info.eventLeagues[^2], window.progress.text);
        Assert.Equal(info.advanceRewards[league.leagueLevel - 1][0].qual.ToString(), window.rankHolder.GetComponentInChildren<EvenUiRewardQual>().qual.text);
        Assert.Equal(info.finalRewards[league.leagueLevel - 1][0].coins.ToString(), window.eventHolder.GetComponentInChildren<EvenUiRewardCoins>().coins.text);

        // A new ranking moves the player's league: league 3 lies between the 2nd and 3rd minimum.
        players.updateRanking(new Ranking { score = (uint)info.eventLeagues[2] + 10, league = 3 });
        Assert.Equal(3, players.ongoingEvent.leagueLevel);
        Assert.Equal(info.eventLeagues[1], players.ongoingEvent.eventLeagueMaxScore);
        Assert.Equal(info.eventLeagues[2], players.ongoingEvent.eventLeagueMinScore);

        // The rankings set the player's place in the list.
        players.player.ranking.currentRank = 0;
        Engine.Instance.connection.requestRankings();
        Assert.True(run.RunUntil(() => players.player.ranking.currentRank != 0, 5), "no rankings");
        Assert.Equal(9u, players.player.ranking.currentRank);   // below the stand-in's eight bots

        // In the top league the rank picks the reward tier by the config's counts of awardees.
        info.topRewardAwardees = new[] { 2, 3, 5, 10 };
        players.updateRanking(new Ranking { score = 1700, league = 1, currentRank = 2 });
        Assert.Equal(0, players.ongoingEvent.rewardTier);
        players.updateRanking(new Ranking { score = 1700, league = 1, currentRank = 20 });
        Assert.Equal(3, players.ongoingEvent.rewardTier);
    }

    [Fact]
    public void AfterADuel_TheEventSceneShowsThatGameInItsBattleLogAndThePlayerInTheRankings()
    {
        using GameRun run = GameRun.AtMainMenu(s =>
        {
            s.MatchmakingDelay = 0.1;
            s.FirstMoveDelay = 0.1;
            s.BotDelay = 0.05;
        });
        // From the main menu to the event scene (as after the tutorial, which works out the league
        // on a first launch), its play button, the duel on autoplay, and back to the event scene
        // as the end dialog's Continue goes.
        GameRun.Click("ButtonEvent");
        Assert.True(run.RunUntil(() => GameRun.ActiveScene == "EventScene" && GameRun.Find<EventWindow>() != null && GameRun.Find<EventWindow>().progress.text != "", 5), "no event scene");
        Assert.True(string.IsNullOrEmpty(GameRun.Find<EventSceneController>().battlelogRows[0].opponentName.text));
        GameRun.Click("playButton");
        Assert.True(run.RunUntil(() => GameRun.ActiveScene == "Match" && Engine.Instance.matchController.hasGamedata, 20), "no duel");
        Engine.Instance.matchController.SendAutoplay(true);
        Assert.True(run.RunUntil(() => Engine.Instance.matchController.isGameEnded, 20), "the duel did not end");
        Engine.Instance.sceneHelper.LoadScene("EventScene");
        Assert.True(run.RunUntil(() => GameRun.ActiveScene == "EventScene" && GameRun.Find<EventSceneController>() != null, 5), "no event scene after the duel");

        EventSceneController scene = GameRun.Find<EventSceneController>();
        LogItem game = Assert.Single(OfflineDataController.loadBattleLog().games);
        Assert.Equal(game.opponentName, scene.battlelogRows[0].opponentName.text);
        Assert.Equal(game.playerCurrentScore.ToString(), scene.battlelogRows[0].playerScore.text);
        Assert.True(string.IsNullOrEmpty(scene.battlelogRows[1].opponentName.text));
        Assert.True(run.RunUntil(() => scene.rankRows.Any(r => r.playerName.text == game.playerName), 5), "the player has no rankings row");
    }

    [Fact]
    public void BattleLogKeepsTheNewest20Games()
    {
        using var run = new GameRun(server: false);
        for (int i = 0; i < 25; i++)
        {
            OfflineDataController.addToBattlelogData(new LogItem { playerName = "game" + i, result = "win3", time = DateTime.Now });
        }

        List<LogItem> games = OfflineDataController.loadBattleLog().games;
        Assert.Equal(20, games.Count);
        Assert.Equal("game5", games[0].playerName);
        Assert.Equal("game24", games[19].playerName);
    }

    [Fact]
    public void NickChange_RejectedThenTaken()
    {
        using GameRun run = GameRun.AtMainMenu();
        string failCause = null, changed = null;
        ServerMessagePlayerNickChangeFailed.OnMessage failed = m => failCause = m.cause;
        ServerMessagePlayerNickChanged.OnMessage taken = m => changed = m.nick;
        ServerMessagePlayerNickChangeFailed.onMessage += failed;
        ServerMessagePlayerNickChanged.onMessage += taken;
        try
        {
            Engine.Instance.connection.setNickname("no nick!");
            Assert.True(run.RunUntil(() => failCause != null, 5), "no answer to the bad nick");
            Assert.Equal("nickInvalidCharacters", failCause);

            Engine.Instance.connection.setNickname("Newhero");
            Assert.True(run.RunUntil(() => changed != null, 5), "no answer to the good nick");
            Assert.Equal("Newhero", changed);

            Engine.Instance.connection.requestPlayerData();
            Assert.True(run.RunUntil(() => Engine.Instance.playerController.nick == "Newhero", 5), "the player data keeps the old nick");
        }
        finally
        {
            ServerMessagePlayerNickChangeFailed.onMessage -= failed;
            ServerMessagePlayerNickChanged.onMessage -= taken;
        }
    }
}
