using System.Net.Http.Json;
using Xunit;
using static Brimedor.Tests.ApiFixture;

namespace Brimedor.Tests;

[Collection("api")]
public class ArticlesTests(ApiFixture api)
{
    [Fact]
    public async Task ArticlesAndResourcesAnswerFromTheDatabase()
    {
        var owner = await api.NewUser();
        var id = await api.NewArticle(owner, "Lu depuis la base");
        await Json(await owner.Client.PostAsJsonAsync("/Resources", new { label = "Archives" }));

        var articles = await Json(await owner.Client.GetAsync($"/Articles?ownerId={owner.Id}"));
        Assert.Equal(id, articles.GetProperty("rows")[0].GetProperty("id").GetInt64());
        var resources = await Json(await api.Factory.CreateClient().GetAsync("/Resources"));
        Assert.Contains(resources.EnumerateArray(), r => r.GetString() == "Archives");
    }
}
