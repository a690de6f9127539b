using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.DTOs;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Entities;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Request;
using Com.Brimedor.Models.Response;

namespace Com.Brimedor.Services.Interfaces
{
    public interface ICommonService
    {
        Task<IEnumerable<string>> AddResource(string newResource);
        Task<FileDto> GetDocumentPath(long documentId);
        Task<IEnumerable<string>> GetResources();
        Task<FileDtoOut> UploadFileAsync(UploadRequest request);
    }

    public interface IUserService
    {
        Task<UserDto> GetUserById(string address);
        Task<UserConnected> GetOrCreateUserByAddress(EncryptedData request);
        Task<UserConnected> LoginByMailAndPassword(LoginRequest request);
        Task<bool> UpdateUser(UserIdentity user, string address, UpdateUserRequest request);
        Task<PaginationResult<UserDto>> GetAll(ListUserRequest request);
        Task<bool> DeleteUser(string userId);
        Task<UserConnected> CreateUserByMail(string mail);
        Task<UserConnected> SetPassword(SetPasswordRequest request);
        Task<bool> GetOtpByMailAsync(MpcOtpRequest request);
        Task<McpOtpCheckingResponse> CheckOtp(MpcOtpChecking request);
        Task<bool> UpdateUserStep(string id, int step);
        Task<bool> ToggleVoting(string id);
        Task<bool> RequestForResetPassword(string mail);
        Task<bool> ResetPassword(SetPasswordRequest request);
        Task<int> CountUsers(CountRequest request);
        Task<bool> DeleteMyAccount(UserIdentity user);
    }

    public interface IArticleService
    {
        Task<ArticleDto> Get(UserIdentity user, long id);
        Task<ArticleDto> Create(UserIdentity user, CreateArticleRequest request);
        Task<bool> Upload(UserIdentity user, long id, UploadFilesRequest request);
        Task<bool> UploadByPart(UserIdentity user, long id, UploadArticleFilesByPartRequest request);
        Task<bool> ConcatFile(UserIdentity user, long id, ConcatFileRequest request);
        Task<bool> Update(UserIdentity user, long id, UpdateArticleRequest request);
        Task<PaginationResult<ArticleLightDto>> GetAll(UserIdentity user, ListArticleRequest request);
        Task<bool> Delete(long id);
        Task<ContributorDto> GetContribution(UserIdentity userIdentity, long id);
        Task<PaginationResult<ContributorLightDto>> GetAllContribution(UserIdentity user, ListContributionRequest request);
        Task<bool> SendRequestContribution(UserIdentity user, long articleId, ContributionRequest request);
        Task<bool> UpdateContributionStatus(UserIdentity user, long contributionId, UpdateStatusRequest request);
        Task<bool> FinanceArticle(UserIdentity user, long id, FinanceRequest request);
        Task<bool> ToggleFollow(UserIdentity user, long id);
        Task<bool> VoteProject(UserIdentity user, long articleId, bool aproved, string comment);
        Task<bool> UpdateStatus(UserIdentity user, long id, UpdateStatusRequest request);
        Task<bool> Comment(UserIdentity user, long id, CommentRequest request);
        Task<IEnumerable<CommentDto>> GetAllComment(UserIdentity userIdentity, long id);
        Task<bool> LikeOrDislikeCommentaire(UserIdentity user, long comId, bool like = true);
        Task<bool> DeleteComment(UserIdentity user, long id);
        Task<bool> SignalCommentOrAnnotation(UserIdentity user, long id, CreateSignalementRequest request, bool isComment = true);
        Task<bool> ApproveOrRejectSignalement(UserIdentity user, long idSignalement, bool approve = true);
        Task<bool> DeleteSignal(UserIdentity user, long idSignal);
        Task<IEnumerable<ThemeDto>> GetAllThemes();
        Task UpdateProjectStatusAfter7Days();
        Task CreateVotingReminderNotification();
    }

    public interface INotificationService
    {
        Task Save(CreateNotificationRequest request);
        Task SaveRange(List<CreateNotificationRequest> request);
        Task<PaginationResult<NotificationDto>> GetAllAsync(UserIdentity user, ListNotificationRequest request);
        Task<NotificationDto> ToggleRead(UserIdentity user, long id);
    }

    public interface IMailingService
    {
        Task<ScheduledMail> InsertNewMail(ScheduledMailCreateRequest request);
        MailContentDto CreateMailContent<T>(T obj, NotificationType notificationType, bool withCta = false);
        NotifContentDto CreateNotifContent<T>(T obj, NotificationType notificationType);
        MailContentDto CreateOtpContent(string otp);
        MailContentDto CreateNewUserMailContent(User user);
    }

    public interface IMailFactoryService
    {
        Task BulkSendMails();
    }

    public interface IAnnotationService
    {
        Task<AnnotationDto> GetById(UserIdentity user, long id);
        Task<AnnotationDto> GetBySlug(UserIdentity user, long articleId, string slug);
        Task<AnnotationDto> GetByText(UserIdentity user, long articleId, string text);
        Task<PaginationResult<AnnotationDto>> GetAll(UserIdentity user, long articleId, ListAnnotationRequest request);
        Task<bool> CreateOrAddItem(UserIdentity user, long articleId, CreateAnnotationRequest request);
        Task<bool> UpdateItem(UserIdentity user, long annotationItemId, UpdateAnnotationItemRequest request);
        Task<bool> UpdateItemStatus(UserIdentity user, long id, UpdateAnnotationItemStatusRequest request);
        Task<bool> Delete(UserIdentity user, long id);
        Task<bool> DeleteItem(UserIdentity user, long id);
        Task<bool> LikeOrDislikeAnnotationItem(UserIdentity user, long itemId, bool like = true);
    }
}
