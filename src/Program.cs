/*
 * Builds and starts the web host. It binds AppSettings, registers the PostgreSQL context, the unit
 * of work, the services and the controllers, and sets up JWT bearer checks from those settings.
 * After the build it configures the Stripe client and creates the database schema if it is
 * missing. It then adds static files, authentication, the account-control middleware, the
 * controllers and the SignalR hub, in that order.
 */
using System.Text;
using Com.Brimedor.Entities;
using Com.Brimedor.Infrastructure;
using Com.Brimedor.Repositories;
using Com.Brimedor.Services.Impls;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Stripe;

var builder = WebApplication.CreateBuilder(args);

builder.Services.Configure<AppSettings>(builder.Configuration.GetSection("AppSettings"));
// The connection string is read from the bound options each time a context is built, not from
// configuration directly.
builder.Services.AddDbContext<BrimedorContext>((sp, options) =>
    options.UseNpgsql(sp.GetRequiredService<IOptions<AppSettings>>().Value.ConnectionString));
builder.Services.AddScoped<UnitOfWork>();
builder.Services.RegisterServices();
builder.Services.AddControllers();
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer();
// The token is checked as UserService.GetPrincipalFromToken checks it; the hub takes it from the query string.
builder.Services.AddOptions<JwtBearerOptions>(JwtBearerDefaults.AuthenticationScheme)
    .Configure<IOptions<AppSettings>>((options, appSettings) =>
    {
        // A ClockSkew of zero removes the default five-minute tolerance, so a token is rejected
        // the moment it expires.
        options.TokenValidationParameters = new TokenValidationParameters
        {
            ValidateIssuerSigningKey = true,
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(appSettings.Value.Secret32Key)),
            ValidateIssuer = false,
            ValidateAudience = false,
            ClockSkew = TimeSpan.Zero
        };
        options.Events = new JwtBearerEvents
        {
            OnMessageReceived = context =>
            {
                // Only requests under /hub read the token from the query string; every other
                // request uses the Authorization header.
                if (context.HttpContext.Request.Path.StartsWithSegments("/hub"))
                    context.Token = context.Request.Query["access_token"];
                return Task.CompletedTask;
            }
        };
    });

var app = builder.Build();

var settings = app.Services.GetRequiredService<IOptions<AppSettings>>().Value;
// The key first: CheckPaymentAsync sets the same key again, which then keeps this client and its address.
StripeConfiguration.ApiKey = settings.PaymentSettings.StripeApiKey;
StripeConfiguration.StripeClient = new StripeClient(settings.PaymentSettings.StripeApiKey, apiBase: settings.PaymentSettings.StripeApiBase);

using (var scope = app.Services.CreateScope())
{
    // EnsureCreated builds the schema only when the database does not exist and leaves an existing
    // schema as it is.
    scope.ServiceProvider.GetRequiredService<BrimedorContext>().Database.EnsureCreated();
}

// HLS playlists under StreamFolder: .m3u8 is not among the default content types.
var contentTypes = new FileExtensionContentTypeProvider();
contentTypes.Mappings[".m3u8"] = "application/vnd.apple.mpegurl";
app.UseStaticFiles(new StaticFileOptions { ContentTypeProvider = contentTypes });
// Authentication runs first, so HttpContext.User is set before AccountControlMiddleware and the
// endpoints run.
app.UseAuthentication();
app.UseMiddleware<AccountControlMiddleware>();
app.MapControllers();
app.MapHub<SocketHub>("/hub");

app.Run();

public partial class Program { }
