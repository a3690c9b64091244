// Replacement of the BestHTTP library for this project: the members that src calls, written from
// its callers. WebSocket runs on System.Net.WebSockets.ClientWebSocket; the socket work happens on
// pool threads and every event is raised on the engine's main loop (EngineLoop.Post).
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    /// <summary>
    /// The upgrade request of a WebSocket. Response is set only when the server answered it with
    /// an HTTP status.
    /// </summary>
    public class HTTPRequest
    {
        public HTTPResponse Response { get; internal set; }
    }

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public string Message { get; internal set; }
    }
}

namespace BestHTTP.Authentication
{
    public enum AuthenticationTypes
    {
        Unknown
    }
}

namespace BestHTTP.WebSocket
{
    public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);
    public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);
    public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, UInt16 code, string message);
    public delegate void OnWebSocketErrorDelegate(WebSocket webSocket, Exception ex);

    /// <summary>
    /// A client WebSocket for text messages. Open connects in the background; OnOpen, OnMessage,
    /// OnClosed and OnError run on the main loop, one of OnClosed/OnError at the end. A socket is
    /// opened once; Close ends it (OnClosed follows) and IsOpen is false from then on.
    /// </summary>
    public class WebSocket
    {
        public event OnWebSocketOpenDelegate OnOpen;
        public event OnWebSocketMessageDelegate OnMessage;
        public event OnWebSocketClosedDelegate OnClosed;
        public event OnWebSocketErrorDelegate OnError;

        public HTTPRequest InternalRequest { get; } = new HTTPRequest();

        /// <summary>
        /// True from OnOpen until Close is called or the connection ends (main loop state).
        /// </summary>
        public bool IsOpen => isOpen;

        private readonly Uri uri;
        private readonly string origin;
        private readonly string protocol;
        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly Channel<string> outgoing = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });
        private volatile bool isOpen;
        private volatile bool closeCalled;
        private int started;
        private int finished;

        public WebSocket(Uri uri, string origin, string protocol)
        {
            this.uri = uri;
            this.origin = origin;
            this.protocol = protocol;
        }

        public void Open()
        {
            if (closeCalled || Interlocked.Exchange(ref started, 1) != 0)
                return;
            Debug.Log("WebSocket: opening " + uri + (string.IsNullOrEmpty(protocol) ? "" : " (" + protocol + ")"));
            Task.Run(RunAsync);
        }

        public void Send(string message)
        {
            if (!isOpen || !outgoing.Writer.TryWrite(message))
                Debug.Log("WebSocket: not open, message dropped: " + message);
        }

        public void Close()
        {
            if (closeCalled)
                return;
            closeCalled = true;
            isOpen = false;
            // The send loop sends the close frame after the messages queued before it.
            outgoing.Writer.TryComplete();
            if (Volatile.Read(ref started) == 0 || socket.State != WebSocketState.Open)
                cts.Cancel();
            else
                cts.CancelAfter(TimeSpan.FromSeconds(5));
        }

        private async Task RunAsync()
        {
            try
            {
                if (!string.IsNullOrEmpty(protocol))
                    socket.Options.AddSubProtocol(protocol);
                if (!string.IsNullOrEmpty(origin))
                    socket.Options.SetRequestHeader("Origin", origin);
                socket.Options.CollectHttpResponseDetails = true;
                try
                {
                    await socket.ConnectAsync(uri, cts.Token);
                }
                finally
                {
                    if (socket.HttpStatusCode != 0)
                        InternalRequest.Response = new HTTPResponse { StatusCode = (int)socket.HttpStatusCode, Message = socket.HttpStatusCode.ToString() };
                }
                EngineLoop.Post(() =>
                {
                    if (closeCalled || Volatile.Read(ref finished) != 0)
                        return;
                    isOpen = true;
                    OnOpen?.Invoke(this);
                });
                _ = Task.Run(SendLoopAsync);
                await ReceiveLoopAsync();
            }
            catch (Exception ex)
            {
                Finish(1006, ex.Message, ex);
            }
        }

        private async Task SendLoopAsync()
        {
            try
            {
                await foreach (string message in outgoing.Reader.ReadAllAsync(cts.Token))
                    await socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, cts.Token);
                if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, cts.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // A failed send ends the connection; the receive loop reports it.
                Debug.Log("WebSocket: send failed: " + ex.Message);
                cts.Cancel();
            }
        }

        private async Task ReceiveLoopAsync()
        {
            var buffer = new byte[8192];
            var text = new System.IO.MemoryStream();
            while (true)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cts.Token);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    ushort code = (ushort)(socket.CloseStatus ?? WebSocketCloseStatus.NormalClosure);
                    string reason = socket.CloseStatusDescription ?? string.Empty;
                    if (socket.State == WebSocketState.CloseReceived)
                    {
                        outgoing.Writer.TryComplete();
                        try
                        {
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    Finish(code, reason, null);
                    return;
                }
                text.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                    continue;
                string message = result.MessageType == WebSocketMessageType.Text ? Encoding.UTF8.GetString(text.GetBuffer(), 0, (int)text.Length) : null;
                text.SetLength(0);
                if (message != null)
                {
                    EngineLoop.Post(() =>
                    {
                        if (!closeCalled)
                            OnMessage?.Invoke(this, message);
                    });
                }
            }
        }

        /// <summary>
        /// Ends the socket once: OnClosed after Close or a close from the server, OnError otherwise.
        /// </summary>
        private void Finish(ushort code, string reason, Exception error)
        {
            if (Interlocked.Exchange(ref finished, 1) != 0)
                return;
            outgoing.Writer.TryComplete();
            cts.Cancel();
            socket.Dispose();
            EngineLoop.Post(() =>
            {
                isOpen = false;
                if (closeCalled)
                    OnClosed?.Invoke(this, 1000, string.Empty);
                else if (error == null)
                    OnClosed?.Invoke(this, code, reason);
                else
                    OnError?.Invoke(this, error);
            });
        }
    }
}
