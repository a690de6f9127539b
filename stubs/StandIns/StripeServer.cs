// Stand-in for Stripe's payment API, as Stripe.net reads it. POST /v1/payment_intents makes an
// unpaid intent; only a test's own call to POST /test/payment_intents/{id}/pay marks it paid.
// GET /v1/payment_intents/{id} answers id, amount (cents) and status; an unknown id is a Stripe error.
using System.Collections.Concurrent;

namespace StandIns
{
    public static class StripeServer
    {
        private static readonly ConcurrentDictionary<string, (long Amount, string Status)> Intents = new();

        public static void Map(WebApplication app)
        {
            app.MapPost("/v1/payment_intents", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var id = "pi_" + Guid.NewGuid().ToString("N");
                Intents[id] = (long.Parse(form["amount"].ToString()), "requires_payment_method");
                return Intent(id);
            });

            app.MapPost("/test/payment_intents/{id}/pay", (string id) =>
                Intents.TryGetValue(id, out var intent) && Intents.TryUpdate(id, (intent.Amount, "succeeded"), intent)
                    ? Intent(id) : NotFound(id));

            app.MapGet("/v1/payment_intents/{id}", (string id) => Intent(id));
        }

        private static IResult Intent(string id)
        {
            if (!Intents.TryGetValue(id, out var intent)) return NotFound(id);
            return Results.Json(new { id, @object = "payment_intent", amount = intent.Amount, currency = "eur", status = intent.Status });
        }

        private static IResult NotFound(string id) => Results.Json(new
        {
            error = new { type = "invalid_request_error", code = "resource_missing", message = $"No such payment_intent: '{id}'" }
        }, statusCode: 404);
    }
}
