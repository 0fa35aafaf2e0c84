/*
 * Builds absolute paths to flag images in Resources\Img_flags under the application's base
 * directory, with one method for the full-size image and one for the small image.
 */
using System;

namespace Dormenia.Common
{
    public class MutliLanguages
    {
        public static string GetImagePath(string lang)
        {
            // ApplicationBase is the directory the app was started from, so the path does not
            // depend on the current working directory.
            String imgPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\Resources\\Img_flags\\";
            // Matching is exact and case-sensitive, so "English" does not match "english" and
            // falls through to the default.
            switch (lang)
            {
                case "english":
                    imgPath += "en_flag.png";
                    break;
                case "chinese":
                    imgPath += "zh_flag.png";
                    break;
                case "french":
                    imgPath += "fr_flag.png";
                    break;
                case "japanese":
                    imgPath += "ja_flag.png";
                    break;
                case "spanish":
                    imgPath += "es_flag.png";
                    break;
                case "italian":
                    imgPath += "it_flag.png";
                    break;
                case "german":
                    imgPath += "de_flag.png";
                    break;
                case "arabic":
                    imgPath += "ar_flag.png";
                    break;
                case "russian":
                    imgPath += "be_flag.png";
                    break;
                case "burmese":
                    imgPath += "mm_flag.png";
                    break;
                // An unknown or null language leaves only the folder path with its trailing
                // backslash, not a file path.
                default:
                    break;
            }
            return imgPath;
        }
        public static string GetSmallImagePath(string lang)
        {
            // The folder is the same as in GetImagePath; only the file names differ, using the
            // form <code>Small.png.
            String imgPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\Resources\\Img_flags\\";
            switch (lang)
            {
                case "english":
                    imgPath += "enSmall.png";
                    break;
                case "chinese":
                    imgPath += "zhSmall.png";
                    break;
                case "french":
                    imgPath += "frSmall.png";
                    break;
                case "japanese":
                    imgPath += "jaSmall.png";
                    break;
                case "spanish":
                    imgPath += "esSmall.png";
                    break;
                case "italian":
                    imgPath += "itSmall.png";
                    break;
                case "german":
                    imgPath += "deSmall.png";
                    break;
                case "arabic":
                    imgPath += "arSmall.png";
                    break;
                case "russian":
                    imgPath += "beSmall.png";
                    break;
                case "burmese":
                    imgPath += "mmSmall.png";
                    break;
                default:
                    break;
            }
            return imgPath;
        }

    }
}
