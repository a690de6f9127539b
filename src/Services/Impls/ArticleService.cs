/*
 * Runs the article (project) workflow: creating articles with a cover and documents, storing media
 * whole or in numbered chunks, comments and likes, follows, contribution requests, reports,
 * committee votes and Stripe-backed funding. Every method works through the shared UnitOfWork. It
 * stages repository inserts and updates, calls Complete, and only then reads generated Ids or
 * loads navigation properties that the mailing and notification builders need. Side effects follow
 * persistence: scheduled mails, stored notifications, and SignalR events sent to groups named
 * after Role values. Chunked media needs UploadByPart for every chunk (part1, part2, …) before
 * ConcatFile, which reads them from the same temp folder keyed by article id and lower-cased
 * format. Draft edits from Update with status DRAFT are held in the *Draft fields and
 * ARTICLESOURCEDRAFT documents until a publishing call promotes them.
 */
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Entities;
using Com.Brimedor.Infrastructure;
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Request;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Repositories;
using Com.Brimedor.Services.Interfaces;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Stripe;
using Stripe.Issuing;
using File = System.IO.File;

namespace Com.Brimedor.Services.Impls
{
    /// <summary>
    /// Errors reach callers as thrown exceptions whose message is a code such as ARTICLE_NOT_FOUND
    /// or NOT_AUTHORIZED. Every catch block here rethrows unchanged, except the one in
    /// SendRequestContribution, which maps a database error to USER_ALREADY_CONTRIBUTOR.
    /// </summary>
    public class ArticleService : IArticleService
    {
        /// <summary>
        /// Shared by all methods within one service instance. Changes staged through its
        /// repositories are only considered saved after Complete, so the code checks Id values and
        /// calls Load only after Complete.
        /// </summary>
        private readonly UnitOfWork _uow;
        private readonly IWebHostEnvironment _env;
        private readonly INotificationService _notificationService;
        private readonly IMailingService _mailingService;
        /// <summary>
        /// Unwrapped once from IOptions in the constructor. It supplies the stream folder, mail
        /// sender name and address, the Stripe key and the committee size used to count votes.
        /// </summary>
        private readonly AppSettings _appSettings;
        /// <summary>
        /// Events go either to a group named by Role.ToString(), such as USER or
        /// SCIENTIFICCOMMITTEE, or to a single connection id. Most payloads carry only the article
        /// id, and clients refetch whatever they need.
        /// </summary>
        private readonly IHubContext<SocketHub> _hubContext;
        /// <summary>
        /// Only VoteProject reads its Sockets map, treating each key as a connection id and each
        /// value as the user id connected on it.
        /// </summary>
        private readonly SocketService _socketService;

        public ArticleService(UnitOfWork uow, IWebHostEnvironment env, INotificationService notificationService, IOptions<AppSettings> appSettings, IHubContext<SocketHub> hubContext, SocketService socketService, IMailingService mailingService)
        {
            _uow = uow;
            _env = env;
            _notificationService = notificationService;
            _appSettings = appSettings.Value;
            _hubContext = hubContext;
            _socketService = socketService;
            _mailingService = mailingService;
        }

