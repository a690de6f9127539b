using Com.Brimedor.Domains.Models.Request;
using Microsoft.AspNetCore.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Com.Brimedor.Infrastructure.Helpers
{
    public static class Utils
    {
        /// <summary>
        /// SHA-256 of the password, in hex; the same password always gives the same hash.
        /// </summary>
        public static string Hash(string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
        }

        public static string GenerateRandomToken(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            return RandomNumberGenerator.GetString(chars, length);
        }

        /// <summary>
        /// Each declared format (VIDEO or AUDIO) has its group of files, and every file is of a
        /// declared format.
        /// </summary>
        public static bool IsValidFormatsAndFiles(List<string> formats, List<FormFileRequest> files)
        {
            return formats.Any() && files.Count == formats.Count
                && files.All(f => f.MorceauxFiles.All(file => formats.Any(format => IsValidFileType(file, format.ToLower()))));
        }

        /// <summary>
        /// The format is "video" or "audio" and the file's content type is of that kind.
        /// </summary>
        public static bool IsValidFileType(IFormFile file, string format)
        {
            return (format == "video" || format == "audio") && file != null
                && file.ContentType != null && file.ContentType.StartsWith(format + "/");
        }

        public static string StripHTML(this string input)
        {
            return Regex.Replace(input, "<.*?>", string.Empty);
        }

        public static string RemoveSpecialCharacters(this string input)
        {
            return Regex.Replace(input, @"[^\p{L}\p{N}\s.,;:!?'()\-]", string.Empty);
        }

        public static string RemovePTags(this string input)
        {
            return Regex.Replace(input, "</?p>", string.Empty);
        }
    }
}
