/*
 * Holds an uploaded file as Base64 text together with its name.
 */
namespace Com.Brimedor.Domains.DTOs
{
    public class UploadRequest
    {
        public string FileBase64 { get; set; }
        public string Name { get; set; }
    }
}
