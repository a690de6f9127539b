/*
 * Maps the article entity and the small entities around it for Entity Framework Core. Votes,
 * followers, supporters, contributors and documents each carry an ArticleId that points back to an
 * article, and most of them also hold a string UserId with its User navigation. Article keeps its
 * live fields beside Draft copies of the title, description and cover image. Collection
 * navigations start as empty lists, so items can be added without a null check, and CreatedAt
 * defaults to the UTC time at which the object is built.
 */
using Com.Brimedor.Domains.Enums;

namespace Com.Brimedor.Domains.Entities
{
    public class Article
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string CoverImage { get; set; }
        /// <summary>
        /// Separate columns from Title, Description and CoverImage, so a draft value and the live
        /// one can differ at the same time.
        /// </summary>
        public string TitleDraft { get; set; }
        public string DescriptionDraft { get; set; }
        public string CoverImageDraft { get; set; }
        public Status Status { get; set; }
        /// <summary>
        /// Nullable, unlike Status, so an article can exist with no regime; the requests carry it
        /// as a string.
        /// </summary>
        public Regime? Regime { get; set; }
        public List<Format> Formats { get; set; } = [];
        public string OtherFormat { get; set; }
        /// <summary>
        /// Plain strings rather than references to Resource rows, so the model does not tie them to
        /// the labels in the Resources table.
        /// </summary>
        public List<string> Resources { get; set; } = [];
        public string OtherResource { get; set; }
        public bool IsFundingRequest { get; set; }
        public float FundingAmount { get; set; }
        public float FundingCollected { get; set; }
        /// <summary>
        /// Nullable, which makes the theme optional: an article with a null ThemeId has no Theme.
        /// </summary>
        public long? ThemeId { get; set; }
        public Theme Theme { get; set; }
        /// <summary>
        /// A string because it matches User.UserId, the user key; the context ties Owner to this
        /// column.
        /// </summary>
        public string OwnerId { get; set; }
        public User Owner { get; set; }
        public string ProposalId { get; set; }
        public string DescriptionProposition { get; set; }
        public string TokenUri { get; set; }
        public long? TokenId { get; set; }
        public DateTime? StartDate { get; set; }
        public bool RemindVotingSent { get; set; }
        public string VideoUrl { get; set; }
        public string AudioUrl { get; set; }
        public ICollection<Vote> Votes { get; set; } = [];
        public ICollection<Comment> Comments { get; set; } = [];
        public ICollection<Contributor> Contributors { get; set; } = [];
        public ICollection<Supporter> Supporters { get; set; } = [];
        public ICollection<Follower> Followers { get; set; } = [];
        public ICollection<Document> ArticleDocuments { get; set; } = [];
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime? UpdatedAt { get; set; }
        public DateTime? DeletedAt { get; set; }
    }

    public class Theme
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public class Resource
    {
        public string Label { get; set; }
    }

    public class Vote
    {
        public long Id { get; set; }
        /// <summary>
        /// There is no Article navigation here; a vote is reached through Article.Votes, which uses
        /// this column by convention.
        /// </summary>
        public long ArticleId { get; set; }
        public string UserId { get; set; }
        public User User { get; set; }
        public bool IsAproved { get; set; }
        public string Comment { get; set; }
    }

    public class Follower
    {
        /// <summary>
        /// There is no Id column, because the context makes (ArticleId, UserId) the key, so a
        /// second follow of the same article by the same user fails when it is saved.
        /// </summary>
        public long ArticleId { get; set; }
        public string UserId { get; set; }
        public User User { get; set; }
    }

    public class Supporter
    {
        public long Id { get; set; }
        public long ArticleId { get; set; }
        public Article Article { get; set; }
        public string UserId { get; set; }
        public User User { get; set; }
        /// <summary>
        /// The amount of this support alone; the article keeps its own FundingAmount and
        /// FundingCollected.
        /// </summary>
        public float FundAmount { get; set; }
        public string StripePaymentId { get; set; }
    }

    public class Contributor
    {
        public long Id { get; set; }
        public long ArticleId { get; set; }
        public Article Article { get; set; }
        public string UserId { get; set; }
        public User User { get; set; }
        public string Fullname { get; set; }
        public string Email { get; set; }
        public List<string> Links { get; set; } = [];
        public string Resource { get; set; }
        public Status Status { get; set; }
        public ICollection<Document> ContributorDocuments { get; set; } = [];
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime? UpdatedAt { get; set; }
        public DateTime? DeletedAt { get; set; }
    }

    /// <summary>
    /// One table holds the documents of every kind of owner: the context ties each nullable foreign
    /// key below to a different parent's collection, and Type records which DocumentType the row
    /// is.
    /// </summary>
    public class Document
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string SourceUrl { get; set; }
        public DocumentType Type { get; set; }
        public string UserId { get; set; }
        public long? ArticleId { get; set; }
        public long? CommentId { get; set; }
        public long? ContributorId { get; set; }
        public long? AnnotationItemId { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
