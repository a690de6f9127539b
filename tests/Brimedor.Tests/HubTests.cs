/*
 * Checks that the real-time hub at /hub pushes each event to the connections that should get it:
 * the committee group, a commenting reader and the article owner. Connect opens a SignalR client
 * connection for a test user over the in-memory test server, and Next registers a handler that
 * completes once an event for a given article arrives. Every wait is armed before the HTTP call
 * that triggers it, so an event that arrives quickly is not missed.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Com.Brimedor.Domains.Enums;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;
using static Brimedor.Tests.ApiFixture;

namespace Brimedor.Tests;

[Collection("api")]
public class HubTests(ApiFixture api)
{
    private async Task<HubConnection> Connect(TestUser user)
    {
        // The user's bearer token is read from its HttpClient and passed as the access_token query
        // parameter.
        var token = user.Client.DefaultRequestHeaders.Authorization.Parameter;
        var connection = new HubConnectionBuilder()
            .WithUrl(new Uri(api.Factory.Server.BaseAddress, $"/hub?access_token={token}"), options =>
            {
                // Hub traffic goes through the test server's in-memory handler; long polling uses
                // only plain HTTP requests, which that handler can serve.
                options.HttpMessageHandlerFactory = _ => api.Factory.Server.CreateHandler();
                options.Transports = HttpTransportType.LongPolling;
            })
            .Build();
        await connection.StartAsync();
        return connection;
    }

    private static Task<long> Next(HubConnection connection, string name, long articleId)
    {
        // RunContinuationsAsynchronously keeps the awaiting test code from running inline on the
        // SignalR callback.
        var received = new TaskCompletionSource<long>(TaskCreationOptions.RunContinuationsAsynchronously);
        connection.On<JsonElement>(name, payload =>
        {
            // Events for other articles are ignored, and TrySetResult lets repeated events pass
            // without throwing.
            if (payload.GetProperty("articleId").GetInt64() == articleId) received.TrySetResult(articleId);
        });
        // WaitAsync throws a TimeoutException after 15 seconds if no matching event came.
        return received.Task.WaitAsync(TimeSpan.FromSeconds(15));
    }

    [Fact]
    public async Task RoleGroupsAndTheOwnersConnectionReceiveTheirEvents()
    {
        var owner = await api.NewUser();
        var reader = await api.NewUser();
        var committee = await api.NewUser(Role.SCIENTIFICCOMMITTEE);
        await using var ownerConnection = await Connect(owner);
        await using var readerConnection = await Connect(reader);
        await using var committeeConnection = await Connect(committee);

        var submissions = new TaskCompletionSource<long>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The committee handler is registered before the article is created, because creation
        // itself sends OnProjectSubmission.
        committeeConnection.On<JsonElement>("OnProjectSubmission", payload => submissions.TrySetResult(payload.GetProperty("articleId").GetInt64()));
        var id = await api.NewArticle(owner);
        Assert.Equal(id, await submissions.Task.WaitAsync(TimeSpan.FromSeconds(15)));

        var comment = Next(readerConnection, "OnNewComment", id);
        await Json(await reader.Client.PostAsJsonAsync($"/Articles/{id}/comment", new { comment = "En direct" }));
        Assert.Equal(id, await comment);

        var annotation = Next(readerConnection, "OnNewAnnotation", id);
        await Json(await reader.Client.PostAsJsonAsync($"/Articles/{id}/annotation", new { annotationId = "h", annotationText = "h", content = "note" }));
        Assert.Equal(id, await annotation);

        // A committee vote is expected to reach the owner's connection as OnVoting.
        var vote = Next(ownerConnection, "OnVoting", id);
        await Json(await committee.Client.PostAsJsonAsync($"/Articles/{id}/voter", new { aproved = true }));
        Assert.Equal(id, await vote);
    }
}
