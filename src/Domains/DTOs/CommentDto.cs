/*
 * Holds the records the API returns for comments, themes, contributors and notifications, plus two
 * plain classes that pair a subject with content. Most of the records inherit DateActionDto's
 * three nullable timestamps. ContributorDto extends ContributorLightDto with links and a user, so
 * anything that accepts the light record also accepts the full one.
 */
using Com.Brimedor.Domains.DTOs;

namespace Com.Brimedor.Domains.Dtos
{
    public record CommentDto : DateActionDto
    {
        public long Id { get; set; }
        public string Content { get; set; }
        public UserLightDto User { get; set; }
        public int NbLike { get; set; }
        public int NbDislike { get; set; }
        /// <summary>
        /// Nullable, so it has three states instead of two; the like rows behind it hold a plain
        /// bool.
        /// </summary>
        public bool? IsLikedOrDisliked { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new instance never has null sources; Signalements has no
        /// initializer and starts null.
        /// </summary>
        public List<DocumentDto> Sources { get; set; } = [];
        public List<SignalementDto> Signalements { get; set; }
    }

    public record ThemeDto
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public record ContributorLightDto : DateActionDto
    {
        public long Id { get; set; }
        public string Fullname { get; set; }
        public string Email { get; set; }
        public string Status { get; set; }
        public string Resource { get; set; }
        public ArticleLightDto Article { get; set; }
        public List<DocumentDto> ContributorDocuments { get; set; } = [];
    }

    public record ContributorDto : ContributorLightDto
    {
        public List<string> Links { get; set; } = [];
        public UserLightDto User { get; set; }
    }

    public record NotificationDto : DateActionDto
    {
        public long Id { get; set; }
        public long? ArticleId { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public string Category { get; set; }
        public UserLightDto Sender { get; set; }
        public UserLightDto Receiver { get; set; }
        public DateTime? ReadAt { get; set; }
    }

    public class MailContentDto
    {
        public string Subject { get; set; }
        public string Content { get; set; }
    }

    public class NotifContentDto
    {
        public string Subject { get; set; }
        public string Content { get; set; }
    }
}
