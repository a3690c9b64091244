// Start-up and the connection: the splash of a player done with the tutorial connects to the
// game-server stand-in (server check, account, player, config) and opens the main menu; without a
// server the connection-error dialog opens, and its Retry goes back through the splash; the splash
// loaded while connected restarts the running sender and connects again; a restart while a socket
// is still opening, an engine placed in the scene and a game-socket error during play.
using UnityEngine;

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

    [Fact]
    public void RestartWhileASocketIsStillOpeningConnects()
    {
        using GameRun run = GameRun.DoneWithTutorial();
        bool serverChecked = false;
        ServerMessageServerStatusResponse.OnMessage answered = m => serverChecked = true;
        ServerMessageServerStatusResponse.onMessage += answered;
        try
        {
            // The splash's restart has just begun opening the game socket for the server check.
            run.Start();
            Assert.True(run.RunUntil(() => GameRun.ActiveScene == "SplashScreen", 5), "no splash");
            Engine.Instance.connection.restart();
            // The server check is answered and the account socket has just begun opening.
            Assert.True(run.RunUntil(() => serverChecked, 10), "no server check after the first restart");
            Engine.Instance.connection.restart();

            Assert.True(run.RunUntil(() => GameRun.ActiveScene == "MainMenu", 30), "no main menu after the restarts");
        }
        finally
        {
            ServerMessageServerStatusResponse.onMessage -= answered;
        }
    }

    [Fact]
    public void EnginePlacedInTheSceneRunsTheGameAndASecondEngineLeavesTheFirst()
    {
        using GameRun run = GameRun.DoneWithTutorial();
        new GameObject("GameEngine").AddComponent<Engine>();
        run.Start();
        Assert.True(run.RunUntil(() => GameRun.ActiveScene == "MainMenu" && Engine.Instance.playerController.player != null, 30), "no main menu");

        // A scene that holds an engine too: that one removes itself.
        Engine engine = Engine.Instance;
        new GameObject("GameEngine").AddComponent<Engine>();
        Assert.False(run.RunUntil(() => Engine.Instance != engine, 1), "the engine was lost");
    }

    [Fact]
    public void GameSocketErrorDuringPlayRegistersThePlayerAgainBeforeTheNextMessage()
    {
        using GameRun run = GameRun.AtMainMenu();
        string fatalCause = null;
        bool dataReceived = false;
        ServerMessageFatalError.OnMessage fatal = m => fatalCause = m.cause;
        ServerMessagePlayerData.OnMessage data = m => dataReceived = true;
        ServerMessageFatalError.onMessage += fatal;
        ServerMessagePlayerData.onMessage += data;
        try
        {
            // The stand-in stops and a new one starts on its port: the game socket reports an error.
            run.Server.Dispose();
            using var server = new GameServer.Server(run.Server.Port) { Log = false };
            server.Start();

            Engine.Instance.connection.requestPlayerData();
            Assert.True(run.RunUntil(() => dataReceived, 15), "no player data after the socket error");
            Assert.Null(fatalCause);
        }
        finally
        {
            ServerMessageFatalError.onMessage -= fatal;
            ServerMessagePlayerData.onMessage -= data;
        }
    }
}
