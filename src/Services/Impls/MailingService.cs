/*
 * Prepares mail and in-app notification text from translated resources and HTML templates, and
 * queues mails to be sent later. InsertNewMail stores a ScheduledMail as INPROGRESS with a future
 * send date, where MailFactoryService.BulkSendMails picks it up once due. CreateMailContent and
 * CreateNotifContent switch on the runtime type of the object passed in and then on the
 * notification type, filling placeholders such as {title}, {mailcontent} and {article.title}.
 * CreateOtpContent and CreateNewUserMailContent do the same for fixed templates. None of the
 * content builders write to the database.
 */
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Entities;
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Models.Request;
using Com.Brimedor.Repositories;
using Com.Brimedor.Services.Interfaces;
using Microsoft.Extensions.Options;
using Com.Brimedor.Infrastructure;

namespace Com.Brimedor.Services.Impls
{
    public class MailingService : IMailingService
    {
        private readonly AppSettings _appSettings;
        private readonly UnitOfWork _uow;

        public MailingService(IOptions<AppSettings> options,
            UnitOfWork uow)
        {
            _appSettings = options.Value;
            _uow = uow;
        }

        /// <summary>
        /// When the request gives no sender name, the name comes from MailSettings.DisplayName. The
        /// sender address is used as given.
        /// </summary>
        public async Task<ScheduledMail> InsertNewMail(ScheduledMailCreateRequest request)
        {
            // Delay counts whole days: a Delay of 3 schedules the mail three UTC days from now. A
            // null, zero or negative Delay schedules it Constants.DEFAULT_SENDING_MAIL_DELAY
            // seconds from now instead. INPROGRESS keeps the mail eligible for BulkSendMails,
            // which skips only SENT mails.
            var mail = await _uow.ScheduledMailRepository.InsertAsync(new ScheduledMail()
            {
                Subject = request.Subject,
                Content = request.Content,
                EmailSender = request.EmailSender,
                NameSender = request.NameSender ?? _appSettings.MailSettings.DisplayName,
                EmailReceivers = request.EmailReceivers,
                Attachment = request.Attachment,
                Status = MailStatus.INPROGRESS,
                ScheduledSendDate = request.Delay > 0
                    ? DateTime.UtcNow.AddDays(request.Delay.Value)
                    : DateTime.UtcNow.AddSeconds(Constants.DEFAULT_SENDING_MAIL_DELAY)
            });

            // Commits the insert before returning, so the mail is stored and visible to the
            // scheduled sender.
            _uow.Complete(); //SaveChanges

            return mail;
        }

