using Com.Brimedor.Domains.Enums;

namespace Com.Brimedor.Models
{
    /// <summary>
    /// The caller as read from the token's claims; both members are null for an anonymous call.
    /// </summary>
    public class UserIdentity
    {
        public string UserId { get; set; }
        public Role? Role { get; set; }
    }
}
