/*
 * Holds an article's funding, status, ownership, format and document data as a record whose
 * earlier fields are init-only, while the draft, proposal, token, vote, date and media fields
 * further down stay settable so they can be filled in after the record is built.
 */
using Com.Brimedor.Domains.DTOs;

namespace Com.Brimedor.Domains.Dtos
{
    /// <summary>
    /// Record value equality compares the list properties by reference, so two instances holding
    /// distinct lists with equal contents are not equal.
    /// </summary>
    public record ArticleLightDto : DateActionDto
    {
        public long Id { get; init; }
        public string? BackgroundImageUrl { get; init; }
        public string? Description { get; init; }
        public float FundingAmount { get; init; }
        public float FundingCollected { get; init; }
        public string? Status { get; init; }
        public string? StatusLabel { get; init; }
        public string? Title { get; init; }
        public ThemeDto? Theme { get; init; }
        public UserLightDto? Owner { get; init; }
        public string? Regime { get; init; }
        public bool IsFundingRequest { get; init; }
        /// <summary>
        /// Starts as an empty list, yet the nullable type lets an initializer set it to null.
        /// </summary>
        public List<string>? Formats { get; init; } = [];
        public string? OtherFormat { get; init; }
        public List<string>? Resources { get; init; } = [];
        public string? OtherResource { get; init; }
        public List<DocumentDto>? Documents { get; init; } = [];
        /// <summary>
        /// Unlike the lists above, Sources can be replaced after construction.
        /// </summary>
        public List<DocumentDto>? Sources { get; set; } = [];
        public string? TitleDraft { get; set; }
        public string? CoverImageDraft { get; set; }
        public string? DescriptionDraft { get; set; }
        public string? ProposalId { get; set; }
        public string? DescriptionProposition { get; set; }
        public string? TokenUri { get; set; }
        public long? TokenId { get; set; }
        public bool HasVoted { get; set; }
        public int VoteCount { get; set; }
        public int VoteApprovedCount { get; set; }
        public DateTime? StartDate { get; set; }
        public string? VideoUrl { get; set; }
        public string? AudioUrl { get; set; }
    }
}
