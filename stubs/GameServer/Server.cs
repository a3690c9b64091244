// Game-server stand-in: a WebSocket server on 127.0.0.1 that speaks the game client's protocol
// (JSON text frames with a "command" field). This file holds the socket side and the dispatch;
// the answers are in Commands.cs and Match.cs.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Channels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer;

/// <summary>
/// The stand-in server. Start() listens on ws://127.0.0.1:port/ (any path, any subprotocol the
/// client asks for); Dispose() stops it. All game state lives in memory, one player per access token.
/// </summary>
public partial class Server : IDisposable
{
    public int Port { get; }
    public string Url => "ws://127.0.0.1:" + Port + "/";
    /// <summary>When set, the server status answers maintenance with this text.</summary>
    public string Maintenance { get; set; }
    /// <summary>Seconds the bot (and autoplay) waits before its move.</summary>
    public double BotDelay { get; set; } = 1.5;
    /// <summary>Seconds a player has for a move; when it runs out the server plays for them.</summary>
    public int TurnSeconds { get; set; } = 30;
    /// <summary>Seconds until the fast and the slow daily key can be claimed again.</summary>
    public int FastKeySeconds { get; set; } = 30;
    public int SlowKeySeconds { get; set; } = 90;
    /// <summary>Writes every frame in and out to standard output.</summary>
    public bool Log { get; set; }

    readonly HttpListener listener = new HttpListener();
    readonly CancellationTokenSource stop = new CancellationTokenSource();
    readonly ConcurrentDictionary<Conn, bool> conns = new ConcurrentDictionary<Conn, bool>();
    internal readonly object gate = new object();
    readonly Dictionary<string, Action<Conn, JObject>> handlers = new Dictionary<string, Action<Conn, JObject>>();

    internal static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

    public Server(int port)
    {
        Port = port;
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        AddCommands();
        AddMatchCommands();
    }

    /// <summary>A port that is free on 127.0.0.1 right now.</summary>
    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public void Start()
    {
        listener.Start();
        _ = AcceptLoop();
    }

    public void Dispose()
    {
        stop.Cancel();
        foreach (var c in conns.Keys) c.Abort();
        try { listener.Close(); } catch (ObjectDisposedException) { }
    }

    void On(string command, Action<Conn, JObject> handler) => handlers[command] = handler;

    async Task AcceptLoop()
    {
        while (!stop.IsCancellationRequested)
        {
            HttpListenerContext ctx;
            try { ctx = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Serve(ctx);
        }
    }

    async Task Serve(HttpListenerContext ctx)
    {
        if (!ctx.Request.IsWebSocketRequest)
        {
            ctx.Response.StatusCode = 400;
            ctx.Response.Close();
            return;
        }
        // The reply names the first subprotocol the client asked for ("aaa" for the account socket).
        string protocol = ctx.Request.Headers["Sec-WebSocket-Protocol"]?.Split(',')[0].Trim();
        WebSocket ws;
        try { ws = (await ctx.AcceptWebSocketAsync(string.IsNullOrEmpty(protocol) ? null : protocol)).WebSocket; }
        catch (Exception) { return; }
        var conn = new Conn(this, ws);
        conns[conn] = true;
        var buffer = new byte[8192];
        var text = new MemoryStream();
        try
        {
            while (ws.State == WebSocketState.Open && !stop.IsCancellationRequested)
            {
                var r = await ws.ReceiveAsync(buffer, stop.Token);
                if (r.MessageType == WebSocketMessageType.Close) break;
                text.Write(buffer, 0, r.Count);
                if (!r.EndOfMessage) continue;
                string frame = Encoding.UTF8.GetString(text.ToArray());
                text.SetLength(0);
                Receive(conn, frame);
            }
        }
        catch (Exception) { }
        conns.TryRemove(conn, out _);
        lock (gate) { Disconnected(conn); }
        conn.Close();
    }

    void Receive(Conn conn, string frame)
    {
        if (Log) Console.WriteLine("<- " + frame);
        JObject msg;
        try { msg = JObject.Parse(frame); }
        catch (JsonException) { return; }
        string command = (string)msg["command"];
        lock (gate)
        {
            if (command == null || !handlers.TryGetValue(command, out var handler))
            {
                if (Log) Console.WriteLine("   no handler for " + command);
                return;
            }
            // Everything but the handshake needs a registered player on this socket.
            if (conn.Player == null && command != "checkServerStatus" && command != "registerAccount"
                && command != "registerPlayer" && command != "resumeConnection")
            {
                conn.Send("ErrorWhichShouldNewerHappen", new { cause = "ValmeniaAccountFailure" });
                return;
            }
            if (conn.Player != null) NewDay(conn.Player);
            try { handler(conn, msg); }
            catch (Exception e) { Console.Error.WriteLine("GameServer: " + command + " failed: " + e); }
        }
    }

    /// <summary>Runs the action under the state lock after the delay, unless the server stopped.</summary>
    internal void Later(double seconds, Action action)
    {
        _ = Task.Delay(TimeSpan.FromSeconds(Math.Max(0, seconds)), stop.Token).ContinueWith(t =>
        {
            if (t.IsCanceled) return;
            lock (gate)
            {
                try { action(); }
                catch (Exception e) { Console.Error.WriteLine("GameServer: timer failed: " + e); }
            }
        });
    }

    /// <summary>
    /// One client socket. Sends are queued and written in order by one writer task.
    /// </summary>
    internal class Conn
    {
        readonly Server server;
        readonly WebSocket ws;
        readonly Channel<string> outbox = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });
        public PlayerState Player;

        public Conn(Server s, WebSocket w)
        {
            server = s;
            ws = w;
            _ = Task.Run(async () =>
            {
                try
                {
                    await foreach (string text in outbox.Reader.ReadAllAsync())
                    {
                        if (ws.State != WebSocketState.Open) break;
                        await ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
                    }
                    if (ws.State == WebSocketState.CloseReceived)
                        await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                }
                catch (Exception) { }
            });
        }

        public void Send(string command, object payload)
        {
            JObject o = payload == null ? new JObject() : JObject.FromObject(payload, Json);
            o.AddFirst(new JProperty("command", command));
            string text = o.ToString(Formatting.None);
            if (server.Log) Console.WriteLine("-> " + text);
            outbox.Writer.TryWrite(text);
        }

        public void Close() => outbox.Writer.TryComplete();

        public void Abort()
        {
            outbox.Writer.TryComplete();
            ws.Abort();
        }
    }
}
