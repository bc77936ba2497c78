using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace JalraRa
{
    /// <summary>
    /// Texts of the library and of its host: every JSON file in Lng/&lt;lng&gt;/ beside the assembly.
    /// Czech when the UI culture is Czech, English otherwise and as the fallback per key.
    /// </summary>
    public static class StLng
    {
        public static string Lng { get; private set; }

        private static Dictionary<string, string> s_texts;
        private static Dictionary<string, string> s_textsEn;

        /// <summary>Reads the texts again, e.g. after the host has put its own files beside the library.</summary>
        public static void Load()
        {
            Lng = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "cs" ? "cs" : "en";
            s_textsEn = Read("en");
            s_texts = Lng == "en" ? s_textsEn : Read(Lng);
        }

        private static Dictionary<string, string> Read(string lng)
        {
            var texts = new Dictionary<string, string>(StringComparer.Ordinal);
            string folder = Path.Combine(Path.GetDirectoryName(typeof(StLng).Assembly.Location) ?? "", "Lng", lng);
            if (!Directory.Exists(folder)) return texts;
            // A file that can't be read or parsed is skipped; the other files still count.
            foreach (string file in Directory.GetFiles(folder, "*.json"))
            {
                try
                {
                    var d = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file));
                    if (d == null) continue;
                    foreach (var kv in d) texts[kv.Key] = kv.Value;
                }
                catch (Exception) { }
            }
            return texts;
        }

        /// <summary>Text of the key in the current language, else English, else the key itself.</summary>
        public static string Get(string key)
        {
            if (s_texts == null) Load();
            if (key == null) return "";
            return s_texts.TryGetValue(key, out string t) || s_textsEn.TryGetValue(key, out t) ? t : key;
        }

        /// <summary>English text of the key, else the key itself.</summary>
        public static string GetEn(string key)
        {
            if (s_texts == null) Load();
            return key != null && s_textsEn.TryGetValue(key, out string t) ? t : key ?? "";
        }

        /// <summary>Text of the error's key with its arguments, each Detail on a line of its own.</summary>
        public static string Get(StVariableException ex)
        {
            string text = Get(ex.Key);
            if (ex.Args != null && ex.Args.Length > 0)
            {
                try { text = string.Format(CultureInfo.CurrentCulture, text, ex.Args); }
                catch (FormatException) { text += " (" + string.Join(", ", ex.Args) + ")"; }
            }
            return ex.Detail == null ? text : text + "\n" + Get(ex.Detail);
        }
    }
}
