/*
 * Holds the typed configuration sections and shared constants the application reads. AppSettings
 * is the root object, with MailSettings, ScheduleSettings and PaymentSettings nested as
 * sub-sections. Configuration binding fills a property only when its name matches a configuration
 * key. Constants gathers fixed defaults and a set of event-name strings, each equal to its own
 * field name.
 */
using Microsoft.AspNetCore.Http;

namespace Com.Brimedor.Infrastructure
{
    public class AppSettings
    {
        public string ConnectionString { get; set; }
        public string Secret32Key { get; set; }
        public string FrontUrl { get; set; }
        public string AdminAddressId { get; set; }
        public string StreamFolder { get; set; }
        public string OtpServerUrl { get; set; }
        public MailSettings MailSettings { get; set; }
        public ScheduleSettings ScheduleSettings { get; set; }
        /// <summary>
        /// A plain int with no bounds check, so zero or negative values are accepted as they are.
        /// </summary>
        public int NbMaximumVotant { get; set; }
        public int ResetPasswordDurationToken { get; set; }
        public PaymentSettings PaymentSettings { get; set; }
    }



    public class MailSettings
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string DisplayName { get; set; }
        public string EmailNoReply { get; set; }
        public string EmailAdministrator { get; set; }
    }

    public class ScheduleSettings
    {
        public string Mailing { get; set; }
        public string Job { get; set; }
    }


    public class PaymentSettings
    {
        /// <summary>
        /// Stored as a float, so a decimal rate such as 0.2 is held only approximately.
        /// </summary>
        public float Tax { get; set; }
        public string StripeApiKey { get; set; }
        public string StripeApiBase { get; set; }
    }

    public static class Constants
    {
        /// <summary>
        /// Fields marked readonly can't be reassigned. The fields below that lack readonly are
        /// mutable static state shared by the whole process.
        /// </summary>
        public static readonly int DEFAULT_PAGE_SIZE = 20;
        public static readonly string SITEMAP_FILENAME = "sitemap.xml";
        public static readonly string DEFAULT_LANGUAGE = "fr";
        public static string DEFAULT_NAMESENDER = "Zalribex";
        public static double DEFAULT_SENDING_MAIL_DELAY = 5;
        public static string DOCUMENT_FOLDER = $"data/documents";
        public static string STREAM_FOLDER = $"/home/appuser/valdevio/backend/media";
        /// <summary>
        /// Each event name equals its field name, so callers can compare against these fields
        /// instead of repeating string literals.
        /// </summary>
        public static string OnProjectSubmission = "OnProjectSubmission";
        public static string OnArticleUpdate = "OnArticleUpdate";
        public static string OnArticleStatusChange = "OnArticleStatusChange";
        public static string OnUserContribute = "OnUserContribute";
        public static string OnUserFinance = "OnUserFinance";
        public static string OnNewComment = "OnNewComment";
        public static string OnNewAnnotation = "OnNewAnnotation";
        public static string OnAnnotationStatusChange = "OnAnnotationStatusChange";
        public static string OnUserReactOnComment = "OnUserReactOnComment";
        public static string OnUserReactOnAnnotation = "OnUserReactOnAnnotation";
        public static string OnArticleOwnerSignal = "OnArticleOwnerSignal";
        public static string OnSignalStatusChange = "OnSignalStatusChange";
        public static string OnVoting = "OnVoting";



    }
}
