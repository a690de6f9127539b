/*
 * Manages annotations on articles and the annotation items users post under them, saving through a
 * shared unit of work whose Complete call follows each write. Adding an item writes any base64
 * source files to disk, then inserts either a new annotation carrying the item or only the item.
 * It then notifies the article owner and pushes a SignalR event to the USER group. Moderators soft
 * delete annotations and items by setting DeletedAt, while the article owner or a moderator sets
 * item status, which notifies the item author on approval or rejection. Reactions toggle one like
 * record per user and item, and read methods pass repository results through AnnotationAssembler
 * with the caller's user id.
 */
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Repositories;
using Com.Brimedor.Services.Interfaces;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Options;
using Constants = Com.Brimedor.Infrastructure.Constants;
using AppSettings = Com.Brimedor.Infrastructure.AppSettings;
using File = System.IO.File;
using Path = System.IO.Path;

namespace Com.Brimedor.Services.Impls
{
    public class AnnotationService : IAnnotationService
    {
        /// <summary>
        /// Shared by every repository used here; changes reach the database only when Complete is
        /// called.
        /// </summary>
        private readonly UnitOfWork _uow;
        private readonly AppSettings _appSettings;
        private readonly IMailingService _mailingService;
        private readonly INotificationService _notificationService;
        private readonly IHubContext<SocketHub> _hubContext;
        private readonly SocketService _socketService;
        public AnnotationService
        (
            UnitOfWork uow,
            IOptions<AppSettings> appSettings,
            IMailingService mailingService,
            IHubContext<SocketHub> hubContext,
            SocketService socketService,
            INotificationService notificationService
           )
        {
            _uow = uow;
            _appSettings = appSettings.Value;
            _mailingService = mailingService;
            _hubContext = hubContext;
            _socketService = socketService;
            _notificationService = notificationService;
        }
        /// <summary>
        /// Returns true when the inserted annotation or item received a positive Id; every new item
        /// starts as PENDING whichever branch is taken.
        /// </summary>
        public async Task<bool> CreateOrAddItem(UserIdentity user, long articleId, CreateAnnotationRequest request)
        {
            bool ok = false;

            // The lookup matches both the article and the client-supplied AnnotationId, so the
            // same AnnotationId on two articles yields two separate annotations.
            Annotation annot = await _uow.AnnotationRepository.FindByConditionAsync(a => a.ArticleId.Equals(articleId) && a.AnnotationId.Equals(request.AnnotationId));

            AnnotationItem annotItem = new()
            {
                Content = request.Content,
                Status = Domains.Enums.Status.PENDING,
                UserId = user.UserId,
            };

            //Save Source
            foreach (DocumentRequest docReq in request.Sources)
            {
                // Path stays null when Serialize returns null, so the document is still recorded
                // with only its name and SourceUrl.
                string path = null;
                FileBase64 file = FileManager.Serialize(docReq.ContentBase64);
                if (file != null)
                {
                    // A GUID name keeps uploads from overwriting each other; with extension "pdf"
                    // the stored path becomes DOCUMENT_FOLDER/<guid>.pdf.
                    string filename = Guid.NewGuid() + "." + file.Extension;
                    await FileManager.Upload(file.Base64, Constants.DOCUMENT_FOLDER, filename);
                    path = $"{Constants.DOCUMENT_FOLDER}/{filename}";
                }

                // Documents hang off the item before it is inserted, so they are saved together
                // with it in either branch below.
                annotItem.AnnotationItemDocuments.Add(new Document
                {
                    Name = docReq.Name,
                    SourceUrl = docReq.SourceUrl,
                    Path = path,
                    Type = DocumentType.ANNOTATIONSOURCE
                });
            }

            if(annot == null)
            {
                // The new annotation is inserted with the item as its only child, so the single
                // Complete writes the annotation, the item and its documents.
                annot = await _uow.AnnotationRepository.InsertAsync(new Annotation
                {
                    AnnotationId = request.AnnotationId,
                    AnnotationText = request.AnnotationText,
                    ArticleId = articleId,
                    CreatedBy = user.UserId,
                    AnnotationItems = new List<AnnotationItem> { annotItem }
                });
                _uow.Complete();
                // An Id above zero after Complete is taken as proof that the insert succeeded.
                ok = annot.Id > 0;
            }
            else
            {
                // For an existing annotation the item is linked through its foreign key rather
                // than added to annot.AnnotationItems.
                annotItem.AnnotationId = annot.Id;
                annotItem = await _uow.AnnotationItemRepository.InsertAsync(annotItem);
                _uow.Complete();
                ok = annotItem.Id > 0;
            }

            //Notify
            var item = annot.AnnotationItems.LastOrDefault();
            // These loads fill the navigations that CreateNotifContent uses and that ReceiverId
            // reads; annot.Article must be loaded before OwnerId is read below.
            _uow.Load(item, it => it.Annotation);
            _uow.Load(item, it => it.User);
            _uow.Load(annot, it => it.Article);
            NotifContentDto notifContent = _mailingService.CreateNotifContent(item, Domains.Enums.NotificationType.ARTICLE_ANNOTATION);

            CreateNotificationRequest notifRequest = new()
            {
                Subject = notifContent.Subject,
                Content = notifContent.Content,
                Category = Domains.Enums.NotificationCategory.INFORMATION,
                ArticleId = articleId,
                ReceiverId = annot.Article.OwnerId
            };

            // The notification is saved after Complete, so the annotation stays stored even if
            // this call or the broadcast fails.
            await _notificationService.Save(notifRequest);

            // The event carries only the article id, so clients must fetch the annotations again
            // themselves.
            await _hubContext.Clients.Group(Domains.Enums.Role.USER.ToString()).SendAsync(Constants.OnNewAnnotation, new ArticlePayload<long>(articleId));

            return ok;
        }
        /// <summary>
        /// The existence check runs before the role check, so an unknown id reports
        /// ANNOTATION_NOT_FOUND even to a user who is not a moderator.
        /// </summary>
        public async Task<bool> Delete(UserIdentity user, long id)
        {
            Annotation annot = await _uow.AnnotationRepository.GetAsync(id);
            if (annot == null)
                throw new Exception("ANNOTATION_NOT_FOUND");

            // This relies on Role ordering: any role whose value is below MODERATOR is refused.
            if (user.Role < Role.MODERATOR)
                throw new UnauthorizedAccessException("UNAUTHORIZED");

            annot.DeletedAt = DateTime.UtcNow;
            var deleted = _uow.AnnotationRepository.Update(annot);
            _uow.Complete();

            // Returns whatever the repository Update reports; the row is kept and only marked with
            // DeletedAt.
            return deleted;

        }
        public async Task<PaginationResult<AnnotationDto>> GetAll(UserIdentity user, long articleId, ListAnnotationRequest request)
        {
            var annots = await _uow.AnnotationRepository.GetAllAsync(articleId, request);
            // When specific ids are requested or a history view is asked for, the highlighted-id
            // lookup is skipped and the DTOs are built without it.
            if (request.AnnotationIds.Any() || request.ForHistory)  //Assemble for history 
            {
                //ici, on evite de charger les hightlighted
                return AnnotationAssembler.ToAnnotationDto(annots, user.UserId);
            }

            //On recupere les annotations fortement evaluees
            var allIds = annots.Rows.Select(x => x.AnnotationId);
            // Highlighted ids are looked up only for the annotations on the current page of
            // results.
            var highlightedIds = await _uow.AnnotationRepository.GetHighlightedId(allIds);

            return AnnotationAssembler.ToAnnotationDto(annots, user.UserId, highlightedIds);
        }
        public async Task<AnnotationDto> GetBySlug(UserIdentity user, long articleId, string slug)
        {
            // The repository result is passed to the assembler without a null check, unlike
            // GetById.
            var annot = await _uow.AnnotationRepository.GetBySlug(articleId,slug);
            return AnnotationAssembler.ToAnnotationDto(annot, user.UserId);
        }
        public async Task<AnnotationDto> GetByText(UserIdentity user, long articleId, string text)
        {
            var annot = await _uow.AnnotationRepository.GetByText(articleId, text);
            return AnnotationAssembler.ToAnnotationDto(annot, user.UserId);
        }
        public async Task<AnnotationDto> GetById(UserIdentity user, long id)
        {
            var annot = await _uow.AnnotationRepository.GetById(id);
            if (annot == null)
                throw new Exception("ANNOTATION_NOT_FOUND");

            return AnnotationAssembler.ToAnnotationDto(annot, userId: user.UserId);
        }

