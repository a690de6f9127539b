using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Com.Brimedor.Domains.Enums;
using Xunit;
using static Brimedor.Tests.ApiFixture;

namespace Brimedor.Tests;

[Collection("api")]
public class AnnotationsTests(ApiFixture api)
{
    // An annotation without items answers null for them.
    private static IEnumerable<JsonElement> Items(JsonElement annotation) =>
        annotation.GetProperty("annotationItems") is { ValueKind: JsonValueKind.Array } items ? items.EnumerateArray() : [];

    /// <summary>
    /// Single throws if no item, or more than one, holds this content, so contents within one test
    /// must stay distinct.
    /// </summary>
    private static JsonElement Item(JsonElement annotation, string content) =>
        Items(annotation).Single(i => i.GetProperty("content").GetString() == content);

    [Fact]
    public async Task AnnotationsAreCreatedReadModeratedAndDeleted()
    {
        var owner = await api.NewUser();
        var author = await api.NewUser();
        var other = await api.NewUser();
        var moderator = await api.NewUser(Role.MODERATOR);
        var id = await api.NewArticle(owner);

        // Both posts use the slug "p-1", so they become two items of one annotation; the second
        // post sends no annotationText.
        await Json(await author.Client.PostAsJsonAsync($"/Articles/{id}/annotation", new { annotationId = "p-1", annotationText = "un passage", content = "Première note", sources = new[] { new { name = "premier", sourceUrl = "http://localhost/premier" } } }));
        await Json(await other.Client.PostAsJsonAsync($"/Articles/{id}/annotation", new { annotationId = "p-1", content = "Seconde note", sources = new[] { new { name = "ref", sourceUrl = "http://localhost/ref" } } }));
        // Each new item notifies the article owner: two posts give two notifications.
        Assert.Equal(2, api.Db(db => db.Notifications.Count(n => n.ReceiverId == owner.Id && n.ArticleId == id)));

        var bySlug = await Json(await other.Client.GetAsync($"/Articles/{id}/annotation?slug=p-1"));
        var annotationId = bySlug.GetProperty("id").GetInt64();
        var withSources = await Json(await other.Client.GetAsync($"/Articles/{id}/annotation/{annotationId}"));
        Assert.Equal("premier", Item(withSources, "Première note").GetProperty("sources")[0].GetProperty("name").GetString());
        Assert.Equal("ref", Item(withSources, "Seconde note").GetProperty("sources")[0].GetProperty("name").GetString());
        Assert.Equal(annotationId, (await Json(await other.Client.GetAsync($"/Articles/{id}/annotation?text=un passage"))).GetProperty("id").GetInt64());
        // A read with no slug, text or id is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await other.Client.GetAsync($"/Articles/{id}/annotation")).StatusCode);
        var firstItem = Item(bySlug, "Première note").GetProperty("id").GetInt64();
        var secondItem = Item(bySlug, "Seconde note").GetProperty("id").GetInt64();

        // Only the item's author may edit its content; anyone else gets 400, not 401.
        Assert.Equal(HttpStatusCode.BadRequest, (await other.Client.PutAsJsonAsync($"/Articles/{id}/annotation/{firstItem}", new { content = "Pas à moi" })).StatusCode);
        await Json(await author.Client.PutAsJsonAsync($"/Articles/{id}/annotation/{firstItem}", new { content = "Note corrigée" }));

        // Only the owner or a moderator may change a status; a plain user gets 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await other.Client.PutAsJsonAsync($"/Articles/{id}/annotation/{firstItem}/update-status", new { status = "APPROVED" })).StatusCode);
        await Json(await owner.Client.PutAsJsonAsync($"/Articles/{id}/annotation/{firstItem}/update-status", new { status = "APPROVED" }));
        await Json(await moderator.Client.PutAsJsonAsync($"/Articles/{id}/annotation/{secondItem}/update-status", new { status = "REJECTED" }));
        Assert.Equal(1, api.Db(db => db.Notifications.Count(n => n.ReceiverId == author.Id && n.Subject == "Annotation acceptée")));
        Assert.Equal(1, api.Db(db => db.Notifications.Count(n => n.ReceiverId == other.Id && n.Subject == "Annotation refusée")));
        // Once approved, the item can no longer be edited, even by its author.
        Assert.Equal(HttpStatusCode.BadRequest, (await author.Client.PutAsJsonAsync($"/Articles/{id}/annotation/{firstItem}", new { content = "Trop tard" })).StatusCode);

        var byId = await Json(await other.Client.GetAsync($"/Articles/{id}/annotation/{annotationId}"));
        // The rejected item is left out of the read by id, so only the corrected one remains.
        Assert.Equal("Note corrigée", Assert.Single(byId.GetProperty("annotationItems").EnumerateArray()).GetProperty("content").GetString());

        // The author cannot delete its own item; the moderator can.
        Assert.Equal(HttpStatusCode.BadRequest, (await author.Client.DeleteAsync($"/Articles/{id}/annotation/item/{firstItem}")).StatusCode);
        await Json(await moderator.Client.DeleteAsync($"/Articles/{id}/annotation/item/{firstItem}"));
        // The deleted item must be gone from all three read paths: by id, by slug and by text.
        foreach (var read in new[] { $"/Articles/{id}/annotation/{annotationId}", $"/Articles/{id}/annotation?slug=p-1", $"/Articles/{id}/annotation?text=un passage" })
            Assert.DoesNotContain(Items(await Json(await other.Client.GetAsync(read))), i => i.GetProperty("id").GetInt64() == firstItem);
        // The author cannot delete the annotation either; the moderator can, and a read by id then
        // answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await author.Client.DeleteAsync($"/Articles/{id}/annotation/{annotationId}")).StatusCode);
        await Json(await moderator.Client.DeleteAsync($"/Articles/{id}/annotation/{annotationId}"));
        Assert.Equal(HttpStatusCode.BadRequest, (await other.Client.GetAsync($"/Articles/{id}/annotation/{annotationId}")).StatusCode);
    }

