/*
 * Keeps one WebSocket connection to the configured server, authenticates it by sending the auth
 * token as a text frame, and turns incoming frames into relay messages for chat and alerts. Relay
 * messages for login, logout, network changes and reconnect requests drive connecting and
 * disconnecting. Two one-shot timers keep the link alive: the ping timer sends "ping", and the
 * reconnect timer, unless a pong resets it, tears the socket down and connects again. Listen runs
 * as a detached receive loop for each connection and hands each complete message to HandleMessage.
 */
using QUALARA.Core.Interfaces;
using QUALARA.Core.Models.Messages;
using QUALARA.Core.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sentry;
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace QUALARA.Desktop.Services
{
    public class WebSocketClient
    {
        /// <summary>
        /// Both timers are armed together, so after the ping at 60 s the pong has about 5 s to
        /// arrive before the reconnect at 65 s fires.
        /// </summary>
        private const int PingPongInterval = 60000;
        private const int ReconnectionTime = 65000;
        private readonly IMessageRelay messageRelay;
        private readonly IAuthenticationService authenticationService;
        private readonly IAlertService alertService;
        private readonly DesktopConfiguration configuration;
        private readonly Timer pingPong;
        private readonly Timer reconnectTimer;
        /// <summary>
        /// A new source is created on each connect, and cancelling it ends the Listen loop that was
        /// started with it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private ClientWebSocket ws = new ClientWebSocket();

        public WebSocketClient(IMessageRelay messageRelay, Configuration configuration, IAuthenticationService authenticationService, IAlertService alertService)
        {
            this.messageRelay = messageRelay;
            // The configuration must be a DesktopConfiguration, because the as cast yields null
            // for any other type.
            this.configuration = configuration as DesktopConfiguration;
            this.authenticationService = authenticationService;
            this.alertService = alertService;
            messageRelay.Subscribe<LoginMessage>(async _ => await InitializeAndLogin());
            messageRelay.Subscribe<LogoutMessage>(async _ =>
            {
                // Sends logout while the socket is still open, and only then tears it down.
                await Send("logout");
                Disconnect();
            });
            messageRelay.Subscribe<NetworkChangedMessage>(async msg =>
            {
                if (!msg.NetworkAvailable)
                    Disconnect();
                else
                    await InitializeAndLogin();
            });
            messageRelay.Subscribe<ReconnectWebsocketsMessage>(async _ =>
            {
                // Disconnecting first replaces ws with a new socket, so Initialize does not return
                // early on an already open one.
                Disconnect();
                await InitializeAndLogin();
            });
            // Both timers are created without a due time, so neither runs until Initialize or a
            // reset arms it. Each fires once per arming because its period is infinite.
            pingPong = new Timer(e =>
            {
                SentrySdk.ConfigureScope(scope =>
                {
                    scope.SetTag("web-socket-ping", "ping");
                });
                this.messageRelay.Publish(LogMessage.Info("Sending ws ping"));
                // The send is not awaited, and a failed send is handled inside Send.
                _ = Send("ping");
            });
            reconnectTimer = new Timer(async _ =>
            {
                this.messageRelay.Publish(LogMessage.Warning("Attempting to reconnect after no response to a ping or disconnection by host"));
                Disconnect();
                await InitializeAndLogin();
                // Publishes SynchronizeMessage for other subscribers after reconnecting.
                messageRelay.Publish(new SynchronizeMessage());
            });
        }

        public async Task Initialize()
        {
            // An open socket is kept, so repeated login or network-up messages do not open a
            // second connection.
            if (ws.State == WebSocketState.Open)
                return;
            messageRelay.Publish(LogMessage.Info("Initializing ws service"));
            try
            {
                cancellationTokenSource = new CancellationTokenSource();
                ws = new ClientWebSocket();
                await ws.ConnectAsync(new Uri(configuration.WebsocketUrl), CancellationToken.None);
                pingPong.Change(PingPongInterval, Timeout.Infinite);
                reconnectTimer.Change(ReconnectionTime, Timeout.Infinite);
                // Not awaited: the receive loop runs in the background for the life of this
                // socket.
                _ = Listen();
            }
            catch (Exception ex)
            {
                // A connection failure is only logged, so callers check ws.State to see whether
                // the connect worked.
                messageRelay.Publish(LogMessage.Error("Web sockets error: " + ex.Message));
            }
        }

        private async Task InitializeAndLogin()
        {
            await Initialize();
            // The token is sent as a plain text frame and serves as the authentication for the
            // connection, only once the socket is open.
            if (authenticationService.Token != null && ws.State == WebSocketState.Open)
                await Send(authenticationService.Token);
            // The timers are armed even when the connect failed, so the reconnect timer tries
            // again after 65 s, repeating until a connection opens.
            pingPong.Change(PingPongInterval, Timeout.Infinite);
            reconnectTimer.Change(ReconnectionTime, Timeout.Infinite);
        }

        private void Disconnect()
        {
            // Cancelling first stops the pending ReceiveAsync in Listen.
            cancellationTokenSource?.Cancel();
            try
            {
                pingPong.Change(Timeout.Infinite, Timeout.Infinite);
                reconnectTimer.Change(Timeout.Infinite, Timeout.Infinite);
                ws.Abort();
                // A fresh, unconnected socket lets the next Initialize pass its Open check and
                // connect again.
                ws = new ClientWebSocket();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private async Task Listen()
        {
            // The loop keeps the socket and token source it started with, so a reconnect that
            // replaces the fields leaves this loop to end on its own.
            var socket = ws;
            var tokenSource = cancellationTokenSource;
            try
            {
                // The 2048-byte buffer is reused, and longer messages arrive as several fragments
                // that are appended to the stream until EndOfMessage.
                var buffer = new ArraySegment<byte>(new byte[2048]);
                while (!tokenSource.IsCancellationRequested)
                {
                    using var ms = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(buffer, tokenSource.Token);
                        ms.Write(buffer.Array, buffer.Offset, result.Count);
                    } while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        messageRelay.Publish(LogMessage.Warning("WS disconnecting, status " + result.CloseStatus));
                        // A close frame from the server fires the reconnect timer at once, with a
                        // due time of 0.
                        reconnectTimer.Change(0, Timeout.Infinite);
                        break;
                    }
                    ms.Seek(0, SeekOrigin.Begin);
                    // HandleMessage is async void, so the loop goes straight back to receiving
                    // without waiting for the handler.
                    HandleMessage(Encoding.UTF8.GetString(ms.ToArray()));
                }
            }
            catch (TaskCanceledException)
            {
            }
        }

        private async void HandleMessage(string message)
        {
            // A pong frame carries a user id after a dash: "pong-17" splits to "17", which is
            // compared with the current user's id.
            if (message.StartsWith("pong"))
            {
                messageRelay.Publish(LogMessage.Info("Receiving pong from the server"));
                messageRelay.Publish(LogMessage.Info("Pong message from server: " + message));
                try
                {
                    // A pong with no dash, or with a part that is not a number, throws here, and
                    // the catch only tags Sentry with the frame.
                    var id = int.Parse(message.Split('-')[1]);
                    if (id != authenticationService.CurrentUser?.Id)
                    {
                        messageRelay.Publish(LogMessage.Info("Received pong for a different user id"));
                        // On a mismatch the token is refreshed and resent over this socket, and
                        // the alerts are initialized again.
                        await authenticationService.RefreshToken();
                        await Send(authenticationService.Token);
                        await alertService.Initialize(true);
                    }
                }
                catch
                {
                    SentrySdk.ConfigureScope(scope =>
                    {
                        scope.SetTag("web-socket-message-handle", message);
                    });
                }
                // Any pong, valid or not, re-arms both timers, and this reset is what keeps the
                // reconnect timer from firing.
                pingPong.Change(PingPongInterval, Timeout.Infinite);
                reconnectTimer.Change(ReconnectionTime, Timeout.Infinite);
                return;
            }
            try
            {
                // The token is resent only when RefreshToken reports success.
                if (message == "invalid token")
                {
                    var refreshed = await authenticationService.RefreshToken();
                    if (refreshed)
                        await Send(authenticationService.Token);
                    return;
                }
                if (message == "authorized")
                    return;
                // Any other frame must be JSON with a Type field, and a parse error falls to the
                // catch below, where it is logged with the exception.
                var json = JObject.Parse(message);
                if (!json.ContainsKey("Type"))
                {
                    SentrySdk.ConfigureScope(scope =>
                    {
                        scope.SetTag("web-socket-unexpected-message", message);
                    });
                    messageRelay.Publish(LogMessage.Error("Received an unexpected ws message: " + message));
                    return;
                }
                var messageType = json.Value<string>("Type");
                // Types other than the three below are ignored without logging.
                switch (messageType)
                {
                    case "chatMessage":
                        var chatMessage = JsonConvert.DeserializeObject<ChatMessage>(message);
                        // A chat message is incoming when its sender is not the logged-in user.
                        // This needs CurrentUser to be set, otherwise the exception is caught and
                        // logged below.
                        chatMessage.Payload.IsIncoming = chatMessage.Payload.UserId != authenticationService.CurrentUser.Id;
                        SentrySdk.ConfigureScope(scope =>
                        {
                            scope.SetTag("chatMessage", messageType);
                        });
                        messageRelay.Publish(chatMessage);
                        break;
                    case "raiseAlert":
                        var raiseAlertMessage = JsonConvert.DeserializeObject<AlertRaisedMessage>(message);
                        SentrySdk.ConfigureScope(scope =>
                        {
                            scope.SetTag("raiseAlert", messageType);
                        });
                        messageRelay.Publish(raiseAlertMessage);
                        messageRelay.Publish(LogMessage.Info("Loaded payload of a message: " + message));
                        break;
                    case "lowerAlert":
                        var endAlertMessage = JsonConvert.DeserializeObject<AlertEndedMessage>(message);
                        SentrySdk.ConfigureScope(scope =>
                        {
                            scope.SetTag("lowerAlert", messageType);
                        });
                        messageRelay.Publish(endAlertMessage);
                        break;
                }
            }
            catch (Exception ex)
            {
                SentrySdk.ConfigureScope(scope =>
                {
                    scope.SetTag("Error when receiving message", message);
                });
                messageRelay.Publish(LogMessage.Error("An error occurred when receiving a ws message: " + message, ex));
            }
        }

        private async Task Send(string message)
        {
            try
            {
                var encoded = Encoding.UTF8.GetBytes(message);
                var buffer = new ArraySegment<byte>(encoded, 0, encoded.Length);
                // Each send waits 100 ms first.
                await Task.Delay(100);
                // The whole message goes out as one final text frame.
                await ws.SendAsync(buffer, WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (InvalidOperationException ex)
            {
                // A failed token send is tagged as "token", so the token itself is not written to
                // Sentry.
                var loggedMessage = message == authenticationService.Token ? "token" : message;
                SentrySdk.ConfigureScope(scope =>
                {
                    scope.SetTag("Error when sending message", loggedMessage);
                });
                messageRelay.Publish(LogMessage.Error("Failed to send a ws message", ex));
                // Reconnects only when the socket is no longer open.
                if (ws.State != WebSocketState.Open)
                {
                    Disconnect();
                    await InitializeAndLogin();
                }
            }
        }
    }
}
