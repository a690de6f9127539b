// Stand-in servers for local runs and tests: the OTP sign-in server and Stripe's payment API,
// on one port (default http://127.0.0.1:5090, or --urls).
namespace StandIns
{
    public static class StandInServer
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:5090");
            var app = builder.Build();
            OtpServer.Map(app);
            StripeServer.Map(app);
            return app;
        }

        public static void Main(string[] args) => Build(args).Run();
    }
}