        /// <summary>
        /// Persists the comment and its source documents in one Complete. It then notifies the
        /// article owner and each distinct other commenter, and broadcasts OnNewComment to the USER
        /// group. The result is true when the saved comment received a positive Id.
        /// </summary>
        public async Task<bool> Comment(UserIdentity user, long id, CommentRequest request)
        {
            try
            {
                var comment = new Comment()
                {
                    ArticleId = id,
                    UserId = user.UserId,
                    Content = request.Comment,
                };
                // A source whose ContentBase64 is turned into null by FileManager.Serialize is
                // still saved as a Document, with Path left null and only Name and SourceUrl set.
                foreach (var source in request.Sources)
                {
                    string path = null;
                    var file = FileManager.Serialize(source.ContentBase64);
                    if (file != null)
                    {
                        // A fresh GUID plus the detected extension means uploads never overwrite
                        // each other. Path stores the folder-relative form
                        // DOCUMENT_FOLDER/filename rather than an absolute path.
                        string filename = Guid.NewGuid().ToString() + "." + file.Extension;
                        await FileManager.Upload(file.Base64, Constants.DOCUMENT_FOLDER, filename);
                        path = Constants.DOCUMENT_FOLDER + "/" + filename;
                    }
                    comment.CommentDocuments.Add(new Document
                    {
                        Name = source.Name,
                        SourceUrl = source.SourceUrl,
                        Path = path,
                        Type = DocumentType.COMMENTSOURCE
                    });
                    path = null;
                }
                // Complete must run before the two Load calls. The notification builder and
                // ReceiverId both read cm.Article, and cm.User must be populated for the content.
                var cm = await _uow.CommentRepository.InsertAsync(comment);
                _uow.Complete();
                _uow.Load(cm, it => it.Article);
                _uow.Load(cm, it => it.User);
                // The subject and content are built once and reused both for the owner's
                // notification and for every commenter's notification below.
                var notifContent = _mailingService.CreateNotifContent(cm, NotificationType.NEW_ARTICLE_COMMENT);
                await _notificationService.Save(new CreateNotificationRequest
                {
                    Subject = notifContent.Subject,
                    Content = notifContent.Content,
                    Category = NotificationCategory.INFORMATION,
                    ArticleId = cm.ArticleId,
                    ReceiverId = cm.Article.OwnerId,
                    SenderId = user.UserId
                });

                // Earlier comments by the current user are excluded, and Distinct collapses users
                // who commented several times, so a user with three comments gets one
                // notification.
                var userComments = await _uow.CommentRepository.FindByWhereAsync(x => x.ArticleId.Equals(cm.ArticleId) && !x.UserId.Equals(user.UserId));
                var userIds = userComments?.Select(x => x.UserId).Distinct();
                var notifsComment = userIds?.Select(x => new CreateNotificationRequest
                {
                    Subject = notifContent.Subject,
                    Content = notifContent.Content,
                    Category = NotificationCategory.INFORMATION,
                    ArticleId = cm.ArticleId,
                    ReceiverId = x,
                    SenderId = user.UserId
                })?.ToList();
                await _notificationService.SaveRange(notifsComment);
                // Sent only after both notification saves have completed, so a failure in either
                // one prevents the broadcast.
                await _hubContext.Clients.Group(Role.USER.ToString()).SendAsync(Constants.OnNewComment, new { ArticleId = cm.ArticleId });
                return cm.Id > 0;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Creates the article as PENDING for the calling user, with its cover and attached
        /// documents. Once the article has an Id, it schedules one mail to all active
        /// scientific-committee members, stores one notification per member and signals that group.
        /// It returns the assembled DTO in either case.
        /// </summary>
        public async Task<ArticleDto> Create(UserIdentity user, CreateArticleRequest request)
        {
            string coverImage = null;
            // The cover is optional. It is written straight under WebRootPath, and only the bare
            // file name is kept in CoverImage. An empty string, a null Serialize result or a null
            // Base64 leaves CoverImage null.
            if (!string.IsNullOrEmpty(request.CoverBase64))
            {
                var file = FileManager.Serialize(request.CoverBase64);
                if (file != null && file.Base64 != null)
                {
                    coverImage = Guid.NewGuid().ToString() + "." + file.Extension;
                    await FileManager.Upload(file.Base64, _env.WebRootPath, coverImage);
                }
            }
            var article = await _uow.ArticleRepository.InsertAsync(new Article
            {
                Description = request.Description,
                FundingCollected = request.FundingCollected,
                FundingAmount = request.FundingAmount,
                Status = Status.PENDING,
                OwnerId = user.UserId,
                CoverImage = coverImage,
                Title = request.Title,
                Regime = request.Regime!=null? (Regime)Enum.Parse(typeof(Regime), request.Regime) : null,
                Formats = request.Formats?.Select(x => (Format)Enum.Parse(typeof(Format), x))?.ToList(),
                OtherFormat = request.OtherFormat,
                IsFundingRequest = request.IsFundingRequest,
                ThemeId = request.ThemeId,
                Resources = request.Resources,
                OtherResource = request.OtherResource,
                ProposalId = request.ProposalId,
                DescriptionProposition = request.DescriptionProposition,
                TokenUri = request.TokenUri,
                TokenId = request.TokenId,
                StartDate = request.StartDate
            });

            // Documents are attached through the ArticleDocuments navigation rather than inserted
            // separately, so the Complete below saves them together with the article.
            foreach (var req in request.Documents)
            {
                string path = null;
                var file = FileManager.Serialize(req.ContentBase64);
                if (file != null)
                {
                    string filename = Guid.NewGuid().ToString() + "." + file.Extension;
                    await FileManager.Upload(file.Base64, Constants.DOCUMENT_FOLDER, filename);
                    path = Constants.DOCUMENT_FOLDER + "/" + filename;
                }
                article.ArticleDocuments.Add(new Document
                {
                    Name = req.Name,
                    SourceUrl = req.SourceUrl,
                    Path = path,
                    Type = DocumentType.ARTICLE
                });
                path = null;
            }

            // The single Complete for article and documents. The Id check after it decides whether
            // the committee is told at all.
            _uow.Complete();

            if (article.Id > 0)
            {
                var mailContent = _mailingService.CreateMailContent(article, NotificationType.PROJECT_SUBMISSION,true);
                // Recipients are committee members not soft-deleted. Their emails are joined with
                // commas into one EmailReceivers string, so the committee receives a single
                // scheduled mail.
                var receivers = await _uow.UserRepository.FindByWhereAsync(u => u.Role ==Role.SCIENTIFICCOMMITTEE && !u.DeletedAt.HasValue);
                var sender= await _uow.UserRepository.FindByConditionAsync(u => u.UserId.Equals(user.UserId));
                await _mailingService.InsertNewMail(new ScheduledMailCreateRequest
                {
                    Subject = mailContent.Subject,
                    Content = mailContent.Content,
                    NameSender = _appSettings.MailSettings.DisplayName,
                    EmailSender = _appSettings.MailSettings.EmailNoReply,
                    EmailReceivers = string.Join(",", receivers.Select(u=>u.Email).ToList())
                });

                var notifContent = _mailingService.CreateNotifContent(article, NotificationType.PROJECT_SUBMISSION);
               
                // One notification per committee member, each with category PROJECT_SUBMISSION and
                // the caller as sender.
                await _notificationService.SaveRange(receivers.Select(r => new CreateNotificationRequest
                {
                    Subject = notifContent.Subject,
                    Content = notifContent.Content,
                    Category = NotificationCategory.PROJECT_SUBMISSION,
                    ArticleId = article.Id,
                    SenderId = user.UserId,
                    ReceiverId = r.UserId
                }).ToList());
                await _hubContext.Clients.Group(Role.SCIENTIFICCOMMITTEE.ToString()).SendAsync(Constants.OnProjectSubmission, new { ArticleId = article.Id });
            }
            return ArticleAssembler.ToArticleDto(article, true);
        }
        /// <summary>
        /// Stores media sent within one request, where each entry is either one whole file or
        /// several parts in MorceauxFiles. Audio and video are converted to HLS. One Document row
        /// is added per stored entry, and all rows are saved by a single Complete at the end.
        /// </summary>
        public async Task<bool> Upload(UserIdentity user, long id, UploadFilesRequest request)
        {
            try
            {
                // The requested formats and the files are validated together. Any mismatch aborts
                // the whole request with FORMAT_NOT_SUPPORDTED before anything is written.
                bool fileValide = Utils.IsValidFormatsAndFiles(request.Formats, request.Files);
                if (!fileValide) throw new Exception("FORMAT_NOT_SUPPORDTED");
                foreach (var parts in request.Files)
                {
                    // Entries whose MorceauxFiles is null or empty are skipped without error.
                    if (parts.MorceauxFiles != null && parts.MorceauxFiles.Count() > 0)
                    {
                        string folder = _appSettings.StreamFolder;
                        var file = parts.MorceauxFiles.FirstOrDefault();
                        // The extension comes from the first part's FileName. The GUID name is
                        // shared by all parts of the entry, so the multi-part overload below
                        // writes them into one file.
                        string filename = Guid.NewGuid().ToString() + Path.GetExtension(file.FileName);
                        
                        if (parts.MorceauxFiles.Count() == 1)
                        {
                            await FileManager.Upload(file, folder, filename);
                        }
                        else
                        {
                            await FileManager.Upload(parts.MorceauxFiles, folder, filename);
                        }
                        string path = folder + "/" + filename;
                        // Media is detected from the stored path. For article 42 a video becomes
                        // index_42_video under StreamFolder/stream. The uploaded original is
                        // deleted once converted, and the document then points at the index path
                        // returned by ConvertToHls.
                        if (FileManager.IsVideo(path) || FileManager.IsAudio(path))
                        {
                            string fileType = FileManager.IsVideo(path) ? "video" : "audio";
                            string streamFilName = $"index_{id}_{fileType}";
                            string hlsOutputDir = Path.Combine(folder, "stream/"+streamFilName);
                            // CreateDirectory does nothing when the folder already exists, so an
                            // earlier stream folder for the same article and type is reused as it
                            // is here. ConcatFile clears it instead.
                            Directory.CreateDirectory(hlsOutputDir);
                            
                            var indexPath= await FileManager.ConvertToHls(path, hlsOutputDir,streamFilName);
                            if (System.IO.File.Exists(path))
                            {
                                System.IO.File.Delete(path);
                            }
                            path = indexPath;
                            filename = $"index_{id}_{fileType}"; 
                        }

                        // For media, Name is the stream name rather than the GUID file name. Other
                        // files keep the GUID name and a StreamFolder/filename path.
                        await _uow.DocumentRepository.InsertAsync(new Document
                        {
                            Name = filename,
                            Path = path,
                            Type = DocumentType.ARTICLE,
                            ArticleId = id
                        });
                    }
                }
                _uow.Complete();
                return true;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Stores one chunk of a chunked upload on disk only, without database changes. Article 42
        /// with format "MP4" lands in WebRootPath/TempPartFile_article_42_mp4, the folder
        /// ConcatFile later reads.
        /// </summary>
        public async Task<bool> UploadByPart(UserIdentity user, long id, UploadArticleFilesByPartRequest request)
        {
            try
            {
                // Lower-casing makes "MP4" and "mp4" share one temp folder, which must match the
                // lower-cased format that ConcatFile receives.
                string format = request.Formats.ToLower();
                bool fileValide = Utils.IsValidFileType(request.File, format);
                if (!fileValide) throw new Exception("FORMAT_NOT_SUPPORDTED");
                var folder = _env.WebRootPath;
                string tempFolder = $"{folder}/TempPartFile_article_{id}_{format}";
                // Backslashes become slashes before GetFileName, so a client path such as
                // "dir\part3" reduces to "part3" on any OS. Empty names, "." and ".." are rejected
                // so the chunk stays inside the temp folder. ConcatFile expects chunk names part1
                // to partN.
                string partName = Path.GetFileName(request.File.FileName?.Replace('\\', '/'));
                if (string.IsNullOrEmpty(partName) || partName == "." || partName == "..") throw new Exception("INVALID_FILE_NAME");
                await FileManager.Upload(request.File, tempFolder, partName);
                return true;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Merges the chunks that UploadByPart stored for this article and format into one file in
        /// Temp_article_{id}_{format}. If the result is audio or video, it is converted to HLS and
        /// the article's VideoUrl or AudioUrl is set. No Document row is created here.
        /// </summary>
        public async Task<bool> ConcatFile(UserIdentity user, long id, ConcatFileRequest request)
        {
            try
            {
                string format = request.Formats.ToLower();
                var folder = _env.WebRootPath;
                // GetFileName strips any directory part from Extension. The extension is expected
                // without a leading dot because one is added, so "mp4" gives "<guid>.mp4".
                string filename = Guid.NewGuid().ToString() + "." + Path.GetFileName(request.Extension);
                string tempInputFolder = $"{folder}/TempPartFile_article_{id}_{format}";
                string tempOutputFolder = $"{folder}/Temp_article_{id}_{format}";
                // crée le dossier s'il n'existe pas
                if (!Directory.Exists(tempOutputFolder)) Directory.CreateDirectory(tempOutputFolder);
                string outpuFilname = Path.Combine(tempOutputFolder, filename);
                // Directory.GetFiles throws DirectoryNotFoundException when no chunk was uploaded
                // for this id and format, since the temp folder then does not exist.
                string[] files = Directory.GetFiles(tempInputFolder);
                using (FileStream finalStream = new FileStream(outpuFilname, FileMode.Create))
                {
                    // Only the number of files is taken from the folder. Parts are then opened by
                    // name, part1 up to partN, and appended in numeric order. With three chunks
                    // named part1, part2 and part3 the order is 1, 2, 3, and any chunk with
                    // another name makes FileMode.Open throw FileNotFoundException.
                    for (int i = 1; i <= files.Length; i++)
                    {
                        string partPath = Path.Combine(tempInputFolder, $"part{i}");
                        using (FileStream partStream = new FileStream(partPath, FileMode.Open))
                        {
                            partStream.CopyTo(finalStream);
                        }
                    }
                }
                // On supprime le dossier temporaire une fois la fusion terminee
                if (Directory.Exists(tempInputFolder))
                {
                    // Deleting recursively removes every chunk, so a retry after this point needs
                    // all parts uploaded again.
                    Directory.Delete(tempInputFolder, true);
                }
                // --- Traitement HLS ---
                if (FileManager.IsVideo(outpuFilname) || FileManager.IsAudio(outpuFilname))
                {
                    string fileType = FileManager.IsVideo(outpuFilname) ? "video" : "audio";
                    string streamFilName = $"index_{id}_{fileType}";
                    string streamFolder = _appSettings.StreamFolder;
                    // The stream folder name depends only on article id and media type. A new
                    // upload of the same type therefore replaces the earlier stream for that
                    // article.
                    string hlsOutputDir = Path.Combine(streamFolder, "stream/" + streamFilName);
                    // Si le dossier existe deja, on le supprime pour s'assurer que l'ancienne version de .m3u8 ne posera pas de problemes dans la nouvelle video
                    if (Directory.Exists(hlsOutputDir))
                    {
                        Directory.Delete(hlsOutputDir, true);
                    }
                    Directory.CreateDirectory(hlsOutputDir);
                    //On convertit la fusion en segments HLS (.ts) et index.m3u8
                    string indexPath = await FileManager.ConvertToHls(outpuFilname, hlsOutputDir, streamFilName);
                    // On peut supprimer la fusion des morceaux dans tempOutputFolder SANS DETRUIRE hlsOutputDir

                    if (Directory.Exists(tempOutputFolder))
                    {
                        Directory.Delete(tempOutputFolder, true);
                    }

                    //On pointe outputFilename vers index.m3u8, qu'on va stocker en base
                    outpuFilname = indexPath;
                    filename = $"index_{id}_{fileType}";

                    var article = await _uow.ArticleRepository.GetAsync(id);
                    // Mettre a jour l'URL sur l'entite Article selon  type :
                    if (fileType == "video")
                    {
                        // The stored URL is built from the stream name, not from indexPath, and is
                        // relative to the stream root. For article 42 audio the line below gives
                        // stream/index_42_audio/index_42_audio.m3u8.
                        article.VideoUrl = $"stream/{streamFilName}/{streamFilName}.m3u8";
                    }
                    if (fileType == "audio")
                    {
                        article.AudioUrl = $"stream/{streamFilName}/{streamFilName}.m3u8";
                    }
                    var updated= _uow.ArticleRepository.Update(article);


                }
                // Persists the URL change staged by Update above. When the file was not media,
                // there is nothing staged for this article.
                _uow.Complete();
                return true;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Soft-deletes by stamping DeletedAt. Any status ordered after PUBLISHED in the Status
        /// enum is refused with UnauthorizedAccessException, and a missing article gives
        /// ARTICLE_NOT_FOUND.
        /// </summary>
        public async Task<bool> Delete(long id)
        {
            var article = await _uow.ArticleRepository.GetAsync(id);
            if (article == null) throw new Exception("ARTICLE_NOT_FOUND");
            if (article.Status > Status.PUBLISHED) throw new UnauthorizedAccessException("DELETE_NOT_AUTHORIZED");
            article.DeletedAt = DateTime.UtcNow;
            bool ok= _uow.ArticleRepository.Update(article);
            _uow.Complete();
            return ok;
        }
        /// <summary>
        /// Following is the existence of a Follower row for this user and article. The first call
        /// inserts it and the next call removes it, so repeated calls alternate. The method returns
        /// true unless saving throws.
        /// </summary>
        public async Task<bool> ToggleFollow(UserIdentity user, long id)
        {
            try
            {
                var follow = await _uow.FollowerRepository.FindByConditionAsync(f => f.ArticleId == id && f.UserId == user.UserId);
                if (follow == null)
                {
                    follow = await _uow.FollowerRepository.InsertAsync(new Follower
                    {
                        ArticleId = id,
                        UserId = user.UserId
                    });
                }
                else
                {
                    _uow.FollowerRepository.Delete(follow);
                }
                _uow.Complete();
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<ArticleDto> Get(UserIdentity user, long id)
        {
            // GetById may return null, and the null is handed to the assembler unchanged.
            var article = await _uow.ArticleRepository.GetById(id);
            // Extra detail is requested for SCIENTIFICCOMMITTEE and any role ordered after it in
            // the Role enum.
            return ArticleAssembler.ToArticleDto(article, user.Role >= Role.SCIENTIFICCOMMITTEE);
        }
        public async Task<PaginationResult<ArticleLightDto>> GetAll(UserIdentity user, ListArticleRequest request)
        {
            var articles = await _uow.ArticleRepository.GetAllAsync(user, request);
            return ArticleAssembler.ToArticleLightDto(articles, user);
        }
        public async Task<IEnumerable<CommentDto>> GetAllComment(UserIdentity userIdentity, long id)
        {
            var comments = await _uow.CommentRepository.GetAllOfArticle(id);
            return ArticleAssembler.ToCommentDto(comments, userIdentity.UserId);
           

        }
        /// <summary>
        /// Edits an article. The requested status only selects the branch and the notification;
        /// article.Status itself is never changed here. DRAFT writes title, description, cover and
        /// new sources into draft storage and leaves the live values alone. Any other status
        /// overwrites the live values and promotes draft sources.
        /// </summary>
        public async Task<bool> Update(UserIdentity user, long id, UpdateArticleRequest request)
        {
            try
            {
                // Parsing comes first, so an unknown status name throws before the article is
                // loaded or checked.
                var status = (Status)Enum.Parse(typeof(Status), request.Status);
                var article = await _uow.ArticleRepository.GetById(id);
                // Allowed for the article's owner or for SCIENTIFICCOMMITTEE and higher roles.
                // Anyone else gets NOT_AUTHORIZED.
                if (article.OwnerId != user.UserId &&  user.Role< Role.SCIENTIFICCOMMITTEE)
                {
                    throw new UnauthorizedAccessException("NOT_AUTHORIZED");
                }
                article.UpdatedAt = DateTime.UtcNow;
                // Formats are replaced in both branches, and a request without Formats clears the
                // list to null.
                article.Formats = request.Formats?.Select(x => (Format)Enum.Parse(typeof(Format), x))?.ToList();
                if (status.Equals(Status.DRAFT))
                {
                    article.TitleDraft = request.Title;
                    article.DescriptionDraft = request.Description;
                    if (request.CoverBase64 != null)
                    {
                        var file = FileManager.Serialize(request.CoverBase64);
                        if (file != null && file.Base64 != null)
                        {
                            // The previous draft cover file is removed after the new one is
                            // written, so at most one draft cover file per article is kept on
                            // disk.
                            string oldCover = article.CoverImageDraft;
                            string filename = Guid.NewGuid().ToString() + "." + file.Extension;
                            await FileManager.Upload(file.Base64, _env.WebRootPath, filename);
                            article.CoverImageDraft = filename;
                            FileManager.Delete(_env.WebRootPath + "/" + oldCover);
                        }
                    }
                    var documentsDraftToAdd = new List<Document>();
                    // Each draft save appends new ARTICLESOURCEDRAFT rows and never removes
                    // earlier ones, so two draft saves with two sources each leave four draft
                    // documents until publication.
                    foreach (var req in request.Sources)
                    {
                        string path = null;
                        var file = FileManager.Serialize(req.ContentBase64);
                        if (file != null)
                        {
                            string filename = Guid.NewGuid().ToString() + "." + file.Extension;
                            await FileManager.Upload(file.Base64, Constants.DOCUMENT_FOLDER, filename);
                            path = Constants.DOCUMENT_FOLDER + "/" + filename;
                        }
                        documentsDraftToAdd.Add(new Document
                        {
                            Name = req.Name,
                            SourceUrl = req.SourceUrl,
                            Path = path,
                            CreatedAt = DateTime.UtcNow,
                            ArticleId = article.Id,
                            Type = DocumentType.ARTICLESOURCEDRAFT
                        });
                        path = null;
                    }
                    if (documentsDraftToAdd != null && documentsDraftToAdd.Any())
                        await _uow.DocumentRepository.InsertRangeAsync(documentsDraftToAdd);
                }
                else
                {
                    article.Title = request.Title;
                    article.TitleDraft = null;
                    article.Description = request.Description;
                    article.DescriptionDraft = null;
                    // Promotion deletes every live ARTICLESOURCE row and retypes the draft rows as
                    // live. When there are no drafts, the live sources are still deleted. Unlike
                    // UpdateStatus, CoverImageDraft is not promoted in this branch.
                    var documentsDraft = article.ArticleDocuments.Where(a => a.Type == DocumentType.ARTICLESOURCEDRAFT).ToList();
                    var documentsToSubstitute = article.ArticleDocuments.Where(a => a.Type == DocumentType.ARTICLESOURCE).ToList();
                    _uow.DocumentRepository.DeleteRange(documentsToSubstitute);
                    if (documentsDraft.Any())
                    {
                        foreach (var document in documentsDraft)
                        {
                            document.Type = DocumentType.ARTICLESOURCE;
                        }
                        _uow.DocumentRepository.UpdateRange(documentsDraft);
                    }
                    if (request.CoverBase64 != null)
                    {
                        var file = FileManager.Serialize(request.CoverBase64);
                        if (file != null && file.Base64 != null)
                        {
                            string oldCover = article.CoverImage;
                            string filename = Guid.NewGuid().ToString() + "." + file.Extension;
                            await FileManager.Upload(file.Base64, _env.WebRootPath, filename);
                            article.CoverImage = filename;
                            FileManager.Delete(_env.WebRootPath + "/" + oldCover);
                        }
                    }
                }
                
                var updated=_uow.ArticleRepository.Update(article);
                // These fields are written on every call in both branches and become null when the
                // request omits them.
                article.ProposalId = request.ProposalId;
                article.DescriptionProposition = request.DescriptionProposition;
                article.TokenUri = request.TokenUri;
                article.TokenId = request.TokenId;
                article.StartDate = request.StartDate;
                _uow.Complete();

                // Followers are notified when the requested status is APPROVED (type
                // PROJECT_VALIDATED) or PUBLISHED (type NEW_PUBLISH_ARTICLE). The article owner is
                // recorded as the sender.
                if (status.Equals(Status.APPROVED) || status.Equals(Status.PUBLISHED))
                {

                    var notifPublishContent = _mailingService.CreateNotifContent(article, status.Equals(Status.APPROVED)? NotificationType.PROJECT_VALIDATED: NotificationType.NEW_PUBLISH_ARTICLE);
                    var receivers = await _uow.FollowerRepository.FindByWhereAsync(u => u.ArticleId.Equals(article.Id));
                    await _notificationService.SaveRange(receivers.Select(receiver => new CreateNotificationRequest
                    {
                        Subject = notifPublishContent.Subject,
                        Content = notifPublishContent.Content,
                        Category = NotificationCategory.INFORMATION,
                        ArticleId = article.Id,
                        ReceiverId = receiver.UserId,
                        SenderId = article.OwnerId
                    }).ToList());
                }
                // Broadcast after every successful save, whatever branch ran. The method returns
                // the repository's Update result, not the Complete outcome.
                await _hubContext.Clients.Group(Role.USER.ToString()).SendAsync(Constants.OnArticleUpdate, new { ArticleId = article.Id });
                return updated;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Records a confirmed Stripe payment as support for the article and adds the amount to
        /// FundingCollected. It then mails and notifies the owner and broadcasts OnUserFinance.
        /// </summary>
        public async Task<bool> FinanceArticle(UserIdentity user,long id, FinanceRequest request)
        {
            try
            {
               
                var article = await _uow.ArticleRepository.GetAsync(id);
                if (article == null) throw new Exception("ARTICLE_NOT_FOUND");
                // A payment intent already stored on a Supporter row is refused before Stripe is
                // contacted, so one payment cannot be counted twice.
                var spr = await _uow.SupporterRepository.FindByConditionAsync(p => p.StripePaymentId.Equals(request.PaymentIntentId));
                if (spr != null) throw new Exception("PAYMENT_ALREADY_DONE");

                // Throws unless Stripe reports the intent as succeeded, so nothing is saved for
                // unfinished or unknown payments.
                var paymentIntent =await CheckPaymentAsync(request.PaymentIntentId);

                // Stripe amounts are in the smallest currency unit, so dividing by 100 converts
                // them. An intent of 2550 stores FundAmount 25.5, and the same value is added to
                // FundingCollected below.
                var support = await _uow.SupporterRepository.InsertAsync(new Supporter
                {
                    UserId = user.UserId,
                    ArticleId = id,
                    FundAmount = paymentIntent.Amount / 100f,
                    StripePaymentId = paymentIntent.Id
                });

                //message au porteur de projet en attente de finance
                article.FundingCollected += (paymentIntent.Amount / 100f);
                _uow.ArticleRepository.Update(article);
                _uow.Complete();
                // Owner is loaded after Complete because its email is the only mail recipient.
                _uow.Load(article, ar => ar.Owner);
                var mailContent = _mailingService.CreateMailContent(article, NotificationType.SUPPORT_FUNDING,true);
                await _mailingService.InsertNewMail(new ScheduledMailCreateRequest
                {
                    Subject = mailContent.Subject,
                    Content = mailContent.Content,
                    NameSender = _appSettings.MailSettings.DisplayName,
                    EmailSender = _appSettings.MailSettings.EmailNoReply,
                    EmailReceivers = article.Owner.Email
                });


                // User and Article on the supporter are loaded for the notification builder. This
                // notification has no SenderId.
                _uow.Load(support, su => su.User);
                _uow.Load(support, su => su.Article);
                var notifContent = _mailingService.CreateNotifContent(support, NotificationType.SUPPORT_FUNDING);
                await _notificationService.Save(new CreateNotificationRequest
                {
                    Subject = notifContent.Subject,
                    Content = notifContent.Content,
                    Category = NotificationCategory.INFORMATION,
                    ArticleId = article.Id,
                    ReceiverId = article.OwnerId
                });

                await _hubContext.Clients.Group(Role.USER.ToString()).SendAsync(Constants.OnUserFinance, new { ArticleId = article.Id });
                return support.Id > 0;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Files a request for the person named in the request to contribute to an article. The
        /// calling user is recorded as UserId, and the article owner is mailed and notified. One
        /// contribution per article and email is allowed.
        /// </summary>
        public async Task<bool> SendRequestContribution(UserIdentity user,long articleId, ContributionRequest request)
        {
            try
            {
                // Duplicates are detected by article plus exact email. A different letter case
                // counts as a different email here.
                var co= await _uow.ContributorRepository.FindByConditionAsync(u => u.ArticleId.Equals(articleId) && u.Email.Equals(request.Email));

                if (co!=null) throw new Exception("USER_ALREADY_CONTRIBUTOR");

                co = new Contributor()
                {
                    ArticleId = articleId,
                    UserId = user.UserId,
                    Resource = request.Resource,
                    Fullname = request.Fullname,
                    Email = request.Email,
                    Links = request.Links,
                };

                foreach (var req in request.Documents)
                {
                    string pathDoc = null;
                    // Unlike the comment and article uploads, an empty ContentBase64 skips
                    // Serialize, and the document is saved with only Name and SourceUrl.
                    if (!string.IsNullOrEmpty(req.ContentBase64))
                    {
                        var file = FileManager.Serialize(req.ContentBase64);
                        if (file != null)
                        {
                            string filename = Guid.NewGuid().ToString() + "." + file.Extension;
                            await FileManager.Upload(file.Base64, Constants.DOCUMENT_FOLDER, filename);
                            pathDoc = Constants.DOCUMENT_FOLDER + "/" + filename;
                        }
                    }

                    co.ContributorDocuments.Add(new Document
                    {
                        Name = req.Name,
                        SourceUrl = req.SourceUrl,
                        Path = pathDoc,
                        CreatedAt = DateTime.UtcNow,
                        Type = DocumentType.CONTRIBUTION,
                        ArticleId = articleId
                    });
                    pathDoc = null;
                }
                co = await _uow.ContributorRepository.InsertAsync(co);
                _uow.Complete();
                // Loaded in this order because Owner is reached through Article. The mail and
                // notification below use co.Article.Owner.Email, co.Article.OwnerId and co.User.
                _uow.Load(co, us => us.Article);
                _uow.Load(co.Article, us => us.Owner);
                _uow.Load(co, us => us.User);
                var mailContent = _mailingService.CreateMailContent(co,NotificationType.ARTICLE_CONTRIBUTOR_REQUEST,true);
                await _mailingService.InsertNewMail(new ScheduledMailCreateRequest
                {
                    Subject = mailContent.Subject,
                    Content = mailContent.Content,
                    NameSender = _appSettings.MailSettings.DisplayName,
                    EmailSender = _appSettings.MailSettings.EmailNoReply,
                    EmailReceivers = co.Article.Owner.Email
                });
                var notifContent = _mailingService.CreateNotifContent(co, NotificationType.ARTICLE_CONTRIBUTOR_REQUEST);
                await _notificationService.Save(new CreateNotificationRequest
                {
                    Subject = notifContent.Subject,
                    Content = notifContent.Content,
                    Category = NotificationCategory.INFORMATION,
                    ArticleId = co.ArticleId,
                    ReceiverId = co.Article.OwnerId,
                    SenderId = user.UserId
                });
                await _hubContext.Clients.Group(Role.USER.ToString()).SendAsync(Constants.OnUserContribute, new { ArticleId = co.ArticleId });
                return co.Id > 0;
            }
            catch (Exception ex)
            {
                // A database error whose inner message contains the index marker checked below is
                // reported as USER_ALREADY_CONTRIBUTOR, covering duplicates that the lookup above
                // did not catch. All other errors propagate unchanged.
                if (ex.InnerException != null && ex.InnerException.Message.Contains("IX_")) throw new Exception("USER_ALREADY_CONTRIBUTOR");
                throw;
            }
        }
        /// <summary>
        /// Sets a contribution's status. Only PENDING, APPROVED and REJECTED are accepted, and only
        /// the article owner or SCIENTIFICCOMMITTEE and higher roles may set it. No one is
        /// notified.
        /// </summary>
        public async Task<bool> UpdateContributionStatus(UserIdentity user,long contributionId, UpdateStatusRequest request)
        {
            try
            {
                var status = new List<Status>() { Status.PENDING, Status.APPROVED, Status.REJECTED };

                // Enum.Parse throws for an unknown name before the allowed-list check. A valid
                // name outside the list, such as PUBLISHED, yields INVALID_STATUS.
                var isValidStatus = status.Contains((Status)Enum.Parse(typeof(Status), request.Status));

                if (!isValidStatus) throw new Exception("INVALID_STATUS");

                var co = await _uow.ContributorRepository.GetByIdAsync(contributionId);

                if (co == null) throw new Exception("CONTRIBUTOR_REQUEST_NOT_FOUND");

                // co.Article is read directly, so GetByIdAsync has to return the contribution with
                // its Article.
                if (!co.Article.OwnerId.Equals(user.UserId) && user.Role< Role.SCIENTIFICCOMMITTEE)
                    throw new UnauthorizedAccessException("UNAUTHORIZED");

                co.Status= (Status)Enum.Parse(typeof(Status), request.Status);
                co.UpdatedAt = DateTime.UtcNow;
               var ok= _uow.ContributorRepository.Update(co);
                _uow.Complete();
                return ok;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<IEnumerable<ThemeDto>> GetAllThemes()
        {
           var themes= await _uow.ThemeRepository.GetAll();
            return ArticleAssembler.ToThemeDto(themes);
        }

        /// <summary>
        /// Changes an article's status with role rules. Moving to PUBLISHED or FINISHED promotes
        /// the drafts. When the status actually changed, the owner is told about approval or
        /// rejection, followers about approval or publication, and the USER group gets
        /// OnArticleStatusChange.
        /// </summary>
        public async Task<bool> UpdateStatus(UserIdentity user, long id, UpdateStatusRequest request)
        {
            var article = await _uow.ArticleRepository.GetById(id);
            // Compares the requested name with the current status name before the null check; the
            // ?. avoids a crash here. Requesting the current status gives false, which later
            // suppresses all notifications.
            bool statusChange = !request.Status.Equals(article?.Status.ToString());
            if (article == null) throw new Exception("PROJECT_NOT_FOUND");
            var status = (Status)Enum.Parse(typeof(Status), request.Status);
            // A DRAFT request returns true without saving anything.
            if (status.Equals(Status.DRAFT)) return true;

            // For roles below SCIENTIFICCOMMITTEE, the caller must own the article and may not
            // approve or reject. A target ordered after PUBLISHED is allowed only from APPROVED,
            // DRAFT, PUBLISHED or FINISHED, so a PENDING article cannot move there.
            if (user.Role < Role.SCIENTIFICCOMMITTEE)
            {
                if (!article.OwnerId.Equals(user.UserId)) throw new UnauthorizedAccessException("NOT_AUTHORIZED");
                if (status.Equals(Status.APPROVED) || status.Equals(Status.REJECTED))  throw new UnauthorizedAccessException("NOT_AUTHORIZED");
                if (article.Status != Status.APPROVED && article.Status != Status.DRAFT && article.Status != Status.PUBLISHED && article.Status != Status.FINISHED && status > Status.PUBLISHED)
                    throw new UnauthorizedAccessException("NOT_AUTHORIZED");
            }
            if (status.Equals(Status.PUBLISHED) || status.Equals(Status.FINISHED))
            {
                // The ?? keeps the live value when no draft exists, so publishing with only a
                // draft title leaves description and cover unchanged. The live sources are always
                // replaced as in Update.
                article.Title = article.TitleDraft ?? article.Title;
                article.Description = article.DescriptionDraft ?? article.Description;
                article.CoverImage = article.CoverImageDraft ?? article.CoverImage;
                article.TitleDraft = null;
                article.DescriptionDraft = null;
                article.CoverImageDraft = null;
                var documentsDraft = article.ArticleDocuments.Where(a => a.Type == DocumentType.ARTICLESOURCEDRAFT).ToList();
                var documentsToSubstitute = article.ArticleDocuments.Where(a => a.Type == DocumentType.ARTICLESOURCE).ToList();
                _uow.DocumentRepository.DeleteRange(documentsToSubstitute);
                if (documentsDraft.Any())
                {
                    foreach (var document in documentsDraft)
                    {
                        document.Type = DocumentType.ARTICLESOURCE;
                    }
                    _uow.DocumentRepository.UpdateRange(documentsDraft);
                }
            }
            article.Status = (Status)Enum.Parse(typeof(Status), request.Status);
            bool ok = _uow.ArticleRepository.Update(article);
            _uow.Complete();
            // The single & evaluates both operands. Notifications run only when the save succeeded
            // and the status differs from the one stored before.
            if (ok & statusChange)
            {
                NotificationType nt = NotificationType.NONE;
                // The requested name decides the owner message. APPROVED and REJECTED send a mail
                // and a PROJECT notification, and every other status leaves nt at NONE and sends
                // nothing to the owner.
                if(request.Status.Equals(Status.APPROVED.ToString()))
                    nt= NotificationType.PROJECT_VALIDATED;
                else if (request.Status.Equals(Status.REJECTED.ToString()))
                    nt = NotificationType.PROJECT_REJECTED;
                if(!nt.Equals(NotificationType.NONE))
                {
                    var mailContent = _mailingService.CreateMailContent(article, nt, true);
                    await _mailingService.InsertNewMail(new ScheduledMailCreateRequest
                    {
                        Subject = mailContent.Subject,
                        Content = mailContent.Content,
                        NameSender = _appSettings.MailSettings.DisplayName,
                        EmailSender = _appSettings.MailSettings.EmailNoReply,
                        EmailReceivers = article.Owner.Email
                    });
                    var notifContent = _mailingService.CreateNotifContent(article, nt);
                    await _notificationService.Save(new CreateNotificationRequest
                    {
                        Subject = notifContent.Subject,
                        Content = notifContent.Content,
                        Category = NotificationCategory.PROJECT,
                        ArticleId = article.Id,
                        ReceiverId = article.OwnerId,
                        SenderId = user.UserId
                    });
                }
                // Followers get NEW_PUBLISH_ARTICLE for both APPROVED and PUBLISHED, while Update
                // uses PROJECT_VALIDATED for APPROVED.
                if (status.Equals(Status.APPROVED) || status.Equals(Status.PUBLISHED))
                {

                    var notifPublishContent = _mailingService.CreateNotifContent(article, NotificationType.NEW_PUBLISH_ARTICLE);
                    var receivers = await _uow.FollowerRepository.FindByWhereAsync(u => u.ArticleId.Equals(article.Id));
                    await _notificationService.SaveRange(receivers.Select(receiver => new CreateNotificationRequest
                    {
                        Subject = notifPublishContent.Subject,
                        Content = notifPublishContent.Content,
                        Category = NotificationCategory.PROJECT,
                        ArticleId = article.Id,
                        ReceiverId = receiver.UserId,
                        SenderId = article.OwnerId
                    }).ToList());
                }
                await _hubContext.Clients.Group(Role.USER.ToString()).SendAsync(Constants.OnArticleStatusChange, new { ArticleId = article.Id });
                
            }
            return ok;
        }

        /// <summary>
        /// Reports either a comment or an annotation item, and isComment decides which one id
        /// refers to. The report starts as PENDING, the article owner is notified and the MODERATOR
        /// group gets OnArticleOwnerSignal.
        /// </summary>
        public async Task<bool> SignalCommentOrAnnotation(UserIdentity user, long id, CreateSignalementRequest request, bool isComment = true)
        {
            try
            {
                var signalement = new Signalement
                {
                    AutreRaison = request.AutreRaison,
                    RaisonSignalement = (ReportingReason)Enum.Parse(typeof(ReportingReason), request.Raison),
                    UserId = user.UserId,
                    Statut = ReportingStatus.PENDING
                };
                if (isComment)
                    signalement.CommentId = id;
                else
                    signalement.AnnotationItemId = id; //for annotation

                var s = await _uow.SignalementRepository.InsertAsync(signalement);
                _uow.Complete();

                // LoadData runs after Complete to fill the navigation chain used below:
                // Comment.Article, or AnnotationItem.Annotation.Article.
                _uow.SignalementRepository.LoadData(s);

                long articleId = 0;
                string receiverId;
                if(isComment) {
                    articleId = s.Comment.ArticleId;
                    receiverId =s.Comment.Article.OwnerId;
                }
                else {
                    articleId = s.AnnotationItem.Annotation.ArticleId;
                    receiverId = s.AnnotationItem.Annotation.Article.OwnerId;
                }

                var notifContent = _mailingService.CreateNotifContent(signalement, NotificationType.SIGNALEMENT_REQUEST);
                // The notification receiver is taken from a fresh load of the article found
                // through the reported item.
                var article = await _uow.ArticleRepository.GetAsync(articleId);
                await _notificationService.Save(new CreateNotificationRequest
                {
                    Subject = notifContent.Subject,
                    Content = notifContent.Content,
                    Category = NotificationCategory.INTERATION,
                    ArticleId = articleId,
                    SenderId = user.UserId,
                    ReceiverId = article.OwnerId
                });

                await _hubContext.Clients.Group(Role.MODERATOR.ToString()).SendAsync(Constants.OnArticleOwnerSignal, new { ArticleId = articleId });
                return s.Id > 0;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Moves a PENDING report to APPROVED or REJECTED, notifies the user who filed it and
        /// broadcasts OnSignalStatusChange to the USER group. A report already processed is
        /// refused, so each report is decided once.
        /// </summary>
        public async Task<bool> ApproveOrRejectSignalement(UserIdentity user, long idSignalement, bool approve = true)
        {
            try
            {
                
                var signalement = await _uow.SignalementRepository.GetAsync(idSignalement);
                if (signalement == null) throw new Exception("REPORT_NOT_FOUND");
                if (signalement.Statut != ReportingStatus.PENDING) throw new Exception("REPORT_ALREADY_PROCESSED");
                NotificationType nt = NotificationType.SIGNALEMENT_APPROVED;
                if (approve)
                {
                    signalement.Statut = ReportingStatus.APPROVED;
                    nt = NotificationType.SIGNALEMENT_APPROVED;
                }
                else { 
                    signalement.Statut = ReportingStatus.REJECTED;
                    nt = NotificationType.SIGNALEMENT_REJECTED;
                }
                signalement.UpdatedAt = DateTime.UtcNow;
                var ok= _uow.SignalementRepository.Update(signalement);
                _uow.Complete();

                _uow.SignalementRepository.LoadData(signalement);

                long articleId = 0;
                // The article is found through the comment when CommentId is set, otherwise
                // through the annotation chain that LoadData filled.
                if (signalement.CommentId.HasValue)  articleId = signalement.Comment.ArticleId;
                else articleId = signalement.AnnotationItem.Annotation.ArticleId;

                // Notification and broadcast depend on the repository's Update result, which is
                // also what the method returns.
                if (ok)
                {
                    var notifContent = _mailingService.CreateNotifContent(signalement, nt);
                    await _notificationService.Save(new CreateNotificationRequest
                    {
                        Subject = notifContent.Subject,
                        Content = notifContent.Content,
                        Category = NotificationCategory.INTERATION,
                        ArticleId = articleId,
                        SenderId = user.UserId,
                        ReceiverId = signalement.UserId
                    });
                    await _hubContext.Clients.Group(Role.USER.ToString()).SendAsync(Constants.OnSignalStatusChange, new { ArticleId = articleId });
                }
                return ok;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<PaginationResult<ContributorLightDto>> GetAllContribution(UserIdentity user, ListContributionRequest request)
        {
            var contributors = await _uow.ContributorRepository.GetAllAsync(user, request);
            return ArticleAssembler.ToContributorLightDto(contributors);
        }

        public async Task<ContributorDto> GetContribution(UserIdentity userIdentity, long id)
        {
            var contributor = await _uow.ContributorRepository.GetByIdAsync(id);
            return ArticleAssembler.ToContributorDto(contributor);
        }
        /// <summary>
        /// Toggles a reaction stored as one row per user and comment and soft-deleted through
        /// DeletedAt. With no row, one is inserted. A removed row comes back with the new value.
        /// Sending the same value again removes it, and sending the other value switches like to
        /// dislike.
        /// </summary>
        public async Task<bool> LikeOrDislikeCommentaire(UserIdentity user, long comId, bool like = true)
        {
            var com= await _uow.LikeCommentaireRepository.FindByConditionAsync(a=> a.UserId == user.UserId && a.CommentId == comId);
            bool isCreatedOrUpdated = false;
            if (com == null)
            {
                com = await _uow.LikeCommentaireRepository.InsertAsync(new LikeCommentaire
                {
                    UserId = user.UserId,
                    CommentId = comId,
                    Like = like
                });
            }
            else
            {
                if(com.DeletedAt.HasValue) {
                    com.Like = like;
                    com.DeletedAt = null;
                }
                else {
                    // With an active like, calling with like = true stamps DeletedAt and removes
                    // it. Calling with like = false keeps the row and changes it to a dislike.
                    if (com.Like == like)
                        com.DeletedAt = DateTime.UtcNow;
                    else com.Like = like;
                }
                com.UpdatedAt = DateTime.UtcNow;
                isCreatedOrUpdated = _uow.LikeCommentaireRepository.Update(com);
            }
            _uow.Complete();
            // Any row with a positive Id after Complete gives true, so a failed Update result is
            // overridden whenever the row exists.
            if (com != null && com.Id > 0) isCreatedOrUpdated = true;
            // No payload is sent, so clients cannot tell which comment changed.
            await _hubContext.Clients.Group(Role.USER.ToString()).SendAsync(Constants.OnUserReactOnComment);
            return isCreatedOrUpdated;
        }

        /// <summary>
        /// Records one committee vote on an article. The vote that fills the configured committee
        /// size immediately sets APPROVED or REJECTED. Roles below SCIENTIFICCOMMITTEE, a closed
        /// window, a repeat voter or a full count are refused.
        /// </summary>
        public async Task<bool> VoteProject(UserIdentity user, long articleId, bool aproved, string comment)
        {
            if (user.Role < Role.SCIENTIFICCOMMITTEE) throw new UnauthorizedAccessException("NOT_AUTHORIZED");
            var article = await _uow.ArticleRepository.GetArticleVote(articleId);
            if (article == null) throw new Exception("ARTICLE_NOT_FOUND");

            // The window is measured from CreatedAt and closes at exactly seven days. An article
            // created 6 days 23 hours ago still accepts votes.
            var difference = DateTime.UtcNow - article.CreatedAt;
            if (difference >= TimeSpan.FromDays(7)) throw new Exception("VOTE_ALREADY_CLOSED");

            // With NbMaximumVotant = 5, nbMaxVote is 4. Up to four existing votes are accepted,
            // and a fifth existing vote reaches NUMBER_VOTES_REACHED.
            int nbMaxVote = _appSettings.NbMaximumVotant - 1;
            bool isDone = false;

            if(article.Votes.Count() <= nbMaxVote)
            {
                // True when this call casts the last allowed vote, for example the 5th of 5. The
                // status is then decided below.
                bool changeArticleStatus =article.Votes.Count() == nbMaxVote;

                if (article.Votes.Select(x=>x.UserId).Contains(user.UserId)) throw new Exception("USER_VOTE_ALREADY_DONE");
               
                Vote vote = new Vote
                {
                    UserId =user.UserId,
                    ArticleId = articleId,
                    IsAproved = aproved,
                    Comment = comment
                };
                vote =await _uow.VoteRepository.InsertAsync(vote);
                _uow.Complete();
                if (vote.Id > 0) {
                    isDone = true;
                    await _hubContext.Clients.Group(Role.SCIENTIFICCOMMITTEE.ToString()).SendAsync(Constants.OnVoting, new { ArticleId = article.Id });
                    // FirstOrDefault on the key-value pairs yields a default pair with a null Key
                    // when the owner is not connected. If the owner is connected, only the first
                    // matching connection receives the event.
                    var key = _socketService.Sockets.FirstOrDefault(s => s.Value.Equals(article.OwnerId)).Key;
                    if (key != null)
                        await _hubContext.Clients.Client(key).SendAsync(Constants.OnVoting, new { ArticleId = article.Id });
                }

                if (changeArticleStatus)
                {
                    // Reloaded so the vote just inserted is counted.
                    var finalArticleState = await _uow.ArticleRepository.GetArticleVote(articleId);
                    int nbAproved =  finalArticleState.Votes.Where(v => v.IsAproved).Count();
                    // Integer division sets a strict majority. With 5 voters the threshold is 5 /
                    // 2 + 1 = 3, so 3 approvals out of 5 approve and 2 reject. With 4 voters it is
                    // also 3.
                    bool isProjectAproved = nbAproved >= _appSettings.NbMaximumVotant / 2 + 1;
                    if (isProjectAproved)
                        finalArticleState.Status= Status.APPROVED;
                    else finalArticleState.Status = Status.REJECTED;
                    finalArticleState.UpdatedAt =DateTime.UtcNow;
                    isDone= _uow.ArticleRepository.Update(finalArticleState);
                    _uow.Complete();
                }
            }
            else
            {
                throw new Exception("NUMBER_VOTES_REACHED");
            }

            return isDone;
        }

        /// <summary>
        /// Decides every article the repository returns, using the votes cast so far. Approvals
        /// equal to or above rejections give APPROVED, so a 2–2 tie and an article with no votes
        /// are both approved. All changes are saved by one Complete.
        /// </summary>
        public async Task UpdateProjectStatusAfter7Days()
        {
            var allArticle = await _uow.ArticleRepository.ArticlesCreesIlYa7JoursOuPlus();
            foreach (var article in allArticle)
            {
                int nbAproved = article.Votes.Where(v => v.IsAproved).Count();
                int nbRejected = article.Votes.Where(v => !v.IsAproved).Count();
                if (nbAproved >= nbRejected)
                    article.Status= Status.APPROVED;
                else article.Status= Status.REJECTED;
                article.UpdatedAt = DateTime.UtcNow;
                _uow.ArticleRepository.Update(article);
            }
            
            _uow.Complete();
        }

        public async Task<bool> DeleteComment(UserIdentity user,long id)
        {
            // comment.Article is dereferenced, so GetById has to include the Article navigation.
            var comment= await _uow.CommentRepository.GetById(id);
            if(comment==null) throw new Exception("COMMENT_NOT_FOUND");
            // Only the article owner or SCIENTIFICCOMMITTEE and higher roles pass; the comment's
            // own author is not part of this check. Deletion is soft, through DeletedAt.
            if (comment.Article.OwnerId != user.UserId &&  user.Role< Role.SCIENTIFICCOMMITTEE)
                throw new UnauthorizedAccessException("UNAUTHORIZED");
            comment.DeletedAt = DateTime.UtcNow;
            var ok= _uow.CommentRepository.Update(comment);
            _uow.Complete();
            return ok;
        }

        public async Task<bool> DeleteSignal(UserIdentity user,long idSignal)
        {
            var signal = await _uow.SignalementRepository.GetById(idSignal);
            if (signal == null) throw new Exception("SIGNAL_NOT_FOUND");
            // The article comes from the reported comment, or from the annotation chain when there
            // is no comment. The owner or a committee-level role may then remove the report, and
            // unlike comment deletion the row is deleted outright.
            if ((signal.Comment?.Article ?? signal.AnnotationItem.Annotation.Article).OwnerId != user.UserId && user.Role< Role.SCIENTIFICCOMMITTEE)
                throw new UnauthorizedAccessException("UNAUTHORIZED");
            var ok= _uow.SignalementRepository.Delete(signal);
            _uow.Complete();
            return ok;
        }

        /// <summary>
        /// Sets the process-wide StripeConfiguration.ApiKey on every call before querying, then
        /// fetches the payment intent by id. Only an intent whose status is "succeeded" is
        /// returned. Any other status throws NO_PAYEMNT_INTENT_FOUND, and StripeException, for
        /// example for an unknown id, propagates to FinanceArticle.
        /// </summary>
        private async Task<PaymentIntent> CheckPaymentAsync(string paymentIntentId)
        {
            StripeConfiguration.ApiKey = _appSettings.PaymentSettings.StripeApiKey;
            var service = new PaymentIntentService();
            try
            {
                var paymentIntent = await service.GetAsync(paymentIntentId);
                if (paymentIntent.Status == "succeeded")
                {
                    return paymentIntent;
                }
                else
                {
                    throw new Exception("NO_PAYEMNT_INTENT_FOUND");
                }
            }
            catch (StripeException)
            {
                throw;
            }
        }

        /// <summary>
        /// For each article the repository marks as due for a reminder, it mails and notifies the
        /// active committee members who have not voted on it yet, then sets RemindVotingSent. Each
        /// article is saved by its own Complete, so a failure partway keeps the flags already set
        /// for earlier articles.
        /// </summary>
        public async Task CreateVotingReminderNotification()
        {
            var articles = await _uow.ArticleRepository.GetAllArticleWhichVotingDelayToRemind();

            var users = await _uow.UserRepository.FindByWhereAsync(u =>u.Role.Equals(Role.SCIENTIFICCOMMITTEE) && !u.DeletedAt.HasValue);

            foreach (Article article in articles)
            {

                // Extraire les utilisateurs déjà ayant voté, s'il y en a
                var usersHasVoted = article.Votes.Select(v => v.User).ToList() ?? new List<User>();

                // Dégager la liste des utilisateurs sans votants
                var receivers= users.Where(u => !usersHasVoted.Any(v => v.UserId == u.UserId));

                var emailReceivers= receivers?.Select(u => u.Email)?.ToList() ?? new List<string>();

                var mailContent = _mailingService.CreateMailContent(article, NotificationType.VOTING_REMINDER,true);
                await _mailingService.InsertNewMail(new ScheduledMailCreateRequest
                {
                    Subject = mailContent.Subject,
                    Content = mailContent.Content,
                    NameSender = _appSettings.MailSettings.DisplayName,
                    EmailSender = _appSettings.MailSettings.EmailNoReply,
                    EmailReceivers = string.Join(",", receivers.Select(u => u.Email).ToList())
                });

                var notifContent = _mailingService.CreateNotifContent(article, NotificationType.VOTING_REMINDER);

                await _notificationService.SaveRange(receivers.Select(r => new CreateNotificationRequest
                {
                    Subject = notifContent.Subject,
                    Content = notifContent.Content,
                    Category = NotificationCategory.INFORMATION,
                    ArticleId = article.Id,
                    ReceiverId = r.UserId
                }).ToList());
                // Setting this flag is what stops the same article from being reminded again,
                // assuming the repository query filters on it.
                article.RemindVotingSent = true;
                _uow.ArticleRepository.Update(article);
                _uow.Complete();
            }
        }
    }
}
