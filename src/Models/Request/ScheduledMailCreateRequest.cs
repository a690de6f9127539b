namespace Com.Brimedor.Models.Request
{
    public class ScheduledMailCreateRequest
    {
        public string Subject { get; set; }
        public string Content { get; set; }
        public string EmailSender { get; set; }
        public string NameSender { get; set; }
        public string EmailReceivers { get; set; }
        public string Attachment { get; set; }
        /// <summary>
        /// Days before sending; none or zero sends after the default delay.
        /// </summary>
        public int? Delay { get; set; }
    }
}
