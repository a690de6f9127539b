using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Entities;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using StandIns;
using Xunit;

namespace Brimedor.Tests;

/// <summary>
/// Tests in the "api" collection share one fixture, and so one database and one server, and xUnit
/// runs them one at a time.
/// </summary>
[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFixture> { }

public record TestUser(string Id, string Email, HttpClient Client);

/// <summary>
/// The real program on a test database of the project's PostgreSQL, with the stand-in servers on a
/// free port and the scheduler running every second.
/// </summary>
public class ApiFixture : IAsyncLifetime
{
    /// <summary>
    /// Its UTF-8 bytes are the AES key, so its length must stay 16, 24 or 32 bytes.
    /// </summary>
    public const string Secret = "local-development-secret-32-key!";
    public const string AdminAddress = "0xADMIN";
    public WebApplication StandIns { get; private set; }
    public string StandInsUrl { get; private set; }
    public WebApplicationFactory<Program> Factory { get; private set; }
    public TestUser Admin { get; private set; }
    public string WebRoot => Factory.Services.GetRequiredService<IWebHostEnvironment>().WebRootPath;

    public async Task InitializeAsync()
    {
        // Port 0 lets the OS pick a free port; the bound address is read back from Urls after
        // start.
        StandIns = StandInServer.Build(["--urls", "http://127.0.0.1:0"]);
        StandIns.MapGet("/files/avatar.png", () => Results.File(File.ReadAllBytes("Templates/assets/logo.png"), "image/png"));
        await StandIns.StartAsync();
        StandInsUrl = StandIns.Urls.First();
        Factory = CreateFactory("brimedor_tests");
        var admin = Factory.CreateClient();
        // The sign-in body is the encrypted payload built by Encrypt, not plain JSON.
        var connected = await Json(await admin.PostAsJsonAsync("/Users/oauth/sign-in", Encrypt(new { Address = AdminAddress, Email = "admin@example.com", Name = "Admin" })));
        admin.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", connected.GetProperty("accessToken").GetString());
        Admin = new TestUser(AdminAddress, "admin@example.com", admin);
    }

    public async Task DisposeAsync()
    {
        // The program is disposed before the StandIns server it calls.
        await Factory.DisposeAsync();
        await StandIns.DisposeAsync();
    }

    public WebApplicationFactory<Program> CreateFactory(string database, Dictionary<string, string> settings = null)
    {
        var connectionString = $"Host=127.0.0.1;Port=55432;Database={database};Username=postgres";
        // The database is dropped first, so each run starts without rows left from an earlier one.
        using (var context = new BrimedorContext(new DbContextOptionsBuilder<BrimedorContext>().UseNpgsql(connectionString).Options))
            context.Database.EnsureDeleted();
        var values = new Dictionary<string, string>
        {
            ["AppSettings:ConnectionString"] = connectionString,
            ["AppSettings:OtpServerUrl"] = StandInsUrl,
            ["AppSettings:PaymentSettings:StripeApiBase"] = StandInsUrl,
            ["AppSettings:ScheduleSettings:Mailing"] = "* * * * * *",
            ["AppSettings:ScheduleSettings:Job"] = "* * * * * *",
        };
        // Caller settings override the defaults that have the same key.
        foreach (var setting in settings ?? []) values[setting.Key] = setting.Value;
        // Streams go under the web root, as they do when the program runs from src/.
        return new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
            builder.ConfigureAppConfiguration((context, config) => config.AddInMemoryCollection(values)
                .AddInMemoryCollection([new("AppSettings:StreamFolder", context.HostingEnvironment.WebRootPath)])));
    }

    public static EncryptedPayload Encrypt(object payload)
    {
        using var aes = Aes.Create();
        aes.Key = Encoding.UTF8.GetBytes(Secret);
        // A fresh random IV on every call; it is sent hex-encoded next to the Base64 cipher text,
        // and EncryptCbc pads with PKCS7 by default.
        aes.GenerateIV();
        var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(payload)), aes.IV);
        return new EncryptedPayload(Convert.ToHexString(aes.IV), Convert.ToBase64String(cipher));
    }

    public record EncryptedPayload(string Iv, string Token);

    /// <summary>
    /// The logo as the data URI that covers and avatars are sent as.
    /// </summary>
    public static string LogoDataUri => "data:image/png;base64," + Convert.ToBase64String(File.ReadAllBytes("Templates/assets/logo.png"));

    public static async Task<JsonElement> Json(HttpResponseMessage response)
    {
        var body = await response.Content.ReadAsStringAsync();
        // The status and body go into the failure message, so a failed call shows why it failed.
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} {body}");
        return JsonDocument.Parse(body).RootElement;
    }

    public T Db<T>(Func<BrimedorContext, T> query, WebApplicationFactory<Program> factory = null)
    {
        // Each query gets a new scope and context, so it never sees entities tracked by an earlier
        // query.
        using var scope = (factory ?? Factory).Services.CreateScope();
        return query(scope.ServiceProvider.GetRequiredService<BrimedorContext>());
    }

    /// <summary>
    /// The token of the newest queued mail to this address that holds one.
    /// </summary>
    public string MailToken(string email) => Db(db => db.ScheduledMails.Where(m => m.EmailReceivers == email)
        .OrderByDescending(m => m.Id).AsEnumerable()
        .Select(m => Regex.Match(m.Content, "token=([^\"&]+)")).First(m => m.Success).Groups[1].Value);

    /// <summary>
    /// Signs up by e-mail and sets a password; a role above USER is given by the SUPERADMIN, and the
    /// password is set again from the same link so that the token carries the new role.
    /// </summary>
    public async Task<TestUser> NewUser(Role role = Role.USER, string firstname = "Test")
    {
        var email = $"{Guid.NewGuid():N}@example.com";
        var client = Factory.CreateClient();
        // The sign-up body is the bare e-mail as a JSON string.
        var id = (await Json(await client.PostAsJsonAsync("/Users/oauth/sign-up", email))).GetProperty("userId").GetString();
        var token = MailToken(email);
        // The role change goes through the admin's client; the user's own token is only issued by
        // set_password.
        if (role != Role.USER)
            await Json(await Admin.Client.PutAsJsonAsync($"/Users/{id}", new { email, firstname, lastname = "User", role = role.ToString() }));
        var connected = await Json(await client.PostAsJsonAsync("/Users/oauth/set_password", new { token, password = "secret" }));
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", connected.GetProperty("accessToken").GetString());
        return new TestUser(id, email, client);
    }

    public async Task<long> NewArticle(TestUser owner, string title = "Un article")
    {
        var article = await Json(await owner.Client.PostAsJsonAsync("/Articles", new
        {
            title,
            description = "Une description",
            themeId = 1,
            formats = new[] { "VIDEO" },
            resources = new[] { "Images" },
        }));
        return article.GetProperty("id").GetInt64();
    }

    /// <summary>
    /// Polls until the condition holds, for at most the given seconds.
    /// </summary>
    public static async Task Eventually(Func<bool> condition, int seconds = 20)
    {
        // Polls every 250 ms, four times a second, so the default of 20 gives up to 80 polls; the
        // condition is checked once more after the loop.
        for (var i = 0; i < seconds * 4 && !condition(); i++) await Task.Delay(250);
        Assert.True(condition());
    }
}
