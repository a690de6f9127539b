/*
 * Saves uploaded content to disk from Base64 data URIs, form files, remote URLs or JSON files, and
 * prepares media with FFmpeg. Chunked uploads are written one part per file into a temporary
 * folder. AssembleVideoAsync then concatenates those parts into one output and deletes the folder.
 * ConvertToHls can cut a media file into an HLS playlist, and IsAudio chooses which concatenation
 * filter is used. Several helpers catch failures and return null or default instead of throwing.
 */
using Com.Brimedor.Domains.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using MimeKit;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xabe.FFmpeg;

namespace Com.Brimedor.Infrastructure.Helpers
{
    public static class FileManager
    {
        /// <summary>
        /// Only the data-URI prefix is matched, so IsValidBase64 says nothing about whether the
        /// payload after the comma is valid Base64.
        /// </summary>
        private static Regex regex = new Regex(@"^data:image\/\w+;base64,");

        public static bool IsValidBase64(string file)
        {
            return regex.Match(file).Success;
        }

        public static async Task Upload(string file, string uploadsFolder, string uniqueFileName)
        {
            // This pattern allows only letters in the image subtype. When it doesn't match, the
            // whole string reaches FromBase64String, which throws FormatException on the header
            // characters.
            byte[] bytes = Convert.FromBase64String(Regex.Replace(file, @"^data:image\/[a-zA-Z]+;base64,", string.Empty));
            MemoryStream stream = new MemoryStream(bytes);

            if (!Directory.Exists(uploadsFolder))
                Directory.CreateDirectory(uploadsFolder);

            string filePath = Path.Combine(uploadsFolder, uniqueFileName);

            // FileMode.Create replaces any existing file with the same name.
            using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
            {
                await stream.CopyToAsync(fileStream);
            }
        }

        public static async Task Upload(IFormFile file, string uploadsFolder, string uniqueFileName)
        {
            if (!Directory.Exists(uploadsFolder))
                Directory.CreateDirectory(uploadsFolder);

            string filePath = Path.Combine(uploadsFolder, uniqueFileName);

            using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
            {
                await file.CopyToAsync(fileStream);
            }
        }

        public static void Delete(string path)
        {
            try
            {
                // Missing paths are skipped and deletion errors are swallowed, so this method
                // never throws.
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception)
            {
            }
        }

        public static string GetBase64Uri(string imgFile)
        {
             // The MIME subtype comes straight from the file extension, so "logo.png" yields
             // "data:image/png;base64," followed by the file bytes in Base64.
             string extension = Path.GetExtension(imgFile).TrimStart('.');
            return "data:image/" + extension + ";base64," + Convert.ToBase64String(File.ReadAllBytes(imgFile));
        }

