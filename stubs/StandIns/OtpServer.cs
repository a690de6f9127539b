// Stand-in for the OTP sign-in server that UserService calls. POST /v1/get_otp issues a fresh
// six-digit code for a user and seed; POST /v1/login_otp accepts that code once and answers the
// user's hashed id and a public key, or 401 with no body.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

namespace StandIns
{
    public static class OtpServer
    {
        private static readonly ConcurrentDictionary<(string, long), string> Codes = new();
        private static readonly ConcurrentDictionary<string, string> PublicKeys = new();

        public record OtpRequest(long Seed, string User_id, string Otp);

        public static void Map(WebApplication app)
        {
            app.MapPost("/v1/get_otp", (OtpRequest request) =>
            {
                var otp = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
                Codes[(request.User_id, request.Seed)] = otp;
                return Results.Ok(new { otp });
            });

            app.MapPost("/v1/login_otp", (OtpRequest request) =>
            {
                if (request.User_id == null || !Codes.TryRemove(new KeyValuePair<(string, long), string>((request.User_id, request.Seed), request.Otp)))
                    return Results.Unauthorized();
                var hashedUserId = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(request.User_id)));
                var publicKey = PublicKeys.GetOrAdd(request.User_id, _ =>
                {
                    using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
                    return Convert.ToBase64String(key.ExportSubjectPublicKeyInfo());
                });
                return Results.Ok(new { hashedUserId, publicKey });
            });
        }
    }
}
