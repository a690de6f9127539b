namespace Com.Brimedor.Domains.Enums
{
    /// <summary>
    /// Roles are compared by their order (&lt; and &gt;=), and the token carries the role as its number.
    /// </summary>
    public enum Role { USER, MODERATOR, SCIENTIFICCOMMITTEE, SUPERADMIN }

    /// <summary>
    /// PENDING is the lowest status and FINISHED stands above PUBLISHED.
    /// </summary>
    public enum Status { PENDING, APPROVED, REJECTED, DRAFT, PUBLISHED, FINISHED }

    public enum DocumentType { ARTICLE, ARTICLESOURCE, ARTICLESOURCEDRAFT, CONTRIBUTION, COMMENTSOURCE, ANNOTATIONSOURCE, BIBLIOGRAPH }

    public enum SourceType { URL, FILE }

    public enum NotificationType
    {
        NONE, USER_SIGN_UP, USER_RESET_PASSWORD, PROJECT_SUBMISSION, PROJECT_VALIDATED, PROJECT_REJECTED,
        NEW_PUBLISH_ARTICLE, ARTICLE_FINISHED, VOTING_REMINDER, SUPPORT_FUNDING, ARTICLE_CONTRIBUTOR_REQUEST,
        NEW_ARTICLE_COMMENT, ARTICLE_ANNOTATION, ANNOTATION_APPROVED, ANNOTATION_REJECTED,
        SIGNALEMENT_REQUEST, SIGNALEMENT_APPROVED, SIGNALEMENT_REJECTED
    }

    public enum NotificationCategory { INFORMATION, PROJECT_SUBMISSION, PROJECT, INTERATION }

    public enum ReportingStatus { PENDING, APPROVED, REJECTED }

    public enum ReportingReason { SPAM, OFFENSIVE, MISINFORMATION, OTHER }

    public enum MailStatus { INPROGRESS, SENT, FAILED }

    public enum Format { VIDEO, AUDIO }

    public enum Regime { INDIVIDUAL, COLLECTIVE }
}
