/*
 * Reads notifications for the notification screens. The paged list takes the current user's
 * undeleted notifications, with sender, receiver and article included, and narrows them by the
 * optional read state and categories in the request. It puts unread ones first and newest next,
 * then cuts out one page and counts the whole filtered set. The single lookup loads one
 * notification with its sender and receiver.
 */
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Entities;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Com.Brimedor.Repositories
{
    public class NotificationRepository : RepositoryBase<Notification>
    {
        #region Constructors
        public NotificationRepository(BrimedorContext context) : base(context)
        {
        }
        #endregion

        #region Methods
        public async Task<PaginationResult<Notification>> GetAllAsync(UserIdentity user, ListNotificationRequest request)
        {
            // Base query: only notifications received by this user and not soft-deleted.
            // AsNoTracking means changes to the returned objects are not saved unless they are
            // passed to Update.
            var notifications = _context.Notifications
                .AsNoTracking()
                .Include(c => c.Sender)
                .Include(c => c.Receiver)
                .Include(c => c.Article)
                .Where(c => c.ReceiverId.Equals(user.UserId) && !c.DeletedAt.HasValue);

            if (request.OnlyProjectNotifications.HasValue)
            {
            }
            // IsRead true keeps notifications with a ReadAt, false keeps those without one, and
            // null applies no read filter.
            if (request.IsRead.HasValue)
                notifications = notifications.Where(n => n.ReadAt.HasValue == request.IsRead.Value);

            if (request.Category.Any())
            {
                // Each category string must match a NotificationCategory name exactly as
                // Enum.Parse requires, or it throws before any query runs.
                var categories = request.Category.ConvertAll(x => (NotificationCategory)Enum.Parse(typeof(NotificationCategory), x));
                notifications = notifications.Where(e => categories.Contains(e.Category));
            }

            // Sorting on !ReadAt.HasValue descending puts unread (true) before read. Page is
            // 1-based and values below 1 act as 1: Page 3 with PageSize 20 skips 40 rows and takes
            // 20.
            var data = await notifications
                .OrderByDescending(n => !n.ReadAt.HasValue) // Prioriser les non lues
                .ThenByDescending(m => m.CreatedAt) // Les plus récents d'abord 
                .Skip(Math.Max(request.Page - 1, 0) * request.PageSize)
                .Take(request.PageSize)
                .ToListAsync();

            // notifications.Count() runs a second, synchronous query over the filtered set without
            // paging, so the total covers every page.
            return new PaginationResult<Notification>(1, request.Page, request.PageSize, notifications.Count(), data);
        }

        /// <summary>
        /// There is no DeletedAt filter here, and the result is null when no notification has the
        /// id.
        /// </summary>
        public async Task<Notification> GetByIdAsync(long id)
        {
            var notif = await _context.Notifications
                .AsNoTracking()
                .Include(c => c.Sender)
                .Include(c => c.Receiver)
                .Where(c => c.Id.Equals(id))
                .FirstOrDefaultAsync();

            return notif;
        }
        #endregion
    }
}
