/*
 * Looks up localized strings in WPF resource dictionaries and falls back instead of throwing. It
 * also reads the configured language abbreviation. The parameterless-dictionary overload delegates
 * to the dictionary overload.
 */
using System.Configuration;//需导入using System.Configuration命名空间
using System.Resources;
using System.Windows;

namespace Dormenia.Common
{
    public class ResourceHelper
    {
        public ResourceHelper()
        {

        }

        public string GetResourceByID(ResourceDictionary langRd, string resourceID)
        {
            // Starting from the key means a failed lookup or conversion returns the key itself,
            // e.g. "BtnSave" for a missing "BtnSave".
            string resourceString = resourceID;
            try
            {
                resourceString = langRd[resourceID].ToString();
            }
            catch
            {
            }

            return resourceString;
        }

        public string GetResourceByID(string resourceID)
        {
            string resourceString = string.Empty;
            try
            {
                // Index 1 is the application's second merged dictionary. Without a current
                // application or a second dictionary, the catch returns an empty string, while a
                // missing key still returns the key through the other overload.
                ResourceDictionary langRd = Application.Current.Resources.MergedDictionaries[1];
                resourceString = GetResourceByID(langRd, resourceID);
            }
            catch
            {
                resourceString = string.Empty;
            }

            return resourceString;
        }

        #region 暂时先不要了
        /// <summary>
        /// 获取程序文件加载资源路径
        /// </summary>
        public string GetLanguagePrefix()
        {
            string lanAbbr = "en-US";
            string language = ConfigurationManager.AppSettings["Language"];
            // The "en-US" initial value is replaced by whatever GetLanguageAbbr returns for the
            // "Language" app setting.
            lanAbbr = Languages.GetLanguageAbbr(language);

            return lanAbbr;
        }
        #endregion
    }
}
