/*
 * Exercises the article endpoints over HTTP through the shared ApiFixture: each test makes fresh
 * users with api.NewUser, seeds articles with api.NewArticle, calls the API through the user's
 * authenticated Client and parses answers with the fixture's Json helper. Assertions check both
 * the JSON answers and the rows read back through api.Db, and one test sets an article's status
 * straight in the database with ExecuteUpdate. The "api" collection makes every test class here
 * share one fixture instance, and xUnit does not run tests of one collection in parallel.
 */
using System.Net;
using System.Net.Http.Json;
using Com.Brimedor.Domains.Enums;
using Microsoft.EntityFrameworkCore;
using Xunit;
using static Brimedor.Tests.ApiFixture;

namespace Brimedor.Tests;

[Collection("api")]
public class ArticlesTests(ApiFixture api)
{
    /// <summary>
    /// The payload is the base64 of the text "%PDF-1.4 test"; the create test downloads the stored
    /// document and compares its body with that same text, so the two must change together.
    /// </summary>
    private static string Pdf => "data:application/pdf;base64," + Convert.ToBase64String("%PDF-1.4 test"u8.ToArray());

    [Fact]
    public async Task ArticlesAndResourcesAnswerFromTheDatabase()
    {
        var owner = await api.NewUser();
        var id = await api.NewArticle(owner, "Lu depuis la base");
        await Json(await owner.Client.PostAsJsonAsync("/Resources", new { label = "Archives" }));

        // Filtering on this fresh owner's id leaves only the article just created, so rows[0] must
        // be it; the paged answer wraps results in a "rows" array.
        var articles = await Json(await owner.Client.GetAsync($"/Articles?ownerId={owner.Id}"));
        Assert.Equal(id, articles.GetProperty("rows")[0].GetProperty("id").GetInt64());
        // A client made straight from the factory carries no user token, so listing resources is
        // expected to work without signing in; the answer is a bare array of label strings.
        var resources = await Json(await api.Factory.CreateClient().GetAsync("/Resources"));
        Assert.Contains(resources.EnumerateArray(), r => r.GetString() == "Archives");
    }

    [Fact]
    public async Task CreateStoresCoverAndDocumentsAndTellsTheCommittee()
    {
        // The committee member has to exist before the article is created, because creation is
        // expected to schedule a mail and a PROJECT_SUBMISSION notification for that user.
        var committee = await api.NewUser(Role.SCIENTIFICCOMMITTEE);
        var owner = await api.NewUser();
        var cover = LogoDataUri;

        // The second document has a null content and is still expected to be listed, so documents
        // without a file are kept alongside uploaded ones.
        var created = await Json(await owner.Client.PostAsJsonAsync("/Articles", new
        {
            title = "Projet complet", description = "Texte", themeId = 2, coverBase64 = cover, regime = "COLLECTIVE",
            formats = new[] { "AUDIO" }, resources = new[] { "Cartes" }, isFundingRequest = true, fundingAmount = 100,
            documents = new[] { new { name = "annexe.pdf", contentBase64 = Pdf }, new { name = "lien", contentBase64 = (string)null } }
        }));
        var id = created.GetProperty("id").GetInt64();

        var article = await Json(await owner.Client.GetAsync($"/Articles/{id}"));
        Assert.Equal("Histoire", article.GetProperty("theme").GetProperty("name").GetString());
        // coverImage comes back as a path relative to the web root, and the decoded file must
        // exist on disk there.
        Assert.True(File.Exists(Path.Combine(api.WebRoot, article.GetProperty("coverImage").GetString())));
        Assert.Equal(2, article.GetProperty("documents").GetArrayLength());
        // The first document's url is fetched with the owner's client and must return the exact
        // bytes encoded in Pdf.
        var download = await owner.Client.GetAsync(article.GetProperty("documents")[0].GetProperty("url").GetString());
        Assert.Equal("%PDF-1.4 test", await download.Content.ReadAsStringAsync());
        Assert.Contains(api.Db(db => db.ScheduledMails.Where(m => m.EmailReceivers.Contains(committee.Email)).Select(m => m.Subject).ToList()), s => s.Contains("Projet complet"));
        Assert.Equal(1, api.Db(db => db.Notifications.Count(n => n.ReceiverId == committee.Id && n.ArticleId == id && n.Category == NotificationCategory.PROJECT_SUBMISSION)));
    }

