namespace Com.Brimedor.Domains.Models
{
    public class FileBase64
    {
        public string Base64 { get; set; }
        public string Extension { get; set; }
        /// <summary>
        /// Derived from the extension, the only part of the data URI that FileManager.Serialize keeps.
        /// </summary>
        public string MimeType => MimeKit.MimeTypes.GetMimeType("file." + Extension);
    }
}
