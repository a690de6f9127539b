/*
 * Static extension methods that turn stored entities (articles, comments, themes, contributors)
 * into response DTOs, and group uploaded article files by media format. Single-item mappers return
 * null for a null source, while the collection overloads map each element lazily through Select.
 * The paginated overloads copy the paging counters unchanged and map only the rows. Article
 * mappers rely on the theme, user and document mappers, and contributor mappers reuse the light
 * article mapper, so changing one mapper changes every DTO that nests it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Models;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Models.Response;
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using Microsoft.AspNetCore.Http;

namespace Com.Brimedor.Domains.DTOs.Assemblers
{
    public static class ArticleAssembler
    {
        /// <summary>
        /// Only the article itself is null-checked: Owner, Theme and every navigation collection
        /// are read directly, so they must be loaded first. With onlyActive true, contributors are
        /// narrowed to those whose Status is APPROVED; with false, every contributor is listed.
        /// Supporters and followers are never filtered. CommentCount skips soft-deleted comments,
        /// those with a DeletedAt value. One ArticleDocuments collection is split by DocumentType
        /// into Documents (ARTICLE), Sources (ARTICLESOURCE) and SourcesDraft (ARTICLESOURCEDRAFT),
        /// so a document of any other type appears in none of them.
        /// </summary>
        public static ArticleDto ToArticleDto(this Article u, bool onlyActive = true)
        {
            if (u == null) return null;
            ArticleDto dto = new ArticleDto
            {
                Id = u.Id,
                CoverImage = u.CoverImage,
                Description = u.Description,
                FundingCollected = u.FundingCollected,
                FundingAmount = u.FundingAmount,
                Status = u.Status.ToString(),
                Owner = u.Owner.ToUserDto(),
                CommentCount = u.Comments.Count(c => c.DeletedAt == null),
                Contributors = (!onlyActive)
                    ? u.Contributors.Select(s => s.User.ToUserLightDto())?.ToList() :
                    u.Contributors.Where(c => c.Status.Equals(Domains.Enums.Status.APPROVED)).Select(u=>u.User.ToUserLightDto())?.ToList(),
                Supporters = u.Supporters.Select(u => u.User.ToUserLightDto())?.ToList(),
                Followers = u.Followers.Select(u => u.User.ToUserLightDto())?.ToList(),
                CreatedAt = u.CreatedAt,

                Title = u.Title,
                Theme = u.Theme.ToThemeDto(),
                Regime = u.Regime?.ToString(),
                IsFundingRequest = u.IsFundingRequest,
                Formats = u.Formats.Select(x=>x.ToString()).ToList(),
                OtherFormat = u.OtherFormat,
                Resources = u.Resources.Select(x => x.ToString()).ToList(),
                OtherResource = u.OtherResource,
                Documents = u.ArticleDocuments.Where(d => d.Type.Equals(Domains.Enums.DocumentType.ARTICLE)).ToDocumentDto().ToList(),
                Sources = u.ArticleDocuments.Where(d => d.Type.Equals(Domains.Enums.DocumentType.ARTICLESOURCE)).ToDocumentDto().ToList(),
                VideoUrl = u.VideoUrl,
                AudioUrl = u.AudioUrl,
                TitleDraft = u.TitleDraft,
                DescriptionDraft = u.DescriptionDraft,
                CoverImageDraft = u.CoverImageDraft,
                SourcesDraft = u.ArticleDocuments.Where(d => d.Type.Equals(Domains.Enums.DocumentType.ARTICLESOURCEDRAFT)).ToDocumentDto().ToList(),
                
                ProposalId = u.ProposalId,
                DescriptionProposition = u.DescriptionProposition,
                TokenUri = u.TokenUri,
                TokenId = u.TokenId,
                StartDate = u.StartDate
            };
            return dto;
        }
        /// <summary>
        /// Compared with ToArticleDto, this keeps a light owner and drops contributors, supporters,
        /// followers, the comment count and SourcesDraft. It adds vote data instead: for example,
        /// with three votes of which two have IsAproved set, VoteCount is 3 and VoteApprovedCount
        /// is 2. HasVoted is true only when a user is given and one of the votes carries that
        /// user's UserId, so with no user it is always false.
        /// </summary>
        public static ArticleLightDto ToArticleLightDto(this Article u, UserIdentity user = null)
        {
            if (u == null) return null;

            ArticleLightDto dto = new ArticleLightDto
            {
                Id = u.Id,
                BackgroundImageUrl = u.CoverImage,
                Description = u.Description,
                FundingCollected = u.FundingCollected,
                FundingAmount = u.FundingAmount,
                Status = u.Status.ToString(),
                CreatedAt = u.CreatedAt,

                Title = u.Title,
                Theme = u.Theme.ToThemeDto(),
                Owner = u.Owner.ToUserLightDto(),
                Regime = u.Regime?.ToString(),
                IsFundingRequest = u.IsFundingRequest,
                Formats = u.Formats.Select(x => x.ToString()).ToList(),
                OtherFormat = u.OtherFormat,
                Resources = u.Resources.Select(x => x.ToString()).ToList(),
                OtherResource = u.OtherResource,

                VideoUrl = u.VideoUrl,
                AudioUrl = u.AudioUrl,

                Documents = u.ArticleDocuments.Where(d => d.Type.Equals(Domains.Enums.DocumentType.ARTICLE)).ToDocumentDto().ToList(),
                Sources = u.ArticleDocuments.Where(d => d.Type.Equals(Domains.Enums.DocumentType.ARTICLESOURCE)).ToDocumentDto().ToList(),
                TitleDraft = u.TitleDraft,
                DescriptionDraft = u.DescriptionDraft,
                CoverImageDraft = u.CoverImageDraft,

                ProposalId = u.ProposalId,
                DescriptionProposition = u.DescriptionProposition,
                TokenUri = u.TokenUri,
                TokenId = u.TokenId,
                StartDate = u.StartDate,

                VoteCount = u.Votes.Count(),
                VoteApprovedCount = u.Votes.Count(v => v.IsAproved),
                HasVoted = u.Votes.Any(v => user != null && v.UserId.Equals(user.UserId))
            };
            return dto;
        }
        /// <summary>
        /// The result is a deferred query, so each enumeration maps the articles again with the
        /// same user.
        /// </summary>
        public static IEnumerable<ArticleLightDto> ToArticleLightDto(this IEnumerable<Article> u, UserIdentity user = null)
        {
            return u.Select(a => a.ToArticleLightDto(user));
        }
        /// <summary>
        /// Rows stays a deferred sequence, so articles are mapped only when Rows is enumerated,
        /// which requires their navigation data to still be readable at that point.
        /// </summary>
        public static PaginationResult<ArticleLightDto> ToArticleLightDto(this PaginationResult<Article> u, UserIdentity user = null)
        {
            PaginationResult<ArticleLightDto> result = new PaginationResult<ArticleLightDto>
            {
                CurrentPage = u.CurrentPage,
                Rows = u.Rows.ToArticleLightDto(user),
                PageCount = u.PageCount,
                PageSize = u.PageSize,
                RowCount = u.RowCount,
                TotalRowCount = u.TotalRowCount
            };
            return result;
        }

        /// <summary>
        /// Like and dislike totals count only reactions without a DeletedAt value.
        /// IsLikedOrDisliked is null when no userId is passed or that user has no active reaction,
        /// true for a like and false for a dislike. If the user has several active reactions, the
        /// first one found decides. Signalements becomes null rather than an empty list when the
        /// comment has none.
        /// </summary>
        public static CommentDto ToCommentDto(this Comment u, string userId = null)
        {
            if (u == null) return null;
            CommentDto dto = new CommentDto
            {
                
                Id = u.Id,

                Content = u.Content,
                User = u.User.ToUserLightDto(),
                NbLike = u.LikeCommentaires.Where(l => l.Like && !l.DeletedAt.HasValue).Count(),
                NbDislike = u.LikeCommentaires.Where(l => !l.Like && !l.DeletedAt.HasValue).Count(),
                IsLikedOrDisliked = (!string.IsNullOrEmpty(userId)) ? u.LikeCommentaires.Where(l => l.UserId == userId && !l.DeletedAt.HasValue).FirstOrDefault()?.Like : null,
                Sources = u.CommentDocuments.ToDocumentDto().ToList(),
                Signalements = (u.Signalements.Any()) ? u.Signalements.ToSignalementDto().ToList() : null
            };
            return dto;
        }
        public static IEnumerable<CommentDto> ToCommentDto(this IEnumerable<Comment> u, string userId = null)
        {
            return u.Select(a => a.ToCommentDto(userId));
        }
        /// <summary>
        /// Only Id and Name are carried over; a null theme maps to null, which lets article mappers
        /// pass a missing theme through.
        /// </summary>
        public static ThemeDto ToThemeDto(this Theme u)
        {
            if (u == null) return null;
            return new ThemeDto
            {
                Id = u.Id,
                Name = u.Name
            };
        }
        public static IEnumerable<ThemeDto> ToThemeDto(this IEnumerable<Theme> u)
        {
            return u.Select(a => a.ToThemeDto());
        }
        /// <summary>
        /// The nested article is mapped without a user, so its HasVoted is always false here. Only
        /// documents of type CONTRIBUTION are kept, and Links is copied into a new list.
        /// </summary>
        public static ContributorDto ToContributorDto(this Contributor u)
        {
            if (u == null) return null;
            ContributorDto dto = new ContributorDto
            {
                Id = u.Id,
                Fullname = u.Fullname,
                Email = u.Email,
                Links = u.Links.ToList(),
                Resource = u.Resource.ToString(),
                Status = u.Status.ToString(),
                User = u.User.ToUserLightDto(),
                Article = u.Article.ToArticleLightDto(),
                ContributorDocuments = u.ContributorDocuments.Where(d=>d.Type.Equals(Domains.Enums.DocumentType.CONTRIBUTION)).ToDocumentDto().ToList(),
            };
            return dto;
        }
        /// <summary>
        /// Same as ToContributorDto but without Links and the linked user, so callers that need
        /// either must use the full mapper.
        /// </summary>
        public static ContributorLightDto ToContributorLightDto(this Contributor u)
        {
            if (u == null) return null;
            ContributorLightDto dto = new ContributorLightDto
            {
                Id = u.Id,
                Fullname = u.Fullname,
                Email = u.Email,
                Status = u.Status.ToString(),
                Resource = u.Resource.ToString(),
                Article = u.Article.ToArticleLightDto(),
                ContributorDocuments = u.ContributorDocuments.Where(d => d.Type.Equals(Domains.Enums.DocumentType.CONTRIBUTION)).ToDocumentDto().ToList(),
            };
            return dto;
        }
        public static IEnumerable<ContributorLightDto> ToContributorLightDto(this IEnumerable<Contributor> u)
        {
            return u.Select(a => a.ToContributorLightDto());
        }
        /// <summary>
        /// Paging counters are copied as they are; Rows is mapped lazily through the collection
        /// overload.
        /// </summary>
        public static PaginationResult<ContributorLightDto> ToContributorLightDto(this PaginationResult<Contributor> u)
        {
            PaginationResult<ContributorLightDto> result = new PaginationResult<ContributorLightDto>
            {
                CurrentPage = u.CurrentPage,
                    Rows = u.Rows.ToContributorLightDto(),
                    PageCount = u.PageCount,
                    PageSize = u.PageSize,
                    RowCount = u.RowCount,
                    TotalRowCount = u.TotalRowCount
            };
            return result;
        }
        /// <summary>
        /// Builds one file group per recognised format entry, in the order of Formats, and passes
        /// Formats through unchanged. Files are matched to a format by a case-sensitive substring
        /// test on their ContentType. For example, Formats ["VIDEO", "TEXT", "AUDIO"] with one
        /// video/mp4 file and two audio/mpeg files yields two groups: one holding the single video
        /// and one holding both audio files. A format listed twice produces two identical groups.
        /// </summary>
        public static UploadFilesRequest ToUploadFilesRequest(this UploadArticleFilesRequest u)
        {
            UploadFilesRequest request = new UploadFilesRequest { 
                Formats = u.Formats,
                Files = new List<FormFileRequest>()
            };
            // Declared outside the switch so each case can assign its own filtered sequence.
            IEnumerable<IFormFile> videoFiles;
            IEnumerable<IFormFile> audioFiles;



            foreach (var format in u.Formats)
            {
                switch (format)
                {
                    case "VIDEO":
                         videoFiles = u.Files.Where(x=>x.ContentType.Contains("video"));
                        // A group is added only when at least one file matches, so a requested
                        // format with no matching upload leaves no empty group behind.
                        if(videoFiles!=null && videoFiles.Count()>0)
                        {
                            FormFileRequest fileGroup = new FormFileRequest();
                            fileGroup.MorceauxFiles = videoFiles.ToList();
                            request.Files.Add(fileGroup);
                        }
                        break;

                    case "AUDIO":
                        audioFiles =u.Files.Where(x => x.ContentType.Contains("audio"));
                        if (audioFiles != null && audioFiles.Count() > 0)
                        {
                            FormFileRequest fileGroup = new FormFileRequest();
                            fileGroup.MorceauxFiles = audioFiles.ToList();
                            request.Files.Add(fileGroup);
                        }
                        break;
                    // Unrecognised formats add nothing and move on to the next entry.
                    default: continue;
                }
            }
            
            return request;
        }
    }
}
