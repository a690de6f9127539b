/*
 * Tests for passwordless one-time-code login, password sign-in and encrypted OAuth sign-in, run
 * against the shared API fixture. The code test reads the six-digit code out of the queued mail's
 * HTML. It sends a wrong code, then the right one, for the same seed, and then shows that an
 * already registered email cannot request a code. Successful sign-ins are judged by a 64-character
 * hashedUserId and a non-empty publicKey in the response. The OAuth test posts the same encrypted
 * profile twice. It checks that the user, the avatar and the welcome mail are created once, that
 * the admin address holds SUPERADMIN, and that a token that cannot be decrypted is refused.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Com.Brimedor.Domains.Enums;
using Xunit;
using static Brimedor.Tests.ApiFixture;

namespace Brimedor.Tests;

[Collection("api")]
public class SignInTests(ApiFixture api)
{
    [Fact]
    public async Task OtpIsMailedAndCheckedOnceForItsSeed()
    {
        var client = api.Factory.CreateClient();
        var email = $"{Guid.NewGuid():N}@example.com";

        // The address belongs to no account yet, so the server should accept the request and queue
        // a mail carrying the code.
        await Json(await client.PostAsJsonAsync("/Users/otp-login", new { seed = 42, user_id = email }));
        // The code is taken from the first group of the regex: the six digits inside the <strong>
        // tag of the mail body.
        var otp = api.Db(db => Regex.Match(db.ScheduledMails.Single(m => m.EmailReceivers == email).Content, @"<strong>(\d{6})</strong>").Groups[1].Value);

        // The wrong code is always different from the real one: 111111 when the real code happens
        // to be 000000, and 000000 otherwise.
        var wrong = await client.PostAsJsonAsync("/Users/check-otp", new { seed = 42, otp = otp == "000000" ? "111111" : "000000", user_id = email });
        Assert.Equal(HttpStatusCode.NoContent, wrong.StatusCode);
        var right = await Json(await client.PostAsJsonAsync("/Users/check-otp", new { seed = 42, otp, user_id = email }));
        Assert.Equal(64, right.GetProperty("hashedUserId").GetString().Length);
        Assert.False(string.IsNullOrEmpty(right.GetProperty("publicKey").GetString()));

        var user = await api.NewUser();
        // The email of a registered account is refused with 401 and EMAIL_ALREADY_USED, whatever
        // the seed.
        var used = await client.PostAsJsonAsync("/Users/otp-login", new { seed = 1, user_id = user.Email });
        Assert.Equal(HttpStatusCode.Unauthorized, used.StatusCode);
        Assert.Contains("EMAIL_ALREADY_USED", await used.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task PasswordSignInGoesThroughTheOtpServer()
    {
        var user = await api.NewUser();
        var client = api.Factory.CreateClient();

        var connected = await Json(await client.PostAsJsonAsync("/Users/oauth/sign-in2", new { email = user.Email, password = "secret" }));
        Assert.Equal(64, connected.GetProperty("hashedUserId").GetString().Length);
        Assert.False(string.IsNullOrEmpty(connected.GetProperty("publicKey").GetString()));
        // The returned access token is then used as a bearer token, which shows that the sign-in
        // yields a working session for the same user id.
        client.DefaultRequestHeaders.Authorization = new("Bearer", connected.GetProperty("accessToken").GetString());
        Assert.Equal(user.Id, (await Json(await client.GetAsync("/Users/current"))).GetProperty("userId").GetString());

        var wrong = await client.PostAsJsonAsync("/Users/oauth/sign-in2", new { email = user.Email, password = "wrong" });
        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
        Assert.Contains("WRONG_CREDENTIAL", await wrong.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task EncryptedOAuthSignInCreatesTheUserOnce()
    {
        var client = api.Factory.CreateClient();
        // A new GUID in hex after "0x" gives a unique address, and from it a unique email, on
        // every run.
        var address = "0x" + Guid.NewGuid().ToString("N");
        var email = $"{address}@example.com";
        var payload = new { Address = address, Email = email, Name = "Durand", ProfileImage = api.StandInsUrl + "/files/avatar.png" };

        // Posting the same encrypted payload twice checks that the second sign-in reuses the
        // account made by the first.
        var first = await Json(await client.PostAsJsonAsync("/Users/oauth/sign-in", Encrypt(payload)));
        var second = await Json(await client.PostAsJsonAsync("/Users/oauth/sign-in", Encrypt(payload)));

        Assert.Equal("USER", first.GetProperty("role").GetString());
        Assert.Equal(first.GetProperty("avatar").GetString(), second.GetProperty("avatar").GetString());
        // The avatar saved under the web root must be byte-equal to Templates/assets/logo.png, and
        // the avatar path it is read from comes from the API response.
        Assert.Equal(File.ReadAllBytes("Templates/assets/logo.png"), File.ReadAllBytes(Path.Combine(api.WebRoot, first.GetProperty("avatar").GetString())));
        // Exactly one welcome mail over two sign-ins shows that the second call did not register
        // the user again.
        Assert.Equal(1, api.Db(db => db.ScheduledMails.Count(m => m.EmailReceivers == email && m.Subject == "Bienvenue  Durand")));
        Assert.Equal(Role.SUPERADMIN, api.Db(db => db.Users.Single(u => u.UserId == AdminAddress).Role));
        // A body with an iv and token that cannot be decrypted must be refused with 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsJsonAsync("/Users/oauth/sign-in", new { iv = "00", token = "bad" })).StatusCode);
    }
}
