/*
 * Covers how users act on an article: contribution requests and their decision, following,
 * comments with reactions and deletion, notifications with read state, and document upload. Each
 * test builds its users and article afresh, drives the API through each user's client, and checks
 * both the JSON answers and the rows read back through api.Db. Several steps check that the wrong
 * user is refused with 401 or 400 before the right user succeeds.
 */
using System.Net;
using System.Net.Http.Json;
using Com.Brimedor.Domains.Enums;
using Xunit;
using static Brimedor.Tests.ApiFixture;

namespace Brimedor.Tests;

[Collection("api")]
public class InteractionsTests(ApiFixture api)
{
    [Fact]
    public async Task ContributionIsRequestedListedAndDecidedByTheOwner()
    {
        var owner = await api.NewUser();
        var contributor = await api.NewUser();
        var id = await api.NewArticle(owner);
        // The same request is sent twice; the second must be refused, so it is built once and
        // reused.
        var request = new { fullname = "Léa Roux", email = contributor.Email, resource = "Images", links = new[] { "http://localhost/a" }, documents = new[] { new { name = "cv", sourceUrl = "http://localhost/cv" } } };

        await Json(await contributor.Client.PostAsJsonAsync($"/Articles/{id}/contribute", request));
        Assert.Contains("USER_ALREADY_CONTRIBUTOR", await (await contributor.Client.PostAsJsonAsync($"/Articles/{id}/contribute", request)).Content.ReadAsStringAsync());
        // Only one mail with "contribution" in its subject goes to the owner, so the refused
        // repeat adds none.
        Assert.Equal(1, api.Db(db => db.ScheduledMails.Count(m => m.EmailReceivers == owner.Email && m.Subject.Contains("contribution"))));

        var list = await Json(await owner.Client.GetAsync($"/contribution?ownerId={owner.Id}&status=PENDING"));
        // The owner's PENDING list holds exactly one contribution, whose id drives the calls
        // below.
        var contributionId = Assert.Single(list.GetProperty("rows").EnumerateArray()).GetProperty("id").GetInt64();
        var one = await Json(await owner.Client.GetAsync($"/contribution/{contributionId}"));
        // The single contribution answer nests its fields under "data".
        Assert.Equal("cv", one.GetProperty("data").GetProperty("contributorDocuments")[0].GetProperty("name").GetString());

        // The contributor cannot decide their own request (401), and PUBLISHED is not an accepted
        // contribution status (400); only the owner's APPROVED goes through and adds the
        // contributor to the article.
        Assert.Equal(HttpStatusCode.Unauthorized, (await contributor.Client.PutAsJsonAsync($"/contribution/{contributionId}/update-status", new { status = "APPROVED" })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await owner.Client.PutAsJsonAsync($"/contribution/{contributionId}/update-status", new { status = "PUBLISHED" })).StatusCode);
        await Json(await owner.Client.PutAsJsonAsync($"/contribution/{contributionId}/update-status", new { status = "APPROVED" }));
        var article = await Json(await owner.Client.GetAsync($"/Articles/{id}"));
        Assert.Equal(contributor.Id, article.GetProperty("contributors")[0].GetProperty("userId").GetString());
    }

    [Fact]
    public async Task FollowToggles()
    {
        var owner = await api.NewUser();
        var follower = await api.NewUser();
        var id = await api.NewArticle(owner);

        // Two toggles by the same user follow and then unfollow, leaving the followers list empty
        // again.
        await Json(await follower.Client.PostAsync($"/Articles/{id}/toggle-follow", null));
        Assert.Single((await Json(await owner.Client.GetAsync($"/Articles/{id}"))).GetProperty("followers").EnumerateArray());
        await Json(await follower.Client.PostAsync($"/Articles/{id}/toggle-follow", null));
        Assert.Empty((await Json(await owner.Client.GetAsync($"/Articles/{id}"))).GetProperty("followers").EnumerateArray());
    }

