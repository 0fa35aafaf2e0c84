/*
 * Builds one "name":value piece of JSON text by hand. GetKeyPairs emits numbers bare and runs text
 * values through ReplaceSpecialCharacter before quoting them.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Dormenia.Common
{
    public static class JSONHelper
    {
        public static string GetKeyPairs(string keyName, object keyValue, bool isDigit = false)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("\"");
            sb.Append(keyName);
            sb.Append("\"");
            sb.Append(":");
            // Numeric values are written unquoted and unescaped, with commas and "ö" turned into
            // periods, so a value formatted as "1,5" is written as 1.5.
            if (isDigit)
            {
                string content = Convert.ToString(keyValue).Trim();
                content = content.Replace(",", ".").Replace("ö", ".");
                sb.Append(content);
            }
            else
            {
                sb.Append("\"");
                // Convert.ToString of a null object gives an empty string, so a null value is
                // written as "".
                sb.Append(ReplaceSpecialCharacter(Convert.ToString(keyValue)));
                sb.Append("\"");
            }

            return sb.ToString();
        }

        private static string ReplaceSpecialCharacter(string sContent)
        {
            if (sContent == null)
                return sContent;

            // Backslashes are doubled before the slash and quote steps, so the backslashes those
            // steps add are not doubled again; for a"b\c the result is a\"b\\c.
            sContent = System.Text.RegularExpressions.Regex.Replace(sContent, "[\\n\\r\\b\\f]", "");
            sContent = System.Text.RegularExpressions.Regex.Replace(sContent, "[\\t]", " ");
            sContent = sContent.Replace("\\", "\\\\");
            sContent = System.Text.RegularExpressions.Regex.Replace(sContent, "[/]", "\\/");
            sContent = System.Text.RegularExpressions.Regex.Replace(sContent, "[\"]", "\\\"");
            sContent = sContent.Trim();
            return sContent;
        }

    }
}
