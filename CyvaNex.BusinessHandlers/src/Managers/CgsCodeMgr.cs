using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using CyvaNex.BusinessHandlers.Common;
using CyvaNex.BusinessHandlers.Entities;
using CyvaNex.BusinessHandlers.Enumerators;
using CyvaNex.DataAccess;
using Dormenia.Common;
using Dormenia.Common.Entities;

namespace CyvaNex.BusinessHandlers.Managers
{
    /// <summary>
    /// The one-time code engine. A code is worked out from the start of the time window it belongs
    /// to, the system name and system code of the key or lock, and the code type, so a key or lock
    /// holding the same system name and code works out the same code for the same window. The
    /// same inputs always give the same code. Codes are keypad digits 1 to 6: 4 for CGS keys, 4 or
    /// 6 for newer CGS keys, 10 for CGS+ keys and locks. A code method that fails hands back
    /// "-10086" instead of a code.
    /// </summary>
    public static class CgsCodeMgr
    {
        private const string EngineFailed = "-10086";

        /// <summary>
        /// CGS firmware versions start with "CG"; what follows names the model. CGP is CGS+ 6,
        /// CGL4 and CGL6 the LCD keys, CGN4 the new CGS key 4, CG6 and CG4 the CGS keys 6 and 4.
        /// Any other version is an IKey, which gets no code.
        /// </summary>
        public static EnumKeyType GetKeyTypeByFirmware(string firmVersion)
        {
            string version = firmVersion.Trim().ToUpper();
            if (version.StartsWith("CGP")) return EnumKeyType.CGSPlus6;
            if (version.StartsWith("CGL4")) return EnumKeyType.LcdCGSKey4;
            if (version.StartsWith("CGL6")) return EnumKeyType.LcdCGSKey6;
            if (version.StartsWith("CGN4")) return EnumKeyType.NewCGSKey4;
            if (version.StartsWith("CG6")) return EnumKeyType.CGSKey6;
            if (version.StartsWith("CG4")) return EnumKeyType.CGSKey4;
            return EnumKeyType.IKey;
        }

        /// <summary>
        /// 4-digit code of a CGS key 4 for the window starting at serverTime, from the key's system
        /// code.
        /// </summary>
        public static string GetReales1CgsCode(DateTime serverTime, byte[] keyPassword, EnumCodeType codeType)
        {
            try
            {
                return ComputeCode(1, serverTime, null, keyPassword, codeType, 4);
            }
            catch (Exception ex)
            {
                LoggerWritter.WriteLine(ex.StackTrace, false);
                return EngineFailed;
            }
        }

        /// <summary>
        /// Code of the given length (4 or 6) of a newer CGS key for the window starting at
        /// serverTime, from the key's system name and system code.
        /// </summary>
        public static string GetReales2CgsCode(DateTime serverTime, byte[] keySysName, byte[] keyPassword, EnumCodeType codeType, int digits)
        {
            try
            {
                return ComputeCode(2, serverTime, keySysName, keyPassword, codeType, digits);
            }
            catch (Exception ex)
            {
                LoggerWritter.WriteLine(ex.StackTrace, false);
                return EngineFailed;
            }
        }

        /// <summary>
        /// 10-digit code of a CGS+ key, from the key's system name and code as the database holds
        /// them. serverTime is set to the database time, codeTime to the start of its window.
        /// </summary>
        public static string GetReales3CgsCode(int keyId, string pin, EnumCodeType codeType, ref DateTime codeTime, ref DateTime serverTime)
        {
            try
            {
                byte[] keySysName = null;
                byte[] keyPassword = null;
                CgsUserKeyHelper helper = new CgsUserKeyHelper();
                helper.GetCGSKeyPassword(keyId, ref keySysName, ref keyPassword, ref serverTime);
                codeTime = GetCodeTime(serverTime, codeType);
                return ComputeCode(3, codeTime, keySysName, keyPassword, codeType, 10);
            }
            catch (Exception ex)
            {
                LoggerWritter.WriteLine(ex.StackTrace, false);
                return EngineFailed;
            }
        }

