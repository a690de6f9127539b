using System.Net;
using System.Net.Http.Json;
using Xunit;
using static Brimedor.Tests.ApiFixture;

namespace Brimedor.Tests;

[Collection("api")]
public class UsersTests(ApiFixture api)
{
    [Fact]
    public async Task SignUpLinkSetsPasswordAndTokenIsRefusedAfterAccountDeletion()
    {
        var user = await api.NewUser();

        var current = await Json(await user.Client.GetAsync("/Users/current"));
        Assert.Equal(user.Email, current.GetProperty("email").GetString());

        await Json(await user.Client.DeleteAsync("/Users/me"));
        Assert.Equal(HttpStatusCode.Forbidden, (await user.Client.GetAsync("/Users/current")).StatusCode);
    }
}
