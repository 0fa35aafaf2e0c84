/*
 * Turns numeric or string message keys into display text by looking them up in language resource
 * dictionaries. The key-only overloads pass straight to ResourceHelper. The language overloads
 * first load the XAML dictionary for that language and then look the key up in it. The
 * dual-language methods read the mode and two language names from app settings and join the two
 * lookups into one string.
 */
using System;
using System.Configuration;
using System.Windows;

namespace Dormenia.Common
{
    public class Messages
    {
        /// <summary>
        ///  Get Message By    Message Key
        /// </summary>
        /// <param name="key">Key of resource</param>
        /// <returns>The string field of resource</returns>
        public static string GetMessageByKey(int key)
        {
            // The int key is only turned into its decimal text, so 3002 and "3002" look up the
            // same entry.
            return GetMessageByKey(key.ToString());
        }

        /// <summary>
        /// Get message by key
        /// </summary>
        /// <param name="key">Resources id</param>
        /// <returns>The string field of resource</returns>
        public static string GetMessageByKey(string key)
        {
            string value = string.Empty;

            ResourceHelper resourceHelper = new ResourceHelper();
             // No language is given here, so the choice of dictionary is left to ResourceHelper.
             value = resourceHelper.GetResourceByID(key);

            return value;
        }

        public static string GetAcsysconnectMessageByKey(string key)
        {
                string value = string.Empty;
                            // The language name comes from the "Language" app setting on each
                            // call, so a changed setting takes effect on the next lookup.
                            string execStartupPath = ConfigurationManager.AppSettings["Language"];
                            value = GetMessageByKey(execStartupPath, key);
                return value;
        }
        public static string GetAcsysconnectMessageByKeyLang(string key, string lang)
        {
            string value = string.Empty;
            string execStartupPath = lang;
            value = GetMessageByKey(execStartupPath, key);
            return value;
        }
        /// <summary>
        /// Get Message by language  and   Key
        /// </summary>
        /// <param name="language">Language</param>
        /// <param name="key">Resource Key</param>
        /// <returns>The string field of resource</returns>
        public static string GetMessageByKey(string language, int key)
        {
            return GetMessageByKey(language, key.ToString());
        }

        /// <summary>
        /// Get message by Language    Key
        /// </summary>
        /// <param name="language">language of the message</param>
        /// <param name="key">key of resource</param>
        /// <returns>the string field of resource</returns>
        public static string GetMessageByKey(string language, string key)
        {
            string value = string.Empty;

            ResourceHelper resourceHelper = new ResourceHelper();

            // The language name is mapped to an abbreviation, which names the XAML file to load,
            // for example Resources\Lang\<abbr>.xaml.
            string abbrName = Languages.GetLanguageAbbr(language);
            ResourceDictionary resourceDictionary = null;
            try
            {
                // Any failure to load, or a file that is not a ResourceDictionary, leaves
                // resourceDictionary null, and the lookup below still runs with that null.
                resourceDictionary = Application.LoadComponent(new Uri("Resources\\Lang\\" + abbrName + ".xaml", UriKind.Relative)) as ResourceDictionary;
            }
            catch { }
            value = resourceHelper.GetResourceByID(resourceDictionary, key);

            return value;
        }

        public static string GetDualLangMessageByKey(int key)
        {
            string value = string.Empty;
            // Only the exact text "single", in any letter case, selects one language; any other
            // value gives the two-language form.
            if(ConfigurationManager.AppSettings["InputLanguageType"].ToLower() == "single")
            {
                value = GetMessageByKey(key);
            }
            else
            {
                string lang1 = ConfigurationManager.AppSettings["MultiLanguageLang1"];
                string lang2 = ConfigurationManager.AppSettings["MultiLanguageLang2"];

                // Only the first text has colons trimmed from both ends, so "Name:" and "Nom:"
                // become "Name / Nom:".
                string value1 = GetMessageByKey(lang1, key).Trim(new Char[] { ':' });
                string value2 = GetMessageByKey(lang2, key);

                value = value1 + " / " + value2;
            }
            return value;
        }

        /// <summary>
        /// GetMessageByKey
        /// </summary>
        public static string GetMessageByKey(string langMode, string language, string key)
        {
            string value = string.Empty;
            // In two-language mode the language argument is ignored and both languages come from
            // app settings.
            if (langMode.ToLower() == "single")
            {
                value = GetMessageByKey(language, key);
            }
            else
            {
                string lang1 = ConfigurationManager.AppSettings["MultiLanguageLang1"];
                string lang2 = ConfigurationManager.AppSettings["MultiLanguageLang2"];

                string value1 = GetMessageByKey(lang1, key).Trim(new Char[] { ':' });
                string value2 = GetMessageByKey(lang2, key);

                value = value1 + " / " + value2;
            }
            return value;
        }

    }
}
