/*
 * Follows one user's reports on a comment and on an annotation item through a moderator's decision
 * and deletion. The owner writes both targets, the reporter reports each, and SignalOf reads back
 * the report ids; the moderator then approves one and rejects the other, and deletion is tried by
 * the reporter, the owner and the fixture's admin. Notifications written at each step are counted
 * through api.Db.
 */
using System.Net;
using System.Net.Http.Json;
using Com.Brimedor.Domains.Enums;
using Xunit;
using static Brimedor.Tests.ApiFixture;

namespace Brimedor.Tests;

[Collection("api")]
public class ReportsTests(ApiFixture api)
{
    /// <summary>
    /// Picks the largest Signalements id for the user; called right after each report, it finds
    /// that report as long as new ids are larger.
    /// </summary>
    private long SignalOf(string userId) => api.Db(db => db.Signalements.Where(s => s.UserId == userId).Max(s => s.Id));

    [Fact]
    public async Task CommentsAndAnnotationItemsAreReportedThenDecided()
    {
        var owner = await api.NewUser();
        var reporter = await api.NewUser();
        var moderator = await api.NewUser(Role.MODERATOR);
        var id = await api.NewArticle(owner);
        await Json(await owner.Client.PostAsJsonAsync($"/Articles/{id}/comment", new { comment = "À signaler" }));
        // The article has one comment, so the first element of the bare array is it.
        var commentId = (await Json(await reporter.Client.GetAsync($"/Articles/{id}/comment")))[0].GetProperty("id").GetInt64();
        await Json(await owner.Client.PostAsJsonAsync($"/Articles/{id}/annotation", new { annotationId = "s", annotationText = "s", content = "note" }));
        // The annotation is fetched by slug, which matches the annotationId "s" given on creation;
        // its items sit under annotationItems.
        var itemId = (await Json(await owner.Client.GetAsync($"/Articles/{id}/annotation?slug=s"))).GetProperty("annotationItems")[0].GetProperty("id").GetInt64();

        await Json(await reporter.Client.PostAsJsonAsync($"/Articles/{id}/comment/{commentId}/signal", new { raison = "SPAM" }));
        var commentSignal = SignalOf(reporter.Id);
        // OTHER carries its own text in autreRaison.
        await Json(await reporter.Client.PostAsJsonAsync($"/Articles/{id}/annotation/{itemId}/signal", new { raison = "OTHER", autreRaison = "hors sujet" }));
        var annotationSignal = SignalOf(reporter.Id);
        // A reason that is not a known value is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await reporter.Client.PostAsJsonAsync($"/Articles/{id}/comment/{commentId}/signal", new { raison = "UNKNOWN" })).StatusCode);
        // Each of the two reports gives the owner one INTERATION notification.
        Assert.Equal(2, api.Db(db => db.Notifications.Count(n => n.ReceiverId == owner.Id && n.Category == NotificationCategory.INTERATION)));
        var reported = (await Json(await reporter.Client.GetAsync($"/Articles/{id}/comment")))[0];
        Assert.Equal("SPAM", reported.GetProperty("signalements")[0].GetProperty("raisonSignalement").GetString());

        await Json(await moderator.Client.PutAsync($"/Articles/signal/{commentSignal}/approve", null));
        // A report decides once; a second decision is refused with REPORT_ALREADY_PROCESSED.
        Assert.Contains("REPORT_ALREADY_PROCESSED", await (await moderator.Client.PutAsync($"/Articles/signal/{commentSignal}/reject", null)).Content.ReadAsStringAsync());
        await Json(await moderator.Client.PutAsync($"/Articles/signal/{annotationSignal}/reject", null));
        // The reporter is told of each decision, one accepted and one refused notification.
        Assert.Equal(1, api.Db(db => db.Notifications.Count(n => n.ReceiverId == reporter.Id && n.Subject == "Signalement accepté")));
        Assert.Equal(1, api.Db(db => db.Notifications.Count(n => n.ReceiverId == reporter.Id && n.Subject == "Signalement refusé")));

        // The reporter cannot delete their own report (401), while the article owner and the admin
        // can.
        Assert.Equal(HttpStatusCode.Unauthorized, (await reporter.Client.DeleteAsync($"/Articles/signal/{commentSignal}")).StatusCode);
        await Json(await owner.Client.DeleteAsync($"/Articles/signal/{commentSignal}"));
        await Json(await api.Admin.Client.DeleteAsync($"/Articles/signal/{annotationSignal}"));
        Assert.False(api.Db(db => db.Signalements.Any(s => s.Id == commentSignal || s.Id == annotationSignal)));
    }
}