        /// <summary>
        /// The reply to a CGS+ key's code request: the key's code, its validity and, when it has
        /// run out, the expiry notice.
        /// </summary>
        public static string GetReales3CgsCodeAndLeftTime(int keyId, string pin, EnumCodeType codeType, string language)
        {
            DateTime codeTime = DateTime.Now;
            DateTime serverTime = DateTime.Now;
            string code = GetReales3CgsCode(keyId, pin, codeType, ref codeTime, ref serverTime);
            if (code == EngineFailed)
            {
                return code;
            }
            DateTime endTime = codeTime.AddMinutes(GetInterval(codeType) / 2);
            return string.Format(MessageReader.GetMessageByKey(language, "ReturnCodeDescription"),
                CgsCodeMsgMgr.GetCodeTypeMessage(language, codeType), string.Format("'{0}'", code.Insert(5, " ")), serverTime, endTime)
                + CgsCodeMsgMgr.GetLeftTimeMessage(serverTime, endTime, language);
        }

        /// <summary>
        /// The reply to a code request for the named locks: one code per lock, with the validity.
        /// </summary>
        public static string GetReales3CgsCodeAndLeftTime(int keyId, List<LockIdentity> locks, string language, EnumCodeType codeType)
        {
            try
            {
                DateTime serverTime = DateTime.Now;
                DateTime codeTime = GetCodeTime(serverTime, codeType);
                DateTime endTime = codeTime.AddMinutes(GetInterval(codeType) / 2);
                List<LockCodePair> pairs = GetLockCodes(locks, codeTime, codeType);
                string strPair = string.Empty;
                foreach (LockCodePair pair in pairs)
                {
                    strPair += (strPair == string.Empty ? "" : ",") + string.Format("'{0}'({1})", pair.CGSCode.Insert(5, " "), pair.AssetType);
                }
                return string.Format(MessageReader.GetMessageByKey(language, "ReturnCodeDescription"),
                    CgsCodeMsgMgr.GetCodeTypeMessage(language, codeType), strPair, serverTime, endTime)
                    + CgsCodeMsgMgr.GetLeftTimeMessage(serverTime, endTime, language);
            }
            catch (Exception ex)
            {
                LoggerWritter.WriteLine(ex.StackTrace, false);
                return EngineFailed;
            }
        }

        /// <summary>
        /// Same as above with the CGS+ default code type, 10 minutes.
        /// </summary>
        public static string GetReales3CgsCodeAndLeftTime(int keyId, List<LockIdentity> locks, string language)
        {
            return GetReales3CgsCodeAndLeftTime(keyId, locks, language, EnumCodeType._10M);
        }

        /// <summary>
        /// The codes of the given locks for an app or SMS request at a site. When the engine
        /// fails, CGSCode and Description are "-10086" and CodeCollection is null.
        /// </summary>
        public static CGSCodeInfo GetReales3CgsCodeAndLeftTimeForApp(int keyId, string siteId, string operation, List<LockIdentity> locks, string language, EnumCodeType codeType)
        {
            CGSCodeInfo codeInfo = new CGSCodeInfo();
            codeInfo.SiteID = siteId;
            codeInfo.Operation = operation.Trim().ToUpper();
            try
            {
                DateTime serverTime = DateTime.Now;
                DateTime codeTime = GetCodeTime(serverTime, codeType);
                int interval = GetInterval(codeType);
                DateTime endTime = codeTime.AddMinutes(interval / 2);
                List<LockCodePair> pairs = GetLockCodes(locks, codeTime, codeType);
                codeInfo.CGSCode = pairs[0].CGSCode;
                codeInfo.StartTime = serverTime.ToString("yyyy-MM-dd HH:mm:ss");
                codeInfo.EndTime = endTime.ToString("yyyy-MM-dd HH:mm:ss");
                codeInfo.RemainingTime = FormatSpan(endTime - serverTime);
                codeInfo.Description = CgsCodeMsgMgr.GetCGSPlusCodeDescription(codeType, operation, siteId, pairs, serverTime, codeTime, interval, language);
                codeInfo.CodeCollection = pairs;
            }
            catch (Exception ex)
            {
                LoggerWritter.WriteLine(ex.StackTrace, false);
                codeInfo.CGSCode = EngineFailed;
                codeInfo.Description = EngineFailed;
            }
            return codeInfo;
        }

