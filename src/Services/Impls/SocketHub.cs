using Com.Brimedor.Domains.Enums;
using Microsoft.AspNetCore.SignalR;
using System.Collections.Concurrent;
using System.Security.Claims;

namespace Com.Brimedor.Services.Impls
{
    /// <summary>
    /// The connections open on the hub: connection id -> user id.
    /// </summary>
    public class SocketService
    {
        public ConcurrentDictionary<string, string> Sockets { get; } = new();
    }

    /// <summary>
    /// The payload of an event about one article.
    /// </summary>
    public record ArticlePayload<T>(T ArticleId);

    /// <summary>
    /// Each connection joins the group named after its role and is recorded in Sockets until it closes.
    /// </summary>
    public class SocketHub(SocketService socketService) : Hub
    {
        public override async Task OnConnectedAsync()
        {
            var userId = Context.User?.FindFirst("address")?.Value;
            var role = Context.User?.FindFirst(ClaimTypes.Role)?.Value;
            if (userId != null)
                socketService.Sockets[Context.ConnectionId] = userId;
            if (int.TryParse(role, out var roleValue))
                await Groups.AddToGroupAsync(Context.ConnectionId, ((Role)roleValue).ToString());
            await base.OnConnectedAsync();
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            socketService.Sockets.TryRemove(Context.ConnectionId, out _);
            return base.OnDisconnectedAsync(exception);
        }
    }
}
