using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Shared.Localization
{
    /// <summary>
    /// The translation table: a text per key and language, read once from Localizations.json next
    /// to the game's assembly. A language with no text for a key falls back to English.
    /// </summary>
    public class Localizations
    {
        /// <summary>
        /// Keys that code names through nameof, so a renamed key is a compile error.
        /// </summary>
        public enum K
        {
            ANOTHER_BUILD,
            COMPLETE_BUILD,
            ANOTHER_UPGRADE,
            COMPLETE_UPGRADE,
            BUILD_RUSH_TEXT
        }

        public const string FileName = "Localizations.json";

        private static Localizations s_instance;

        private readonly Dictionary<string, LocalizationObject> m_table = new Dictionary<string, LocalizationObject>();
        private readonly HashSet<string> m_reportedMissingKeys = new HashSet<string>();
        private readonly Language m_language = Language.English;

        public static Localizations I
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new Localizations(Path.Combine(AppContext.BaseDirectory, FileName));
                }
                return s_instance;
            }
        }

        private Localizations(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The translation table is missing", path);
            }

            foreach (var row in JsonConvert.DeserializeObject<List<LocalizationObject>>(File.ReadAllText(path)))
            {
                m_table[row.Localization_ID] = row;
            }
        }

        /// <summary>
        /// The text of a key in the current language. With arguments, they are formatted into
        /// it; with none, the pattern comes back as it is, placeholders included, for callers
        /// that format it themselves. An unknown key comes back as the key.
        /// </summary>
        public string Translate(string key, params object[] args)
        {
            string pattern;
            if (key != null && m_table.TryGetValue(key, out var row))
            {
                pattern = row.Translate(m_language);
            }
            else
            {
                if (m_reportedMissingKeys.Add(key ?? string.Empty))
                {
                    Debug.LogWarning("No translation for key " + key);
                }
                pattern = key ?? string.Empty;
            }

            return args == null || args.Length == 0 ? pattern : string.Format(pattern, args);
        }
    }
}
