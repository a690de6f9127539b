/*
 * Converts notifications to response DTOs, either singly, as a lazy sequence, or inside a page
 * result. Sender and receiver go through the user light mapping, so deleted users appear with
 * masked names.
 */
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Models.Response;

namespace Com.Brimedor.Domains.DTOs.Assemblers
{
    public static class NotificationAssembler
    {
        public static NotificationDto ToNotificationDto(this Notification u)
        {
            return u is null ? null : new NotificationDto
            {
                Id = u.Id,
                ArticleId = u.ArticleId,
                Subject = u.Subject,
                Content = u.Content,
                Category = u.Category.ToString(),
                Sender = u.Sender.ToUserLightDto(),
                Receiver = u.Receiver.ToUserLightDto(),
                ReadAt = u.ReadAt,
                CreatedAt = u.CreatedAt,
            };
        }

        public static IEnumerable<NotificationDto> ToNotificationDto(this IEnumerable<Notification> j) => j.Select(a => a.ToNotificationDto());

        public static PaginationResult<NotificationDto> ToNotificationDto(this PaginationResult<Notification> j)
        {
            // Only Rows is converted, and lazily, so the mapping runs when the page is enumerated.
            // The paging counters are copied as they are, and a null page throws on the first
            // property access.
            return new()
            {
                CurrentPage = j.CurrentPage,
                Rows = ToNotificationDto(j.Rows),
                PageCount = j.PageCount,
                PageSize = j.PageSize,
                RowCount = j.RowCount,
                TotalRowCount = j.TotalRowCount
            };
        }
    }
}
