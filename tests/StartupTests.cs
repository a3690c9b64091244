// Start-up and the connection: the splash of a player done with the tutorial connects to the
// game-server stand-in (server check, account, player, config) and opens the main menu; without a
// server the connection-error dialog opens, and its Retry goes back through the splash; the splash
// loaded while connected restarts the running sender and connects again.

public class StartupTests
{
    [Fact]
    public void SplashConnectsAndOpensMainMenuWithThePlayer()
    {
        using GameRun run = GameRun.DoneWithTutorial(server: true);
        run.Start();

        Assert.True(run.RunUntil(() => GameRun.ActiveScene == "MainMenu" && OfflineDataController.loadConfig() != null, 30), "no main menu");
        Player player = Engine.Instance.playerController.player;
        Assert.NotNull(player);
        Assert.False(string.IsNullOrEmpty(player.pId));
        Assert.Equal(player.pId, OfflineDataController.loadPlayer().pId);
        Assert.Null(GameRun.Find<DialogConnectionError>());
    }

    [Fact]
    public void NoServerOpensConnectionErrorDialogAndRetryGoesBackThroughTheSplash()
    {
        using GameRun run = GameRun.DoneWithTutorial(server: false);
        run.Start();

        Assert.True(run.RunUntil(() => GameRun.Find<DialogConnectionError>() != null, 30), "no connection-error dialog");
        DialogConnectionError dialog = GameRun.Find<DialogConnectionError>();
        Assert.Equal(DialogType.connectionError, dialog.baseDetails.type);
        Assert.Equal("The connection to the game server was lost.", dialog.content.text);
        Assert.Equal("Retry", dialog.buttonYesText.text);
        Assert.Equal("SplashScreen", GameRun.ActiveScene);
        Assert.Null(Engine.Instance.playerController.player);

        // The server comes up on the game's address; Retry reloads the splash, which connects.
        int port = new Uri(Environment.GetEnvironmentVariable("GAME_SERVER_URL")).Port;
        using var server = new GameServer.Server(port) { Log = false };
        server.Start();
        dialog.buttonYes.onClick.Invoke();

        Assert.True(run.RunUntil(() => GameRun.ActiveScene == "MainMenu", 30), "Retry did not reach the main menu");
        Assert.NotNull(Engine.Instance.playerController.player);
        Assert.Null(GameRun.Find<DialogConnectionError>());
    }

    [Fact]
    public void SplashLoadedWhileConnectedConnectsAgain()
    {
        using GameRun run = GameRun.AtMainMenu();
        Engine.Instance.sceneHelper.LoadScene("SplashScreen");

        Assert.True(run.RunUntil(() => GameRun.ActiveScene == "SplashScreen", 5), "no splash");
        Assert.True(run.RunUntil(() => GameRun.ActiveScene == "MainMenu", 30), "the splash stayed on Loading...");
    }
}
