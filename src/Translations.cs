/*
 * Maps $-prefixed localization tokens to the text for the chosen language by reading the game's
 * localization CSV tables directly. Load only stores the language and drops the cached table. Get
 * rebuilds the table on the next lookup, so a language change takes effect on that call. Tokens
 * without a leading '$' and unknown tokens return null.
 */
using System.Collections.Generic;
using System.IO;

namespace Ratatoskr
{
    /// <summary>
    /// Given a $token, return the game's own localized string for the active
    /// language (read from the game's localization tables). Returns null when
    /// unknown so callers can fall back to Localization.Localize() (English).
    /// </summary>
    internal static class Translations
    {
        public static string Language { get; private set; } = "English";
        private static Dictionary<string, string> _words;

        public static void Load(string language)
        {
            Language = string.IsNullOrWhiteSpace(language) ? "English" : language.Trim();
            _words = null;
        }

        public static string Get(string token)
        {
            if (string.IsNullOrEmpty(token) || token[0] != '$') return null;
            // A table built before Localization is ready comes back empty and stays cached until
            // Load is called again.
            if (_words == null) _words = Build(Language);
            // Keys in the table are stored without the '$', so "$item_wood" looks up "item_wood".
            return _words.TryGetValue(token.Substring(1), out var word) ? word : null;
        }

        private static Dictionary<string, string> Build(string language)
        {
            var words = new Dictionary<string, string>();
            var loc = Localization.instance;
            var settings = Localization.m_localizationSettings;
            if (loc == null || settings == null) return words;
            foreach (var t in settings.Localizations)
            {
                if (t == null) continue;
                var reader = new StringReader(t.text);
                var header = reader.ReadLine()?.Split(',');
                if (header == null) continue;
                int col = -1;
                for (int i = 0; i < header.Length; i++)
                    if (header[i].Trim('"') == language) { col = i; break; }
                if (col < 0) continue;
                foreach (var fields in loc.DoQuoteLineSplit(reader))
                {
                    // Skips rows too short to reach the language column, rows with an empty key,
                    // and comment rows whose key starts with "//".
                    if (fields.Count <= col || fields[0].Length == 0 || fields[0].StartsWith("//")) continue;
                    var w = fields[col].Trim();
                    // Empty cells and cells starting with a carriage return count as missing. When
                    // several tables define the same key, the later one wins.
                    if (w.Length > 0 && w[0] != '\r') words[fields[0]] = w;
                }
            }
            return words;
        }
    }
}