        /// <summary>
        /// Splitting "data:image/png;base64,AAA" on commas gives the payload "AAA". The extension
        /// "png" is the text between the first slash and the first semicolon. Empty input, a string
        /// without a comma, or a header without a slash all end as null.
        /// </summary>
        public static FileBase64 Serialize(this string base64)
        {
            try
            {
                var obj = new FileBase64();
                if (string.IsNullOrEmpty(base64))
                    return null;
                var extension = base64.Split(",").ToArray();
                if (extension.Count() < 2)
                    throw new Exception("INVALID_BASE_64");

                obj.Base64 = extension[1];
                obj.Extension = GetFileExtension(base64);

                return obj;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string GetFileExtension(string base64String)
        {

            var extension = base64String.Split(";")[0].Split("/")[1];
            return extension;

        }

        /// <summary>
        /// A missing file or invalid JSON is written to the console and returns default(T), which
        /// is null for reference types.
        /// </summary>
        public static T ParseJson<T>(this string filePath)
        {
            try
            {
                ////Check if file source exists
                if (!File.Exists(filePath))
                    throw new FileNotFoundException("JSON_NOT_FOUND: ", filePath);

                ////Json to String
                string json = File.ReadAllText(filePath);

                ////Object types
                T obj = JsonConvert.DeserializeObject<T>(json);

                return obj;
            }
            catch (Exception e)
            {
                Console.WriteLine("JSON_PARSE_ERROR : " + e.Message);
                return default;
            }
        }

        /// <summary>
        /// Writes the downloaded bytes to outputPath + "/" + filename, overwriting any existing
        /// file, and lets download errors propagate.
        /// </summary>
        public static async Task ConvertUrlFileTByteAsync(this string url, string outputPath, string filename)
        {
            try
            {
                if (!Directory.Exists(outputPath))
                    Directory.CreateDirectory(outputPath);
                using (var webClient = new System.Net.WebClient())
                {
                    var data = await webClient.DownloadDataTaskAsync(url);
                    File.WriteAllBytes(outputPath + "/" + filename, data);
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// MimeKit looks up the type from the file extension without reading the content; null is
        /// returned only when the file doesn't exist.
        /// </summary>
        public static string? GetContentType(this string filePath)
        {
            if (!File.Exists(filePath))
                return null;
            return MimeTypes.GetMimeType(filePath);
        }

        /// <summary>
        /// Each part is saved under its own file name with quotes removed, so parts sharing a name
        /// overwrite one another; null or empty parts are skipped. If saving fails, the temporary
        /// folder is deleted and the exception rethrown. Otherwise assembly deletes the folder.
        /// </summary>
        public static async Task Upload(IEnumerable<IFormFile> fileParts, string uploadsFolder, string uniqueFileName)
        {
           

            // Assurez vous que le répertoire de sortie exsite
            if (!Directory.Exists(uploadsFolder))
                Directory.CreateDirectory(uploadsFolder);
            string filePath = Path.Combine(uploadsFolder, uniqueFileName);
            // Emplacement pour sauvegarder chaque partie de la vidéo temporairement
            string tempDir = uploadsFolder + "/" + Guid.NewGuid().ToString();
            Directory.CreateDirectory(tempDir);

            try
            {
                foreach (var part in fileParts)
                {
                    if (part == null || part.Length == 0)
                        continue; // Skip empty parts

                    // Sauvegarder la partie de la vidéo dans le répertoire temporaire
                    string tempPath = Path.Combine(tempDir, Path.GetFileName(part.FileName).Replace("\"", string.Empty));
                    using (var stream = new FileStream(tempPath, FileMode.Create))
                    {
                        await part.CopyToAsync(stream);
                    }
                }
            }
            catch
            {
                Directory.Delete(tempDir, true);
                throw;
            }

            await AssembleVideoAsync(tempDir, filePath);
        }

        public static async Task AssembleVideoAsync(string tempDir, string outputPath)
        {
            // The finally block removes the temporary folder whether FFmpeg succeeds or fails.
            try
            {
                // Trier les parties de la vidéo par ordre alphabétique ou numérique pour assurer le bon ordre
                var videoParts = Directory.GetFiles(tempDir).OrderBy(f => f).ToArray();

                IConversion conversion = FFmpeg.Conversions.New();
                conversion.SetOutput(outputPath);

                foreach (var inputFile in videoParts)
                {
                    conversion.AddParameter("-i \"" + inputFile + "\"");
                }

                // Appliquer la commande pour concaténer les vidéos et générer un fichier MP4
                if (IsAudio(outputPath))
                    conversion.AddParameter("-filter_complex \"concat=n=" + videoParts.Count() + ":v=0:a=1 [a]\" -map \"[a]\"");
                else
                    conversion.AddParameter("-filter_complex \"concat=n=" + videoParts.Count() + ":v=1:a=1 [v] [a]\" -map \"[v]\" -map \"[a]\"");

                await conversion.Start();
            }
            catch
            {
                throw;
            }
            finally
            {
                // Nettoyage : Supprimer le répertoire temporaire
                if (Directory.Exists(tempDir))
                    Directory.Delete(tempDir, true);
            }
        }

        public static async Task<string> ConvertToHls(string inputPath, string outputDir, string indexName)
        {
            string outputFile = Path.Combine(outputDir, indexName + ".m3u8");

            // Streams are copied without re-encoding into segments of roughly 10 seconds, numbered
            // from 0. hls_list_size 0 keeps every segment listed in the playlist. The method
            // returns the path of the .m3u8 file.
            var conversion = await FFmpeg.Conversions.New()
                .AddParameter("-i \"" + inputPath + "\"")
                .AddParameter("-codec: copy")
                .AddParameter("-start_number 0")
                .AddParameter("-hls_time 10")
                .AddParameter("-hls_list_size 0")
                .AddParameter("-f hls")
                .SetOutput(outputFile)
                .Start();

            return outputFile;
        }


        public static bool IsVideo(string filePath)
        {
            // The extension is lower-cased and includes the dot, so "Clip.MP4" matches, and a name
            // with no extension returns false.
            string extension = Path.GetExtension(filePath).ToLower();

            string[] videoExtensions = 
            {
                ".mp4", ".avi", ".mov", ".wmv", ".flv", ".mpeg", ".mpg", ".m4v", ".webm", ".3gp", ".3g2",
                ".ts", ".m2ts", ".mts", ".vob", ".rm", ".rmvb", ".divx", ".xvid", ".ogv", ".qt"
            };

            foreach (string videoExtension in videoExtensions)
            {
                if (extension == videoExtension)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsAudio(string filePath)
        {
            string extension = Path.GetExtension(filePath).ToLower();

            string[] audioExtensions =
            {
                    ".wav", ".aiff", ".pcm", ".bwf", ".flac", ".alac", ".ape", ".wv",
                    ".mp3", ".aac", ".ogg", ".wma", ".m4a", ".opus", ".ra", ".amr",
                    ".dts", ".ac3", ".au", ".mid", ".midi", ".cda", ".vox", ".gsm",
                    ".aiffc", ".rmi"
            };

            foreach (string audioExtension in audioExtensions)
            {
                if (extension == audioExtension)
                {
                    return true;
                }
            }

            return false;
        }

    }
}
