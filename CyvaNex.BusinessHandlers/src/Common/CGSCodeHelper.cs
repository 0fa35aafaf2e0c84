/*
 * Produces lock access codes for a key at a site, and prepares manager-approval messages for code
 * requests. The channel entry points all delegate to GetCgsPlusCodeBySiteId, which either fetches
 * an unblock code or runs a chain of checks: site lookup, request validity, time-window access
 * rights, device location and lock lookup. Requests that name an asset type then go through the
 * stepped open/close sequence in GetCGSPlusCodeByLockAssetType. Each completed request is written
 * to the success log or the declined log, and returns a result code paired with a CGSCodeInfo
 * whose Description holds the user-facing text. A second group of methods reads a key's manager
 * settings as name/value pairs, decides whether manager approval applies, and stores the approval
 * message through CgsUserKeyHelper, using the ConnectString app setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dormenia.DataAccess;
using System.Data.SqlClient;
using System.Configuration;
using System.Data;
using Dormenia.Common.Entities;
using CyvaNex.BusinessHandlers.Managers;
using CyvaNex.BusinessHandlers.Entities;
using CyvaNex.BusinessHandlers.Enumerators;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization;
using CyvaNex.DataAccess;
using System.Net.Mail;
using Dormenia.Common;

namespace CyvaNex.BusinessHandlers.Common
{
    /// <summary>
    /// Stateless helper. Every member except processMgrMessageQueue is static, so nothing is shared
    /// between calls except the database that the called managers and helpers read and write.
    /// </summary>
    public class CGSCodeHelper
    {
        /// <summary>
        /// Get CGS+Plus Code For SMSGateway
        /// </summary>
        /// <param name="keyId"></param>
        /// <param name="Operation"></param>
        /// <param name="SiteId"></param>
        /// <param name="mobileNumber"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public static KeyValuePair<EnumRequestResult, CGSCodeInfo> GetCgsPlusCodeBySiteIdForSMS(int keyId, string Operation, string SiteId, string mobileNumber, EnumCodeType codeType,
           string language = "English")
        {
            // SMS requests carry no position, so 0 is passed for both longitude and latitude and
            // the mobile number goes in the IMEI slot. That makes the number appear in the request
            // logs and reach the validity check in place of a device id.
            return GetCgsPlusCodeBySiteId(keyId, Operation, SiteId, mobileNumber, 0d, 0d,
                EnumServiceType.SMSGateway, codeType,language);
        }


        /// <summary>
        /// Overload that also forwards assetTypeName and pin. A non-empty assetTypeName switches
        /// GetCgsPlusCodeBySiteId to the stepped per-asset path and to the formatted success text
        /// built by FormatCGSCodeDescription.
        /// </summary>
        public static KeyValuePair<EnumRequestResult, CGSCodeInfo> GetCgsPlusCodeBySiteIdForSMS(int keyId, string Operation, string SiteId, string mobileNumber, EnumCodeType codeType,
           string language = "English", string assetTypeName = "", string pin = "")
        {
            return GetCgsPlusCodeBySiteId(keyId, Operation, SiteId, mobileNumber, 0d, 0d,
                EnumServiceType.SMSGateway, codeType, language, assetTypeName,pin);
        }

        /// <summary>
        /// Get CGS+Plus Code For Invendis
        /// </summary>
        /// <param name="keyId"></param>
        /// <param name="Operation"></param>
        /// <param name="SiteId"></param>
        /// <param name="mobileNumber"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public static KeyValuePair<EnumRequestResult, CGSCodeInfo> GetCgsPlusCodeBySiteIdForInvendis(int keyId, string Operation, string SiteId, string mobileNumber,
            EnumCodeType codeType, string language = "English")
        {
            // Same zero-coordinate delegation as the SMS entry. Only the service type differs, and
            // it is cast to sbyte and stored in the success or declined log to record which
            // channel asked.
            return GetCgsPlusCodeBySiteId(keyId, Operation, SiteId, mobileNumber, 0d, 0d,
                EnumServiceType.Invendis,codeType,language);
        }

        /// <summary>
        /// Get CGS+Plus Code For Calnorio
        /// </summary>
        public static KeyValuePair<EnumRequestResult, CGSCodeInfo> GetCgsPlusCodeBySiteIdForCalnorio(int keyId, string Operation, string SiteId, string mobileNumber,
            EnumCodeType codeType, string language = "English")
        {
            // Same zero-coordinate delegation, tagged with its own service type for the logs.
            return GetCgsPlusCodeBySiteId(keyId, Operation, SiteId, mobileNumber, 0d, 0d,
                EnumServiceType.Calnorio, codeType, language);
        }

        /// <summary>
        /// Get CGS+Plus Code For Andriod
        /// </summary>
        /// <param name="keyId"></param>
        /// <param name="Operation"></param>
        /// <param name="SiteId"></param>
        /// <param name="IMEI"></param>
        /// <param name="longitude"></param>
        /// <param name="latitude"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public static KeyValuePair<EnumRequestResult, CGSCodeInfo> GetCgsPlusCodeBySiteIdForAndriod(int keyId, string Operation, string SiteId, string IMEI, double longitude, double latitude,
            EnumCodeType codeType, string language = "English")
        {
            // App requests carry a real device position, which GetCgsPlusCodeBySiteId passes to
            // the site proximity check before any code is issued.
            KeyValuePair<EnumRequestResult, CGSCodeInfo> codeAndResult = GetCgsPlusCodeBySiteId(keyId, Operation, SiteId, IMEI, longitude, latitude,
                EnumServiceType.AndriodApp, codeType, language);
            // On success, the code collection is serialized to JSON and replaces Description, so
            // the app receives structured data instead of the message text. Failures keep their
            // localized message in Description.
            if (codeAndResult.Key == EnumRequestResult.RequestSuccess)
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // Without a collection, the Description set by the code manager or the formatter
                // is returned unchanged.
                if (codeAndResult.Value.CodeCollection != null)
                   codeAndResult.Value.Description = serializer.Serialize(codeAndResult.Value.CodeCollection);
            }
            return codeAndResult;
        }

        /// <summary>
        /// Get CGS+Plus Code For MoPro
        /// </summary>
        /// <param name="keyId"></param>
        /// <param name="Operation"></param>
        /// <param name="SiteId"></param>
        /// <param name="IMEI"></param>
        /// <param name="longitude"></param>
        /// <param name="latitude"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public static KeyValuePair<EnumRequestResult, CGSCodeInfo> GetCgsPlusCodeBySiteIdForMoPro
            (int keyId, string Operation, string SiteId, string IMEI, double longitude, double latitude,
             EnumCodeType codeType, string language = "English"
            )
        {
            // Same flow as the app entry point, with its own service type for logging and a real
            // position for the location check.
            KeyValuePair<EnumRequestResult, CGSCodeInfo> codeAndResult = GetCgsPlusCodeBySiteId
                (keyId, Operation, SiteId, IMEI, longitude, latitude,
                 EnumServiceType.MoPro, codeType, language);

            // JSON conversion happens only for a success that has a code collection. Otherwise
            // Description keeps its text, which for failures is the decline message.
            if (codeAndResult.Key == EnumRequestResult.RequestSuccess && codeAndResult.Value.CodeCollection != null)
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                if (codeAndResult.Value.CodeCollection != null)
                    codeAndResult.Value.Description = serializer.Serialize(codeAndResult.Value.CodeCollection);
            }
            return codeAndResult;
        }

        /// <summary>
        /// Get CGS+Plus Code
        /// </summary>
        /// <param name="keyId"></param>
        /// <param name="Operation"></param>
        /// <param name="SiteId"></param>
        /// <returns></returns>
        public static KeyValuePair<EnumRequestResult, CGSCodeInfo> GetCgsPlusCodeBySiteId(int keyId, string Operation, 
            string SiteId, string IMEI, double longitude, double latitude, EnumServiceType serviceType,EnumCodeType codeType,
            string language = "English",
            string assetTypeName="", 
            string pin = "")
        {
            // res collects the user-facing message from whichever branch runs. It is written to
            // the success or declined log and, for failures, copied into codeInfo.Description at
            // the end.
            string res = string.Empty;
            // Stays 0 for unblock requests and unknown sites, and 0 is the group id both logs
            // receive in those cases.
            int lockGroupId = 0;
            // Becomes a comma-separated list of lock ids once locks are chosen. When still empty,
            // the declined log records "0" instead.
            string lockIds = string.Empty;
            // ServerBusy is the default outcome, so a path that never assigns a result is reported
            // and logged as declined with this code. An example is the asset-step helper rejecting
            // a non-positive key or group id.
            EnumRequestResult requestResult = EnumRequestResult.ServerBusy;
            // Starts as an empty object so failure paths still return a non-null CGSCodeInfo,
            // whose Description is filled just before returning.
            CGSCodeInfo codeInfo = new CGSCodeInfo();
            CgsUserKeyHelper cgsUserKeyHelper = new CgsUserKeyHelper();

            //Get unlock code
            if (codeType == EnumCodeType._Unblocked)
            {
                // The unblock request is marked successful before the lookup runs. It is logged
                // with "0" as the lock id list and an empty operation.
                requestResult = EnumRequestResult.RequestSuccess;
                string timeLeft = string.Empty;
                string cGSCode = string.Empty;
                // An unblock code depends only on the key: site, operation, location and access
                // rights are not consulted. The message text is requested in English whatever
                // language was passed.
                res = CgsCodeMgr.GetCGSPlusUnblockCodeAndLeftTime(keyId,ref timeLeft,ref cGSCode,"English");
                codeInfo.CGSCode = cGSCode;
                codeInfo.RemainingTime = timeLeft;
                codeInfo.Description = res;

                // Group id 0 and an empty operation are logged because no site lookup takes place
                // for unblock requests.
                cgsUserKeyHelper.WriteCGSPlusRequestLog(1, keyId.ToString(), "0", (sbyte)codeType, (sbyte)serviceType,(sbyte)requestResult,res, 0, "", IMEI, "", "", "A");
            }
            else
            {
                //Check the site if exist
                lockGroupId = cgsUserKeyHelper.GetLockGroupIdBySiteId(SiteId.Trim());
                // A group id of 0 means the trimmed site id matched nothing. No further checks run
                // and the request is declined with SiteNotExist.
                if (lockGroupId == 0)
                {
                    requestResult = EnumRequestResult.SiteNotExist;
                    res = MessageReader.GetMessageByKey(language, "SiteNotExist");
                }
                else
                {
                    //request cgs+plus code and check basic permissions
                    int errStatus = 0;
                    string operationCgs = string.Empty;
                    // First gate for key, group and operation. On failure it fills errStatus and
                    // operationCgs, which CgsCodeMsgMgr.GetErrorMessage turns into the decline
                    // message and result code in the final else branch.
                    bool checkRequestValidity = cgsUserKeyHelper.CheckCGSPlusRequestValid(keyId, lockGroupId, Operation, ref errStatus, ref operationCgs, IMEI);
                    if (checkRequestValidity)
                    {
                        // Time-window rights are enforced only for the "O" operation.
                        // CheckKeyAccessRights returns true for every other operation.
                        checkRequestValidity = CheckKeyAccessRights(keyId, lockGroupId,Operation);
                        if (!checkRequestValidity)
                        { 
                            requestResult = EnumRequestResult.NoAccessRightToRequest;
                            res = MessageReader.GetMessageByKey(language, "NoAccessRightToRequest");
                        }
                        else
                        {
                            // Compares the supplied position with the site. Entry points without a
                            // position pass 0,0 here, so the outcome for them rests on that
                            // helper.
                            checkRequestValidity = cgsUserKeyHelper.CheckIsMobileClosedToSite(lockGroupId, longitude, latitude);
                            if (!checkRequestValidity)
                            {
                                requestResult = EnumRequestResult.IncorrectLocation;
                                res = MessageReader.GetMessageByKey(language, "IncorrectLocation");
                            }
                            else
                            {
                                checkRequestValidity = true;
                                if (!checkRequestValidity)
                                {
                                    requestResult = EnumRequestResult.AccessLogNotUpload;
                                    res = string.Format(
                                        MessageReader.GetMessageByKey(language, "AccessLogNotUpload"),
                                        Operation.ToUpper() == "O" ? MessageReader.GetMessageByKey(language, "closing") : MessageReader.GetMessageByKey(language, "opening"),
                                         Operation.ToUpper() == "O" ? MessageReader.GetMessageByKey(language, "open") : MessageReader.GetMessageByKey(language, "close")
                                    );
                                }
                                else
                                {
                                    // Lock lookup depends on assetTypeName: without it,
                                    // GetRequestPlusLocks picks a strategy from the stored
                                    // procedure signature; with it, locks are fetched by group and
                                    // asset type.
                                    List<LockIdentity> locks = GetRequestPlusLocks(keyId, SiteId.Trim(), lockGroupId, assetTypeName);

                                    // A null list is reported as NoAssociatedCGSPlusLock with the
                                    // NoCGSPlusLockFound message.
                                    if (locks == null)
                                    {
                                        requestResult = EnumRequestResult.NoAssociatedCGSPlusLock;
                                        res = MessageReader.GetMessageByKey(language, "NoCGSPlusLockFound");
                                    }
                                    else
                                    {
                                        // A plain request gets one code for every returned lock,
                                        // and all of their ids are logged together.
                                        if (string.IsNullOrEmpty(assetTypeName))
                                        {
                                            lockIds = FormatLockIdsToString(locks);
                                            requestResult = EnumRequestResult.RequestSuccess;
                                            codeInfo = CgsCodeMgr.GetReales3CgsCodeAndLeftTimeForApp
                                                (keyId, SiteId, Operation, locks, language, codeType);
                                        }
                                        else
                                        {
                                            // Asset-type requests go through the stepped sequence,
                                            // which delivers codeInfo, lockIds and requestResult
                                            // back only through its ref parameters.
                                            GetCGSPlusCodeByLockAssetType(keyId, lockGroupId, SiteId, Operation, locks, language, codeType,
                                                assetTypeName, ref codeInfo, ref lockIds, ref requestResult);
                                        }
                                        // Only successful asset-type codes get the formatted
                                        // description. Plain requests keep whatever Description
                                        // GetReales3CgsCodeAndLeftTimeForApp produced.
                                        if (!string.IsNullOrEmpty(assetTypeName) && requestResult == EnumRequestResult.RequestSuccess)
                                        {
                                            codeInfo.Description = FormatCGSCodeDescription(codeInfo,language);
                                        }
                                        // Captured after formatting, so the success log stores
                                        // exactly the text returned to the user. For asset-step
                                        // refusals it holds the helper's localized message.
                                        res = codeInfo.Description;
                                        if (requestResult == EnumRequestResult.RequestSuccess)
                                        {
                                            // The operation is trimmed and upper-cased for the
                                            // log, so "o " is recorded as "O". The lock group id
                                            // is stored alongside the ids of the locks the code
                                            // covers.
                                            cgsUserKeyHelper.WriteCGSPlusRequestLog(1, keyId.ToString(), lockIds, (sbyte)codeType, (sbyte)serviceType,
                                                (sbyte)requestResult, res, lockGroupId, Operation.Trim().ToUpper(), IMEI, assetTypeName, "","A");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // This call also sets requestResult through its ref parameter, choosing
                        // the decline reason from errStatus and the operation details returned by
                        // the validity check.
                        res = CgsCodeMsgMgr.GetErrorMessage(language, errStatus, Operation, ref requestResult,SiteId, operationCgs);
                    }
                }
            }
            // Every non-success outcome is written to the declined log, including the ServerBusy
            // default, with "0" recorded when no lock ids were collected.
            if (requestResult != EnumRequestResult.RequestSuccess)
            {
                cgsUserKeyHelper.WriteDeclinedRequestLog(1, keyId.ToString(), string.IsNullOrEmpty(lockIds)?"0":lockIds, (sbyte)codeType, (sbyte)serviceType,
                    (sbyte)requestResult, res, lockGroupId, Operation.Trim().ToUpper(), IMEI, assetTypeName, "");
            }
            // For failures before lock lookup, this is where the message first reaches codeInfo.
            // For asset-step refusals res was copied from codeInfo.Description, so the text stays
            // the same.
            if (requestResult != EnumRequestResult.RequestSuccess)
            {
                codeInfo.Description = res;          
            }
            return new KeyValuePair<EnumRequestResult, CGSCodeInfo>(requestResult, codeInfo); 
        }

        /// <summary>
        /// Decides whether the key may perform the operation now. Only "O" (trimmed, any case) is
        /// checked. An open passes when a right for this lock group exists, the current local time
        /// lies within its start and end dates, and either no time slots are set or the slot list
        /// chosen for today contains the current time.
        /// </summary>
        private static bool CheckKeyAccessRights(int keyId,int lockGroupId, string Operation)
        {
            bool isAccessible = false;
            if (Operation.Trim().ToUpper() == "O")
            {
                string connectString = ConfigurationManager.AppSettings["ConnectString"];

                List<AccessRight> accessRights = null;
                // Rights are fetched for the key and group, then the entry for this group is
                // picked. An empty list or no matching entry leaves the result false.
                accessRights = CgsCodeMgr.GetAccessRightsByKeySiteID(keyId, lockGroupId);
                if (accessRights.Count > 0)
                {
                    AccessRight accessRight = accessRights.Find(ar => ar.LockGroupID == lockGroupId);
                    if (accessRight != null)
                    {
                        // Local server time is used for both the date range and the slot checks
                        // below.
                        DateTime dt = DateTime.Now;
                        // An empty start date falls back to a fixed early date, and an empty or
                        // "0" end date to a far-future one, so a missing bound does not restrict
                        // access. Example: StartDate "" and EndDate "0" accept any current time.
                        // Non-empty dates must be parsable by DateTime.Parse.
                        if (dt >= DateTime.Parse(string.IsNullOrEmpty(accessRight.StartDate) ? "1900-01-01 00:01" : accessRight.StartDate)
                            && dt <=
                               DateTime.Parse(string.IsNullOrEmpty(accessRight.EndDate) || accessRight.EndDate == "0"
                                   ? "2999-12-30 23:59"
                                   : accessRight.EndDate))
                        {
                            // When IsExistSlot finds no slot in any list, the date range alone
                            // grants access.
                            if (IsExistSlot(accessRight.DailySlots))
                            {
                                // Lists are tried in priority order: Everyday, then Weekdays on
                                // Monday to Friday, then Weekends on Saturday or Sunday, then
                                // today's own list. The first applicable non-empty list decides
                                // alone. Example: on a Tuesday with Everyday empty and Weekdays
                                // set, only the Weekdays slots are checked and the Tuesday list is
                                // ignored.
                                if (accessRight.DailySlots.Everyday != null && accessRight.DailySlots.Everyday.Count > 0)
                                {
                                    isAccessible = CheckTimeSlots(accessRight.DailySlots.Everyday);
                                }
                                else if (accessRight.DailySlots.Weekdays != null &&
                                         accessRight.DailySlots.Weekdays.Count > 0 && dt.DayOfWeek >= DayOfWeek.Monday &&
                                         dt.DayOfWeek <= DayOfWeek.Friday)
                                {
                                    isAccessible = CheckTimeSlots(accessRight.DailySlots.Weekdays);
                                }
                                else if (accessRight.DailySlots.Weekends != null &&
                                        accessRight.DailySlots.Weekends.Count > 0 && ( dt.DayOfWeek == DayOfWeek.Saturday || dt.DayOfWeek == DayOfWeek.Sunday))
                                {
                                    isAccessible = CheckTimeSlots(accessRight.DailySlots.Weekends);
                                }
                                else
                                {
                                    // Reached when no broader list applies today. If today's own
                                    // list is empty, access stays denied even though other days
                                    // have slots. Example: only Monday slots are set and today is
                                    // Wednesday, so the result is false.
                                    switch (dt.DayOfWeek)
                                    {
                                        case DayOfWeek.Monday:
                                            if (accessRight.DailySlots.Monday != null && accessRight.DailySlots.Monday.Count > 0)
                                            {
                                                isAccessible = CheckTimeSlots(accessRight.DailySlots.Monday);
                                            }
                                            break;
                                        case DayOfWeek.Tuesday:
                                            if (accessRight.DailySlots.Tuesday != null && accessRight.DailySlots.Tuesday.Count > 0)
                                            {
                                                isAccessible = CheckTimeSlots(accessRight.DailySlots.Tuesday);
                                            }
                                            break;
                                        case DayOfWeek.Wednesday:
                                            if (accessRight.DailySlots.Wednesday != null && accessRight.DailySlots.Wednesday.Count > 0)
                                            {
                                                isAccessible = CheckTimeSlots(accessRight.DailySlots.Wednesday);
                                            }
                                            break;
                                        case DayOfWeek.Thursday:
                                            if (accessRight.DailySlots.Thursday != null && accessRight.DailySlots.Thursday.Count > 0)
                                            {
                                                isAccessible = CheckTimeSlots(accessRight.DailySlots.Thursday);
                                            }
                                            break;
                                        case DayOfWeek.Friday:
                                            if (accessRight.DailySlots.Friday != null && accessRight.DailySlots.Friday.Count > 0)
                                            {
                                                isAccessible = CheckTimeSlots(accessRight.DailySlots.Friday);
                                            }
                                            break;
                                        case DayOfWeek.Saturday:
                                            if (accessRight.DailySlots.Saturday != null && accessRight.DailySlots.Saturday.Count > 0)
                                            {
                                                isAccessible = CheckTimeSlots(accessRight.DailySlots.Saturday);
                                            }
                                            break;
                                        case DayOfWeek.Sunday:
                                            if (accessRight.DailySlots.Sunday != null && accessRight.DailySlots.Sunday.Count > 0)
                                            {
                                                isAccessible = CheckTimeSlots(accessRight.DailySlots.Sunday);
                                            }
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                isAccessible = true;//no time slot setting
                            }
                        }
                    }
                }
            }
            else
            {
                isAccessible = true;//close site no need to check access rights;
            }
            return isAccessible;
        }

        /// <summary>
        /// Returns true once the current local time falls inside any slot's inclusive start and
        /// end, and false for a null or empty list. Comparison is on full date-time values, so a
        /// slot matches only if its stored dates include the present moment.
        /// </summary>
        private static bool CheckTimeSlots(List<Slot> slots)
        {
            bool isAccessible = false;
            if (slots != null && slots.Count >0 )
            {
                DateTime currentDateTime = DateTime.Now;
                foreach (Slot slot in slots)
                {
                    if (currentDateTime >= slot.StartDateTime.Value && currentDateTime <= slot.EndDateTime.Value)
                    {
                        isAccessible = true;
                        break;
                    }
                }
            }
            return isAccessible;
        }

        /// <summary>
        /// True when any of the ten slot lists has at least one entry. A null DailySlots gives
        /// false, which the caller treats as having no time restriction. Each list's Count is read
        /// directly, so all ten lists are expected to be non-null whenever DailySlots is.
        /// </summary>
        private static bool IsExistSlot(DailySlots slots)
        {
            bool hasSetTimeSlots = false;

            if (slots != null) {
                hasSetTimeSlots = (slots.Everyday.Count > 0 ||
                                  slots.Weekdays.Count > 0 ||
                                  slots.Weekends.Count > 0 ||
                                  slots.Monday.Count > 0 ||
                                  slots.Tuesday.Count > 0 ||
                                  slots.Wednesday.Count > 0 ||
                                  slots.Thursday.Count > 0 ||
                                  slots.Friday.Count > 0 ||
                                  slots.Saturday.Count > 0 ||
                                  slots.Sunday.Count > 0
                    );
            
            }
            return hasSetTimeSlots;
        }

        private static bool CheckSiteStatus(string Operation,string imei,EnumServiceType serviceType)
        {
            bool isOK = true;
            if (serviceType == EnumServiceType.MoPro)
            {
                string lastLogIMEI = string.Empty;
                string lastLogOpType = string.Empty;
                string lastLogdesc = string.Empty;
                int status = 0;
                CgsMobileMgr mgr = new CgsMobileMgr();
                mgr.GetLastRequestSiteByImei(imei, ref lastLogIMEI, ref lastLogOpType, ref lastLogdesc, ref status);
                if (Operation.Trim().ToUpper() == "O")
                {
                    if (lastLogOpType == "C")
                    {
                        if (lastLogdesc.ToUpper() == "CLOSE") { isOK = false; }
                        else if (lastLogdesc.ToUpper() == "CLOSED") { isOK = true; }
                    }
                }
                else if (Operation.Trim().ToUpper() == "C")
                {
                    if (lastLogOpType == "O")
                    {
                        if (lastLogdesc.ToUpper() == "OPEN") { isOK = false; }
                        else if (lastLogdesc.ToUpper() == "OPENED") { isOK = true; }
                    }
                }
            }
            return isOK;
        }

        /// <summary>
        /// Applies the stepped sequence for a named asset type. It loads this key's recorded
        /// request steps for the lock group and finds the step matching the asset (full or short
        /// name, ignoring case and outer spaces) and the operation. It then checks earlier steps to
        /// decide whether a code may be issued. On success codeInfo holds the code, LockIds the
        /// matched lock ids and requestResult RequestSuccess. Otherwise requestResult names the
        /// reason and codeInfo.Description carries the localized message.
        /// </summary>
        private static void GetCGSPlusCodeByLockAssetType(int keyId, int lockGroupId, string SiteId,string Operation, List<LockIdentity> locks,
            string language,EnumCodeType codeType, string assetTypeName, ref CGSCodeInfo codeInfo, ref string LockIds,ref EnumRequestResult requestResult)
        {
            // With a non-positive key or group id, or no asset name, nothing is assigned, so the
            // caller keeps its ServerBusy default.
            if (keyId > 0 && lockGroupId > 0 && !string.IsNullOrEmpty(assetTypeName))
            {
                // Set by the branches below when a code should be issued, and read once after
                // them.
                bool hasRequest = false;

                // Set when the matched step has no earlier steps but some later open step is
                // already done. The issued description then gets an "FG:" prefix.
                bool isReopenFG = false;
                RequestCodeSteps currentStep = null;
                RequestCodeSteps existStep = null;
                List<RequestCodeSteps> curStepLocks = null;

                // List order matters here: the current step is the first match, and the blocking
                // step reported in messages is the last earlier step in this order.
                List<RequestCodeSteps> steps = CgsCodeMgr.GetCurrentRequestSteps(keyId, lockGroupId);

                // An empty or missing step record means nothing has been requested at this site
                // yet. That case is handled in the else branch, where only an open of the first
                // lock's asset type is accepted.
                if (steps != null && steps.Count > 0)
                {
                    //check asset_type_name and op_type valid
                    curStepLocks = steps.FindAll(s => ( s.AssetTypeName.ToUpper().Trim() == assetTypeName.ToUpper().Trim()
                                                || s.AssetTypeShortName.ToUpper().Trim() == assetTypeName.ToUpper().Trim())
                                                && s.Operation.ToUpper().Trim() == Operation.ToUpper().Trim());
                    // No step with this asset name and operation means the asset is not in the
                    // site's sequence, reported as NotFindAssetLockInSite.
                    if (curStepLocks.Count >0)
                    {
                        // The first match becomes the current step. All matches stay in
                        // curStepLocks for the done check and for logging their lock ids on
                        // refusal.
                        currentStep = curStepLocks[0];
                        int currentStepNo = currentStep.Step;
                        int lastStep = currentStepNo - 1;
                        // Earlier steps are those with a smaller step number. existStep starts as
                        // the last of them and is named as the pending step in refusal messages.
                        var histrorySteps = steps.FindAll(s => s.Step < currentStepNo);
                        if (histrorySteps.Count > 0)
                        {
                            existStep = histrorySteps[histrorySteps.Count - 1];
                            // True only when every earlier step is marked done.
                            bool allLocksDoneInCurStep = histrorySteps.TrueForAll(s => s.IsDone);
                            if (!allLocksDoneInCurStep)
                            {
                                // With an earlier step still pending, an open of this asset is
                                // still issued. Closes are examined further below.
                                if (currentStep.Operation == "O")
                                {
                                    hasRequest = true;
                                }
                                else //Operation == "C"
                                {
                                    //close front gate
                                    if (currentStep.AssetParentID == 0)
                                    {
                                        //request close FG while some locks are not open
                                        bool allLocksOpenInCurStep = histrorySteps.TrueForAll(l => !l.IsDone);
                                        // When no earlier step is done, closing the top-level
                                        // asset (AssetParentID 0) is allowed outright.
                                        if (allLocksOpenInCurStep)
                                        {
                                            hasRequest = true;
                                        }
                                        else
                                        {
                                            // Otherwise, the steps strictly between the first step
                                            // and the current one are examined. Every done open
                                            // among them must be followed by a done close for the
                                            // same asset type before the top-level close is
                                            // issued.
                                            var openedSteps = steps.FindAll(l => l.Step > 1 &&  l.Step < currentStep.Step);
                                            if (openedSteps != null)
                                            {
                                                var openedStepsDonePart = openedSteps.FindAll(l => l.Operation == "O" && l.IsDone);

                                                if (openedStepsDonePart != null)
                                                {
                                                    //Last or any open steps
                                                    hasRequest = true;
                                                    // Example: step 2 opened Cabinet (done) and step 3
                                                    // closes Cabinet (not done). A close of the
                                                    // top-level asset at step 4 is refused with
                                                    // AssetLockNotClosed, naming the close of Cabinet.
                                                    // An open with no matching close step is skipped.
                                                    foreach (var step in openedStepsDonePart)
                                                    {
                                                        RequestCodeSteps isBlocked = openedSteps.Find(l => l.AssetTypeName == step.AssetTypeName && l.Operation == "C");
                                                        if (isBlocked != null && isBlocked.ID > 0)
                                                        {
                                                            if (isBlocked.IsDone)
                                                            {
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                existStep = isBlocked;
                                                                hasRequest = false;
                                                                requestResult = EnumRequestResult.AssetLockNotClosed;
                                                                break;
                                                            }
                                                        }
                                                        else
                                                        { continue; }
                                                    }
                                                } 
                                            }

                                        }
                                    }
                                    else
                                    {
                                        // For a child asset, a close needs an earlier done open of
                                        // the same asset type. A close step that is already done
                                        // is refused with CannotRequestCloseAssetAgain.
                                        var histroryChild = steps.FindLast
                                            (l => l.AssetTypeName == currentStep.AssetTypeName && l.Operation == "O" && l.IsDone);
                                        if (histroryChild != null)
                                        {
                                            if (currentStep.IsDone)
                                            {
                                                requestResult = EnumRequestResult.CannotRequestCloseAssetAgain;
                                            }
                                            else
                                            {
                                                hasRequest = true;
                                            }
                                        }
                                        else
                                        {
                                            // No done open exists for this asset, so the message
                                            // names an open of it as the required step. The loaded
                                            // step object's Operation is overwritten only to
                                            // produce that text.
                                            existStep = currentStep;
                                            existStep.Operation = "O";
                                            requestResult = EnumRequestResult.AssetLockNotOpened;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //all steps existed in request step log table were done
                                if (curStepLocks.TrueForAll(l => l.IsDone))
                                {
                                    // Every earlier step and every matching step is done, so this
                                    // asset was already handled in this direction. A repeated open
                                    // is refused when FindIndex finds, after the first position, a
                                    // done open whose AssetParentID equals this asset's type id.
                                    // Otherwise the code is issued again.
                                    if (Operation == "O")
                                    {
                                        int tmpIndex = steps.FindIndex(l => l.AssetParentID == currentStep.AssetTypeID && l.Operation == "O" && l.IsDone);
                                        if (tmpIndex > 0)
                                        {
                                            requestResult = EnumRequestResult.CannotRequestOpenAgain;
                                        }
                                        else
                                        {
                                            hasRequest = true;
                                        }
                                    }
                                    else//Operation == "C"  cannot request close of one asset again
                                    {
                                        // A repeated close is refused with the site-level message
                                        // for a top-level asset (AssetParentID 0) and the asset
                                        // message for a child.
                                        if (currentStep.AssetParentID == 0)
                                        {
                                            requestResult = EnumRequestResult.CannotRequestCloseAgain;
                                        }
                                        else
                                        {
                                            requestResult = EnumRequestResult.CannotRequestCloseAssetAgain;
                                        }
                                    }
                                }
                                else
                                {
                                    // Some matching step is still pending, so the code is issued
                                    // again.
                                    hasRequest = true;
                                }
                            }
                        }
                        else
                        {
                            // The matched step is the earliest one. If no later open is done, it
                            // is a normal request. If one is, the code is issued as a re-open and
                            // marked with the FG prefix.
                            if (steps.FindIndex(l => l.Step > currentStep.Step && l.Operation == "O" && l.IsDone) < 0)
                            {
                                hasRequest = true;
                            }
                            else
                            {
                                //if closed, re_Open FG
                                hasRequest = true;
                                isReopenFG = true;
                            }
                        }
                    }
                    else
                    {
                        requestResult = EnumRequestResult.NotFindAssetLockInSite;
                    }
                }
                else
                {
                    //if open
                    if ( assetTypeName.ToUpper().Trim() == locks[0].AssetTypeName.ToUpper().Trim()
                     || assetTypeName.ToUpper().Trim() == locks[0].AssetTypeShortName.ToUpper().Trim())
                    {
                        // First request at the site: the asset must match the first returned
                        // lock's type by full or short name. Only an open is accepted. Closing
                        // first gives InvalidCloseRequest, and naming another asset gives
                        // OpenFrontGateNotice. This relies on locks holding at least one entry.
                        if (Operation.ToUpper().Trim() == "O")
                        {
                            hasRequest = true;
                        }
                        else
                        {
                            requestResult = EnumRequestResult.InvalidCloseRequest;
                        }
                    }
                    else
                    {
                        requestResult = EnumRequestResult.OpenFrontGateNotice;
                    }
                }
                // Issuing a code: only the looked-up locks whose asset type matches by full or
                // short name are selected, and the code is requested for those.
                if (hasRequest)
                {
                    var newStepLocks = locks.FindAll(l => l.AssetTypeName.ToUpper().Trim() == assetTypeName.ToUpper().Trim() ||
                                                          l.AssetTypeShortName.ToUpper().Trim() == assetTypeName.ToUpper().Trim());

                    // A step that references the asset but has no matching lock in the current
                    // lock list is reported as AssetLockIsDeleted.
                    if (newStepLocks != null && newStepLocks.Count > 0)
                    {
                        // LockIds lists only the selected locks. Example: ids 12 and 15 give
                        // "12,15".
                        LockIds = FormatLockIdsToString(newStepLocks);

                        codeInfo = CgsCodeMgr.GetReales3CgsCodeAndLeftTimeForApp(keyId, SiteId, Operation, newStepLocks, language,codeType);

                        if (isReopenFG)
                        {
                            // The "FG:" prefix also makes FormatCGSCodeDescription skip its own
                            // open/close word for a front gate code.
                            codeInfo.Description = "FG:" + codeInfo.Description;
                        }

                        requestResult = EnumRequestResult.RequestSuccess;
                    }
                    else
                    {
                        requestResult = EnumRequestResult.AssetLockIsDeleted;
                        codeInfo.Description =MessageReader.GetMessageByKey(language, "FailedSpecifyLockIsDeleted");
                    }
                }
                else
                {
                    // Each refusal reason maps to its localized message. Any other reason falls
                    // back to the InvalidCloseRequest text.
                    switch (requestResult)
                    {
                        case EnumRequestResult.CannotRequestCloseAssetAgain:
                            codeInfo.Description =  string.Format(MessageReader.GetMessageByKey(language, "CannotRequestCloseAssetAgain"), currentStep.AssetTypeName);
                            break;
                        case EnumRequestResult.AssetLockNotClosed:
                        case EnumRequestResult.AssetLockNotOpened:
                            // Both pending-step cases name the requested action and asset, then
                            // the action and asset of existStep, which is the step that must be
                            // completed first.
                            codeInfo.Description = string.Format(MessageReader.GetMessageByKey(language, "CannotRequestCurrentStepNotice"),
                                                                Operation.ToUpper().Trim() == "O" ? MessageReader.GetMessageByKey(language, "open") : MessageReader.GetMessageByKey(language, "close"),
                                                                 assetTypeName, 
                                                                 existStep.Operation.ToUpper().Trim() == "O" ? MessageReader.GetMessageByKey(language, "open") : MessageReader.GetMessageByKey(language, "close"),
                                                                 existStep.AssetTypeName);
                            break;
                        case EnumRequestResult.CannotRequestCloseAgain:
                            codeInfo.Description = string.Format(MessageReader.GetMessageByKey(language, "CannotRequestCloseAgain"), currentStep.AssetTypeName);
                            break;
                        case EnumRequestResult.CannotRequestOpenAgain:
                            codeInfo.Description = MessageReader.GetMessageByKey(language, "CannotRequestOpenAgain");
                            break;
                        case EnumRequestResult.NotFindAssetLockInSite:
                            codeInfo.Description = string.Format(MessageReader.GetMessageByKey(language, "NotFindAssetLockInSite"), assetTypeName,SiteId);
                            break;
                        case EnumRequestResult.InvalidCloseRequest:
                            codeInfo.Description = MessageReader.GetMessageByKey(language, "InvalidCloseRequest");
                            break;
                        case EnumRequestResult.OpenFrontGateNotice:
                            //required to open FG
                            codeInfo.Description = string.Format(MessageReader.GetMessageByKey(language, "OpenFrontGateNotice"), locks[0].AssetTypeName, SiteId);
                            break;
                        default:
                            codeInfo.Description = MessageReader.GetMessageByKey(language, "InvalidCloseRequest");
                            break;
                    }
                    // On refusal, LockIds lists the looked-up locks referenced by the matching
                    // steps, so the declined log still records which locks were involved. When no
                    // step matched, it stays empty and is logged as "0".
                    if (curStepLocks != null && curStepLocks.Count > 0)
                    {
                        LockIds = FormatLockIdsToString(locks.FindAll(l => curStepLocks.FindIndex(s => s.LockID == l.LockId)>=0));
                    }
                   
                }
            }
        }

        private static void GetCGSPlusCodeByLockAssetType(int keyId, int lockGroupId, string SiteId, string Operation, List<LockIdentity> locks,
            string language, EnumCodeType codeType, string assetTypeName, ref CGSCodeInfo codeInfo,ref int currentLockId, string pin)
        {
            if (keyId > 0 && lockGroupId > 0 && !string.IsNullOrEmpty(assetTypeName))
            {
                List<LockIdentity> lockOut = new List<LockIdentity>();
                RequestCodeSteps currentStep = null;
                RequestCodeSteps previousStep = null;
                List<RequestCodeSteps> steps = CgsCodeMgr.GetCurrentRequestSteps(keyId, lockGroupId);
                
                if (steps != null && steps.Count > 0)
                {
                    int index = steps.FindIndex(s => s.AssetTypeName.ToUpper().Trim() == assetTypeName.ToUpper().Trim() && s.Operation.ToUpper().Trim() == Operation.ToUpper().Trim());
                    if (index >= 0)
                    {
                        currentStep = steps[index];
                        currentLockId = currentStep.LockID;
                        int currentStepNo = currentStep.Step;
                        int preStep = currentStepNo - 1;
                        index = steps.FindIndex(s => s.Step == preStep);
                        if (index >= 0)
                        {
                            previousStep = steps[index];
                            if (!previousStep.IsDone)
                            {
                                //required open previous step
                                codeInfo.Description = string.Format(
                                    MessageReader.GetMessageByKey(language, "CannotRequestCurrentStepNotice"),
                                    Operation.ToUpper().Trim() == "O" ? MessageReader.GetMessageByKey(language, "open") : MessageReader.GetMessageByKey(language, "close"),
                                    assetTypeName,
                                    SiteId,
                                    previousStep.Operation.ToUpper().Trim() == "O" ? MessageReader.GetMessageByKey(language, "open") : MessageReader.GetMessageByKey(language, "close"),
                                    previousStep.AssetTypeName);
                            }
                            else
                            {
                                if (currentStep.IsDone)
                                {
                                    lockOut = locks.FindAll(l => l.LockId == currentStep.LockID);
                                }
                                else
                                {
                                    lockOut = locks.FindAll(l => l.LockId == currentStep.LockID);
                                }
                                if (lockOut.Count > 0)
                                {
                                    codeInfo = CgsCodeMgr.GetReales3CgsCodeAndLeftTimeForApp
                                    (keyId, SiteId, Operation, lockOut, language, codeType);
                                    if (codeInfo.CodeCollection != null && codeInfo.CodeCollection.Count > 0)
                                    {
                                            string nextMsg = string.Empty;
                                            int nextStepNo = currentStepNo + 1;
                                            index = steps.FindIndex(s => s.Step == nextStepNo);
                                            if (index >= 0)
                                            {
                                                if (index < steps.Count - 1)
                                                {
                                                    RequestCodeSteps nextStep = steps[index];
                                                    nextMsg = string.Format(
                                                        MessageReader.GetMessageByKey(language, "NextRequestMessgeNotice"),
                                                        nextStep.Operation,
                                                        SiteId,
                                                        nextStep.AssetTypeName,
                                                        pin,
                                                        nextStep.Operation.ToUpper().Trim() == "O" ? MessageReader.GetMessageByKey(language, "open") : MessageReader.GetMessageByKey(language, "close"),
                                                        locks.Find(l => l.LockId == nextStep.LockID).AssetTypeName);

                                                }
                                                else
                                                {

                                                    nextMsg = string.Format(MessageReader.GetMessageByKey(language, "CloseSiteNotice"),
                                                       SiteId, pin);
                                                }
                                            }
                                            if (!string.IsNullOrEmpty(nextMsg))
                                            {
                                                codeInfo.Description += ". " + nextMsg;
                                            }
                                    }
                                    else
                                    { 
                                    
                                    }
                                }
                                else
                                {
                                    codeInfo.Description = MessageReader.GetMessageByKey(language, "FailedSpecifyLockIsDeleted");
                                }
                            }
                        }
                        else
                        {
                            lockOut = locks.FindAll(l => l.LockId == currentStep.LockID);

                            codeInfo = CgsCodeMgr.GetReales3CgsCodeAndLeftTimeForApp
                                    (keyId, SiteId, Operation, lockOut, language, codeType);
                            if (Operation.ToUpper() == "O")
                            {
                                if (locks.Count > 1)
                                {
                                codeInfo.Description += ". " + string.Format(
                                        MessageReader.GetMessageByKey(language, "OpenNextLockNotice"),
                                        SiteId,
                                        locks[1].LockNumber,
                                        pin,
                                        locks[1].AssetTypeName);
                                }
                            }
                        }
                    }
                    else
                    {
                        codeInfo.Description = string.Format(MessageReader.GetMessageByKey(language, "NotFindAssetLockInSite"),assetTypeName,SiteId);
                    }
                }
                else
                {
                    codeInfo.Description = string.Format(MessageReader.GetMessageByKey(language, "OpenFrontGateNotice"), locks[0].AssetTypeName, SiteId);
                }
            }
        }

        /// <summary>
        /// Joins lock ids with commas and no spaces, and returns an empty string for null or empty
        /// input. Example: ids 3, 7 and 9 give "3,7,9".
        /// </summary>
        private static string FormatLockIdsToString(List<LockIdentity> locks)
        {
            string lockIds = string.Empty;
            if (locks != null && locks.Count > 0)
            {
                for (int i = 0; i < locks.Count; i++)
                {
                    lockIds += i < locks.Count - 1 ? locks[i].LockId.ToString() + "," : locks[i].LockId.ToString();
                }
            }
            return lockIds;
        }

        /// <summary>
        /// Builds the asset-request success message from what the code manager returned. It returns
        /// an empty string unless SiteID is set and at least one code entry exists, and it uses
        /// only the first entry's asset type.
        /// </summary>
        private static string FormatCGSCodeDescription(CGSCodeInfo codeInfo,string language)
        {
            string res = string.Empty;
            if (codeInfo!=null && !string.IsNullOrEmpty(codeInfo.SiteID) && codeInfo.CodeCollection!=null && codeInfo.CodeCollection.Count>0)
            {
                // Front gate codes get an open or close word in front, unless the description
                // already starts with "FG", which marks a re-open.
                if (codeInfo.CodeCollection[0].AssetType.ToUpper().Trim() == "FRONT GATE")
                {
                    if (codeInfo.Description.Substring(0, 2) != "FG")
                    {
                        if (codeInfo.Operation == "O") res = MessageReader.GetMessageByKey(language, "open");
                        else res = MessageReader.GetMessageByKey(language, "close");
                        res += " ";
                    }
                }
                // Placeholders in order: site id, open or close word, asset type, code, start and
                // end times as HH:mm:ss, and the start date as MM/dd/yyyy. StartTime and EndTime
                // must be parsable by DateTime.Parse.
                res += string.Format(MessageReader.GetMessageByKey(language, "CGSPlusCodeFormatDesc"), codeInfo.SiteID,
                    codeInfo.Operation=="O"? MessageReader.GetMessageByKey(language, "open") : MessageReader.GetMessageByKey(language, "close"),
                    codeInfo.CodeCollection[0].AssetType,
                    codeInfo.CGSCode,
                    DateTime.Parse(codeInfo.StartTime).ToString("HH:mm:ss"),
                    DateTime.Parse(codeInfo.EndTime).ToString("HH:mm:ss"),
                    DateTime.Parse(codeInfo.StartTime).ToString("MM/dd/yyyy")
                    );
            }
            return res;

        }
      
        /// <summary>
        /// Only return the Front Gate lock
        /// </summary>
        /// <param name="keyId"></param>
        /// <param name="siteId"></param>
        /// <param name="lockGroupId"></param>
        /// <param name="assetTypeName"></param>
        /// <returns></returns>
        private static List<LockIdentity> GetRequestPlusLocks(int keyId, string siteId, int lockGroupId,string assetTypeName="")
        {
            // For plain requests the query depends on the database: if usp_GetParentAssertLocks
            // takes @siteId, locks are fetched by site id, otherwise by lock group with an empty
            // asset name. If the procedure is missing or has no parameters, null is returned,
            // which the caller reports as no associated lock.
            List<LockIdentity> locks = null; 
            if (string.IsNullOrEmpty(assetTypeName))
            {
                List<string> procedureParams = GetProcedureParameters("usp_GetParentAssertLocks");
                if (procedureParams != null && procedureParams.Count > 0)
                {
                    if (procedureParams.Contains("@siteId"))
                    {
                        locks = CgsCodeMgr.GetPlusLockBySiteId(keyId, siteId);
                    }
                    else
                    {
                        locks = CgsCodeMgr.GetPlusLockByLockGroupId(keyId, lockGroupId,"");
                    }
                }
            }
            else
            {
                // Asset-type requests always query by lock group and asset name, whatever the
                // procedure signature.
                locks = CgsCodeMgr.GetPlusLockByLockGroupId(keyId, lockGroupId, assetTypeName);
            }
            return locks;
        }

        /// <summary>
        /// Reads a stored procedure's parameter names, which SQL Server keeps with their @ prefix,
        /// from the sys.parameters and sys.procedures catalog views. An unknown procedure gives an
        /// empty list. The name is bound as a SQL parameter rather than concatenated into the query
        /// text.
        /// </summary>
        private static List<string> GetProcedureParameters(string procedureName)
        {
            List<string> procParams = new List<string>();
            string connectString = ConfigurationManager.AppSettings["ConnectString"];
            using (SqlConnection conn = new SqlConnection(connectString))
            {
                string commandText = "select para.name from sys.parameters para, sys.procedures proce where proce.name = @procedureName and proce.object_id = para.object_id";
                SqlCommand cmd = new SqlCommand(commandText, conn);
                cmd.CommandType = CommandType.Text;
                List<SqlParameter> parameters = new List<SqlParameter> { new SqlParameter("@procedureName", procedureName) };
                SqlDataReader reader = Dormenia.DataAccess.DBHelper.ExecuteDataReader(conn, commandText, CommandType.Text, parameters);
                while (reader.Read())
                {
                    string paraName = reader["name"].ToString();
                    procParams.Add(paraName);
                }
                reader.Close();
            }
            return procParams;
        }


        #region 短信发送管理员确认完成
        /// <summary>
        /// 
        /// </summary>
        /// <param name="keyId">KeyId</param>
        /// <param name="oprType">操作类型(O,C)</param>
        /// <param name="SiteId">webservice 上的site_id</param>
        /// <param name="AssetName">asset_type_name</param>
        /// <param name="userPhone">客服电话</param>
        /// <param name="workflowInp">承包商的工作流</param>
        /// <param name="serviceType">服务类型1-SMS,6-InvendisSMS</param>
        /// <param name="codenotifyTomgr">是否发送给管理员确认</param>
        /// <param name="mgrnum">管理员号码</param>
        /// <param name="asstIds">同时多个asset一起打开</param>
        /// <returns></returns>
        public static bool ApprovalMsgToMgr(int keyId, string oprType, string SiteId, string AssetName, 
            string userPhone, string workflowInp, string serviceType, ref bool codenotifyTomgr, ref string mgrnum, string asstIds = "")
        {
            // Returns true when the code may be issued without manager approval, and false after
            // recording an approval request. As side outputs it sets codenotifyTomgr and mgrnum
            // from the key's settings. When approval applies, it builds the message in the
            // configured language plus an English copy, and stores both through
            // InsertUpdApprovalMsg in "Insert" mode.
            string msgresp = string.Empty;
            string msgorg = string.Empty;
            bool ret = false;
            bool iscodeauth = false;
            bool isOpenToken = false;
            bool isCloseToken = false;
            string keyuname = string.Empty;
            string mgrphone = string.Empty;
            string workflow = string.Empty;
            int clientid = 0;
            int keyuserid = 0;
            string language = string.Empty;
            // When the Language setting is absent, an empty language string is passed to
            // MessageReader for the localized text.
            if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["Language"]))
                language = System.Configuration.ConfigurationManager.AppSettings["Language"];
            
            // Settings arrive as name/value pairs. Names are compared trimmed and lower-cased, and
            // flags count as enabled only when the value is exactly "1". A name that appears twice
            // takes its last value.
            List<KeyValuePair<string, string>> MgrAuth = GetMgrAuth(keyId);
            foreach (var mgr in MgrAuth)
            {
                if (mgr.Key.Trim().ToLower() == "codeauthorizationfrommgr")
                {
                    // Disabled authorization sets the result to true here. The result is
                    // recomputed below only when authorization is enabled.
                    iscodeauth = mgr.Value.ToLower() == "1" ? true : false;
                    if (!iscodeauth)
                        ret = true;
                }
                if (mgr.Key.Trim().ToLower() == "codenotificationtomgr")
                {
                    codenotifyTomgr = mgr.Value.ToLower() == "1" ? true : false;
                }
                if (mgr.Key.Trim().ToLower() == "keyusername")
                {
                    keyuname = mgr.Value;
                }
                if (mgr.Key.Trim().ToLower() == "mgrphone")
                {
                    mgrphone = mgr.Value.Trim();
                    mgrnum = mgr.Value.Trim();
                }
                if (mgr.Key.Trim().ToLower() == "workflow")
                    workflow = mgr.Value;
                if (mgr.Key.Trim().ToLower() == "clientid")
                    clientid = Convert.ToInt32(mgr.Value);
                if (mgr.Key.Trim().ToLower() == "keyuserid")
                    keyuserid = Convert.ToInt32(mgr.Value);
                if (mgr.Key.Trim().ToLower() == "opencodeauthorizationfrommgr")
                    isOpenToken = mgr.Value.ToLower() == "1" ? true : false;
                if (mgr.Key.Trim().ToLower() == "closecodeauthorizationfrommgr")
                    isCloseToken = mgr.Value.ToLower() == "1" ? true : false;
            }
            // With authorization on, approval is skipped (true) when no manager phone is set or
            // the flag for this operation is off. Example: oprType "o", a phone set and
            // opencodeauthorizationfrommgr "0" return true with no message. Operations other than
            // "o" or "c" still go to approval, with an empty operation word.
            if (iscodeauth)
            {
                ret = false;
                if (mgrphone == string.Empty)
                    ret = true;
                else if ( oprType.ToLower() == "o" && !isOpenToken )
                    ret = true;
                else if ( oprType.ToLower() == "c" && !isCloseToken )
                    ret = true;
                if (!ret)
                {
                    string oprstring = string.Empty;
                    if (oprType.ToLower() == "o") oprstring = "Open";
                    if (oprType.ToLower() == "c") oprstring = "Close";
                    // Workflow "B" messages include the asset name and "A" messages do not. With
                    // any other workflow both texts stay empty, yet the approval row is still
                    // inserted below.
                    if (workflow == "B")
                    {
                        msgresp = string.Format(MessageReader.GetMessageByKey(language, "CodeRequestConfimationToManagerB"), keyuname, oprstring, SiteId, AssetName, DateTime.Now);
                        // The same text is built again from the English resource so the stored
                        // record has an English version next to the localized one.
                        msgorg = string.Format(MessageReader.GetMessageByKey("English", "CodeRequestConfimationToManagerB"), keyuname, oprstring, SiteId, AssetName, DateTime.Now);
                    }
                    else if (workflow == "A")
                    {
                        msgresp = string.Format(MessageReader.GetMessageByKey(language, "CodeRequestConfimationToManagerA"), keyuname, oprstring, SiteId, DateTime.Now);
                        msgorg = string.Format(MessageReader.GetMessageByKey("English", "CodeRequestConfimationToManagerA"), keyuname, oprstring, SiteId, DateTime.Now);
                    }
                    // The response argument is passed empty on insert. workflowInp is stored
                    // rather than the workflow read from the settings.
                    InsertUpdApprovalMsg(keyuname, keyId, SiteId,AssetName, oprstring,userPhone,
                       mgrphone, "Insert", serviceType, workflowInp,asstIds,msgresp,"",msgorg);
                }
            }
            else
                ret = true;
            return ret;
        }

        /// <summary>
        /// Returns every name/value row the data layer yields for the key, in reader order, and an
        /// empty list for a key with no rows. The connection is created here and disposed when the
        /// using block ends, so all rows are read inside it.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetMgrAuth(int keyid)
        {
            CgsUserKeyHelper cgsUserKeyHelper = new CgsUserKeyHelper();
            string name = string.Empty, value = string.Empty;
            List<KeyValuePair<string, string>> MgrAuth = new List<KeyValuePair<string, string>>();
            string connectString = System.Configuration.ConfigurationManager.AppSettings["ConnectString"];
            using (SqlConnection conn = new SqlConnection(connectString))
            {
                SqlDataReader reader = cgsUserKeyHelper.GetMgrAuth(conn, keyid);
                while (reader.Read())
                {
                    // Convert.ToString turns a database NULL into an empty string, so callers
                    // never see null names or values.
                    name = Convert.ToString(reader["name"]);
                    value = Convert.ToString(reader["value"]);

                    KeyValuePair<string, string> pair = new KeyValuePair<string, string>(name, value);
                    MgrAuth.Add(pair);
                }
            }
            return MgrAuth;
        }

        /// <summary>
        /// Maps operation codes to display words. Matching is exact and case-sensitive, so "o", "
        /// O" and any unknown code all return an empty string.
        /// </summary>
        public static string operationtype(string operation)
        {
            switch (operation)
            {
                case "O":
                    return "Open";
                case "C":
                    return "Close";
                case "CI":
                    return "Check In";
                case "CO":
                    return "Check Out";
            }
            return "";
        }

        /// <summary>
        /// process and send mgr response message
        /// </summary>
        /// <param name="serviceType"></param>
        /// <returns></returns>
        public DataTable processMgrMessageQueue(string serviceType)
        {
            // Only returns the rows getMgrResponseMsg yields for the service type. No message is
            // sent from this method itself.
            string connectString = ConfigurationManager.AppSettings["ConnectString"];
            CgsUserKeyHelper cgsUserKeyHelper = new CgsUserKeyHelper();
            DataTable dtResponseMsg = cgsUserKeyHelper.getMgrResponseMsg(serviceType, connectString);
            return dtResponseMsg;
        }

        /// <summary>
        /// Log the approval request message
        /// </summary>
        /// <param name="KeyUsername"></param>
        /// <param name="keyId"></param>
        /// <param name="SiteId"></param>
        /// <param name="AssetName"></param>
        /// <param name="optype"></param>
        /// <param name="UserPhone"></param>
        /// <param name="MgrPhone"></param>
        /// <param name="mode"></param>
        /// <param name="servicetype"></param>
        /// <param name="workflow"></param>
        /// <param name="assetIds"></param>
        /// <param name="message"></param>
        /// <param name="response"></param>
        /// <param name="orgMsg"></param>
        public static void InsertUpdApprovalMsg(string KeyUsername, int keyId, string SiteId, string AssetName, string optype,
            string UserPhone, string MgrPhone, string mode, string servicetype, string workflow, string assetIds = "",
            string message = "", string response = "", string orgMsg = "")
        {
            CgsUserKeyHelper cgsUserKeyHelper = new CgsUserKeyHelper();
            string name = string.Empty, value = string.Empty;
            List<KeyValuePair<string, string>> MgrAuth = new List<KeyValuePair<string, string>>();
            string connectString = System.Configuration.ConfigurationManager.AppSettings["ConnectString"];
            // The helper receives its arguments in a different order from this method's
            // parameters: response comes before assetIds and message, then orgMsg. The mode value
            // selects the helper's action, and ApprovalMsgToMgr passes "Insert".
            cgsUserKeyHelper.InsertUpdApprovalMsg(connectString, KeyUsername, keyId, SiteId, AssetName,optype,UserPhone,MgrPhone,mode,
                servicetype, workflow, response, assetIds, message, orgMsg);
           
        }
        #endregion
    }
}