        /// <summary>
        /// Fills the template in two passes per case. {title} and {mailcontent} are first replaced
        /// with resource text, then the placeholders inside that text, such as {article.title}, are
        /// replaced; the reverse order would leave them unfilled. An unsupported object type throws
        /// ArgumentException. A supported type with a notificationType that no branch handles
        /// returns the raw template with an empty subject.
        /// </summary>
        public MailContentDto CreateMailContent<T>(T obj, NotificationType notificationType, bool withCta = false)
        {
            // withCta only chooses the file. The {CTAName} and {CTALink} replacements run either
            // way and change nothing in a template that lacks those placeholders.
            var template = File.ReadAllText(withCta ? "./Templates/MailWithCTA.html" : "./Templates/MailWithoutCTA.html");

            // Mail text here is always taken in Constants.DEFAULT_LANGUAGE.
            var resources = ResourceHelper.GetTranslation(Constants.DEFAULT_LANGUAGE);

            string subject = string.Empty;

            switch (obj)
            {
                // The article cases differ only in their resource keys and in whether they also
                // fill the owner name or an end date.
                case Article article:

                    if (notificationType.Equals(NotificationType.SUPPORT_FUNDING))
                    {
                        // The interpolated link keeps a literal {front}: for article 42 it becomes
                        // {front}/article/42. PrepareMail in MailFactoryService replaces {front}
                        // with FrontUrl when it wraps mail content for sending.
                        template = template
                            .Replace("{title}", resources["mail_article_fund_participate_title"])
                            .Replace("{mailcontent}", resources["mail_article_fund_participate_content"])
                            .Replace("{article.title}", article.Title ?? "")
                            .Replace("{CTAName}", resources["see_more"])
                            .Replace("{CTALink}", $"{{front}}/article/{article.Id}");

                        // The subject reuses the title resource with the article title filled in,
                        // and a null title becomes an empty string.
                        subject = resources["mail_article_fund_participate_title"].Replace("{article.title}", article.Title ?? "");
                    }
                    else if (notificationType.Equals(NotificationType.PROJECT_SUBMISSION))
                    {
                        template = template
                            .Replace("{title}", resources["mail_project_submitted_title"])
                            .Replace("{mailcontent}", resources["mail_project_submitted_content"])
                            .Replace("{article.title}", article.Title ?? "")
                            .Replace("{CTAName}", resources["see_more"])
                            .Replace("{CTALink}", $"{{front}}/article/{article.Id}");

                        subject = resources["mail_project_submitted_title"].Replace("{article.title}", article.Title ?? "");
                    }
                    else if (notificationType.Equals(NotificationType.PROJECT_VALIDATED))
                    {
                        // This case and the next two also fill {article.owner} from the owner's
                        // first and last name, so Owner must be loaded on the article.
                        template = template
                            .Replace("{title}", resources["mail_project_valid_title"])
                            .Replace("{mailcontent}", resources["mail_project_valid_content"])
                            .Replace("{article.title}", article.Title ?? "")
                            .Replace("{article.owner}", article.Owner.Firstname + " " + article.Owner.Lastname)
                            .Replace("{CTAName}", resources["see_more"])
                            .Replace("{CTALink}", $"{{front}}/article/{article.Id}");

                        subject = resources["mail_project_valid_title"].Replace("{article.title}", article.Title ?? "");
                    }
                    else if (notificationType.Equals(NotificationType.PROJECT_REJECTED))
                    {
                        template = template
                            .Replace("{title}", resources["mail_project_invalid_title"])
                            .Replace("{mailcontent}", resources["mail_project_invalid_content"])
                            .Replace("{article.title}", article.Title ?? "")
                            .Replace("{article.owner}", article.Owner.Firstname + " " + article.Owner.Lastname)
                            .Replace("{CTAName}", resources["see_more"])
                            .Replace("{CTALink}", $"{{front}}/article/{article.Id}");
                        
                        subject = resources["mail_project_invalid_title"].Replace("{article.title}", article.Title ?? "");
                    }
                    else if (notificationType.Equals(NotificationType.VOTING_REMINDER))
                    {
                        // {enddate} is the current UTC date plus two days in dd/MM/yyyy form,
                        // worked out when the content is built. Content built on the 10th
                        // therefore shows the 12th.
                        template = template
                            .Replace("{title}", resources["mail_voting_reminder_title"])
                            .Replace("{mailcontent}", resources["mail_voting_reminder_content"])
                            .Replace("{article.title}", article.Title ?? "")
                            .Replace("{article.owner}", article.Owner.Firstname + " " + article.Owner.Lastname)
                            .Replace("{enddate}", DateTime.UtcNow.AddDays(2).ToString("dd/MM/yyyy") ?? "")
                            .Replace("{CTAName}", resources["see_more"])
                            .Replace("{CTALink}", $"{{front}}/article/{article.Id}");

                        subject = resources["mail_voting_reminder_title"].Replace("{article.title}", article.Title ?? "");
                    }

                    break;

                // The link uses contributor.ArticleId, but the title is read through
                // contributor.Article, so that navigation must be loaded.
                case Contributor contributor:

                    if (notificationType.Equals(NotificationType.ARTICLE_CONTRIBUTOR_REQUEST))
                    {
                        template = template
                            .Replace("{title}", resources["mail_article_contribution_request_title"])
                            .Replace("{mailcontent}", resources["mail_article_contribution_request_content"])
                            .Replace("{article.title}", contributor.Article.Title ?? "")
                            .Replace("{CTAName}", resources["see_more"])
                            .Replace("{CTALink}", $"{{front}}/article/{contributor.ArticleId}");

                        // Unlike the article cases, this subject is the raw resource text with no
                        // placeholder filled.
                        subject = resources["mail_article_contribution_request_title"];
                    }

                    break;
                case UserConnected userConnected:

                    if (notificationType.Equals(NotificationType.USER_SIGN_UP))
                    {
                        // Sign-up and password-reset links replace {front} here with FrontUrl, so
                        // their content already carries a complete link. An access token abc gives
                        // FrontUrl followed by /activate_account?token=abc.
                        template = template
                            .Replace("{title}", resources["mail_sign_up_title"])
                            .Replace("{mailcontent}", resources["mail_sign_up_content"])
                            .Replace("{CTAName}", resources["see_more"])
                            .Replace("{CTALink}", $"{{front}}/activate_account?token={userConnected.AccessToken}")
                            .Replace("{front}", _appSettings.FrontUrl);

                        subject = resources["mail_sign_up_title"];
                    }

                    break;

                case PasswordResetToken pwdToken:

                    if (notificationType.Equals(NotificationType.USER_RESET_PASSWORD))
                    {
                        // The reset link carries pwdToken.Token in the query string, and the link
                        // label comes from its own resource instead of see_more.
                        template = template
                            .Replace("{title}", resources["mail_reset_password_title"])
                            .Replace("{mailcontent}", resources["mail_reset_password_content"])
                            .Replace("{CTAName}", resources["mail_reset_password_cta_name"])
                            .Replace("{CTALink}", $"{{front}}/reset_password?token={pwdToken.Token}")
                            .Replace("{front}", _appSettings.FrontUrl);
                        subject = resources["mail_reset_password_title"];
                    }

                    break;

                default:
                    // Any other object type lands here, and so does a null obj, because null
                    // matches none of the type patterns.
                    throw new ArgumentException("Invalid type");
            }

            // The subject passes through StripHTML and then RemoveSpecialCharacters. The content
            // is returned as is, still holding any {front} left by the article and contributor
            // cases.
            return new MailContentDto()
            {
                Subject = (subject.StripHTML()).RemoveSpecialCharacters(),
                Content = template
            };
        }

