/*
 * Records describing a file either by its raw bytes or by a URL.
 */
namespace Com.Brimedor.Domains.DTOs
{
    public record FileDto
    {
        /// <summary>
        /// Record equality compares this array by reference, not by its contents.
        /// </summary>
        public byte[] FileBytes { get; set; }
        public string? Name { get; set; }
        public string ContentType { get; set; }
    }
    public record FileDtoOut
    {
        public string Url { get; set; }
        public string? Name { get; set; }
        public string MimeType { get; set;  }
    }
}
