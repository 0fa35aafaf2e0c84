using System.Configuration;

namespace Dormenia.Common
{
    /// <summary>
    /// Answers the language parameters (keys in ParameterNames) from the configuration.
    /// </summary>
    public class ParameterSender
    {
        /// <summary>
        /// LanguageType: "single" or "multi"; Language: the language, or "lang1/lang2" when multi;
        /// CurrentUILanguage: the current language. Other keys give null.
        /// </summary>
        public static object GetParameterValue(string key)
        {
            string languageType = ConfigurationManager.AppSettings["InputLanguageType"];
            switch (key)
            {
                case ParameterNames.LanguageType:
                    return languageType;
                case ParameterNames.Language:
                    return languageType == "multi"
                        ? ConfigurationManager.AppSettings["MultiLanguageLang1"] + "/" + ConfigurationManager.AppSettings["MultiLanguageLang2"]
                        : ConfigurationManager.AppSettings["Language"];
                case ParameterNames.CurrentUILanguage:
                    return ConfigurationManager.AppSettings["Language"];
                default:
                    return null;
            }
        }
    }
}
