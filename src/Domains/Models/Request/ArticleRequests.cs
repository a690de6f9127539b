/*
 * Holds the request bodies that the article, contribution, comment, annotation, report and
 * notification endpoints bind. Statuses, regimes, formats and reporting reasons arrive as strings
 * and must be turned into the Domains.Enums types, whereas CreateNotificationRequest already takes
 * a NotificationCategory. List requests inherit their paging fields from ListRequest. File content
 * arrives either as base64 text in DocumentRequest or as IFormFile uploads.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Infrastructure;
using Microsoft.AspNetCore.Http;

namespace Com.Brimedor.Domains.Models.Request
{
    public class DocumentRequest
    {
        public string Name { get; set; }
        public string SourceUrl { get; set; }
        public string ContentBase64 { get; set; }
    }

    public class CreateArticleRequest
    {
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// A base64 string, while the Article entity keeps CoverImage as a plain string.
        /// </summary>
        public string CoverBase64 { get; set; }
        public float FundingAmount { get; set; }
        public float FundingCollected { get; set; }
        public string Regime { get; set; }
        public List<string> Formats { get; set; } = [];
        public string OtherFormat { get; set; }
        public bool IsFundingRequest { get; set; }
        public long? ThemeId { get; set; }
        public List<string> Resources { get; set; } = [];
        public string OtherResource { get; set; }
        public string ProposalId { get; set; }
        public string DescriptionProposition { get; set; }
        public string TokenUri { get; set; }
        public long? TokenId { get; set; }
        public DateTime? StartDate { get; set; }
        public List<DocumentRequest> Documents { get; set; } = [];
    }

    public class UpdateArticleRequest
    {
        public string Status { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string CoverBase64 { get; set; }
        public List<string> Formats { get; set; } = [];
        public List<DocumentRequest> Sources { get; set; } = [];
        public string ProposalId { get; set; }
        public string DescriptionProposition { get; set; }
        public string TokenUri { get; set; }
        public long? TokenId { get; set; }
        public DateTime? StartDate { get; set; }
    }

    public class ListRequest
    {
        public string Search { get; set; }
        /// <summary>
        /// Starts at page 1 when the caller gives none; PaginationResult reports the larger of this
        /// and its minimum page.
        /// </summary>
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = Constants.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// Nullable, so a request can leave paging unstated as well as turn it on or off.
        /// </summary>
        public bool? Pagination { get; set; }
    }

    public class ListArticleRequest : ListRequest
    {
        public string OwnerId { get; set; }
        public List<string> Status { get; set; } = [];
        public List<string> Resources { get; set; } = [];
        public long? ThemeId { get; set; }
    }

    public class UploadArticleFilesRequest
    {
        public List<string> Formats { get; set; } = [];
        public List<IFormFile> Files { get; set; } = [];
    }

    /// <summary>
    /// Utils.IsValidFormatsAndFiles checks this shape. For example, Formats ["VIDEO"] with one
    /// group whose files are video/mp4 passes, because there is one group per format and
    /// "video/mp4" starts with "video/" after the format is lowercased.
    /// </summary>
    public class UploadFilesRequest
    {
        public List<string> Formats { get; set; } = [];
        public List<FormFileRequest> Files { get; set; } = [];
    }

    public class FormFileRequest
    {
        /// <summary>
        /// The files of one group; each needs a content type that starts with a declared format
        /// followed by a slash.
        /// </summary>
        public List<IFormFile> MorceauxFiles { get; set; } = [];
    }

    public class UploadArticleFilesByPartRequest
    {
        public IFormFile File { get; set; }
        /// <summary>
        /// A single string here, while the other upload requests take a list of formats.
        /// </summary>
        public string Formats { get; set; }
    }

    public class ConcatFileRequest
    {
        public string Extension { get; set; }
        public string Formats { get; set; }
    }

    public class ContributionRequest
    {
        public string Fullname { get; set; }
        public string Email { get; set; }
        public string Resource { get; set; }
        public List<string> Links { get; set; } = [];
        public List<DocumentRequest> Documents { get; set; } = [];
    }

    public class ListContributionRequest : ListRequest
    {
        public string UserId { get; set; }
        public string OwnerId { get; set; }
        public long? ArticleId { get; set; }
        public List<string> Status { get; set; } = [];
        public List<string> Resources { get; set; } = [];
    }

    public class UpdateStatusRequest
    {
        public string Status { get; set; }
    }

    public class FinanceRequest
    {
        public string PaymentIntentId { get; set; }
    }

    public class VoteRequest
    {
        /// <summary>
        /// Spelled as it stands; it pairs with Vote.IsAproved.
        /// </summary>
        public bool Aproved { get; set; }
        public string Comment { get; set; }
    }

    public class CommentRequest
    {
        public string Comment { get; set; }
        public List<DocumentRequest> Sources { get; set; } = [];
    }

    public class LikerRequest
    {
        public bool IsLike { get; set; }
    }

    public class ListAnnotationRequest : ListRequest
    {
        /// <summary>
        /// Strings, matching the client's string slug Annotation.AnnotationId rather than the
        /// numeric row Id.
        /// </summary>
        public List<string> AnnotationIds { get; set; } = [];
        public bool ForHistory { get; set; }
    }

    public class CreateAnnotationRequest
    {
        public string AnnotationId { get; set; }
        public string AnnotationText { get; set; }
        public string Content { get; set; }
        public List<DocumentRequest> Sources { get; set; } = [];
    }

    public class UpdateAnnotationItemRequest
    {
        public string Content { get; set; }
    }

    public class UpdateAnnotationItemStatusRequest
    {
        public string Status { get; set; }
    }

    public class CreateSignalementRequest
    {
        /// <summary>
        /// Text that has to be turned into a ReportingReason; AutreRaison carries the free-text
        /// reason.
        /// </summary>
        public string Raison { get; set; }
        public string AutreRaison { get; set; }
    }

    public class ListNotificationRequest : ListRequest
    {
        public bool? OnlyProjectNotifications { get; set; }
        public bool? IsRead { get; set; }
        public List<string> Category { get; set; } = [];
    }

    public class CreateNotificationRequest
    {
        public long? ArticleId { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// Nullable, so a request may omit the category.
        /// </summary>
        public NotificationCategory? Category { get; set; }
        public string SenderId { get; set; }
        public string ReceiverId { get; set; }
    }

    public class ResourceRequest
    {
        public string Label { get; set; }
    }
}
