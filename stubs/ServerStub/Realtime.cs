// Stand-in (stubs/): the realtime socket. A client authorizes with its token, pings, and receives
// raiseAlert / lowerAlert / chatMessage for the alerts that concern its user.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using Newtonsoft.Json;

namespace ServerStub;

public sealed class Realtime(Tokens tokens)
{
    private readonly ConcurrentDictionary<WebSocket, int> users = new();
    private readonly ConcurrentDictionary<WebSocket, SemaphoreSlim> sending = new();

    public async Task Serve(WebSocket socket)
    {
        sending[socket] = new SemaphoreSlim(1, 1);
        var buffer = new byte[16 * 1024];
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close) break;
                var text = Encoding.UTF8.GetString(buffer, 0, result.Count);
                if (text == "ping")
                    await Send(socket, "pong-" + (users.TryGetValue(socket, out var id) ? id : 0));
                else if (text == "logout")
                    users.TryRemove(socket, out _);
                else if (tokens.Read(text)?.Value<int?>("custom:qualara_id") is int userId)
                {
                    users[socket] = userId;
                    await Send(socket, "authorized");
                }
                else
                    await Send(socket, "invalid token");
            }
        }
        catch (WebSocketException) { }
        finally
        {
            users.TryRemove(socket, out _);
            sending.TryRemove(socket, out _);
        }
    }

    public async Task Push(IEnumerable<int> userIds, string type, object payload)
    {
        var json = JsonConvert.SerializeObject(new { Type = type, Payload = payload });
        foreach (var (socket, userId) in users.ToArray())
            if (userIds.Contains(userId))
                await Send(socket, json);
    }

    private async Task Send(WebSocket socket, string text)
    {
        if (!sending.TryGetValue(socket, out var gate)) return;
        await gate.WaitAsync();
        try { await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None); }
        catch (WebSocketException) { }
        finally { gate.Release(); }
    }
}
