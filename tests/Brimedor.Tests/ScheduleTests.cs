/*
 * End-to-end tests for the scheduler's work: delivering queued mail, giving up on mail that keeps
 * failing, deciding old pending articles by their votes, and reminding committee members who have
 * not voted. Each test starts the work through the HTTP API or by rewriting rows, then waits with
 * Eventually until a scheduler run has changed the stored state. It then checks the database rows
 * and, for delivered mail, the message list of a local SMTP capture server. Tests share the
 * fixture's factory and database through the "api" collection. The failure test builds its own
 * factory and database so that its broken mail port reaches no other test.
 */
using System.Net.Http.Json;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Microsoft.EntityFrameworkCore;
using Xunit;
using static Brimedor.Tests.ApiFixture;

namespace Brimedor.Tests;

/// <summary>
/// The scheduler runs both jobs every second in the tests; these wait for its runs.
/// </summary>
[Collection("api")]
public class ScheduleTests(ApiFixture api)
{
    [Fact]
    public async Task QueuedMailIsDeliveredOverSmtpAndMarkedSent()
    {
        // A fresh address per run lets the query below find exactly this sign-up's mail, even in a
        // database shared with other tests.
        var email = $"{Guid.NewGuid():N}@example.com";
        await Json(await api.Factory.CreateClient().PostAsJsonAsync("/Users/oauth/sign-up", email));

        // Waits for the SENT status before reading the SMTP server, so the message should already
        // be there when the list is read.
        await Eventually(() => api.Db(db => db.ScheduledMails.Single(m => m.EmailReceivers == email).Status) == MailStatus.SENT);
        var smtp = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:5081") };
        // pageSize=1000 asks for a large page so the message is not missed when earlier tests have
        // left many messages on the server.
        var messages = await Json(await smtp.GetAsync("/api/messages?pageSize=1000"));
        Assert.Contains(messages.GetProperty("results").EnumerateArray(), m => m.GetProperty("to")[0].GetString() == email && m.GetProperty("subject").GetString() == "Activez votre compte");
    }

    [Fact]
    public async Task UnreachableServerFailsAMailThreeTimesThenLeavesIt()
    {
        // The mail port is set to 1, and this test expects every delivery attempt to fail; the
        // separate database keeps this failing mail out of the shared one.
        await using var factory = api.CreateFactory("brimedor_tests_mail_failure", new() { ["AppSettings:MailSettings:Port"] = "1" });
        var email = $"{Guid.NewGuid():N}@example.com";
        await Json(await factory.CreateClient().PostAsJsonAsync("/Users/oauth/sign-up", email));
        // AsNoTracking makes each call read the current row instead of an entity already tracked
        // from an earlier read.
        Com.Brimedor.Entities.ScheduledMail Mail() => api.Db(db => db.ScheduledMails.AsNoTracking().Single(m => m.EmailReceivers == email), factory);

        await Eventually(() => Mail().NumberOfAttempts == 3);
        // The scheduler runs every second, so about two more runs happen here; a fourth attempt or
        // a status change during them would fail the assertions below.
        await Task.Delay(2500);

        var mail = Mail();
        Assert.Equal(MailStatus.FAILED, mail.Status);
        Assert.Equal(3, mail.NumberOfAttempts);
        Assert.False(string.IsNullOrEmpty(mail.Log));
    }

    [Fact]
    public async Task PendingArticlesAreDecidedByTheirVotesAfterSevenDays()
    {
        var owner = await api.NewUser();
        var voters = new[] { await api.NewUser(Role.SCIENTIFICCOMMITTEE), await api.NewUser(Role.SCIENTIFICCOMMITTEE) };
        var approved = await api.NewArticle(owner);
        var rejected = await api.NewArticle(owner);
        // The votes are written directly and both articles are aged, so the test needs no voting
        // through the API.
        api.Db(db =>
        {
            db.Votes.AddRange(
                new Vote { ArticleId = approved, UserId = voters[0].Id, IsAproved = true },
                new Vote { ArticleId = approved, UserId = voters[1].Id, IsAproved = false },
                new Vote { ArticleId = rejected, UserId = voters[0].Id, IsAproved = false });
            db.SaveChanges();
            // Moving CreatedAt back eight days puts both articles past the seven-day limit.
            // Approved has one yes and one no, and the test expects that tie to end APPROVED;
            // rejected has a single no and should end REJECTED.
            return db.Articles.Where(a => a.Id == approved || a.Id == rejected).ExecuteUpdate(s => s.SetProperty(a => a.CreatedAt, DateTime.UtcNow.AddDays(-8)));
        });

        // Waits until both articles have left PENDING, and only then checks which way each was
        // decided.
        await Eventually(() => api.Db(db => db.Articles.Count(a => (a.Id == approved || a.Id == rejected) && a.Status != Status.PENDING)) == 2);
        Assert.Equal(Status.APPROVED, api.Db(db => db.Articles.Single(a => a.Id == approved).Status));
        Assert.Equal(Status.REJECTED, api.Db(db => db.Articles.Single(a => a.Id == rejected).Status));
    }

    [Fact]
    public async Task VotingReminderGoesToTheCommitteeMembersWhoHaveNotVoted()
    {
        var owner = await api.NewUser();
        var voter = await api.NewUser(Role.SCIENTIFICCOMMITTEE);
        var idle = await api.NewUser(Role.SCIENTIFICCOMMITTEE);
        var id = await api.NewArticle(owner, "Vote en cours");
        // Only this member votes, so idle is the one committee member the reminder should target
        // among those this test creates.
        await Json(await voter.Client.PostAsJsonAsync($"/Articles/{id}/voter", new { aproved = true }));

        // Setting StartDate six days back makes the article due for a voting reminder on the next
        // scheduler run.
        api.Db(db => db.Articles.Where(a => a.Id == id).ExecuteUpdate(s => s.SetProperty(a => a.StartDate, DateTime.UtcNow.AddDays(-6))));

        await Eventually(() => api.Db(db => db.Articles.Single(a => a.Id == id).RemindVotingSent));
        // Receivers are stored as one comma-joined string, so it is split before membership is
        // checked.
        var receivers = api.Db(db => db.ScheduledMails.Single(m => m.Subject == "Rappel de vote : Vote en cours").EmailReceivers).Split(',');
        Assert.Contains(idle.Email, receivers);
        Assert.DoesNotContain(voter.Email, receivers);
        // Besides the mail, the reminder must create exactly one in-app notification for the idle
        // member and none for the voter.
        Assert.Equal(1, api.Db(db => db.Notifications.Count(n => n.ArticleId == id && n.ReceiverId == idle.Id && n.Subject.StartsWith("Rappel de vote"))));
        Assert.Equal(0, api.Db(db => db.Notifications.Count(n => n.ArticleId == id && n.ReceiverId == voter.Id && n.Subject.StartsWith("Rappel de vote"))));
    }
}