        /// <summary>
        /// Builds short in-app text rather than a mail. Content comes straight from a resource
        /// string with its placeholders filled, and a link appears only where that resource
        /// contains {article.url}. An unsupported type throws ArgumentException. An unhandled
        /// notificationType for a supported type returns an empty subject and content.
        /// </summary>
        public NotifContentDto CreateNotifContent<T>(T obj, NotificationType notificationType)
        {
            var resources = ResourceHelper.GetTranslation(Constants.DEFAULT_LANGUAGE);

            string content = string.Empty;

            string subject = string.Empty;

            switch (obj)
            {
                case Article article:

                    if (notificationType.Equals(NotificationType.PROJECT_SUBMISSION))
                    {
                        content = resources["notif_project_submitted_content"];

                        // {article.owner} needs Owner to be loaded, and a null title becomes an
                        // empty string.
                        content = content
                            .Replace("{article.title}", article.Title ?? "")
                            .Replace("{article.owner}", article.Owner.Firstname + " " + article.Owner.Lastname);

                        subject = resources["notif_project_submitted_title"];
                    }
                    else if (notificationType.Equals(NotificationType.PROJECT_VALIDATED))
                    {
                        content = resources["notif_project_valid_content"];

                        // {article.url} is filled with a link that still starts with {front},
                        // which the final return replaces with FrontUrl.
                        content = content
                            .Replace("{article.title}", article.Title ?? "")
                            .Replace("{article.url}", $"{{front}}/article/{article.Id}");

                        subject = resources["notif_project_valid_title"];
                    }
                    else if (notificationType.Equals(NotificationType.PROJECT_REJECTED))
                    {
                        content = resources["notif_project_invalid_content"];

                        content = content
                            .Replace("{article.title}", article.Title ?? "")
                            .Replace("{article.url}", $"{{front}}/article/{article.Id}");

                        subject = resources["notif_project_invalid_title"];
                    }
                    else if (notificationType.Equals(NotificationType.NEW_PUBLISH_ARTICLE))
                    {
                        content = resources["notif_project_publish_content"];

                        content = content
                            .Replace("{article.title}", article.Title ?? "")
                            .Replace("{article.url}", $"{{front}}/article/{article.Id}");

                        // For the published, finished and reminder cases, the subject also gets
                        // the article title filled in.
                        subject = resources["notif_project_publish_title"].Replace("{article.title}", article.Title ?? "");
                    }
                    else if (notificationType.Equals(NotificationType.ARTICLE_FINISHED))
                    {
                        content = resources["notif_project_finished_content"];

                        content = content
                            .Replace("{article.title}", article.Title ?? "")
                            .Replace("{article.url}", $"{{front}}/article/{article.Id}");

                        subject = resources["notif_project_finished_title"].Replace("{article.title}", article.Title ?? "");
                    }
                    else if (notificationType.Equals(NotificationType.VOTING_REMINDER))
                    {
                        content = resources["notif_voting_reminder_content"];

                        // The end date is today in UTC plus two days, the same rule the reminder
                        // mail uses in CreateMailContent.
                        content = content
                            .Replace("{article.title}", article.Title ?? "")
                            .Replace("{enddate}", DateTime.UtcNow.AddDays(2).ToString("dd/MM/yyyy") ?? "")
                            .Replace("{article.url}", $"{{front}}/article/{article.Id}");

                        subject = resources["notif_voting_reminder_title"].Replace("{article.title}", article.Title ?? "");
                    }

                    break;

                case Supporter supporter:

                    if (notificationType.Equals(NotificationType.SUPPORT_FUNDING))
                    {
                        content = resources["notif_article_fund_participate_content"];

                        // Supporter notifications read both Article and User through navigation
                        // properties, so both must be loaded.
                        content = content
                            .Replace("{article.title}", supporter.Article.Title ?? "")
                            .Replace("{fullname}", supporter.User.Firstname + " " + supporter.User.Lastname);

                        subject = resources["notif_article_fund_participate_title"];
                    }

                    break;

                case AnnotationItem annotationItem:

                    if (notificationType.Equals(NotificationType.ARTICLE_ANNOTATION))
                    {
                        content = resources["notif_article_annotation_content"];

                        // Annotation links go through annotationItem.Annotation.ArticleId, and the
                        // approved and rejected cases also need Annotation.Article for the title.
                        content = content
                            .Replace("{fullname}", annotationItem.User.Firstname + " " + annotationItem.User.Lastname)
                            .Replace("{article.url}", $"{{front}}/article/{annotationItem.Annotation.ArticleId}");

                        subject = resources["notif_article_annotation_title"];
                    }
                    else if (notificationType.Equals(NotificationType.ANNOTATION_APPROVED))
                    {
                        content = resources["notif_article_annotation_approved_title"];

                        content = content
                            .Replace("{article.title}", annotationItem.Annotation.Article.Title ?? "")
                            .Replace("{article.url}", $"{{front}}/article/{annotationItem.Annotation.ArticleId}");

                        subject = resources["notif_article_annotation_approved_comment"];
                    }
                    else if (notificationType.Equals(NotificationType.ANNOTATION_REJECTED))
                    {
                        content = resources["notif_article_annotation_rejected_title"];

                        content = content
                            .Replace("{article.title}", annotationItem.Annotation.Article.Title ?? "")
                            .Replace("{article.url}", $"{{front}}/article/{annotationItem.Annotation.ArticleId}");

                        subject = resources["notif_article_annotation_rejected_content"];
                    }

                    break;

                case Contributor contributor:

                    if (notificationType.Equals(NotificationType.ARTICLE_CONTRIBUTOR_REQUEST))
                    {
                        content = resources["notif_article_contribution_request_content"];
                        // The contributor's Fullname is used directly, with null becoming an empty
                        // string.
                        content = content
                            .Replace("{article.title}", contributor.Article.Title ?? "")
                            .Replace("{fullname}", contributor.Fullname ?? "")
                            .Replace("{article.url}", $"{{front}}/article/{contributor.ArticleId}");

                        subject = resources["notif_article_contribution_request_title"];
                    }

                    break;

                case Signalement signalement:

                    if (notificationType.Equals(NotificationType.SIGNALEMENT_REQUEST))
                    {
                        // No placeholders are filled for the signalement cases; the object only
                        // selects the case.
                        content = resources["notif_signalement_request_content"];

                        subject = resources["notif_signalement_request_title"];
                    }
                    else if (notificationType.Equals(NotificationType.SIGNALEMENT_APPROVED))
                    {
                        content = resources["notif_signalement_approved_content"];

                        subject = resources["notif_signalement_approved_title"];
                    }
                    else if (notificationType.Equals(NotificationType.SIGNALEMENT_REJECTED))
                    {
                        content = resources["notif_signalement_rejected_content"];

                        subject = resources["notif_signalement_rejected_title"];
                    }

                    break;

                case Comment comment:

                    if (notificationType.Equals(NotificationType.NEW_ARTICLE_COMMENT))
                    {
                        // Needs both comment.User and comment.Article to be loaded.
                        content = resources["notif_article_comment_content"]
                            .Replace("{fullname}", comment.User.Firstname + " " + comment.User.Lastname)
                            .Replace("{article.url}", $"{{front}}/article/{comment.ArticleId}")
                            .Replace("{article.title}", comment.Article.Title ?? "");

                        subject = resources["notif_article_comment_title"];
                    }

                    break;

                default:
                    throw new ArgumentException("Invalid type");
            }

            // RemovePTags runs on the content before {front} is replaced, and every {front}
            // occurrence becomes FrontUrl, so the links are complete. The subject is cleaned the
            // same way as in CreateMailContent.
            return new NotifContentDto()
            {
                Subject = (subject.StripHTML()).RemoveSpecialCharacters(),
                Content = (content.RemovePTags()).Replace("{front}", _appSettings.FrontUrl)
            };
        }

