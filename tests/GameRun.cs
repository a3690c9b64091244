// Runs the game as the start program does: the engine stand-in's main loop with the host's scene
// table, against the game-server stand-in on a free loopback port, with a fresh data folder.
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class GameRun : IDisposable
{
    static bool registered;
    public readonly GameServer.Server Server;
    public readonly string DataDir;

    /// <param name="server">false: no server listens on the game's address</param>
    public GameRun(bool server = true, Action<GameServer.Server> setup = null, string dataDir = null)
    {
        DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "gamerun-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
        int port = GameServer.Server.FreePort();
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", "ws://127.0.0.1:" + port + "/");
        if (server)
        {
            Server = new GameServer.Server(port);
            setup?.Invoke(Server);
            Server.Start();
        }
        Clear();
        DropDestroyedHandlers();
        if (!registered)
        {
            Scenes.Register();
            registered = true;
        }
    }

    /// <summary>
    /// A fresh data folder whose tutorial is done, as TutorialMatchController leaves it; the
    /// stand-in's log is off. The game is not started yet.
    /// </summary>
    public static GameRun DoneWithTutorial(bool server = true, Action<GameServer.Server> setup = null)
    {
        var run = new GameRun(server, s => { s.Log = false; setup?.Invoke(s); });
        OfflineDataController.saveTutorialProgress(TutorialPart.Done, TutorialPhase.Done);
        return run;
    }

    /// <summary>The game on a data folder whose tutorial is done, at the main menu with the config and the player.</summary>
    public static GameRun AtMainMenu(Action<GameServer.Server> setup = null)
    {
        GameRun run = DoneWithTutorial(setup: setup);
        run.Start();
        Assert.True(run.RunUntil(() => ActiveScene == "MainMenu" && Engine.Instance.connection.config != null
            && Engine.Instance.playerController.player != null, 30), "no main menu");
        return run;
    }

    /// <summary>Loads the first scene, as the start program does.</summary>
    public void Start() => SceneManager.LoadScene(Scenes.First);

    public bool RunUntil(Func<bool> condition, float seconds = 30) => EngineLoop.RunUntil(condition, seconds);

    public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    public static string ActiveScene => SceneManager.GetActiveScene().name;

    /// <summary>The host's typed `click NAME`: taps the active button or toggle of that name.</summary>
    public static void Click(string name) =>
        typeof(Scenes).Assembly.GetType("Program").GetMethod("Click", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { name });

    /// <summary>
    /// Typed commands read by the start program's own reader on its thread while the
    /// loop runs; what the game and the commands printed meanwhile.
    /// </summary>
    public string Type(params string[] lines)
    {
        TextWriter console = Console.Out;
        var printed = new StringWriter();
        MethodInfo read = typeof(Scenes).Assembly.GetType("Program").GetMethod("ReadCommands", BindingFlags.NonPublic | BindingFlags.Static);
        var reader = new Thread(() => read.Invoke(null, new object[] { new StringReader(string.Join("\n", lines)) }));
        Console.SetOut(printed);
        try
        {
            reader.Start();
            Assert.True(RunUntil(() => !reader.IsAlive, 10), "commands not run");
        }
        finally
        {
            Console.SetOut(console);
        }
        return printed.ToString();
    }

    /// <summary>The host's typed `drag TILE SLOT`: plays a hand tile to a board slot through the game's drag handlers.</summary>
    public static void Drag(string tileId, string slot)
    {
        try
        {
            typeof(Scenes).Assembly.GetType("Program").GetMethod("Drag", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { tileId, slot });
        }
        catch (TargetInvocationException e)
        {
            throw e.InnerException;
        }
    }

    /// <summary>Starts the game again on the same data folder and server, as a new launch of the program does.</summary>
    public void Restart()
    {
        Clear();
        DropDestroyedHandlers();
        Start();
    }

    /// <summary>
    /// Removes the handlers of destroyed objects from the game's static events (the server messages'
    /// onMessage): the objects of an earlier run that in the game live as long as the program.
    /// </summary>
    public static void DropDestroyedHandlers()
    {
        foreach (Type t in typeof(Engine).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsLiteral || f.IsInitOnly || !(f.GetValue(null) is Delegate d)) continue;
                Delegate kept = null;
                foreach (Delegate h in d.GetInvocationList())
                {
                    if (!(h.Target is UnityEngine.Object o) || o != null) kept = Delegate.Combine(kept, h);
                }
                f.SetValue(null, kept);
            }
        }
    }

    public void Dispose()
    {
        Clear();
        Server?.Dispose();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }

    /// <summary>Destroys every object of the last run; the engine's quitting flag is static and outlives it.</summary>
    static void Clear()
    {
        EngineLoop.Reset();
        typeof(Engine).GetField("applicationIsQuitting", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    }
}
