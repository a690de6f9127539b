/*
 * Extension methods that turn annotation entities into DTOs, for single annotations, sequences and
 * paginated pages. The sequence and page overloads pass each element to the single-item mappers
 * through a lazy Select, so no mapping runs until the rows are enumerated. The optional userId
 * travels down to each item to report that user's own vote, and ids marks which annotations are
 * highlighted.
 */
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Models.Response;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Brimedor.Domains.DTOs.Assemblers
{
    public static class AnnotationAssembler
    {
        public static AnnotationDto ToAnnotationDto(this Annotation u, string userId = null, IEnumerable<string> ids = null)
        {
            // A null annotation maps to null. IsHighlighted is false when ids is null.
            // AnnotationItems becomes null, not an empty list, when the annotation has no items.
            return u is null ? null : new()
            {
                Id = u.Id,
                Text = u.AnnotationText,
                AnnotationId = u.AnnotationId,
                Creator = u.Creator.ToUserLightDto(),
                IsHighlighted = ids != null && ids.Contains(u.AnnotationId),
                AnnotationItems = u.AnnotationItems.Any() ? u.AnnotationItems.ToAnnotationItemDto(userId).ToList() : null,
                CreatedAt = u.CreatedAt
            };
        }

        public static AnnotationItemDto ToAnnotationItemDto(this AnnotationItem u, string userId = null)
        {
            // Like and dislike counts skip soft-deleted votes: three likes with one DeletedAt set
            // gives NbLike 2. IsLikedOrDisliked is true or false from the user's first non-deleted
            // vote, and null when userId is empty or that user has no active vote. Sources keeps
            // only ANNOTATIONSOURCE documents. Signalements is null when the item's collection is
            // null.
            return u is null ? null : new()
            {
                Id = u.Id,
                Content = u.Content,
                UpdatedAt = u.UpdatedAt,
                Status = u.Status.ToString(),
                User = u.User.ToUserLightDto(),
                NbLike = u.LikeAnnotationItems.Where(l => l.Like && !l.DeletedAt.HasValue).Count(),
                NbDislike = u.LikeAnnotationItems.Where(l => !l.Like && !l.DeletedAt.HasValue).Count(),
                IsLikedOrDisliked =
                !string.IsNullOrEmpty(userId)
                ? u.LikeAnnotationItems.Where(l => l.UserId == userId && !l.DeletedAt.HasValue).FirstOrDefault()?.Like
                : null,
                Sources = u.AnnotationItemDocuments.Where(d => d.Type.Equals(DocumentType.ANNOTATIONSOURCE)).ToList().ToDocumentDto().ToList(),
                Signalements = u.Signalements?.ToList().ToSignalementDto().ToList(),
                CreatedAt = u.CreatedAt
            };
        }

        public static IEnumerable<AnnotationDto> ToAnnotationDto(this IEnumerable<Annotation> j, string userId = null, IEnumerable<string> ids = null)
        {
            // Lazy projection: ids is searched once for each annotation as the rows are read.
            return j.Select(a => a.ToAnnotationDto(userId, ids));
        }

        public static PaginationResult<AnnotationDto> ToAnnotationDto(this PaginationResult<Annotation> j, string userId = null, IEnumerable<string> ids = null)
        {
            // Page metadata is copied unchanged, while Rows stays a deferred sequence.
            return new()
            {
                CurrentPage = j.CurrentPage,
                Rows = j.Rows.ToAnnotationDto(userId, ids),
                PageCount = j.PageCount,
                PageSize = j.PageSize,
                RowCount = j.RowCount,
                TotalRowCount = j.TotalRowCount
            };
        }

        public static IEnumerable<AnnotationItemDto> ToAnnotationItemDto(this IEnumerable<AnnotationItem> j, string userId = null)
        {
            return j.Select(a => a.ToAnnotationItemDto(userId));
        }

        /// <summary>
        /// No userId is passed here, so IsLikedOrDisliked is null for every row of this page.
        /// </summary>
        public static PaginationResult<AnnotationItemDto> ToAnnotationItemDto(this PaginationResult<AnnotationItem> j)
        {
            return new()
            {
                CurrentPage = j.CurrentPage,
                Rows = j.Rows.ToAnnotationItemDto(),
                PageCount = j.PageCount,
                PageSize = j.PageSize,
                RowCount = j.RowCount,
                TotalRowCount = j.TotalRowCount
            };
        }
    }
}