    [Fact]
    public async Task OnlyAnnotationsWithAnItemNotRejectedAreHighlighted()
    {
        var owner = await api.NewUser();
        var id = await api.NewArticle(owner);
        // Each slug gets one annotation with a single item, so rejecting that item leaves nothing
        // to highlight.
        await Json(await owner.Client.PostAsJsonAsync($"/Articles/{id}/annotation", new { annotationId = "kept", annotationText = "a", content = "gardée" }));
        await Json(await owner.Client.PostAsJsonAsync($"/Articles/{id}/annotation", new { annotationId = "dropped", annotationText = "b", content = "refusée" }));
        var dropped = await Json(await owner.Client.GetAsync($"/Articles/{id}/annotation?slug=dropped"));
        await Json(await owner.Client.PutAsJsonAsync($"/Articles/{id}/annotation/{dropped.GetProperty("annotationItems")[0].GetProperty("id").GetInt64()}/update-status", new { status = "REJECTED" }));

        // With pagination=false the answer is a bare array instead of a page with rows.
        var all = await Json(await owner.Client.GetAsync($"/Articles/{id}/annotation/all?pagination=false"));
        var highlighted = all.EnumerateArray().ToDictionary(a => a.GetProperty("annotationId").GetString(), a => a.GetProperty("isHighlighted").GetBoolean());
        Assert.True(highlighted["kept"]);
        Assert.False(highlighted["dropped"]);
        // With forHistory, only the rejected item is listed across both annotations.
        var history = await Json(await owner.Client.GetAsync($"/Articles/{id}/annotation/all?annotationIds=kept&annotationIds=dropped&forHistory=true"));
        Assert.Equal(["refusée"], history.GetProperty("rows").EnumerateArray().SelectMany(Items).Select(i => i.GetProperty("content").GetString()));
    }

    [Fact]
    public async Task AnnotationItemReactionsToggle()
    {
        var owner = await api.NewUser();
        var reader = await api.NewUser();
        var id = await api.NewArticle(owner);
        await Json(await owner.Client.PostAsJsonAsync($"/Articles/{id}/annotation", new { annotationId = "r", annotationText = "r", content = "note" }));
        var itemId = (await Json(await owner.Client.GetAsync($"/Articles/{id}/annotation?slug=r"))).GetProperty("annotationItems")[0].GetProperty("id").GetInt64();

        // The route takes the item id, not the article id.
        await Json(await reader.Client.PostAsJsonAsync($"/Articles/{itemId}/like-dislike-annotationitem", new { isLike = true }));
        // Switching from like to dislike moves the vote: 0 likes, 1 dislike.
        await Json(await reader.Client.PostAsJsonAsync($"/Articles/{itemId}/like-dislike-annotationitem", new { isLike = false }));
        var item = (await Json(await reader.Client.GetAsync($"/Articles/{id}/annotation?slug=r"))).GetProperty("annotationItems")[0];
        Assert.Equal(0, item.GetProperty("nbLike").GetInt32());
        Assert.Equal(1, item.GetProperty("nbDislike").GetInt32());

        // Sending the same dislike again withdraws it, so the count goes back to 0.
        await Json(await reader.Client.PostAsJsonAsync($"/Articles/{itemId}/like-dislike-annotationitem", new { isLike = false }));
        item = (await Json(await reader.Client.GetAsync($"/Articles/{id}/annotation?slug=r"))).GetProperty("annotationItems")[0];
        Assert.Equal(0, item.GetProperty("nbDislike").GetInt32());
    }
}
