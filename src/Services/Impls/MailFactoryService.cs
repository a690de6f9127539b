/*
 * Builds and sends HTML mails that were stored as scheduled mails. BulkSendMails loads the unsent
 * mails that are due and have at most two recorded attempts, then handles each one in turn.
 * SendMail copies it into a create request, PrepareMail wraps its content in the shared wrapper,
 * header and footer templates, translates it and embeds the logo, and SendEmailAsync delivers it
 * over SMTP with the configured settings. Status, attempt count and error log are written back and
 * committed one mail at a time.
 */
using Com.Brimedor.Entities;
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Repositories;
using Com.Brimedor.Services.Interfaces;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.Options;
using MimeKit;
using Com.Brimedor.Infrastructure;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Models.Request;

namespace Com.Brimedor.Services.Impls
{
    public class MailFactoryService : IMailFactoryService
    {
        private readonly AppSettings _appSettings;
        private readonly UnitOfWork _uow;

        public MailFactoryService(IOptions<AppSettings> options,
            UnitOfWork uow)
        {
            _appSettings = options.Value;
            _uow = uow;
        }

        /// <summary>
        /// Copies the stored mail into the request shape PrepareMail expects. An SMTP failure
        /// reaches the caller as an exception rather than as a false result.
        /// </summary>
        private async Task<bool> SendMail(ScheduledMail mail)
        {
            var req = new ScheduledMailCreateRequest()
            {
                EmailReceivers = mail.EmailReceivers,
                EmailSender = mail.EmailSender,
                NameSender = mail.NameSender,
                Content = mail.Content,
                Subject = mail.Subject,
                Attachment = mail.Attachment
            };
            return await SendEmailAsync(PrepareMail(req));
        }

        private async Task<bool> SendEmailAsync(MimeMessage message)
        {
            using (var client = new SmtpClient())
            {
                try
                {
                    // Connects with SSL to the configured host and port, then drops XOAUTH2 so
                    // that Authenticate uses the configured username and password.
                    await client.ConnectAsync(_appSettings.MailSettings.Host, _appSettings.MailSettings.Port,
                        true);
                    client.AuthenticationMechanisms.Remove("XOAUTH2");

                    client.Authenticate(_appSettings.MailSettings.Username, _appSettings.MailSettings.Password);
                    await client.SendAsync(message);
                    return true;
                }
                catch (Exception e)
                {
                    throw;
                }
                finally
                {
                    // Runs on success and on failure, so the connection is closed before an
                    // exception reaches BulkSendMails.
                    await client.DisconnectAsync(true);
                    client.Dispose();
                }
            }
        }

        /// <summary>
        /// The order of steps matters. The content, header and footer are spliced in first, so the
        /// later replacements fill {front} and {currentYear} wherever they appear in any of them.
        /// The translation pass then runs over the whole assembled text, including the inserted
        /// mail content.
        /// </summary>
        private MimeMessage PrepareMail(ScheduledMailCreateRequest mail)
        {
            var resources = ResourceHelper.GetTranslation(Constants.DEFAULT_LANGUAGE);

            var contentMail = System.IO.File.ReadAllText("./Templates/shareds/mail-wrapper.html");

            contentMail = contentMail.Replace("{mailcontent}", mail.Content);

            var header = System.IO.File.ReadAllText("./Templates/shareds/mail-header.html");

            contentMail = contentMail.Replace("{mailheader}", header);

            var footer = System.IO.File.ReadAllText("./Templates/shareds/mail-footer.html");

            contentMail = contentMail.Replace("{mailfooter}", footer);

            contentMail = contentMail.Replace("{front}", _appSettings.FrontUrl)
                .Replace("{currentYear}", DateTime.UtcNow.Year.ToString());

            contentMail = ResourceHelper.Translate(contentMail, resources);

            string subject = ResourceHelper.Translate(mail.Subject, resources);

            #region Embed in template file

            var builder = new BodyBuilder();

            var message = new MimeMessage();

            // Falls back to Constants.DEFAULT_NAMESENDER when the stored sender name is null.
            message.From.Add(new MailboxAddress(mail.NameSender ?? Constants.DEFAULT_NAMESENDER, mail.EmailSender));

            var mails = new List<MailboxAddress>();
            // Receivers are stored as one comma-separated string, so two addresses separated by a
            // comma become two To recipients.
            var emails = mail.EmailReceivers.Split(",");

            foreach (var item in emails)
            {
                mails.Add(new MailboxAddress(null, item));
            }

            #region Embed in template file

            var path = "Templates/assets/logo.png";
            var image = builder.LinkedResources.Add(path);

            // Content-Id is the attribute value to display embedded image directly on <body>
            image.ContentId = MimeKit.Utils.MimeUtils.GenerateMessageId();

            // The logo is added as a linked resource, and {logo} is replaced by its generated
            // Content-Id, so the HTML points at the image embedded in the message.
            contentMail = contentMail.Replace("{logo}", image.ContentId);

            #endregion

            builder.HtmlBody = contentMail;

            message.To.AddRange(mails);

            message.Subject = subject;

            // The attachment is added only when a path is set and the file exists on disk.
            // Otherwise the attachment list is cleared and the message goes out without one.
            if (mail.Attachment != null && File.Exists(mail.Attachment))
            {
                builder.Attachments.Add(Path.GetFileName(mail.Attachment), File.ReadAllBytes(mail.Attachment));
            }
            else
            {
                builder.Attachments.Clear();
            }

            message.Body = builder.ToMessageBody();

            return message;

            #endregion
        }

        public async Task BulkSendMails()
        {
            try
            {
                // Picks every mail not yet SENT with at most two attempts, so FAILED mails are
                // retried. A mail that fails with NumberOfAttempts 2 is tried once more and, if it
                // fails again, rises to 3 and is no longer selected. Only the date part of
                // ScheduledSendDate is compared, so a mail scheduled for 18:00 today is already
                // due in a morning run.
                var mails = await _uow.ScheduledMailRepository.FindByWhereAsync(m =>
                    !m.Status.Equals(MailStatus.SENT) && m.NumberOfAttempts <= 2 && m.ScheduledSendDate.Date <= DateTime.UtcNow);

                foreach (var mail in mails)
                {
                    try
                    {
                        await SendMail(mail);
                        mail.Status = MailStatus.SENT;
                        _uow.ScheduledMailRepository.Update(mail);
                    }
                    catch (Exception e)
                    {
                        // A failure on one mail is stored in its Log with status FAILED and one
                        // more attempt, and the loop then moves on to the next mail.
                        mail.Log = e.Message;
                        mail.Status = MailStatus.FAILED;
                        mail.NumberOfAttempts += 1;
                        _uow.ScheduledMailRepository.Update(mail);
                    }

                    // Committing after each mail keeps an already-sent status saved even if a
                    // later mail or the query fails.
                    _uow.Complete();
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }
    }
}