        /// <summary>
        /// Only the item's author may edit it, and only while its status is not above PENDING; for
        /// example, an APPROVED item is refused.
        /// </summary>
        public async Task<bool> UpdateItem(UserIdentity user, long annotationItemId, UpdateAnnotationItemRequest request)
        {
            var item = await _uow.AnnotationItemRepository.GetAsync(annotationItemId);
            if (item == null)
                throw new Exception("ANNOTATION_NOT_FOUND");

            if (!item.UserId.Equals(user.UserId) || item.Status > Domains.Enums.Status.PENDING)
                throw new UnauthorizedAccessException("UNAUTHORIZED");

            item.Content = request.Content;
            item.UpdatedAt = DateTime.UtcNow;

            var updated = _uow.AnnotationItemRepository.Update(item);
            _uow.Complete();

            return updated;

        }
        public async Task<bool> UpdateItemStatus(UserIdentity user, long id, UpdateAnnotationItemStatusRequest request)
        {
            // The owner check and both notifications read item.Annotation and its Article, so this
            // lookup must supply those navigations.
            var item = await _uow.AnnotationItemRepository.GetById(id);
            if (item == null)
                throw new Exception("ANNOTATION_NOT_FOUND");

            // Access is granted to the article owner or to anyone at MODERATOR level or above.
            if (!item.Annotation.Article.OwnerId.Equals(user.UserId) && user.Role < Role.MODERATOR)
                throw new UnauthorizedAccessException("UNAUTHORIZED");

            // Enum.Parse is case-sensitive and throws on an unknown name, so a bad status string
            // fails before anything is written.
            item.Status = (Status)Enum.Parse(typeof(Status), request.Status);
            item.UpdatedAt = DateTime.UtcNow;


            var updated = _uow.AnnotationItemRepository.Update(item);
            _uow.Complete();

            // Notifier l'utilisateur que son annotation a été acceptée
            if (item.Status == Status.APPROVED)
            {
                // Only APPROVED and REJECTED produce a notification to the item's author; any
                // other status is saved and broadcast without one.
                NotifContentDto notifContent = _mailingService.CreateNotifContent(item, Domains.Enums.NotificationType.ANNOTATION_APPROVED);

                CreateNotificationRequest notifRequest = new()
                {
                    Subject = notifContent.Subject,
                    Content = notifContent.Content,
                    Category = Domains.Enums.NotificationCategory.INFORMATION,
                    ArticleId = item.Annotation.ArticleId,
                    ReceiverId = item.UserId
                };
                await _notificationService.Save(notifRequest);
            }
            else if (item.Status == Status.REJECTED)
            {
                NotifContentDto notifContent = _mailingService.CreateNotifContent(item, Domains.Enums.NotificationType.ANNOTATION_REJECTED);

                CreateNotificationRequest notifRequest = new()
                {
                    Subject = notifContent.Subject,
                    Content = notifContent.Content,
                    Category = Domains.Enums.NotificationCategory.INFORMATION,
                    ArticleId = item.Annotation.ArticleId,
                    ReceiverId = item.UserId
                };
                await _notificationService.Save(notifRequest);
            }

            // The status-change event is sent whatever the new status is, after the update has
            // been committed.
            await _hubContext.Clients.Group(Role.USER.ToString()).SendAsync(Constants.OnAnnotationStatusChange, new ArticlePayload<long>(item.Annotation.ArticleId));

            return updated;

        }