        /// <summary>
        /// The unblock code of a CGS+ key. cGSCode gets the code ("-10086" when the engine fails)
        /// and timeLeft its time left as HH:mm:ss; the reply text is returned.
        /// </summary>
        public static string GetCGSPlusUnblockCodeAndLeftTime(int keyId, ref string timeLeft, ref string cGSCode, string language)
        {
            DateTime codeTime = DateTime.Now;
            DateTime serverTime = DateTime.Now;
            cGSCode = GetReales3CgsCode(keyId, string.Empty, EnumCodeType._Unblocked, ref codeTime, ref serverTime);
            if (cGSCode == EngineFailed)
            {
                return cGSCode;
            }
            int interval = GetInterval(EnumCodeType._Unblocked);
            timeLeft = FormatSpan(codeTime.AddMinutes(interval / 2) - serverTime);
            List<LockCodePair> pairs = new List<LockCodePair>();
            pairs.Add(new LockCodePair { CGSCode = cGSCode, AssetType = string.Empty });
            return CgsCodeMsgMgr.GetCGSPlusCodeDescription(EnumCodeType._Unblocked, string.Empty, string.Empty, pairs, serverTime, codeTime, interval, language);
        }

        /// <summary>
        /// The key's access rights at the lock group, with their daily slots set on today's date.
        /// The rows come one per right and slot, ordered by right.
        /// </summary>
        public static List<AccessRight> GetAccessRightsByKeySiteID(int keyId, int lockGroupId)
        {
            List<AccessRight> accessRights = new List<AccessRight>();
            string connectString = ConfigurationManager.AppSettings["ConnectString"];
            using (SqlConnection conn = new SqlConnection(connectString))
            {
                CgsUserKeyHelper helper = new CgsUserKeyHelper();
                SqlDataReader reader = helper.GetAccessRightsByKeySiteID(conn, keyId, lockGroupId);
                if (reader != null)
                {
                    AccessRight accessRight = null;
                    while (reader.Read())
                    {
                        int id = FunctionFactory.NullToZero(reader["id"]);
                        if (accessRight == null || accessRight.ID != id)
                        {
                            accessRight = new AccessRight();
                            accessRight.ID = id;
                            accessRight.LockGroupID = FunctionFactory.NullToZero(reader["lockGroupId"]);
                            accessRight.StartDate = FunctionFactory.NullToEmpty(reader["startDateTime"]);
                            accessRight.EndDate = FunctionFactory.NullToEmpty(reader["endDateTime"]);
                            accessRights.Add(accessRight);
                        }

                        // A right without daily slots has NULL slot columns.
                        if (reader["dsid"] != DBNull.Value)
                        {
                            Slot slot = new Slot();
                            slot.ID = FunctionFactory.NullToZero(reader["dsid"]);
                            string endTime = FunctionFactory.NullToEmpty(reader["endTime"]);
                            slot.StartDateTime = DateTime.Now.Date.Add(TimeSpan.Parse(FunctionFactory.NullToEmpty(reader["startTime"])));
                            slot.EndDateTime = endTime == "24:00" ? DateTime.Now.Date.AddDays(1) : DateTime.Now.Date.Add(TimeSpan.Parse(endTime));

                            // dailyType takes the EnumDailySlotType values, 1 (every day) to 10
                            // (Sunday), in this order.
                            DailySlots ds = accessRight.DailySlots;
                            List<Slot>[] buckets = { ds.Everyday, ds.Weekdays, ds.Weekends, ds.Monday, ds.Tuesday, ds.Wednesday, ds.Thursday, ds.Friday, ds.Saturday, ds.Sunday };
                            buckets[FunctionFactory.NullToZero(reader["dailyType"]) - 1].Add(slot);
                        }
                    }
                    reader.Close();
                }
            }
            return accessRights;
        }

