/*
 * Carries an article's display data as a record deriving from DateActionDto: identity, content,
 * funding figures, people lists, theme, formats and documents, plus draft and proposal values.
 * Most members are init-only and fixed once the object is built. Sources, draft fields, proposal
 * and vote data and media URLs have setters and can be filled in afterwards. The constructor gives
 * every list member an empty list, so readers can iterate them without null checks unless an
 * initializer assigns null.
 */
using Com.Brimedor.Domains.DTOs;
using System;
using System.Collections.Generic;

namespace Com.Brimedor.Domains.Dtos
{
    public record ArticleDto : DateActionDto
    {
        public long Id { init; get; }
        public string? CoverImage { init; get; }
        public string? Description { init; get; }
        public float FundingAmount { init; get; }
        public float FundingCollected { init; get; }
        public string? Status { init; get; }
        public string? StatusLabel { init; get; }
        /// <summary>
        /// The constructor does not set this, so it stays null unless an initializer supplies it.
        /// </summary>
        public UserDto Owner { init; get; }
        public List<UserLightDto> Contributors { init; get; }
        public List<UserLightDto> Supporters { init; get; }
        public List<UserLightDto> Followers { init; get; }
        public int CommentCount { init; get; }

        public string? Title { get; init; }
        public ThemeDto? Theme { get; init; }
        public string? Regime { get; init; }
        public bool IsFundingRequest { get; init; }
        public List<string> Formats { get; init; }
        public string? OtherFormat { get; init; }
        public List<string> Resources { get; init; }
        public string? OtherResource { get; init; }
        public List<DocumentDto> Documents { get; init; }

        public List<DocumentDto> Sources { get; set; }

        //Brouillon
        public string? TitleDraft { get; set; }
        public string? CoverImageDraft { get; set; }
        public string? DescriptionDraft { get; set; }
        public List<DocumentDto> SourcesDraft { get; set; }
        //Proposition
        public string? ProposalId { get; set; }
        public string? DescriptionProposition { get; set; }
        public string? TokenUri { get; set; }
        public long? TokenId { get; set; }
        public DateTime? StartDate { get; set; }
        public bool HasVoted { get; set; }
        public int VoteCount { get; set; }
        public int VoteApprovedCount { get; set; }

        public string? VideoUrl { get; set; }
        public string? AudioUrl { get; set; }

        /// <summary>
        /// The base constructor runs first, then each list is allocated; object initializers run
        /// after this constructor, so any values they give replace these empty lists.
        /// </summary>
        public ArticleDto() : base()
        {
            Contributors = new List<UserLightDto>();
            Supporters = new List<UserLightDto>();
            Followers = new List<UserLightDto>();
            Formats = new List<string>();
            Resources = new List<string>();
            Documents = new List<DocumentDto>();
            Sources = new List<DocumentDto>();
            SourcesDraft = new List<DocumentDto>();
        }
    }
}
