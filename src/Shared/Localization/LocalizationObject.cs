/*
 * Stores one text entry's translations in seven languages and returns the one for a requested
 * language, falling back to English when that translation is missing.
 */
using System;

namespace Shared.Localization
{
    public class LocalizationObject
    {
        public string Localization_ID;
        public string English;
        public string French;
        public string German;
        public string Russian;
        public string Spanish;
        public string Italian;
        public string Portuguese;

        /// <summary>
        /// Language values outside the seven cases throw ArgumentException. A null or empty result
        /// returns English instead, so a blank French field yields the English text, which may
        /// itself be null or empty.
        /// </summary>
        public string Translate(Language language)
        {
            string translation;
            switch (language)
            {
                case Language.English:
                    translation = English;
                    break;
                case Language.French:
                    translation = French;
                    break;
                case Language.German:
                    translation = German;
                    break;
                case Language.Russian:
                    translation = Russian;
                    break;
                case Language.Spanish:
                    translation = Spanish;
                    break;
                case Language.Italian:
                    translation = Italian;
                    break;
                case Language.Portuguese:
                    translation = Portuguese;
                    break;
                default:
                    throw new ArgumentException("Unsupported language");
            }

            if (string.IsNullOrEmpty(translation))
            {
                translation = English;
            }

            return translation;
        }
    }
}
