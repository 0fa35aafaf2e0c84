/*
 * Turns a phone-number request into a dynamic access code and a reply text, and can post that text
 * as an SMS. GetCgsCodeByPhone reads the key bound to a phone number, checks the PIN and code
 * type, and derives the code from the key's firmware family and the start of the current time
 * window. GetCgsPlusCodeByPhone validates the requester's key status, type and PIN, then hands
 * CGSPlus6 work to CGSCodeHelper and writes a declined-request log for failures it finds itself.
 * Both return a pair whose key is the contact number (or "-10000" when no requester matches) and
 * whose value is the message. SendResultToRequesterViaInfobip serializes an InfobipSms object to
 * XML, posts it to a configured URL and logs the status in the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyvaNex.BusinessHandlers.Entities;
using CyvaNex.BusinessHandlers.Enumerators;
using CyvaNex.DataAccess;
using Dormenia.Common;
using System.Data;
using System.Configuration;
using CyvaNex.BusinessHandlers.Common;
using System.Net;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

namespace CyvaNex.BusinessHandlers.Managers
{
    /// <summary>
    /// Get cgs code management.
    /// </summary>
    public class CgsCodeInvokingMgr
    {
        #region Methods

        /// <summary>
        /// Get cgs code by cell phone number and pin for web service.
        /// </summary>
        /// <param name="CellPhoneNumber">Cell phone number</param>
        /// <param name="Pin">Pin</param>
        /// <param name="CodeType">Code type</param>
        /// <param name="isApp">Is App,default is false</param>
        /// <returns>Code</returns>
        public static KeyValuePair<string, string> GetCgsCodeByPhone(string CellPhoneNumber, string Pin, string CodeType, bool isApp = false, string lockname = "000000")
        {
            // A null CellPhoneNumber throws here, before the empty check below; an all-space
            // number becomes empty and takes that branch.
            string cellPhoneNumber = CellPhoneNumber.Trim();
            string returnValue = string.Empty;

            // Falls back to English when the Language app setting is missing or empty; the value
            // picks which message set MessageReader reads from.
            string language = "English";
            List<LockIdentity> lockIdentityList = null;
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["Language"]))
            {
                language = ConfigurationManager.AppSettings["Language"];
            }
            // Failures found before the key lookup return "-10000" as the key, since no stored
            // phone is known yet to reply to.
            if (string.IsNullOrEmpty(cellPhoneNumber)) //Empty phone number.
            {
                returnValue = MessageReader.GetMessageByKey(language, "FailedEmptyPhone");
                return new KeyValuePair<string, string>("-10000", returnValue);
            }

            CgsUserKeyHelper userKeyHelper = new CgsUserKeyHelper();
            // Only the first row is used below; more rows for the same number are ignored.
            DataTable dt = userKeyHelper.GetCgsCodeConditionsByMobile(cellPhoneNumber);
            if (dt == null || dt.Rows.Count == 0)//Wrong phone number.
            {
                returnValue = string.Format(MessageReader.GetMessageByKey(language, "FailedWrongPhoneNumber"), cellPhoneNumber);
                return new KeyValuePair<string, string>("-10000", returnValue);
            }

            // KeyId from the row is used as the key identifier in the PIN check, the CGSPlus6
            // calls (through int.Parse) and the logs.
            string wsCellPhoneNumber = Convert.ToString(dt.Rows[0]["KeyId"]).Trim();
            byte[] firmId = (byte[])dt.Rows[0]["KeyFirmId"];
            byte[] Password = (byte[])dt.Rows[0]["KeyPassword"];
            string mobile = Convert.ToString(dt.Rows[0]["UserPhone"]).Trim();

            DateTime StartTime = Convert.ToDateTime(dt.Rows[0]["StartTime"]);
            DateTime EndTime = Convert.ToDateTime(dt.Rows[0]["EndTime"]);
            string firmVersion = Convert.ToString(dt.Rows[0]["FirmVersion"]).Trim();


            // The key type picked from the firmware version decides the code algorithm in the
            // switch below.
            EnumKeyType keyType = CgsCodeMgr.GetKeyTypeByFirmware(firmVersion);

            string pin = Pin.Trim();
            // "UB" is accepted as shorthand, so "ub" becomes "Unblocked" and parses as _Unblocked.
            if (CodeType.Trim().ToUpper() == "UB")
                CodeType = "Unblocked";
            EnumCodeType codeType = EnumCodeType._8H;
            // Enum members start with an underscore, so "8h" parses to _8H with case ignored. A
            // failed parse is not an error by itself: the text is then read as a lock or lock
            // group name in the branch below.
            bool codeTypeParsed = Enum.TryParse("_" + CodeType, true, out codeType);
            // From here on failures return the stored UserPhone as the key so the reply can go to
            // the registered number. Empty PIN is checked before code type.
            if (string.IsNullOrEmpty(pin)) //Empty Pin code.
            {
                returnValue = MessageReader.GetMessageByKey(language, "FailedEmptyPinCode");
                return new KeyValuePair<string, string>(mobile, returnValue);
            }
            else if (string.IsNullOrEmpty(CodeType))//Empty Code Type
            {
                returnValue = MessageReader.GetMessageByKey(language, "FailedEmptyCodeType");
                return new KeyValuePair<string, string>(mobile, returnValue);
            }
            else if (!codeTypeParsed || lockname != "000000") //check whether lockname is correct 
            {
                try
                {
                    // An unparsed CodeType wins over lockname, so with both set, lockname is not
                    // looked up.
                    if (!codeTypeParsed)
                        lockIdentityList = CgsCodeMgr.GetSpecifyPlusLockInfo(CodeType);
                    else if (lockname != "000000")
                        lockIdentityList = CgsCodeMgr.GetSpecifyPlusLockInfo(lockname);
                    // A null list means the name matched no lock or group.
                    if (lockIdentityList == null)
                    {
                        returnValue = MessageReader.GetMessageByKey(language, "FailedErrorCodeType");
                        return new KeyValuePair<string, string>(mobile, returnValue);
                    }
                    if (keyType != EnumKeyType.CGSPlus6)
                    {
                        returnValue = MessageReader.GetMessageByKey(language, "FailedNotCGSPlusKey");
                        return new KeyValuePair<string, string>(mobile, returnValue);
                    }
                }
                catch (Exception ex)
                {
                    // An exception in the lock lookup is returned to the caller as its message
                    // text instead of being rethrown.
                    returnValue = ex.Message;
                    return new KeyValuePair<string, string>(mobile, returnValue);
                }
            }

            //Check pin code.
            object pinResultObj = userKeyHelper.GetCheckPinResult(wsCellPhoneNumber, AesHelper.AesEncrypt(pin));
            // The helper's result is read as a number; a null result or zero means the PIN check
            // failed.
            int pinResultInt;
            if (pinResultObj == null)
                pinResultInt = 0;
            else
                pinResultInt = Convert.ToInt16(pinResultObj);
            if (pinResultInt == 0)
            {
                returnValue = MessageReader.GetMessageByKey(language, "FailedWrongPinCode");
                return new KeyValuePair<string, string>(mobile, returnValue);
            }

            DateTime curDateTime;
            string cgsCode = string.Empty;
            int mod;
            string startTimeStr, endTimeStr, codeTypeMsg, codeDesMsg, leftTimeMsg;
            TimeSpan ts;
            try
            {
                // Rounds StartTime down to a multiple of five minutes. Example: 10:17 gives mod =
                // -2, so 10:15.
                curDateTime = StartTime;
                mod = -(curDateTime.Minute % 5);
                curDateTime = curDateTime.AddMinutes(mod);
                // CGSKey4 uses the rounded time as is; the newer four and six digit keys add two
                // minutes, so 10:17 becomes 10:15 and then 10:17. The last argument to
                // GetReales2CgsCode is the code length.
                switch (keyType)
                {
                    case EnumKeyType.CGSKey4:
                        cgsCode = CgsCodeMgr.GetReales1CgsCode(curDateTime, Password, codeType);
                        break;
                    case EnumKeyType.NewCGSKey4:
                        curDateTime = curDateTime.AddMinutes(2);
                        cgsCode = CgsCodeMgr.GetReales2CgsCode(curDateTime, firmId, Password, codeType, 4);
                        break;
                    case EnumKeyType.CGSKey6:
                    case EnumKeyType.LcdCGSKey6:
                        curDateTime = curDateTime.AddMinutes(2);
                        cgsCode = CgsCodeMgr.GetReales2CgsCode(curDateTime, firmId, Password, codeType, 6);
                        break;
                    // For CGSPlus6 the helper returns the full reply text, so cgsCode stays empty
                    // and the formatting step below is skipped.
                    case EnumKeyType.CGSPlus6:
                        if (codeTypeParsed)
                        {
                            // "000000" as lockname means no lock was named, so the code is made
                            // from the PIN; otherwise the looked-up locks are passed along with
                            // the parsed code type.
                            if (lockname == "000000")
                                returnValue = CgsCodeMgr.GetReales3CgsCodeAndLeftTime(int.Parse(wsCellPhoneNumber), Pin, codeType, language);
                            else
                                returnValue = CgsCodeMgr.GetReales3CgsCodeAndLeftTime(int.Parse(wsCellPhoneNumber),lockIdentityList, language, codeType);
                        }
                        else
                        {
                            returnValue = CgsCodeMgr.GetReales3CgsCodeAndLeftTime(int.Parse(wsCellPhoneNumber), lockIdentityList, language);
                        }
                        break;
                }

                // Only non-CGSPlus6 keys need their reply assembled here.
                if (keyType != EnumKeyType.CGSPlus6)
                {
                    if (!isApp)
                    {
                        // The start shown is the rounded or shifted window time, not the stored
                        // StartTime. The "tt" designator follows the current culture, so the two
                        // localized designators are replaced to give AM or PM whatever the
                        // culture.
                        startTimeStr = curDateTime.ToString("hh:mm tt MM/dd/yyyy");
                        startTimeStr = startTimeStr.Replace("上午", "AM").Replace("下午", "PM");
                        endTimeStr = Convert.ToDateTime(EndTime).ToString("hh:mm tt MM/dd/yyyy");
                        endTimeStr = endTimeStr.Replace("上午", "AM").Replace("下午", "PM");
                        codeTypeMsg = CgsCodeMsgMgr.GetCodeTypeMessage(language, codeType);
                        codeDesMsg = string.Format(MessageReader.GetMessageByKey(language, "ReturnCodeDescription"), codeTypeMsg, cgsCode, startTimeStr, endTimeStr);
                        // Remaining time is worked out from the stored StartTime and EndTime, not
                        // the shifted time.
                        leftTimeMsg = CgsCodeMsgMgr.GetLeftTimeMessage(StartTime, EndTime, language);
                        returnValue = codeDesMsg + leftTimeMsg;
                    }
                    else //app
                    {
                        //real 2 code format is different, not include tosalt and endtime
                        ts = EndTime.AddMinutes(1) - StartTime;
                        // The "c" TimeSpan format gives hh:mm:ss with a fraction only when one
                        // exists, and the first eight characters keep hh:mm:ss. Example: start
                        // 10:00, end 17:59, plus one minute gives 08:00:00, so the app gets
                        // "code;08:00:00".
                        returnValue = cgsCode + ";" + ts.ToString("c").Substring(0, 8);
                    }
                }
                else
                {

                }

            }
            catch (Exception ex)
            {
                // The failure line records the time, key id and phone number, and is logged with
                // the stack trace before the exception is rethrown. No request log is then
                // written.
                returnValue = string.Format("{0},there was an exception happened while generating dynamic password for key {1} by using cell phone \"{2}\"!", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), wsCellPhoneNumber, cellPhoneNumber);
                LoggerWritter.WriteLine(returnValue, false);
                LoggerWritter.WriteLine(ex.StackTrace, false);
                throw ex;
            }
            //Log for request history.
            int? logLockIdentityId = new Nullable<int>();
            // A lock id is logged only when a CGSPlus6 code was made from a lock or group name
            // given as CodeType. The first entry gives LockId if it is a lock and LockGroupId
            // otherwise; in every other case the logged id is null.
            if (keyType == EnumKeyType.CGSPlus6 && !codeTypeParsed && lockIdentityList.Count > 0)
                logLockIdentityId = lockIdentityList[0].IsLock ? lockIdentityList[0].LockId : lockIdentityList[0].LockGroupId;
            // Only requests that reached code generation are logged here; the earlier validation
            // returns write no log.
            userKeyHelper.WriteRequestLog(
                1,
                wsCellPhoneNumber,
                logLockIdentityId,
                (int)codeType,
                2,
                1,
                returnValue);

            // The reply goes back to the stored phone, not to the number as typed.
            return new KeyValuePair<string, string>(mobile, returnValue);
        }




        /// <summary>
        /// Get CGSPlus Code by Phone and show the key detail info if the request is unsuccsssful.
        /// </summary>
        /// <param name="MobileNumber"> MobileNumber </param>
        /// <param name="Operation"> CGS operation </param>
        /// <param name="SiteId"> SiteId </param>
        /// <param name="PIN"> PIN </param>
        /// <param name="IsApp"> IsApp </param>
        /// <param name="codeType"> codeType </param>
        /// <param name="language"> language </param>
        /// <returns>Key value pair,Key is contact info,Value is the return result message.</returns>
        public static KeyValuePair<string, string> GetCgsPlusCodeByPhone(string MobileNumber, string Operation, string SiteId, string PIN, bool IsApp = false, EnumCodeType codeType = EnumCodeType._10M, string language = "English", string assetTypeName = "")
        {
            string ReturnMessage = string.Empty;
            string MatchedMobile = MobileNumber;
            string Notification = string.Empty;
            bool ToLog = true;
            // ServerBusy is the default, and it stays that way when no requester is found for the
            // number.
            EnumRequestResult RequestResult = EnumRequestResult.ServerBusy;
            KeyValuePair<EnumRequestResult, CGSCodeInfo> returncode;

            //get requester's information.
            CgsCommonMgr cgsCommonMgr = new CgsCommonMgr();
            // A null result means the number matches no requester, and the method then returns
            // ("-10000", "") without logging.
            RequesterInfo user = cgsCommonMgr.GetRequesterInfo(MobileNumber);
            CgsUserKeyHelper cgsUserKeyHelper = new CgsUserKeyHelper();
            if (user != null)
            {
                int KeyId = user.KeyInfo.ID;
                int KeyExtraStatus = user.KeyInfo.StatusId;
                string Pin = user.KeyInfo.Pin;
                string FirmVersion = user.KeyInfo.FirmVersion;
                // The stored phone field may hold several numbers split by ';'. The last one
                // containing the trimmed input wins. Example: "111;222333" and input "222" give
                // "222333". With no match, the input is kept as given.
                string[] mobiles = user.UserInfo.Phone.Split(';');
                foreach (var mobile in mobiles)
                {
                    if (mobile.Contains(MobileNumber.Trim()))
                        MatchedMobile = mobile;
                }
                // Checks run in a fixed order: empty PIN, key status and firmware, key type, PIN
                // value, and then the app or SMS path. The first failure sets both the result code
                // and the message.
                if (string.IsNullOrEmpty(PIN))
                {
                    RequestResult = EnumRequestResult.EmptyPinCode;
                    ReturnMessage = MessageReader.GetMessageByKey(language, "FailedEmptyPinCode");
                }
                else if (KeyExtraStatus != 2 || string.IsNullOrEmpty(FirmVersion))
                {
                    //check whether the key is blacklisted
                    if (cgsUserKeyHelper.CheckIsBlacklistedKey(KeyId))
                    {
                        RequestResult = EnumRequestResult.BlacklistedKey;
                        ReturnMessage = MessageReader.GetMessageByKey(language, "BlacklistedKey");
                    }
                    else
                    {
                        RequestResult = EnumRequestResult.IntializeFailedKey;
                        ReturnMessage = MessageReader.GetMessageByKey(language, "NotActivedKey");
                    }
                }

                else
                {
                    EnumKeyType keyType = user.KeyInfo.Type;
                    if (keyType != EnumKeyType.CGSPlus6)
                    {
                        RequestResult = EnumRequestResult.IncorrectKeyType;
                        ReturnMessage = MessageReader.GetMessageByKey(language, "FailedNotCGSPlusKey");
                    }
                    else if (Pin != AesHelper.AesEncrypt(PIN.Trim()).ToString())
                    {
                        RequestResult = EnumRequestResult.IncorrectPin;
                        ReturnMessage = MessageReader.GetMessageByKey(language, "FailedWrongPinCode");
                    }
                    else if (IsApp)
                    {
                        //app request.
                        returncode = CGSCodeHelper.GetCgsPlusCodeBySiteIdForAndriod(user.KeyInfo.ID, Operation, SiteId, MatchedMobile, 0, 0, codeType, language);
                        // A successful app reply carries description and remaining time split by
                        // ';'; a failure carries only the description.
                        if (returncode.Key == EnumRequestResult.RequestSuccess)
                        {
                            ReturnMessage = returncode.Value.Description + ";" + returncode.Value.RemainingTime;
                        }
                        else
                        {
                            ReturnMessage = returncode.Value.Description;
                        }
                        RequestResult = returncode.Key;
                        // Results from CGSCodeHelper skip the declined-request log below; only
                        // failures found in this method are written to it.
                        ToLog = false;
                    }

                    else
                    {
                        //sms request.
                        if (String.IsNullOrEmpty(assetTypeName))
                        {
                            // A requester with an empty user type or type "A" uses the short call.
                            // Other user types pass "Front Gate" and the PIN, and an explicit
                            // assetTypeName takes the place of "Front Gate".
                            if (String.IsNullOrEmpty(user.UserInfo.UserType) || user.UserInfo.UserType.ToUpper().Trim() == "A")
                            {
                                returncode = CGSCodeHelper.GetCgsPlusCodeBySiteIdForSMS(user.KeyInfo.ID, Operation, SiteId, MatchedMobile, codeType, language);
                            }
                            else
                            {
                                returncode = CGSCodeHelper.GetCgsPlusCodeBySiteIdForSMS(user.KeyInfo.ID, Operation, SiteId, MatchedMobile, codeType, language, "Front Gate", PIN);
                            }
                        }
                        else
                        {
                            returncode = CGSCodeHelper.GetCgsPlusCodeBySiteIdForSMS(user.KeyInfo.ID, Operation, SiteId, MatchedMobile, codeType, language, assetTypeName, PIN);
                        }
                        RequestResult = returncode.Key;
                        ReturnMessage = returncode.Value.Description;
                        ToLog = false;
                    }
                }
                if (ToLog)
                {
                    // The request mode argument is 3 for app requests and 2 for SMS, and the
                    // operation is logged trimmed and upper-cased.
                    cgsUserKeyHelper.WriteDeclinedRequestLog(
                        1/*UserId*/, user.KeyInfo.ID.ToString(), "0", (int)codeType,
                        IsApp ? 3 : 2,//RequestModes
                        (int)RequestResult, ReturnMessage,
                        0, Operation.Trim().ToUpper()
                        , MobileNumber
                        , "" //VerificationCode
                        , "" //FromEmail
                        );
                }

            }


            // Success and failure both return MatchedMobile with the message once a requester is
            // found; only an unknown number gives "-10000" and an empty message.
            if (RequestResult == EnumRequestResult.RequestSuccess) //the key is successfully authenticated
            {
                return new KeyValuePair<string, string>(MatchedMobile, ReturnMessage);
            }
            else if (user != null)
            {
                return new KeyValuePair<string, string>(MatchedMobile, ReturnMessage);
            }
            else
            {
                return new KeyValuePair<string, string>("-10000", "");
            }
        }

        /// <summary>
        /// Via Infobip to send result to requester.
        /// </summary>
        /// <param name="mobile">mobile</param>
        /// <param name="sms">sms</param>
        public static void SendResultToRequesterViaInfobip(string mobile, string sms)
        {
            try
            {
                // Does nothing when the number or the text is empty, so no request is made.
                if (!string.IsNullOrEmpty(mobile) && !string.IsNullOrEmpty(sms))
                {
                    // The endpoint comes only from the InfobipServerURL app setting.
                    string sendUrl = ConfigurationManager.AppSettings["InfobipServerURL"];
                    WebRequest request = WebRequest.Create(sendUrl);
                    request.Method = "Post";
                    request.ContentType = "application/xml";
                    InfobipSms ifb = new InfobipSms();
                    ifb.Authentication = new Authentication();

                    // Each credential is read from its app setting when that setting is non-empty,
                    // and otherwise falls back to the literal below.
                    if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["InfobipUserName"]))
                    {
                        ifb.Authentication.UserName = ConfigurationManager.AppSettings["InfobipUserName"];
                    }
                    else
                    {
                        ifb.Authentication.UserName = "<INFOBIP_USERNAME>";
                    }

                    if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["InfobipPassword"]))
                    {
                        ifb.Authentication.Password = ConfigurationManager.AppSettings["InfobipPassword"];
                    }
                    else
                    {
                        ifb.Authentication.Password = "<INFOBIP_PASSWORD>";
                    }

                    ifb.Message = new InfobipMessage();
                    ifb.Message.Recipients = new Recipients();
                    // One recipient is added per call; the text is sent as a longSMS with a fixed
                    // sender name.
                    ifb.Message.Recipients.GSM.Add(mobile);
                    ifb.Message.Text = sms;
                    ifb.Message.SMSType = "longSMS";
                    ifb.Message.Sender = "Dormenia";

                    byte[] buffer;
                    using (MemoryStream stream = new MemoryStream())
                    {
                        XmlWriterSettings settings = new XmlWriterSettings();
                        // The XML declaration is left out and one empty prefix mapping is added
                        // below, so the serializer writes the root element without the xsi and xsd
                        // namespace attributes.
                        settings.OmitXmlDeclaration = true;
                        settings.Encoding = Encoding.UTF8;
                        XmlWriter xw = XmlWriter.Create(stream, settings);
                        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                        ns.Add("", "");
                        XmlSerializer serializer = new XmlSerializer(typeof(InfobipSms));
                        serializer.Serialize(xw, ifb, ns);

                        //content
                        buffer = new byte[stream.Length];
                        // ToArray copies the serialized stream, which replaces the buffer sized
                        // from its length.
                        buffer = stream.ToArray();
                        Stream requestStream = request.GetRequestStream();
                        requestStream.Write(buffer, 0, buffer.Length);
                    }

                    // The whole body has been written to the request stream before the response is
                    // read.
                    WebResponse response = request.GetResponse();
                    Stream responseStream = response.GetResponseStream();
                    using (StreamReader reader = new StreamReader(responseStream))
                    {
                        string responseText = reader.ReadToEnd();
                        XmlDocument xdoc = new XmlDocument();
                        // A null XmlResolver stops the parser from fetching external resources
                        // named in the response.
                        xdoc.XmlResolver = null;
                        xdoc.LoadXml(responseText);
                        // The gateway reports status in /results/result/status. Zero counts as
                        // sent; any other value is logged as the error code. A missing node or a
                        // non-numeric value throws and goes to the catch below.
                        XmlNode node = xdoc.SelectSingleNode("/results/result/status");

                        if (int.Parse(node.InnerText) == 0)
                        {
                            LoggerWritter.WriteLine("sent successfully via Infobip.", false);
                        }
                        else
                        {
                            LoggerWritter.WriteLine(string.Format("sent failed, error code: {0}.", node.InnerText), false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Network, serialization and parsing failures are logged with their stack trace
                // and then rethrown to the caller.
                LoggerWritter.WriteLine(ex.StackTrace.ToString(), false);
                throw ex;
            }
        }

        #endregion
    }

}
