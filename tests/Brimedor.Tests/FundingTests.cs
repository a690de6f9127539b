/*
 * Checks the article support endpoint against payment intents made on the payment service at
 * api.StandInsUrl. PaymentIntent creates an intent for an amount in cents and can mark it paid
 * through a test route; the tests post its id to /Articles/{id}/support and then read the article,
 * mails and notifications. Refusals are recognised by an error code in the response body, not by
 * status.
 */
using System.Net.Http.Json;
using Xunit;
using static Brimedor.Tests.ApiFixture;

namespace Brimedor.Tests;

[Collection("api")]
public class FundingTests(ApiFixture api)
{
    /// <summary>
    /// Posts a form-encoded amount and currency "eur" to /v1/payment_intents and, when paid is
    /// true, calls the test pay route for that id before returning it.
    /// </summary>
    private async Task<string> PaymentIntent(long cents, bool paid)
    {
        // A plain HttpClient is used because the payment service has its own base address, outside
        // the factory's test server.
        var stripe = new HttpClient { BaseAddress = new Uri(api.StandInsUrl) };
        var intent = await Json(await stripe.PostAsync("/v1/payment_intents", new FormUrlEncodedContent(new Dictionary<string, string> { ["amount"] = cents.ToString(), ["currency"] = "eur" })));
        var id = intent.GetProperty("id").GetString();
        if (paid) await Json(await stripe.PostAsync($"/test/payment_intents/{id}/pay", null));
        return id;
    }

    [Fact]
    public async Task PaidIntentFundsTheArticleOnce()
    {
        var owner = await api.NewUser();
        var supporter = await api.NewUser();
        var id = await api.NewArticle(owner, "À financer");
        // 2550 cents shows up on the article as fundingCollected 25.5 (2550 / 100).
        var intent = await PaymentIntent(2550, paid: true);

        await Json(await supporter.Client.PostAsJsonAsync($"/Articles/{id}/support", new { paymentIntentId = intent }));

        var article = await Json(await owner.Client.GetAsync($"/Articles/{id}"));
        Assert.Equal(25.5f, article.GetProperty("fundingCollected").GetSingle());
        Assert.Equal(supporter.Id, article.GetProperty("supporters")[0].GetProperty("userId").GetString());
        Assert.Equal(1, api.Db(db => db.ScheduledMails.Count(m => m.EmailReceivers == owner.Email && m.Subject.Contains("À financer"))));
        Assert.Equal(1, api.Db(db => db.Notifications.Count(n => n.ReceiverId == owner.Id && n.Subject == "Nouveau soutien")));

        // Posting the same intent id again is refused with PAYMENT_ALREADY_DONE, so one intent can
        // fund only once.
        var again = await supporter.Client.PostAsJsonAsync($"/Articles/{id}/support", new { paymentIntentId = intent });
        Assert.Contains("PAYMENT_ALREADY_DONE", await again.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task UnpaidUnknownIntentsAndUnknownArticlesAreRefused()
    {
        var owner = await api.NewUser();
        var id = await api.NewArticle(owner);

        // An intent that was created but never paid is refused with NO_PAYEMNT_INTENT_FOUND.
        var unpaid = await owner.Client.PostAsJsonAsync($"/Articles/{id}/support", new { paymentIntentId = await PaymentIntent(1000, paid: false) });
        Assert.Contains("NO_PAYEMNT_INTENT_FOUND", await unpaid.Content.ReadAsStringAsync());
        var unknown = await owner.Client.PostAsJsonAsync($"/Articles/{id}/support", new { paymentIntentId = "pi_unknown" });
        // An id the payment service does not know yields that service's own "No such
        // payment_intent" message in the body.
        Assert.Contains("No such payment_intent", await unknown.Content.ReadAsStringAsync());
        // A paid intent for an article id that does not exist is refused with ARTICLE_NOT_FOUND.
        var noArticle = await owner.Client.PostAsJsonAsync("/Articles/999999/support", new { paymentIntentId = await PaymentIntent(1000, paid: true) });
        Assert.Contains("ARTICLE_NOT_FOUND", await noArticle.Content.ReadAsStringAsync());
        // None of the three refusals may change the article's FundingCollected, which stays at 0.
        Assert.Equal(0f, api.Db(db => db.Articles.Single(a => a.Id == id).FundingCollected));
    }
}
