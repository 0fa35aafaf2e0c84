using System.Configuration;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// Base of the report rows: the language settings that decide how their paired name fields are
    /// shown, read from the configuration when the row is created.
    /// </summary>
    public class ReportEntity
    {
        /// <summary>
        /// The current language ("Language" setting).
        /// </summary>
        protected string language = ConfigurationManager.AppSettings["Language"];
        protected string language1 = ConfigurationManager.AppSettings["MultiLanguageLang1"];
        protected string language2 = ConfigurationManager.AppSettings["MultiLanguageLang2"];
        /// <summary>
        /// "single" or "multi" ("InputLanguageType" setting).
        /// </summary>
        protected string languageType = ConfigurationManager.AppSettings["InputLanguageType"];
    }
}