        public MailContentDto CreateOtpContent(string otp)
        {
            // {otp} is replaced after {mailcontent} is inserted, so an {otp} placeholder inside
            // the content resource gets filled. The subject is the raw title resource, without the
            // StripHTML clean-up applied in the methods above.
            var template = File.ReadAllText("./Templates/MailWithoutCTA.html");
            var resources = ResourceHelper.GetTranslation();

            template = template
                .Replace("{title}", resources["otp_code_notif_title"])
                .Replace("{mailcontent}", resources["otp_code_notif_content"])
                .Replace("{otp}", otp);


            return new MailContentDto()
            {
                Subject = resources["otp_code_notif_title"],
                Content = template
            };
        }

        public MailContentDto CreateNewUserMailContent(User user)
        {
            var template = File.ReadAllText("./Templates/MailWithoutCTA.html");
            var resources = ResourceHelper.GetTranslation();

            // {fullname} is filled in both the body and the subject from the user's first and last
            // name. As with the OTP mail, {front} is not replaced here.
            template = template
                .Replace("{title}", resources["new_user_welcome_title"])
                .Replace("{mailcontent}", resources["new_user_welcome_content"])
                .Replace("{fullname}", user.Firstname + " " + user.Lastname);

            return new MailContentDto()
            {
                Subject = resources["new_user_welcome_title"].Replace("{fullname}", user.Firstname + " " + user.Lastname),
                Content = template
            };
        }
    }
}
