/*
 * Maps the language names kept as constants to culture-style codes, and checks whether either of
 * two configured multi-language settings names Burmese.
 */
using System;
using System.Configuration;

namespace Dormenia.Common
{
    public class Languages
    {
        /// <summary>
        /// GetLanguageAbbr matches these display names exactly, case included, while HasBurmese
        /// compares its settings case-insensitively.
        /// </summary>
        public const string English = "English";
        public const string Chinese = "Chinese";
        public const string French = "French";
        public const string Spanish = "Spanish";
        public const string Japanese = "Japanese";
        public const string Italian = "Italian";
        public const string German = "German";
        public const string Russian = "Russian";
        public const string Arabic = "Arabic";
        public const string Burmese = "Burmese";
        public const string Portuguese = "Portuguese";

        /// <summary>
        /// Any name not in the switch falls through with the initial "en-US", including null or a
        /// different casing such as "english".
        /// </summary>
        public static string GetLanguageAbbr(string language)
        {
            string result = "en-US";

            switch (language)
            {
                case Languages.Chinese:
                    result = "zh-CN";
                    break;
                case Languages.English:
                    result = "en-US";
                    break;
                case Languages.French:
                    result = "fr-FR";
                    break;
                case Languages.Spanish:
                    result = "es-ES";
                    break;
                case Languages.Japanese:
                    result = "ja-JP";
                    break;
                case Languages.Italian:
                    result = "it-IT";
                    break;
                case Languages.German:
                    result = "de-DE";
                    break;

                case Languages.Russian:
                    result = "be-BY";
                    break;
                case Languages.Arabic:
                    result = "ar-SA";
                    break;

                case Languages.Burmese:
                    result = "mm-BUR";
                    break;

                case Languages.Portuguese:
                    result = "pt-PT";
                    break;
            }

            return result;
        }


        /// <summary>
        /// Reads the MultiLanguageLang1 and MultiLanguageLang2 app settings, trims and lowercases
        /// them, and returns true if either equals "burmese"; a missing setting makes Trim throw a
        /// NullReferenceException.
        /// </summary>
        public static bool HasBurmese()
        {
            string burmese = Languages.Burmese;
            burmese = burmese.ToLower();

            string lang1 = ConfigurationManager.AppSettings["MultiLanguageLang1"].Trim().ToLower();
            string lang2 = ConfigurationManager.AppSettings["MultiLanguageLang2"].Trim().ToLower();

            // Equals is ordinal here, but both sides are already lowercased, so " Burmese " in the
            // config still matches.
            if (lang1.Equals(burmese) || lang2.Equals(burmese))
            {
                return true;
            }

            return false;
        }

    }
}
