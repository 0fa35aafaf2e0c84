/*
 * Turns raw log and event structures into display records, and those records into XML-like text.
 * Each Get method serializes every structure back to bytes and renders them as a spaced hex
 * string. It drops entries whose bytes are all 00 or all FF, then drops entries with an
 * InvalidData result or with date bytes that fail to parse. Surviving records get their date
 * formatted as "yyyy/MM/dd HH:mm:ss", their IDs as hex strings and their result codes raised by
 * one. The Convert methods write one self-closing element per record between fixed wrapper tags.
 * The static isTest flag adds paths that read records from text files in the working directory and
 * replace lock names from a fixed list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dormenia.Communication.Protocol;
using Dormenia.Common.Enums;
using Dormenia.Common.Entities;
using Dormenia.Common;
using System.IO;
using System.Xml.Serialization;

namespace Dormenia.Communication
{
    public class LogEventUtil
    {
        /// <summary>
        /// When true, GetValidLockLogs and GetValidTransferKeyEvents also append records parsed
        /// from text files, and ConvertTransferKeyEvents writes lock names from a fixed list
        /// instead of each event's own; as declared here it starts false.
        /// </summary>
        private static bool isTest = false;

        /// <summary> Gets the valid user key logs. </summary>
        ///<param name="logs">The logs.</param>
        /// <returns> The valid user key logs. </returns>
        public static List<UserKeyLog> GetValidUserKeyLogs(List<UserKeyLogStructure> logs)
        {
            List<UserKeyLog> normalLogs = new List<UserKeyLog>();
            foreach (UserKeyLogStructure log in logs)
            {
                // A record counts as blank only when its hex rendering equals one of these
                // nine-byte patterns exactly, so the patterns must match both the serialized size
                // of UserKeyLogStructure and the spacing that ToHexString produces.
                string nullStrTmp = "00 00 00 00 00 00 00 00 00";
                string nullStrTmp2 = "FF FF FF FF FF FF FF FF FF";
                var logbytes = StructArrayConvert.StructToBytes(log);
                var logStr = ProtocolHelper.ToHexString(logbytes);
                if (!((logStr.Trim() == nullStrTmp) ||
                    (logStr.Trim() == nullStrTmp2)))
                {
                    UserKeyLog normalLog = new UserKeyLog();
                    // InvalidData entries are dropped before their date is parsed, so they never
                    // reach the output.
                    if (log.AccessResult == EnumKeyAccessRight.InvalidData)//6
                    {
                        continue;
                    }
                    // If the date bytes cannot be turned into a date, the call throws and only
                    // this record is skipped; the rest of the batch is still processed.
                    try
                    {
                        normalLog.AccessDateTime = ProtocolHelper.GetDateTimeFromBytes(log.DateTime).ToString("yyyy/MM/dd HH:mm:ss");
                    }
                    catch
                    {
                        continue;
                    }
                    normalLog.LockSystemName = StringUtil.byteArrayToHexString(log.Lock_LockGroup_ID);
                    // The stored code is the enum's numeric value plus one: an enum value of 3 is
                    // stored as 4. Consumers of AccessRightResult and the XML AccessResult
                    // attribute see this shifted code.
                    normalLog.AccessRightResult = (byte)(((int)log.AccessResult) + 1);
                    normalLog.Counter = log.Counter;

                    // Leaves out only the combination of a lock ID that renders as "000000" and a
                    // shifted result of 4 (enum value 3); the empty branch is how that exclusion
                    // is expressed.
                    if (normalLog.LockSystemName == "000000" && normalLog.AccessRightResult == 4)
                    {
                        //invalid date log
                    }
                    else
                    {
                        normalLogs.Add(normalLog);
                    }
                }
            }

            // Input order is kept; an empty list, or one holding only blank or rejected entries,
            // yields an empty list.
            return normalLogs;
        }
        /// <summary> Gets the valid lock logs. </summary>
        ///<param name="tLogs">The logs.</param>
        /// <returns> The valid lock logs. </returns>
        public static List<TransferKeyLog> GetValidLockLogs(Dictionary<byte[], List<LockLogStructure>> tLogs)
        {
            // These blank patterns have ten bytes, so they match only a ten-byte serialization of
            // LockLogStructure.
            string nullStr = "00 00 00 00 00 00 00 00 00 00";
            string nullStrh = "FF FF FF FF FF FF FF FF FF FF";
            List<TransferKeyLog> normalLogs = new List<TransferKeyLog>();
            // The dictionary key bytes are rendered once per pair and set as LockSysName on every
            // record from that pair's list.
            foreach (KeyValuePair<byte[], List<LockLogStructure>> itemPair in tLogs)
            {
                byte[] tID = itemPair.Key;
                List<LockLogStructure> logs = itemPair.Value;
                foreach (LockLogStructure log in logs)
                {
                    var logbytes = StructArrayConvert.StructToBytes(log);
                    var logStr = ProtocolHelper.ToHexString(logbytes);
                    // Blank entries are skipped before the InvalidData check and the date parse.
                    if (logStr.Trim() == nullStr || logStr.Trim() == nullStrh)
                    {
                        continue;
                    }
                    if (log.AccessRight == EnumLockAccessRight.InvalidData)//6
                    {
                        continue;
                    }
                    TransferKeyLog normalLog = new TransferKeyLog();
                    normalLog.LockSysName = StringUtil.byteArrayToHexString(tID);
                    try
                    {
                        // A date that fails to parse drops only this record, as in
                        // GetValidUserKeyLogs.
                        normalLog.LogTime = ProtocolHelper.GetDateTimeFromBytes(log.DateTime).ToString("yyyy/MM/dd HH:mm:ss");
                    }
                    catch
                    {
                        continue;
                    }
                    normalLog.KeySysName = StringUtil.byteArrayToHexString(log.KeySysName);
                    // Uses the same plus-one shift as the user key logs: enum value 0 becomes 1.
                    normalLog.Result = (byte)(((int)(log.AccessRight)) + 1);
                    normalLogs.Add(normalLog);

                }
            }
            if (isTest)
            {
                // The file path is the current working directory joined with a backslash, so it
                // depends on where the process was started.
                string[] strLines2 = System.IO.File.ReadAllLines(Directory.GetCurrentDirectory() + "\\TestLockLogs.txt");

                foreach (string lineStr in strLines2)
                {
                    // Every line except the wrapper tags is treated as one element.
                    if (lineStr != "<ArrayOfTransferKeyLog>" && lineStr != "</ArrayOfTransferKeyLog>")
                    {
                        // Tokens are read by position: token 1 is the lock name, tokens 2 to 4 are
                        // rejoined as the date, token 5 is the key name and token 6 is the result.
                        // Each value is taken from after its first '=', with quotes trimmed. A
                        // date with a different number of spaces shifts every later token and
                        // breaks the parse.
                        string[] tmp = lineStr.Split(' ');
                        TransferKeyLog normalLog = new TransferKeyLog();

                        normalLog.LockSysName = tmp[1].Split('=')[1].Replace('"', ' ').Trim();
                        normalLog.LogTime = (tmp[2] + ' ' + tmp[3] + ' ' + tmp[4]).Split('=')[1].Replace('"', ' ').Trim();
                        normalLog.KeySysName = tmp[5].Split('=')[1].Replace('"', ' ').Trim();
                        // The trailing "/>" must be stripped before byte.Parse, or the parse
                        // throws.
                        normalLog.Result = byte.Parse(tmp[6].Split('=')[1].Replace('"', ' ').Replace("/>", "").Trim());

                        normalLogs.Add(normalLog);
                    }
                }
            }
            return normalLogs;
        }

        /// <summary> Gets the valid transfer key events. </summary>
        ///<param name="events">The events.</param>
        /// <returns> The valid transfer key events. </returns>
        public static List<TransferKeyEvent> GetValidTransferKeyEvents(List<LockEventStructure> events)
        {
            // These eight-byte patterns define a blank LockEventStructure.
            string nullStr = "00 00 00 00 00 00 00 00";
            string nullStrh = "FF FF FF FF FF FF FF FF";
            List<TransferKeyEvent> resultList = new List<TransferKeyEvent>();
            for (int i = 0; i < events.Count; i++)
            {
                LockEventStructure evt = events[i];
                byte[] byLockSysN = StructArrayConvert.StructToBytes(evt);
                string strTempLock = ProtocolHelper.ToHexString(byLockSysN);
                if (strTempLock.Trim() == nullStr || strTempLock.Trim() == nullStrh)
                {
                    continue;
                }
                else
                {
                    string eventType = string.Empty;
                    // The event type comes only from the position in the input list: indexes 0–499
                    // are inserts, 500–999 key status, 1000–1499 withdrawals and 1500 onward
                    // failures. For example, index 742 is labelled ACSYSEVENT_KEYSTATUS. Blank
                    // entries are skipped but still count toward the index, so the list must keep
                    // its original slot positions.
                    if (i < 500)
                    {
                        eventType = EnumEventType.ACSYSEVENT_INSERT.ToString();
                    }
                    else if (i < 1000)
                    {
                        eventType = EnumEventType.ACSYSEVENT_KEYSTATUS.ToString();
                    }
                    else if (i < 1500)
                    {
                        eventType = EnumEventType.ACSYSEVENT_WITHDRAW.ToString();
                    }
                    else
                    {
                        eventType = EnumEventType.ACSYSEVENT_FAILED.ToString();
                    }
                    // A null result means the date bytes did not parse, and that event is left
                    // out.
                    TransferKeyEvent tmpEvt = GetSingleTransferKeyEvent(eventType, evt);
                    if (tmpEvt != null)
                    {
                        resultList.Add(tmpEvt);
                    }
                }
            }
            if (isTest)
            {
                Logger.WriteCommand("start to loading the testing lock events, start time:" + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));
                string[] strLines = System.IO.File.ReadAllLines(Directory.GetCurrentDirectory() + "\\TestLockEvents.txt");
                foreach (string lineStr in strLines)
                {
                    if (lineStr != "<ArrayOfTransferKeyEvent>" && lineStr != "</ArrayOfTransferKeyEvent>")
                    {
                        // Uses the same positional token layout as the lock log test file, reading
                        // eventType, the date from tokens 2 to 4, the lock name and the status.
                        string[] tmp = lineStr.Split(' ');
                        TransferKeyEvent evt = new TransferKeyEvent();
                        evt.EventType = tmp[1].Split('=')[1].Replace('"', ' ').Trim();
                        evt.EventDate = (tmp[2] + ' ' + tmp[3] + ' ' + tmp[4]).Split('=')[1].Replace('"', ' ').Trim();
                        evt.LockSysName = tmp[5].Split('=')[1].Replace('"', ' ').Trim();
                        evt.Status = tmp[6].Split('=')[1].Replace('"', ' ').Replace("/>", "").Trim();
                        resultList.Add(evt);
                    }
                }
                Logger.WriteCommand("end to loading the testing lock events, end time:" + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));
            }
            return resultList;
        }

        /// <summary> Gets the single transfer key event. </summary>
        /// <param name="evt">The evt.</param>
        /// <returns> The single transfer key event. </returns>
        private static TransferKeyEvent GetSingleTransferKeyEvent(string evtType, LockEventStructure evt)
        {
            // Returns null instead of throwing when the date is unreadable, so
            // GetValidTransferKeyEvents can drop the event. Otherwise it fills the type supplied
            // by the caller.
            TransferKeyEvent transEvt = new TransferKeyEvent();
            transEvt.EventType = evtType;
            try
            {
                transEvt.EventDate = ProtocolHelper.GetDateTimeFromBytes(evt.DateTime).ToString("yyyy/MM/dd HH:mm:ss");
            }
            catch
            {
                return null;
            }
            transEvt.LockSysName = StringUtil.byteArrayToHexString(evt.LockSysName);
            // Every event read from the device is marked "Succeed", whatever its event type,
            // including those labelled as failures.
            transEvt.Status = "Succeed";
            return transEvt;
        }


        /// <summary>
        /// Converts the user key logs to XML.
        /// </summary>
        /// <param name="logs">The logs.</param>
        /// <returns></returns>
        public static string ConvertUserKeyLogsToXml(List<UserKeyLog> logs)
        {
            // Attribute values are appended as they are, with no escaping. The output stays
            // well-formed only while the fields hold no quotes, ampersands or angle brackets.
            string result = string.Empty;
            string beginSymble = "<ArrayOfUserKeyLog>";
            string endSymble = "</ArrayOfUserKeyLog>";
            // An empty list returns an empty string rather than a pair of empty wrapper tags.
            if (logs.Count > 0)
            {
                StringBuilder s = new StringBuilder();
                s.Append(beginSymble);
                s.Append(Environment.NewLine);
                foreach (var a in logs)
                {
                    s.Append("<UserKeyLog LogDate=\"");
                    s.Append(a.AccessDateTime);
                    s.Append("\" ");
                    s.Append("LockSysName=\"");
                    s.Append(a.LockSystemName);
                    s.Append("\" ");
                    s.Append("AccessResult=\"");
                    // AccessRightResult is a byte, so it is written as a decimal number such as 4.
                    s.Append(a.AccessRightResult);
                    s.Append("\" ");
                    s.Append("LeftCount=\"");
                    s.Append(a.Counter);
                    s.Append("\"/>");
                    s.Append(Environment.NewLine);
                }
                s.Append(endSymble);
                result = s.ToString();
            }
            return result;
        }

        /// <summary>
        /// Converts the lock logs to XML.
        /// </summary>
        /// <param name="logs">The logs.</param>
        /// <returns></returns>
        public static string ConvertLockLogsToXml(List<TransferKeyLog> logs)
        {
            string result = string.Empty;
            string beginSymble = "<ArrayOfTransferKeyLog>";
            string endSymble = "</ArrayOfTransferKeyLog>";
            if (logs.Count > 0)
            {
                StringBuilder s = new StringBuilder();
                s.Append(beginSymble);
                s.Append(Environment.NewLine);
                foreach (var a in logs)
                {
                    // The attribute order here matches the positions that the test-file reader in
                    // GetValidLockLogs expects.
                    s.Append("<TransferKeyLog lockSystemName=\"");
                    s.Append(a.LockSysName);
                    s.Append("\" ");
                    s.Append("logDate=\"");
                    s.Append(a.LogTime);
                    s.Append("\" ");
                    s.Append("userKeySystemName=\"");
                    s.Append(a.KeySysName);
                    s.Append("\" ");
                    s.Append("accessResult=\"");
                    s.Append(a.Result);
                    s.Append("\"/>");
                    s.Append(Environment.NewLine);
                }
                s.Append(endSymble);
                result = s.ToString();
            }
            return result;
        }
        /// <summary>
        /// Converts the transfer key events.
        /// </summary>
        /// <param name="events">The events.</param>
        /// <returns></returns>
        public static string ConvertTransferKeyEvents(List<TransferKeyEvent> events)
        {
            // In test mode, strCount counts the events seen, and lockCount is the 1-based index
            // into strArrSN for the current group.
            int strCount = 0;
            int lockCount = 1;
            string SN = string.Empty;
            string[] strArrSN = null;

            if (isTest)
            {
                Logger.WriteCommand("start to loading the testing locks, start time:" + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));
                SN = "0C0000-0C0001-0C0002-0C0005-0C0008-0C000A-0C000C-0C001F-0C0023-0C0026-0C002F-0C0030-0C0031-0C0035-0C0037-0C003B-0C003D-0C003E-0C0041-0C0044-0C0047-0C004A-0C004E-0C0050-0C0053-0C005C-0C005E-0C005F-0C0061-0C0062-0C0064-0C0069-0C006D-0C006E-0C0072-0C0073-0C0076-0C0078-0C007A-0C007F-0C0082-0C0083-0C0088-0C0092-0C0097-0C009E-0C009F-0C00AF-0C00B2-0C00B6-0C00B9-0C00BB-0C00C1-0C00C5-0C00C8-0C00CD-0C00D4-0C00D5-0C00D6-0C00D9-0C00DB-0C00DD-0C00E3-0C00E9-0C00EB-0C00EC-0C00F1-0C00F7-0C00F8-0C00FA-0C00FE-0C0103-0C0108-0C0109-0C0113-0C0115-0C0116-0C011A-0C011E-0C011F-0C0121-0C0122-0C0124-0C0126-0C0128-0C012B-0C012C-0C012F-0C0130-0C0134-0C0136-0C0139-0C013B-0C013C-0C0142-0C0143-0C0003-0C0004-0C0006-0C0007";
                // Splitting on '-' gives one lock name string per entry.
                strArrSN = SN.Split('-');
                Logger.WriteCommand("end to loading the testing locks, end time:" + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));
            }
            string result = string.Empty;
            string beginSymble = "<ArrayOfTransferKeyEvent>";
            string endSymble = "</ArrayOfTransferKeyEvent>";
            if (events.Count > 0)
            {
                StringBuilder s = new StringBuilder();
                s.Append(beginSymble);
                s.Append(Environment.NewLine);

                foreach (var a in events)
                {
                    if (isTest)
                    {
                        strCount++;
                        // Events are written in groups that take names from strArrSN in turn. With
                        // lockCount 1, events 1–16 are written with strArrSN[0] and event 17 is
                        // not written. Event 17 then raises lockCount to 2, so events 18–33 use
                        // strArrSN[1] and event 34 is not written. This continues up to event
                        // 1699, which uses strArrSN[99], so the list needs at least 100 entries.
                        // Event 1700 is not written, and every event after it is written with
                        // strArrSN[99].
                        if (strCount < 17 * lockCount || strCount > 1700)
                        {

                            s.Append("<TransferKeyEvent eventType=\"");
                            s.Append(a.EventType);
                            s.Append("\" ");
                            s.Append("eventDate=\"");
                            s.Append(a.EventDate);
                            s.Append("\" ");
                            s.Append("lockSystemName=\"");
                            s.Append(strArrSN[lockCount - 1]);
                            s.Append("\" ");
                            s.Append("resultStatus=\"");
                            s.Append(a.Status);
                            s.Append("\"/>");
                            s.Append(Environment.NewLine);
                            // Past 1700 the loop moves straight to the next event, so lockCount
                            // stays at 100.
                            if (strCount > 1700)
                            {
                                continue;
                            }
                        }
                        // lockCount advances only on multiples of 17 below 1700, which is what
                        // moves each group to the next lock name.
                        if (strCount % 17 == 0 && strCount < 1700)
                        {
                            lockCount++;
                        }
                    }
                    else
                    {
                        // Outside test mode, every event is written with its own lock name, in
                        // list order.
                        s.Append("<TransferKeyEvent eventType=\"");
                        s.Append(a.EventType);
                        s.Append("\" ");
                        s.Append("eventDate=\"");
                        s.Append(a.EventDate);
                        s.Append("\" ");
                        s.Append("lockSystemName=\"");
                        s.Append(a.LockSysName);
                        s.Append("\" ");
                        s.Append("resultStatus=\"");
                        s.Append(a.Status);
                        s.Append("\"/>");
                        s.Append(Environment.NewLine);
                    }
                }
                s.Append(endSymble);
                result = s.ToString();
            }
            // An empty event list returns an empty string, as in the other Convert methods.
            return result;
        }
    }
}
