/*
 * Defines the user records the API sends out, as one chain of inheritance. DateActionDto holds
 * three nullable timestamps, UserLightDto adds identity and role, UserDto adds profile fields, and
 * UserConnected adds the access token, its expiry and two key values. Each level carries every
 * member of the level below it.
 */
using Com.Brimedor.Domains.DTOs;

namespace Com.Brimedor.Domains.Dtos
{
    public record DateActionDto
    {
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime? DeletedAt { get; set; }
    }

    public record UserLightDto : DateActionDto
    {
        public string UserId { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Title { get; set; }
        public string Email { get; set; }
        public string Avatar { get; set; }
        /// <summary>
        /// The role as text, whereas the User entity stores it as the Role enum.
        /// </summary>
        public string Role { get; set; }
        public bool VoteEnabled { get; set; }
    }

    public record UserDto : UserLightDto
    {
        public string Biography { get; set; }
        public string Bibliography { get; set; }
        public string TrainingSchool { get; set; }
        public string Organisation { get; set; }
        public int Step { get; set; }
        public List<DocumentDto> BibliographySources { get; set; } = [];
    }

    /// <summary>
    /// The signed-in user with the token that authorizes later calls.
    /// </summary>
    public record UserConnected : UserDto
    {
        public string AccessToken { get; set; }
        /// <summary>
        /// Not nullable, so an unset value reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime TokenExpiration { get; set; }
        public string HashedUserId { get; set; }
        public string PublicKey { get; set; }
    }
}
