/*
 * Builds the localized text shown for code requests. It turns a code type into a duration or
 * status phrase, combines that phrase with the lock-code pairs, the operation, the site and times
 * into one description, adds an expiry notice once the validity window has passed, and maps a
 * numeric request result to its message. All text comes from MessageReader by key, with "English"
 * as the default where the language is optional. In both the description and the expiry check, the
 * window ends at codeTime plus half the interval in whole minutes. The only other outside input is
 * the IsFormatCGSPlusCodes app setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyvaNex.BusinessHandlers.Entities;
using CyvaNex.BusinessHandlers.Enumerators;
using System.Configuration;
using CyvaNex.BusinessHandlers.Common;
namespace CyvaNex.BusinessHandlers.Managers
{
    public static class CgsCodeMsgMgr
    {
        #region cgsplus 

        /// <summary>
        /// Returns an empty string for a code type that matches no case and has no upper-case M in
        /// its name, so callers can receive empty text.
        /// </summary>
        public static string GetCodeTypeMessage(string language, EnumCodeType codeType)
        {
            string message = string.Empty;
            switch (codeType)
            {
                case EnumCodeType._8H:
                    message = MessageReader.GetMessageByKey(language, "8Hours");
                    break;
                case EnumCodeType._10H:
                    message = MessageReader.GetMessageByKey(language, "10Hours");
                    break;
                case EnumCodeType._Unblocked:
                    message = MessageReader.GetMessageByKey(language, "Unblocked");
                    break;
                default:
                    break;
            }
            // Any code type whose enum name contains an upper-case M is treated as a minute count
            // and replaces whatever the switch set; a member named _30M would be trimmed to "30"
            // and placed into the CodeMinutes template.
            if (codeType.ToString().Contains("M"))
            {
                string strCodeType = codeType.ToString().TrimStart('_').TrimEnd('M');
                message = string.Format(MessageReader.GetMessageByKey(language, "CodeMinutes"), strCodeType);
            }

            return message;
        }
        /// <summary>
        /// For every type except unblocked, this lists all pairs and appends an expiry notice; for
        /// unblocked only the first pair is used, so an empty Pair list throws there.
        /// </summary>
        public static string GetCGSPlusCodeDescription(EnumCodeType CodeType, string Operation, string siteId, List<LockCodePair> Pair, DateTime serverTime, DateTime codeTime, int interval, string language = "English")
        {
            string message = string.Empty;
            string actionMessage = GetCodeTypeMessage(language, CodeType);
            string strPair = string.Empty;
            bool formatLine = false;
            if (CodeType != EnumCodeType._Unblocked)
            {
                formatLine = false;
                // Formatting turns on only when the setting is exactly the lower-case string
                // "true"; "True" or a missing key leaves it off.
                if (ConfigurationManager.AppSettings["IsFormatCGSPlusCodes"] != null && ConfigurationManager.AppSettings["IsFormatCGSPlusCodes"] == "true")
                {
                    formatLine = true;
                }
                for (int i = 0; i < Pair.Count; i++)
                {
                    // Insert(5, " ") splits each code after its fifth character, so "1234567890"
                    // becomes "12345 67890"; a code shorter than five characters throws.
                    strPair += string.Format("'{0}'({1})", Pair[i].CGSCode.Insert(5, " "), Pair[i].AssetType);
                    // The separator goes only between items, so three pairs give two commas; with
                    // formatting on, each comma is followed by a line break and the whole list is
                    // framed by line breaks.
                    if (i < Pair.Count - 1)
                    {
                        if (formatLine)
                        {
                            strPair += ",\r\n";

                        }
                        else
                        {
                            strPair += ",";
                        }
                    }
                }
                if(formatLine)
                {
                    strPair = "\r\n" + strPair + "\r\n";
                }
                // Only "O", after upper-casing and trimming, selects the open text; any other
                // value, such as "c" or an empty string, selects close, and a null Operation
                // throws.
                string strOperation = Operation.ToUpper().Trim() == "O" ? MessageReader.GetMessageByKey(language, "open") : MessageReader.GetMessageByKey(language, "close");
                string fmt = MessageReader.GetMessageByKey(language, "CGSPlusCodeDescription");
                // The end time uses integer halving, so an interval of 15 gives codeTime plus 7
                // minutes, the same instant GetLeftTimeNotice checks.
                message = string.Format(fmt, actionMessage, strOperation, siteId, strPair, serverTime, codeTime.AddMinutes(interval / 2));
                string msg = GetLeftTimeNotice(serverTime, codeTime, interval);
                message = message + " " + msg;
            }
            else
            {
                string fmt = MessageReader.GetMessageByKey(language, "ReturnCodeDescription");
                strPair = string.Format(fmt, MessageReader.GetMessageByKey(language, "Unblocked"), string.Format("'{0}'", Pair[0].CGSCode.Insert(5, " ")), serverTime, codeTime.AddMinutes(interval / 2));
                message = strPair;
            }

            return message;
        }

        /// <summary>
        /// Computes the same window end as the description and asks GetLeftTimeMessage whether
        /// serverTime has reached it; no language is passed, so that method's default applies.
        /// </summary>
        public static string GetLeftTimeNotice(DateTime serverTime, DateTime codeTime, int interval)
        {
            string message = string.Empty;
            DateTime endTime = codeTime.AddMinutes(interval / 2);
            message = GetLeftTimeMessage(serverTime, endTime);
            return message;
        }

        /// <summary>
        /// Returns either the CodeIsExpired text or an empty string, so a remaining span of even
        /// one tick yields no message.
        /// </summary>
        public static string GetLeftTimeMessage(DateTime startTime, DateTime endTime, string language="English")
        {
            string message = string.Empty;
            TimeSpan span = endTime - startTime;
            // The whole span is compared, so a span of zero or less counts as expired.
            if (span <= TimeSpan.Zero) //already expired
            {
                message = MessageReader.GetMessageByKey(language, "CodeIsExpired");
            }
            return message;
        }

        /// <summary>
        /// Casts errorIndex straight to EnumRequestResult and hands it back through the ref
        /// parameter before picking text, so the caller gets the result even when no branch matches
        /// and the message stays empty.
        /// </summary>
        public static string GetErrorMessage(string language, int errorIndex, string Operation, ref EnumRequestResult requestResult,string SiteId,string lastRequestSiteId)
        {
            string errMessage = string.Empty;
            requestResult = (EnumRequestResult)(errorIndex);
            if (requestResult == EnumRequestResult.DeletedKey)
            {
                errMessage = MessageReader.GetMessageByKey(language, "NotActivedKey");
            }
            else if (requestResult == EnumRequestResult.NotActivedKeyUser)
            {
                errMessage = MessageReader.GetMessageByKey(language, "NotActivedCGSPlusKeyUser");
            }
            else if (requestResult == EnumRequestResult.InvalidRequest)
            {
                // The template gets the two fixed words and lastRequestSiteId; most other
                // formatted branches use SiteId instead.
                errMessage = string.Format(MessageReader.GetMessageByKey(language, "CGSPlusRequestInvalid"), "closed",lastRequestSiteId,"closing");
            }
            else if (requestResult == EnumRequestResult.InvalidCloseRequest)
            {
                errMessage = MessageReader.GetMessageByKey(language, "InvalidCloseRequest");
            }
            else if (requestResult == EnumRequestResult.SiteIsOutofRange)
            {
                errMessage = MessageReader.GetMessageByKey(language, "SiteIsOutofRange");
            }
            else if (requestResult == EnumRequestResult.DateIsOutofRange)
            {
                errMessage = MessageReader.GetMessageByKey(language, "DateIsOutofRange");
            }
            else if (requestResult == EnumRequestResult.NoAccessRightToRequest)
            {
                errMessage = MessageReader.GetMessageByKey(language, "NoAccessRightToRequest");
            }
            else if (requestResult == EnumRequestResult.BlacklistedKey)
            {
                errMessage = MessageReader.GetMessageByKey(language, "BlacklistedKey");
            }
            else if(requestResult == EnumRequestResult.CannotRequestCloseAgain)
            {
                errMessage = string.Format(MessageReader.GetMessageByKey(language, "CannotRequestCloseAgain"),SiteId);
            }
            else if(requestResult == EnumRequestResult.SiteIsNotOpenTOCheckIn)
            {
                errMessage = string.Format(MessageReader.GetMessageByKey(language, "CannotRequestCheckInClosedSite"), SiteId);
            }
            else if (requestResult == EnumRequestResult.SuccessfullyCheckedIn)
            {
                errMessage = string.Format(MessageReader.GetMessageByKey(language, "SuccessfullyCheckedIn"), SiteId);
            }
            else if (requestResult == EnumRequestResult.LastUserCannotCheckOut)
            {
                errMessage = string.Format(MessageReader.GetMessageByKey(language, "LastUserCannotCheckOut"), SiteId);
            }
            else if (requestResult == EnumRequestResult.CheckOutSuccessful)
            {
                errMessage = string.Format(MessageReader.GetMessageByKey(language, "CheckOutSuccessful"), SiteId);
            }
            else if (requestResult == EnumRequestResult.UserRequestOpenCanRequestClose)
            {
                errMessage = string.Format(MessageReader.GetMessageByKey(language, "UserRequestOpenCanRequestClose"), SiteId);
            }
            else if (requestResult == EnumRequestResult.CheckInByOpenedUser)
            {
                errMessage = string.Format(MessageReader.GetMessageByKey(language, "CheckInByOpenedUser"), SiteId);
            }


            return errMessage;
        }
        #endregion
    }
}
