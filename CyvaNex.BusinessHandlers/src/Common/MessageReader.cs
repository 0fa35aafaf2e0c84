using System.Collections.Generic;
using System.IO;
using Dormenia.Common;

namespace CyvaNex.BusinessHandlers.Common
{
    /// <summary>
    /// The texts CyvaNex replies with. They ship inside this assembly as Resources/Messages.&lt;abbr&gt;.txt,
    /// one Key=Text a line, where abbr is the language's abbreviation (English is en-US). A language
    /// without a file reads the English one.
    /// </summary>
    public static class MessageReader
    {
        private static Dictionary<string, Dictionary<string, string>> languages = new Dictionary<string, Dictionary<string, string>>();
        private static object lockObj = new object();

        /// <summary>
        /// Returns the key itself when there is no text for it, as the desktop's messages do.
        /// </summary>
        public static string GetMessageByKey(string language, string key)
        {
            Dictionary<string, string> messages = GetMessages(Languages.GetLanguageAbbr(language));
            string value;
            if (messages == null)
            {
                messages = GetMessages(Languages.GetLanguageAbbr(Languages.English));
            }
            if (key != null && messages.TryGetValue(key, out value))
            {
                return value;
            }
            return key;
        }

        private static Dictionary<string, string> GetMessages(string abbr)
        {
            lock (lockObj)
            {
                if (!languages.ContainsKey(abbr))
                {
                    Dictionary<string, string> messages = null;
                    Stream stream = typeof(MessageReader).Assembly.GetManifestResourceStream("CyvaNex.BusinessHandlers.Resources.Messages." + abbr + ".txt");
                    if (stream != null)
                    {
                        messages = new Dictionary<string, string>();
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                // Blank lines and lines starting with # are skipped; the text is
                                // everything after the first '='.
                                int index = line.IndexOf('=');
                                if (line.StartsWith("#") || index <= 0) continue;
                                messages[line.Substring(0, index)] = line.Substring(index + 1);
                            }
                        }
                    }
                    languages[abbr] = messages;
                }
                return languages[abbr];
            }
        }
    }
}