        /// <summary>
        /// The open and close steps of the site's asset sequence for the key, in step order.
        /// </summary>
        public static List<RequestCodeSteps> GetCurrentRequestSteps(int keyId, int lockGroupId)
        {
            List<RequestCodeSteps> steps = new List<RequestCodeSteps>();
            string connectString = ConfigurationManager.AppSettings["ConnectString"];
            using (SqlConnection conn = new SqlConnection(connectString))
            {
                CgsUserKeyHelper helper = new CgsUserKeyHelper();
                SqlDataReader reader = helper.GetCurrentRequestSteps(conn, keyId, lockGroupId);
                while (reader.Read())
                {
                    RequestCodeSteps step = new RequestCodeSteps();
                    step.ID = FunctionFactory.NullToZero(reader["id"]);
                    step.Step = FunctionFactory.NullToZero(reader["step"]);
                    step.LockID = FunctionFactory.NullToZero(reader["lockId"]);
                    step.AssetTypeID = FunctionFactory.NullToZero(reader["assetTypeId"]);
                    step.AssetParentID = FunctionFactory.NullToZero(reader["assetParentId"]);
                    step.AssetTypeName = FunctionFactory.NullToEmpty(reader["assetTypeName"]);
                    step.AssetTypeShortName = FunctionFactory.NullToEmpty(reader["assetTypeShortName"]);
                    step.Operation = FunctionFactory.NullToEmpty(reader["operation"]);
                    step.IsDone = Convert.ToBoolean(reader["isDone"]);
                    steps.Add(step);
                }
                reader.Close();
            }
            return steps;
        }

        /// <summary>
        /// The site's CGS+ locks the key may ask codes for, front gate first; null when there are
        /// none.
        /// </summary>
        public static List<LockIdentity> GetPlusLockBySiteId(int keyId, string siteId)
        {
            string connectString = ConfigurationManager.AppSettings["ConnectString"];
            using (SqlConnection conn = new SqlConnection(connectString))
            {
                CgsMobileHelper helper = new CgsMobileHelper();
                return ReadLocks(helper.GetPlusLockBySiteId(conn, keyId, siteId));
            }
        }

        /// <summary>
        /// Same as GetPlusLockBySiteId, by lock group. The caller picks the locks of an asset type
        /// out of the list itself.
        /// </summary>
        public static List<LockIdentity> GetPlusLockByLockGroupId(int keyId, int lockGroupId, string assetTypeName)
        {
            string connectString = ConfigurationManager.AppSettings["ConnectString"];
            using (SqlConnection conn = new SqlConnection(connectString))
            {
                CgsMobileHelper helper = new CgsMobileHelper();
                return ReadLocks(helper.GetPlusLockByLockGroupId(conn, keyId, lockGroupId));
            }
        }

        /// <summary>
        /// The CGS+ lock or lock group with this name; null when there is none.
        /// </summary>
        public static List<LockIdentity> GetSpecifyPlusLockInfo(string lockName)
        {
            CgsMobileHelper helper = new CgsMobileHelper();
            DataTable dt = helper.GetSpecifyPlusLockInfo(lockName);
            if (dt == null)
            {
                return null;
            }
            List<LockIdentity> locks = ReadLocks(dt.CreateDataReader());
            if (locks != null)
            {
                for (int i = 0; i < locks.Count; i++)
                {
                    locks[i].IsLock = Convert.ToBoolean(dt.Rows[i]["isLock"]);
                }
            }
            return locks;
        }

