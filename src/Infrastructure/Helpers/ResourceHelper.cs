/*
 * Loads translation dictionaries from JSON files and replaces #KEY# placeholders in text with
 * their translations. Files are read from ./Resources/{language}.json, relative to the process's
 * working directory. A missing file makes File.ReadAllText throw.
 */
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace Com.Brimedor.Infrastructure.Helpers
{
    public static class ResourceHelper
    {
        public static Dictionary<string, string> Open()
        {
            string language = Constants.DEFAULT_LANGUAGE;
            //lecture du fichier de traduction par defaut
            string content = File.ReadAllText($"./Resources/{language}.json");
            return JsonConvert.DeserializeObject<Dictionary<string, string> >(content);
        }


        public static Dictionary<string, string> GetTranslation(string? language = null)
        {
            // A null language falls back to the default, which makes this call behave the same as
            // Open.
            if (language == null)
                language = Constants.DEFAULT_LANGUAGE;

            string content = File.ReadAllText($"./Resources/{language}.json");
            return  JsonConvert.DeserializeObject<Dictionary<string, string> >(content);
        
        }

        /// <summary>
        /// Each run of text between two # signs is looked up in the dictionary. For example,
        /// "#HELLO# world" with HELLO mapped to Bonjour becomes "Bonjour world". Unknown keys keep
        /// their # markers.
        /// </summary>
        public static string Translate(this string content, Dictionary<string, string> resource)
        {
            string RT_REGEX = @"(?<=\#).+?(?=\#)";
            Regex r = new Regex(RT_REGEX, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            MatchCollection matches = r.Matches(content);
            foreach (Match m in matches)
            {
                string key = m.Value;
                string? resourceSting = resource.GetValueOrDefault(key);
                content = content.Replace($"#{key}#", resourceSting == null ?  $"#{key}#" : resourceSting);

            }
            return content;
        }

    }
}