        /// <summary>
        /// Same order of checks as Delete: existence first, then the MODERATOR role, then a soft
        /// delete through DeletedAt.
        /// </summary>
        public async Task<bool> DeleteItem(UserIdentity user, long id)
        {
            AnnotationItem item = await _uow.AnnotationItemRepository.GetAsync(id);
            if (item == null)
                throw new Exception("ANNOTATION_NOT_FOUND");

            if (user.Role < Role.MODERATOR)
                throw new UnauthorizedAccessException("UNAUTHORIZED");

            item.DeletedAt = DateTime.UtcNow;
            var deleted = _uow.AnnotationItemRepository.Update(item);
            _uow.Complete();

            return deleted;

        }
        /// <summary>
        /// Keeps one record per user and item: with none, one is inserted; an active record with
        /// the same value is soft deleted; an active one with the other value is flipped; a
        /// soft-deleted one is revived with the new value. For example, liking twice inserts
        /// Like=true and then sets DeletedAt.
        /// </summary>
        public async Task<bool> LikeOrDislikeAnnotationItem(UserIdentity user, long itemId, bool like = true)
        {
            LikeAnnotationItem reaction = await _uow.LikeAnnotationItemRepository.FindByConditionAsync(a => a.UserId == user.UserId && a.AnnotationItemId == itemId);
            bool isCreatedOrUpdated = false;


            // Liker et dislike l'annotation et on souhaite pas garder l'historique 

            if (reaction == null)
            {
                reaction = await _uow.LikeAnnotationItemRepository.InsertAsync(new LikeAnnotationItem
                {
                    UserId = user.UserId,
                    AnnotationItemId = itemId,
                    Like = like,
                    CreatedAt = DateTime.UtcNow,
                });
            }
            else
            {
                // On evite evite le cas ou soft delete le même champ
                if (reaction.DeletedAt != null)
                {
                    // Reviving a soft-deleted record takes the new value instead of toggling, so a
                    // deleted like followed by a dislike becomes an active dislike.
                    reaction.Like = like;
                    reaction.DeletedAt = null;
                }
                else
                {
                    // si le like est le même on soft delete le like
                    if (reaction.Like == like)
                    {
                        reaction.DeletedAt = DateTime.UtcNow;
                    }
                    else
                    {
                        reaction.Like = like;
                    }
                }

                reaction.UpdatedAt = DateTime.UtcNow;
                isCreatedOrUpdated = _uow.LikeAnnotationItemRepository.Update(reaction);
            }
            // One Complete commits whichever branch ran, insert or update.
            _uow.Complete();

            // An existing reaction already has a positive Id, so after an update this returns true
            // whatever Update reported; after an insert it reflects the assigned Id.
            if(reaction!= null && reaction.Id > 0)
            {
                isCreatedOrUpdated = true;
            }

            // The event carries no payload, so clients cannot tell from it which item or article
            // changed.
            await _hubContext.Clients.Group(Role.USER.ToString()).SendAsync(Constants.OnUserReactOnAnnotation);

            return isCreatedOrUpdated;
        }
    }
}
