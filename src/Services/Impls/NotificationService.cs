/*
 * Stores in-app notifications and lets a receiver list them and flip their read state. Save and
 * SaveRange map requests to Notification entities, default a missing category to INFORMATION, and
 * commit through the unit of work. SaveRange commits the whole batch with a single Complete call.
 * Listing passes the user and request to the repository and maps the paged result through
 * NotificationAssembler.
 */
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Repositories;
using Com.Brimedor.Services.Interfaces;

namespace Com.Brimedor.Services.Impls
{
    public class NotificationService : INotificationService
    {
        private readonly UnitOfWork _uow;

        public NotificationService(UnitOfWork uow)
        {
            _uow = uow;
        }

        public async Task Save(CreateNotificationRequest request)
        {
            var notif = await _uow.NotificationRepository.InsertAsync(new Notification()
            {
                ArticleId = request.ArticleId,
                Content = request.Content,
                Subject = request.Subject,
                Category = request.Category ?? NotificationCategory.INFORMATION,
                SenderId = request.SenderId,
                ReceiverId = request.ReceiverId
            });

            _uow.Complete();
        }

        public async Task SaveRange(List<CreateNotificationRequest> request)
        {
            // The batch is built in memory and inserted in one call, so the single Complete below
            // saves all of it together.
            await _uow.NotificationRepository.InsertRangeAsync(request.Select(r => new Notification
            {
                ArticleId = r.ArticleId,
                Content = r.Content,
                Subject = r.Subject,
                Category = r.Category ?? NotificationCategory.INFORMATION,
                SenderId = r.SenderId,
                ReceiverId = r.ReceiverId
            }).ToList());

            _uow.Complete();
        }


        public async Task<Models.Response.PaginationResult<NotificationDto>> GetAllAsync(Models.UserIdentity user, ListNotificationRequest request)
        {
            var notifs = await _uow.NotificationRepository.GetAllAsync(user, request);
            return NotificationAssembler.ToNotificationDto(notifs);
        }

        public async Task<NotificationDto> ToggleRead(Models.UserIdentity user, long id)
        {
            var notif = await _uow.NotificationRepository.GetByIdAsync(id);

            // A missing notification and one addressed to another user raise the same
            // NOTIFICATION_NOT_FOUND error, so only the receiver can toggle it.
            if (notif is null || notif.ReceiverId != user.UserId) throw new Exception("NOTIFICATION_NOT_FOUND");

            // Calling this on an unread notification sets the current UTC time. Calling it again
            // resets ReadAt to null and marks it unread.
            notif.ReadAt = notif.ReadAt is null ? DateTime.UtcNow : null;

            var updated = _uow.NotificationRepository.Update(notif);

            // Commits before mapping, and the DTO is built from the notification loaded above
            // rather than from the Update result.
            _uow.Complete();

            return NotificationAssembler.ToNotificationDto(notif);
        }
    }
}
