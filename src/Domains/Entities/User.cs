/*
 * Maps accounts, password-reset tokens and notifications for Entity Framework Core. The context
 * keys User by its string UserId and puts a unique index on Email. PasswordResetToken and
 * Notification point at users through string ids. A notification names a sender and a receiver,
 * may refer to an article, and has a nullable ReadAt.
 */
using Com.Brimedor.Domains.Enums;

namespace Com.Brimedor.Domains.Entities
{
    public class User
    {
        /// <summary>
        /// The wallet address, or a Guid for accounts made by e-mail.
        /// </summary>
        public string UserId { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Title { get; set; }
        public string Biography { get; set; }
        public string Bibliography { get; set; }
        public ICollection<Document> BibliographySources { get; set; } = [];
        public string TrainingSchool { get; set; }
        public string Organisation { get; set; }
        public string PhoneNumber { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Department { get; set; }
        public string Avatar { get; set; }
        /// <summary>
        /// Stored as the enum, whose declaration order runs from USER up to SUPERADMIN.
        /// </summary>
        public Role Role { get; set; }
        public int Step { get; set; }
        public bool VoteEnabled { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime? UpdatedAt { get; set; }
        public DateTime? DeletedAt { get; set; }
    }

    public class PasswordResetToken
    {
        public long Id { get; set; }
        public string UserId { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// Expiry and IsUsed sit on the same row, so deciding whether a token still counts means
        /// checking both.
        /// </summary>
        public DateTime ExpirationDateTime { get; set; }
        public bool IsUsed { get; set; }
    }

    public class Notification
    {
        public long Id { get; set; }
        public long? ArticleId { get; set; }
        public Article Article { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// An enum here, while NotificationDto carries the category as a string.
        /// </summary>
        public NotificationCategory Category { get; set; }
        public string SenderId { get; set; }
        public User Sender { get; set; }
        /// <summary>
        /// The context maps Sender and Receiver explicitly, because two navigations to User on one
        /// entity cannot be paired by convention.
        /// </summary>
        public string ReceiverId { get; set; }
        public User Receiver { get; set; }
        public DateTime? ReadAt { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime? DeletedAt { get; set; }
    }
}