        private static List<LockIdentity> ReadLocks(IDataReader reader)
        {
            List<LockIdentity> locks = new List<LockIdentity>();
            while (reader.Read())
            {
                LockIdentity lockIdentity = new LockIdentity();
                lockIdentity.IsLock = true;
                lockIdentity.LockId = FunctionFactory.NullToZero(reader["lockId"]);
                lockIdentity.LockGroupId = FunctionFactory.NullToZero(reader["lockGroupId"]);
                lockIdentity.LockNumber = FunctionFactory.NullToEmpty(reader["lockNumber"]);
                lockIdentity.AssetTypeName = FunctionFactory.NullToEmpty(reader["assetTypeName"]);
                lockIdentity.AssetTypeShortName = FunctionFactory.NullToEmpty(reader["assetTypeShortName"]);
                lockIdentity.SystemName = FunctionFactory.NullToByteArr(reader["systemName"]);
                lockIdentity.SystemCode = FunctionFactory.NullToByteArr(reader["systemCode"]);
                locks.Add(lockIdentity);
            }
            reader.Close();
            return locks.Count > 0 ? locks : null;
        }

        /// <summary>
        /// The minutes a code of the type opens for: the window it belongs to and the one before.
        /// </summary>
        private static int GetInterval(EnumCodeType codeType)
        {
            switch (codeType)
            {
                case EnumCodeType._5M: return 5;
                case EnumCodeType._15M: return 15;
                case EnumCodeType._30M: return 30;
                case EnumCodeType._8H: return 8 * 60;
                case EnumCodeType._10H: return 10 * 60;
                case EnumCodeType._12H: return 12 * 60;
                case EnumCodeType._Unblocked: return 60;
                default: return 10;
            }
        }

        /// <summary>
        /// Windows are half an interval long, on a fixed grid: with 10 minutes, 10:37:42 falls in
        /// the window starting at 10:35.
        /// </summary>
        private static DateTime GetCodeTime(DateTime serverTime, EnumCodeType codeType)
        {
            long window = GetInterval(codeType) / 2;
            long minutes = serverTime.Ticks / TimeSpan.TicksPerMinute;
            return new DateTime((minutes - minutes % window) * TimeSpan.TicksPerMinute);
        }

        private static List<LockCodePair> GetLockCodes(List<LockIdentity> locks, DateTime codeTime, EnumCodeType codeType)
        {
            List<LockCodePair> pairs = new List<LockCodePair>();
            foreach (LockIdentity lockIdentity in locks)
            {
                LockCodePair pair = new LockCodePair();
                pair.CGSCode = ComputeCode(3, codeTime, lockIdentity.SystemName, lockIdentity.SystemCode, codeType, 10);
                pair.AssetType = lockIdentity.AssetTypeName;
                pairs.Add(pair);
            }
            return pairs;
        }

        /// <summary>
        /// HMAC-SHA256 keyed with the system code over the algorithm number, the window start to
        /// the minute, the system name and the code type. Its first four bytes, taken modulo 6 to
        /// the power of digits, are written as keypad digits. A missing system code throws.
        /// </summary>
        private static string ComputeCode(byte algorithm, DateTime codeTime, byte[] systemName, byte[] systemCode, EnumCodeType codeType, int digits)
        {
            List<byte> message = new List<byte>();
            message.Add(algorithm);
            message.AddRange(Encoding.ASCII.GetBytes(codeTime.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture)));
            if (systemName != null)
            {
                message.AddRange(systemName);
            }
            message.Add((byte)codeType);
            byte[] hash;
            using (HMACSHA256 hmac = new HMACSHA256(systemCode))
            {
                hash = hmac.ComputeHash(message.ToArray());
            }
            uint number = BitConverter.ToUInt32(hash, 0) % (uint)Math.Pow(6, digits);
            return CGScodeSupportClass.DigitConverterExt(number, 6, digits);
        }

        private static string FormatSpan(TimeSpan span)
        {
            return string.Format("{0}:{1}:{2}", span.Hours.ToString().PadLeft(2, '0'),
                span.Minutes.ToString().PadLeft(2, '0'),
                span.Seconds.ToString().PadLeft(2, '0'));
        }
    }
}
