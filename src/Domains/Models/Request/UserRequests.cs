/*
 * Holds the request bodies for sign-in, profile updates, user listing, password reset and
 * one-time-code checks. LoginRequest carries an e-mail and password, while OAuthRequest carries an
 * address with an e-mail, name and profile image. UpdateUserRequest takes the role and avatar as
 * strings, whereas ListUserRequest filters on Role enum values.
 */
using Com.Brimedor.Domains.Enums;

namespace Com.Brimedor.Domains.Models.Request
{
    /// <summary>
    /// An AES-CBC payload: the IV in hex and the cipher text in base64.
    /// </summary>
    public class EncryptedData
    {
        public string Iv { get; set; }
        public string Token { get; set; }
    }

    public class OAuthRequest
    {
        public string Address { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string ProfileImage { get; set; }
    }

    public class LoginRequest
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public class UpdateUserRequest
    {
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Title { get; set; }
        public string Biography { get; set; }
        public string Bibliography { get; set; }
        /// <summary>
        /// DocumentRequest items, in the same form the article and comment requests use for their
        /// sources.
        /// </summary>
        public List<DocumentRequest> BibliographySources { get; set; } = [];
        public string TrainingSchool { get; set; }
        public string Organisation { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Department { get; set; }
        public string Role { get; set; }
        public string Password { get; set; }
        public string AvatarBase64 { get; set; }
    }

    public class ListUserRequest : ListRequest
    {
        /// <summary>
        /// Empty by default; each entry is a Role value, not text.
        /// </summary>
        public List<Role> Role { get; set; } = [];
        public bool PorteurProjetOnly { get; set; }
    }

    public class SetPasswordRequest
    {
        public string Token { get; set; }
        public string Password { get; set; }
    }

    public class RequestForResetPasswordRequest
    {
        public string Email { get; set; }
    }

    public class CountRequest
    {
        public string Role { get; set; }
    }

    public class MpcOtpRequest
    {
        /// <summary>
        /// The same Seed and User_id pair appears in MpcOtpChecking, which adds the Otp to be
        /// checked.
        /// </summary>
        public long Seed { get; set; }
        public string User_id { get; set; }
    }

    public class MpcOtpChecking
    {
        public long Seed { get; set; }
        public string Otp { get; set; }
        public string User_id { get; set; }
    }

    public class McpOtpResponse
    {
        public string Otp { get; set; }
    }

    public class McpOtpCheckingResponse
    {
        /// <summary>
        /// The same two values that UserConnected carries after sign-in.
        /// </summary>
        public string HashedUserId { get; set; }
        public string PublicKey { get; set; }
    }
}