    [Fact]
    public async Task CommentsNotifyOwnerAndOtherCommentersAndReactionsToggle()
    {
        var owner = await api.NewUser();
        var first = await api.NewUser();
        var second = await api.NewUser();
        var id = await api.NewArticle(owner);

        await Json(await first.Client.PostAsJsonAsync($"/Articles/{id}/comment", new { comment = "Premier", sources = new[] { new { name = "ref", sourceUrl = "http://localhost/ref" } } }));
        await Json(await second.Client.PostAsJsonAsync($"/Articles/{id}/comment", new { comment = "Second" }));

        // The owner gets one notification per comment (2); the first commenter is told of the
        // second comment (1); the second commenter is not told of their own comment (0).
        Assert.Equal(2, api.Db(db => db.Notifications.Count(n => n.ReceiverId == owner.Id && n.ArticleId == id)));
        Assert.Equal(1, api.Db(db => db.Notifications.Count(n => n.ReceiverId == first.Id && n.ArticleId == id)));
        Assert.Equal(0, api.Db(db => db.Notifications.Count(n => n.ReceiverId == second.Id && n.ArticleId == id)));

        var comments = await Json(await second.Client.GetAsync($"/Articles/{id}/comment"));
        var commentId = comments.EnumerateArray().Single(c => c.GetProperty("content").GetString() == "Premier").GetProperty("id").GetInt64();
        // This route takes the comment id in the article position.
        await Json(await second.Client.PostAsJsonAsync($"/Articles/{commentId}/like-dislike-comment", new { isLike = true }));
        await Json(await first.Client.PostAsJsonAsync($"/Articles/{commentId}/like-dislike-comment", new { isLike = false }));
        // The second user likes once; the first user dislikes twice, and the repeated dislike
        // cancels the first, so the counts end at 1 like and 0 dislikes.
        await Json(await first.Client.PostAsJsonAsync($"/Articles/{commentId}/like-dislike-comment", new { isLike = false }));
        var comment = (await Json(await second.Client.GetAsync($"/Articles/{id}/comment"))).EnumerateArray().Single(c => c.GetProperty("id").GetInt64() == commentId);
        Assert.Equal(1, comment.GetProperty("nbLike").GetInt32());
        Assert.Equal(0, comment.GetProperty("nbDislike").GetInt32());
        // isLikedOrDisliked is read as seen by the second user, who still has a like.
        Assert.True(comment.GetProperty("isLikedOrDisliked").GetBoolean());

        // A commenter who did not write the comment gets 401, while the article owner may delete
        // it.
        Assert.Equal(HttpStatusCode.Unauthorized, (await second.Client.DeleteAsync($"/Articles/{id}/comment/{commentId}")).StatusCode);
        await Json(await owner.Client.DeleteAsync($"/Articles/{id}/comment/{commentId}"));
        Assert.Single((await Json(await second.Client.GetAsync($"/Articles/{id}/comment"))).EnumerateArray());
        // After the delete one comment is left, and commentCount follows that at 1.
        Assert.Equal(1, (await Json(await owner.Client.GetAsync($"/Articles/{id}"))).GetProperty("commentCount").GetInt32());
    }

    [Fact]
    public async Task NotificationsFilterByReadStateAndToggle()
    {
        var owner = await api.NewUser();
        var commenter = await api.NewUser();
        var id = await api.NewArticle(owner);
        await Json(await commenter.Client.PostAsJsonAsync($"/Articles/{id}/comment", new { comment = "Un" }));
        await Json(await commenter.Client.PostAsJsonAsync($"/Articles/{id}/comment", new { comment = "Deux" }));

        // Two comments give the owner two unread INFORMATION notifications.
        var unread = await Json(await owner.Client.GetAsync("/Notifications?isRead=false&category=INFORMATION"));
        Assert.Equal(2, unread.GetProperty("totalRowCount").GetInt32());
        var notificationId = unread.GetProperty("rows")[0].GetProperty("id").GetInt64();
        await Json(await owner.Client.PostAsync($"/Notifications/{notificationId}/toggle-read", null));
        // Only the notification's receiver may toggle it; another user gets 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await commenter.Client.PostAsync($"/Notifications/{notificationId}/toggle-read", null)).StatusCode);

        var read = await Json(await owner.Client.GetAsync("/Notifications?isRead=true&pagination=false"));
        // After one toggle exactly that notification is listed as read.
        Assert.Equal(notificationId, Assert.Single(read.EnumerateArray()).GetProperty("id").GetInt64());
        Assert.Equal(HttpStatusCode.BadRequest, (await owner.Client.GetAsync("/Notifications?category=UNKNOWN")).StatusCode);
    }

    [Fact]
    public async Task DocumentUploadReturnsAUrlServedFromTheWebRoot()
    {
        var user = await api.NewUser();
        // The PNG is read from Templates/assets relative to the test's working directory.
        var png = File.ReadAllBytes("Templates/assets/logo.png");

        var uploaded = await Json(await user.Client.PostAsJsonAsync("/document/upload", new { fileBase64 = "data:image/png;base64," + Convert.ToBase64String(png), name = "logo" }));

        Assert.Equal("image/png", uploaded.GetProperty("mimeType").GetString());
        // The returned url serves back the same bytes that were uploaded.
        Assert.Equal(png, await (await user.Client.GetAsync(uploaded.GetProperty("url").GetString())).Content.ReadAsByteArrayAsync());
        // Text that is not base64 is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await user.Client.PostAsJsonAsync("/document/upload", new { fileBase64 = "not base64", name = "x" })).StatusCode);
    }
}
