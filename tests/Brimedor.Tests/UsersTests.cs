/*
 * Tests for account endpoints: reading and deleting one's own account, a failing account lookup,
 * refused sign-ups, one-time reset tokens, and the profile, role, search, count, step, voting and
 * deletion routes, with the permission checks between them. Most tests use users from the
 * fixture's NewUser and the fixture's Admin client. Their outcomes are checked through HTTP status
 * codes, error names in response bodies, and direct reads of the Users table. One test builds its
 * own factory and database and renames a table in it, so it can cause a server error without
 * harming the shared database.
 */
using System.Net;
using System.Net.Http.Json;
using Com.Brimedor.Domains.Enums;
using Microsoft.EntityFrameworkCore;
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

        // After the account deletes itself, its still-held token must get 403 on the next request.
        await Json(await user.Client.DeleteAsync("/Users/me"));
        Assert.Equal(HttpStatusCode.Forbidden, (await user.Client.GetAsync("/Users/current")).StatusCode);
    }

    [Fact]
    public async Task AFailingAccountLookupIsAServerErrorNotARefusedAccount()
    {
        // The account lookup reads the user's documents too: without their table it fails.
        await using var factory = api.CreateFactory("brimedor_tests_lookup_failure");
        // This runs against the factory's own database, so the shared tests still have their
        // Documents table.
        api.Db(db => db.Database.ExecuteSqlRaw("ALTER TABLE \"Documents\" RENAME TO \"DocumentsGone\""), factory);
        var client = factory.CreateClient();
        // The admin's bearer header is copied onto this factory's client so the request reaches
        // the lookup instead of being refused for lack of a token.
        client.DefaultRequestHeaders.Authorization = api.Admin.Client.DefaultRequestHeaders.Authorization;

        // 500 rather than 401 or 403 shows that the lookup's failure is not reported as a refused
        // account.
        Assert.Equal(HttpStatusCode.InternalServerError, (await client.GetAsync("/Users/current")).StatusCode);
    }

    [Fact]
    public async Task SignUpWithAnEmailThatHasAPasswordIsRefused()
    {
        var user = await api.NewUser();

        var again = await api.Factory.CreateClient().PostAsJsonAsync("/Users/oauth/sign-up", user.Email);

        Assert.Equal(HttpStatusCode.Unauthorized, again.StatusCode);
        Assert.Contains("ACCOUNT_ALREADY_EXIST", await again.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ResetPasswordTokenWorksOnce()
    {
        var user = await api.NewUser();
        var anonymous = api.Factory.CreateClient();
        await Json(await anonymous.PostAsJsonAsync("/Users/oauth/reset_password", new { email = user.Email }));
        // The reset token is read out of the mail queued by the POST above.
        var token = api.MailToken(user.Email);

        await Json(await anonymous.PutAsJsonAsync("/Users/oauth/reset_password", new { token, password = "renewed" }));
        var reused = await anonymous.PutAsJsonAsync("/Users/oauth/reset_password", new { token, password = "other" });

        Assert.Equal(HttpStatusCode.Unauthorized, reused.StatusCode);
        Assert.Contains("INVALID_TOKEN", await reused.Content.ReadAsStringAsync());
        // The stored password is the hash of "renewed", so the refused second PUT did not change
        // it.
        Assert.Equal(Com.Brimedor.Infrastructure.Helpers.Utils.Hash("renewed"), api.Db(db => db.Users.Single(u => u.UserId == user.Id).Password));
    }

    [Fact]
    public async Task ProfileRolesSearchCountStepVotingAndDeletion()
    {
        var user = await api.NewUser();
        // The avatar is sent as a data URI and must come back as a file path that exists under the
        // web root.
        var avatar = LogoDataUri;
        await Json(await user.Client.PutAsJsonAsync("/Users", new
        {
            email = user.Email, firstname = "Zoé", lastname = "Martin", avatarBase64 = avatar,
            bibliographySources = new[] { new { name = "Thèse", sourceUrl = "http://localhost/these" } }
        }));
        var profile = await Json(await user.Client.GetAsync($"/Users/{user.Id}"));
        Assert.Equal("Zoé", profile.GetProperty("firstname").GetString());
        Assert.Equal("Thèse", profile.GetProperty("bibliographySources")[0].GetProperty("name").GetString());
        Assert.True(File.Exists(Path.Combine(api.WebRoot, profile.GetProperty("avatar").GetString())));

        // A user cannot raise their own role: the PUT is refused with 401, and the admin then sets
        // MODERATOR.
        var refused = await user.Client.PutAsJsonAsync($"/Users/{user.Id}", new { email = user.Email, role = "SUPERADMIN" });
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
        await Json(await api.Admin.Client.PutAsJsonAsync($"/Users/{user.Id}", new { email = user.Email, firstname = "Zoé", lastname = "Martin", role = "MODERATOR" }));

        // The lowercase search "zoé" must match "Zoé" under the MODERATOR filter, and rowCount 1
        // means exactly one match in the whole result, not just in the one-row page.
        var found = await Json(await user.Client.GetAsync("/Users?search=zoé&role=MODERATOR&pageSize=1"));
        Assert.Equal(user.Id, found.GetProperty("rows")[0].GetProperty("userId").GetString());
        Assert.Equal(1, found.GetProperty("rowCount").GetInt32());
        var moderators = (await Json(await user.Client.GetAsync("/Users/count?role=MODERATOR"))).GetProperty("count").GetInt32();
        // The count is compared with the database, because other tests sharing it also create
        // moderators.
        Assert.Equal(api.Db(db => db.Users.Count(u => u.Role == Role.MODERATOR)), moderators);

        // The owner can set their own step, but another user and an anonymous client are refused,
        // and the later check shows the step stayed at 2.
        await Json(await user.Client.PutAsync($"/Users/{user.Id}/step/2", null));
        var other = await api.NewUser();
        Assert.Equal(HttpStatusCode.Unauthorized, (await other.Client.PutAsync($"/Users/{user.Id}/step/3", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await api.Factory.CreateClient().PutAsync($"/Users/{user.Id}/step/3", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await user.Client.PutAsync($"/Users/{user.Id}/toggle-voting", null)).StatusCode);
        // Only the admin may toggle voting, and the first toggle on this user turns it on.
        var voting = await Json(await api.Admin.Client.PutAsync($"/Users/{user.Id}/toggle-voting", null));
        Assert.True(voting.GetProperty("active").GetBoolean());
        Assert.Equal(2, api.Db(db => db.Users.Single(u => u.UserId == user.Id).Step));

        Assert.Equal(HttpStatusCode.Unauthorized, (await other.Client.DeleteAsync($"/Users/{user.Id}")).StatusCode);
        // The refused delete must leave DeletedAt null, and the admin's delete must then set it
        // while the row stays in the table.
        Assert.Null(api.Db(db => db.Users.Single(u => u.UserId == user.Id).DeletedAt));
        await Json(await api.Admin.Client.DeleteAsync($"/Users/{user.Id}"));
        Assert.NotNull(api.Db(db => db.Users.Single(u => u.UserId == user.Id).DeletedAt));
    }
}