    [Fact]
    public async Task ListFiltersPagesAndReturnsRowsAloneWithoutPagination()
    {
        var owner = await api.NewUser();
        var first = await api.NewArticle(owner, "Premier");
        var second = await api.NewArticle(owner, "Second");
        await Json(await owner.Client.PostAsJsonAsync("/Articles", new { title = "Autre", description = "Cherche-moi ici", themeId = 3, resources = new[] { "Sons" } }));

        // The owner has three articles, so with pageSize 2 page 1 holds 2 rows, totalRowCount is 3
        // and pageCount is 2 (3 / 2 rounded up).
        var page = await Json(await owner.Client.GetAsync($"/Articles?ownerId={owner.Id}&pageSize=2&page=1"));
        Assert.Equal(3, page.GetProperty("totalRowCount").GetInt32());
        Assert.Equal(2, page.GetProperty("rowCount").GetInt32());
        Assert.Equal(2, page.GetProperty("pageCount").GetInt32());
        // pagination=false makes the endpoint return a bare array instead of the paged object,
        // which is why the root is enumerated directly.
        var byTheme = await Json(await owner.Client.GetAsync($"/Articles?ownerId={owner.Id}&themeId=3&pagination=false"));
        Assert.Equal("Autre", Assert.Single(byTheme.EnumerateArray()).GetProperty("title").GetString());
        // Repeating the resources key binds a list; the unknown "Inconnu" does not stop "Sons"
        // from matching, so exactly one article comes back.
        var byResource = await Json(await owner.Client.GetAsync($"/Articles?ownerId={owner.Id}&resources=Sons&resources=Inconnu&pagination=false"));
        Assert.Single(byResource.EnumerateArray());
        // The uppercase search still finds "Cherche-moi ici", so matching ignores case; with no
        // ownerId the search runs over every article, and status=PENDING matching shows new
        // articles start as PENDING.
        var bySearch = await Json(await owner.Client.GetAsync($"/Articles?search=CHERCHE-MOI&status=PENDING&pagination=false"));
        Assert.Single(bySearch.EnumerateArray());
        // Lowercase "pending" is refused with 400, so status values must match the enum names
        // exactly.
        Assert.Equal(HttpStatusCode.BadRequest, (await owner.Client.GetAsync("/Articles?status=pending")).StatusCode);
    }

    [Fact]
    public async Task UpdateKeepsADraftApartAndAppliesADirectUpdate()
    {
        var owner = await api.NewUser();
        var id = await api.NewArticle(owner, "Original");
        await Json(await owner.Client.PostAsync($"/Articles/{id}/toggle-follow", null));

        // A PUT with status DRAFT writes into the draft fields (titleDraft, sourcesDraft) and
        // leaves the live title untouched.
        await Json(await owner.Client.PutAsJsonAsync($"/Articles/{id}", new { status = "DRAFT", title = "Brouillon", description = "D", sources = new[] { new { name = "src", sourceUrl = "http://localhost/src" } } }));
        var draft = await Json(await owner.Client.GetAsync($"/Articles/{id}"));
        Assert.Equal("Original", draft.GetProperty("title").GetString());
        Assert.Equal("Brouillon", draft.GetProperty("titleDraft").GetString());
        Assert.Equal("src", draft.GetProperty("sourcesDraft")[0].GetProperty("name").GetString());

        // A PUT with status PENDING overwrites the live title; the sources saved with the draft
        // are expected to show in sources afterwards although this request sends none.
        await Json(await owner.Client.PutAsJsonAsync($"/Articles/{id}", new { status = "PENDING", title = "Direct", description = "Nouveau" }));
        var updated = await Json(await owner.Client.GetAsync($"/Articles/{id}"));
        Assert.Equal("Direct", updated.GetProperty("title").GetString());
        Assert.Equal("src", updated.GetProperty("sources")[0].GetProperty("name").GetString());

        var stranger = await api.NewUser();
        // A user who does not own the article gets 401 when updating it.
        Assert.Equal(HttpStatusCode.Unauthorized, (await stranger.Client.PutAsJsonAsync($"/Articles/{id}", new { status = "PENDING", title = "X" })).StatusCode);
    }

    [Fact]
    public async Task DeleteHidesTheArticleButNotOnceFinished()
    {
        var owner = await api.NewUser();
        var id = await api.NewArticle(owner);
        var finished = await api.NewArticle(owner);
        // Puts the second article in FINISHED straight in the database, so the delete rule can be
        // tested without going through review.
        api.Db(db => db.Articles.Where(a => a.Id == finished).ExecuteUpdate(s => s.SetProperty(a => a.Status, Status.FINISHED)));

        await Json(await owner.Client.DeleteAsync($"/Articles/{id}"));

        // Delete hides the first article, so no PENDING article is left for this owner; the
        // finished one is refused with 400 and keeps a null DeletedAt.
        Assert.Equal(0, (await Json(await owner.Client.GetAsync($"/Articles?ownerId={owner.Id}&status=PENDING"))).GetProperty("totalRowCount").GetInt32());
        Assert.Equal(HttpStatusCode.BadRequest, (await owner.Client.DeleteAsync($"/Articles/{finished}")).StatusCode);
        Assert.Null(api.Db(db => db.Articles.Single(a => a.Id == finished).DeletedAt));
    }
}
