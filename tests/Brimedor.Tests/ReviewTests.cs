/*
 * Covers an article's status changes: committee approval with its notices, publication by the
 * owner with the draft being applied, and the committee vote. StatusOf reads the stored status
 * straight from the database after each step. Some tests put an article in APPROVED with
 * ExecuteUpdate so that the owner's publish rules can be tried on their own.
 */
using System.Net;
using System.Net.Http.Json;
using Com.Brimedor.Domains.Enums;
using Microsoft.EntityFrameworkCore;
using Xunit;
using static Brimedor.Tests.ApiFixture;

namespace Brimedor.Tests;

[Collection("api")]
public class ReviewTests(ApiFixture api)
{
    private Status StatusOf(long id) => api.Db(db => db.Articles.Single(a => a.Id == id).Status);

    [Fact]
    public async Task CommitteeApprovesAndOwnerAndFollowersAreTold()
    {
        var owner = await api.NewUser();
        var follower = await api.NewUser();
        var committee = await api.NewUser(Role.SCIENTIFICCOMMITTEE);
        var id = await api.NewArticle(owner, "A valider");
        await Json(await follower.Client.PostAsync($"/Articles/{id}/toggle-follow", null));
        // The owner follows too, yet only the follower's notification is counted below, separate
        // from the owner's own "Projet validé" one.
        await Json(await owner.Client.PostAsync($"/Articles/{id}/toggle-follow", null));

        // An owner may not approve their own article: 401 with STATUS_APPROVED_UNAUTHORIZED in the
        // body.
        var refused = await owner.Client.PutAsJsonAsync($"/Articles/{id}/update-status", new { status = "APPROVED" });
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
        Assert.Contains("STATUS_APPROVED_UNAUTHORIZED", await refused.Content.ReadAsStringAsync());

        await Json(await committee.Client.PutAsJsonAsync($"/Articles/{id}/update-status", new { status = "APPROVED" }));

        Assert.Equal(Status.APPROVED, StatusOf(id));
        // Approval schedules one mail to the owner that names the title, plus one "Projet validé"
        // notification.
        Assert.Equal(1, api.Db(db => db.ScheduledMails.Count(m => m.EmailReceivers == owner.Email && m.Subject.Contains("A valider"))));
        Assert.Equal(1, api.Db(db => db.Notifications.Count(n => n.ReceiverId == owner.Id && n.Subject == "Projet validé")));
        Assert.Equal(1, api.Db(db => db.Notifications.Count(n => n.ReceiverId == follower.Id && n.ArticleId == id)));
    }

    [Fact]
    public async Task OwnerMayPublishOnlyOnceApprovedAndThenTheDraftIsApplied()
    {
        var owner = await api.NewUser();
        var id = await api.NewArticle(owner, "Avant");
        // From PENDING the owner cannot set FINISHED, and a stranger cannot publish; both get 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await owner.Client.PutAsJsonAsync($"/Articles/{id}/update-status", new { status = "FINISHED" })).StatusCode);
        var stranger = await api.NewUser();
        Assert.Equal(HttpStatusCode.Unauthorized, (await stranger.Client.PutAsJsonAsync($"/Articles/{id}/update-status", new { status = "PUBLISHED" })).StatusCode);

        // Forced to APPROVED in the database so the owner's publish step is allowed.
        api.Db(db => db.Articles.Where(a => a.Id == id).ExecuteUpdate(s => s.SetProperty(a => a.Status, Status.APPROVED)));
        var cover = LogoDataUri;
        // A DRAFT update stores title and cover apart; publishing then copies the draft, so the
        // title becomes "Après".
        await Json(await owner.Client.PutAsJsonAsync($"/Articles/{id}", new { status = "DRAFT", title = "Après", description = "D", coverBase64 = cover }));
        await Json(await owner.Client.PutAsJsonAsync($"/Articles/{id}/update-status", new { status = "PUBLISHED" }));

        Assert.Equal(Status.PUBLISHED, StatusOf(id));
        Assert.Equal("Après", api.Db(db => db.Articles.Single(a => a.Id == id).Title));
        // A PUBLISHED update changes the cover directly; a second publish must leave that cover
        // unchanged.
        await Json(await owner.Client.PutAsJsonAsync($"/Articles/{id}", new { status = "PUBLISHED", title = "Après", description = "D", coverBase64 = cover }));
        var directCover = api.Db(db => db.Articles.Single(a => a.Id == id).CoverImage);
        await Json(await owner.Client.PutAsJsonAsync($"/Articles/{id}/update-status", new { status = "PUBLISHED" }));
        Assert.Equal(directCover, api.Db(db => db.Articles.Single(a => a.Id == id).CoverImage));
        // A status that is not an enum name is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await owner.Client.PutAsJsonAsync($"/Articles/{id}/update-status", new { status = "UNKNOWN" })).StatusCode);
    }

    [Fact]
    public async Task TheLastAllowedVoteDecidesByMajority()
    {
        var owner = await api.NewUser();
        var voters = new List<TestUser>();
        for (var i = 0; i < 4; i++) voters.Add(await api.NewUser(Role.SCIENTIFICCOMMITTEE));
        var approved = await api.NewArticle(owner);
        var rejected = await api.NewArticle(owner);

        // The owner has no committee role, so their vote is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await owner.Client.PostAsJsonAsync($"/Articles/{approved}/voter", new { aproved = true })).StatusCode);
        await Json(await voters[0].Client.PostAsJsonAsync($"/Articles/{approved}/voter", new { aproved = true, comment = "oui" }));
        // A member votes once; a repeat is refused with USER_VOTE_ALREADY_DONE.
        Assert.Contains("USER_VOTE_ALREADY_DONE", await (await voters[0].Client.PostAsJsonAsync($"/Articles/{approved}/voter", new { aproved = true })).Content.ReadAsStringAsync());
        await Json(await voters[1].Client.PostAsJsonAsync($"/Articles/{approved}/voter", new { aproved = false }));
        // After one yes and one no the article stays PENDING; the third vote makes 2 of 3 yes and
        // APPROVED, and a fourth vote is refused with NUMBER_VOTES_REACHED.
        Assert.Equal(Status.PENDING, StatusOf(approved));
        await Json(await voters[2].Client.PostAsJsonAsync($"/Articles/{approved}/voter", new { aproved = true }));
        Assert.Equal(Status.APPROVED, StatusOf(approved));
        Assert.Contains("NUMBER_VOTES_REACHED", await (await voters[3].Client.PostAsJsonAsync($"/Articles/{approved}/voter", new { aproved = true })).Content.ReadAsStringAsync());

        // Votes yes, no, no give 1 of 3 yes, so the second article ends REJECTED.
        foreach (var (voter, vote) in voters.Take(3).Zip([true, false, false]))
            await Json(await voter.Client.PostAsJsonAsync($"/Articles/{rejected}/voter", new { aproved = vote }));
        Assert.Equal(Status.REJECTED, StatusOf(rejected));
        // The list answer, as seen by a voter, shows hasVoted true and one approving vote.
        var light = (await Json(await voters[0].Client.GetAsync($"/Articles?ownerId={owner.Id}&pagination=false"))).EnumerateArray().Single(a => a.GetProperty("id").GetInt64() == rejected);
        Assert.True(light.GetProperty("hasVoted").GetBoolean());
        Assert.Equal(1, light.GetProperty("voteApprovedCount").GetInt32());
    }
}
