/*
 * Maps the discussion side of an article for Entity Framework Core: comments with their documents,
 * likes and reports, annotations on a passage with their items, and likes on annotation items.
 * Each like row holds one bool, so a single row type stores both values. Comment, AnnotationItem,
 * Annotation and Signalement link to User through a string id. Collections start empty, and
 * CreatedAt defaults to the UTC time at which the object is built.
 */
using Com.Brimedor.Domains.Enums;

namespace Com.Brimedor.Domains.Entities
{
    public class Comment
    {
        public long Id { get; set; }
        public long ArticleId { get; set; }
        public Article Article { get; set; }
        public string UserId { get; set; }
        public User User { get; set; }
        public string Content { get; set; }
        public ICollection<Document> CommentDocuments { get; set; } = [];
        public ICollection<LikeCommentaire> LikeCommentaires { get; set; } = [];
        public ICollection<Signalement> Signalements { get; set; } = [];
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime? DeletedAt { get; set; }
    }

    public class LikeCommentaire
    {
        public long Id { get; set; }
        public long CommentId { get; set; }
        public string UserId { get; set; }
        /// <summary>
        /// One bool per row, so the same row type records both values; CommentDto reports them as
        /// separate NbLike and NbDislike counts.
        /// </summary>
        public bool Like { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime? UpdatedAt { get; set; }
        public DateTime? DeletedAt { get; set; }
    }

    public class Annotation
    {
        public long Id { get; set; }
        /// <summary>
        /// The client's slug of the highlighted passage.
        /// </summary>
        public string AnnotationId { get; set; }
        public string AnnotationText { get; set; }
        public long ArticleId { get; set; }
        public Article Article { get; set; }
        /// <summary>
        /// The foreign key for Creator; the context maps it explicitly, because the name does not
        /// follow the Creator-Id convention.
        /// </summary>
        public string CreatedBy { get; set; }
        public User Creator { get; set; }
        public ICollection<AnnotationItem> AnnotationItems { get; set; } = [];
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime? DeletedAt { get; set; }
    }

    public class AnnotationItem
    {
        public long Id { get; set; }
        /// <summary>
        /// The numeric Id of the parent Annotation row, not the client's string AnnotationId stored
        /// on Annotation.
        /// </summary>
        public long AnnotationId { get; set; }
        public Annotation Annotation { get; set; }
        public string UserId { get; set; }
        public User User { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// Uses the article Status enum, so an item can take any of its six values, including
        /// PENDING, APPROVED and REJECTED.
        /// </summary>
        public Status Status { get; set; }
        public ICollection<Document> AnnotationItemDocuments { get; set; } = [];
        public ICollection<LikeAnnotationItem> LikeAnnotationItems { get; set; } = [];
        public ICollection<Signalement> Signalements { get; set; } = [];
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime? UpdatedAt { get; set; }
        public DateTime? DeletedAt { get; set; }
    }

    public class LikeAnnotationItem
    {
        public long Id { get; set; }
        public long AnnotationItemId { get; set; }
        public string UserId { get; set; }
        public bool Like { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime? UpdatedAt { get; set; }
        public DateTime? DeletedAt { get; set; }
    }

    public class Signalement
    {
        public long Id { get; set; }
        /// <summary>
        /// Both targets are optional, which lets one report type attach either to a comment or to
        /// an annotation item.
        /// </summary>
        public long? CommentId { get; set; }
        public Comment Comment { get; set; }
        public long? AnnotationItemId { get; set; }
        public AnnotationItem AnnotationItem { get; set; }
        public string UserId { get; set; }
        public User User { get; set; }
        public ReportingReason RaisonSignalement { get; set; }
        /// <summary>
        /// Free text beside RaisonSignalement, whose ReportingReason enum includes an OTHER value.
        /// </summary>
        public string AutreRaison { get; set; }
        public ReportingStatus Statut { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime? UpdatedAt { get; set; }
    }
}
