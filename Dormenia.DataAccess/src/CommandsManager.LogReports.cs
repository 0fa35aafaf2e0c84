/*
 * Reads report data from SQL Server stored procedures: lock access logs, user-key access logs,
 * user-key access rights with their weekly time slots, programmers, and transfer-key events. Each
 * method builds its parameter list and appends the error output parameter from
 * CreateErrorParameter last. It then runs the procedure through DBHelper.ExecuteDataReader inside
 * a using connection and maps every row into an entity, turning NULL columns into empty strings or
 * zero. After closing the reader, it hands the parsed error code to
 * FunctionFactory.GetBusinessException. Lock names get a localized "Front Gate" or "Guard" suffix
 * through Messages. The access-rights method also merges repeated rows per right and passes the
 * weekly slots it gathers to GenerateListOfDailySlots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Dormenia.Common;
using Dormenia.Common.Entities;
using System.Data;

namespace Dormenia.DataAccess
{
    public partial class CommandsManager
    {
        /// <summary>
        /// Gets the list of logs which are related to locks.
        /// </summary>
        public List<ListOfAccessLogsOfLocks> GetListOfAccessLogsOfLocksByCondition(string connectString,
                                                                                int accountID,
                                                                                string sessionID,
                                                                                int departmentId,
                                                                                string startTime,
                                                                                string endTime,
                                                                                string timezone = "")
        {
            // The list is created before the try, so an empty list is returned when the procedure
            // yields no rows and the status check returns normally.
            List<ListOfAccessLogsOfLocks> list = new List<ListOfAccessLogsOfLocks>();
            // The error parameter is declared outside the try so it can still be read after the
            // using block has disposed the connection.
            SqlParameter paramError = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(new SqlParameter("@accountid", accountID));
                paramList.Add(new SqlParameter("@session", sessionID));
                paramList.Add(new SqlParameter("@departmentId", departmentId));
                paramList.Add(new SqlParameter("@startTime", startTime));
                paramList.Add(new SqlParameter("@endTime", endTime));
                // @timezone is sent only for a non-empty value; with the default "" or null, the
                // procedure is called without that parameter at all.
                if (!string.IsNullOrEmpty(timezone))
                {
                    paramList.Add(new SqlParameter("@timezone", timezone));
                }
                // The output error parameter goes last, and its value is read only after the
                // reader is closed, because ADO.NET fills output parameters of a reader command
                // only once the reader is closed.
                paramList.Add(paramError);

                // Disposing the connection at the end of the block closes it even when mapping a
                // row throws part way through.
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // Columns are read by name, so a column missing from the procedure's result
                    // set makes the reader indexer throw IndexOutOfRangeException, which the
                    // general catch below wraps.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn,
                                                                        "usp_getListOfAccessLogsOfLocks",
                                                                        CommandType.StoredProcedure,
                                                                        paramList);
                    while (reader.Read())
                    {
                        ListOfAccessLogsOfLocks entity = new ListOfAccessLogsOfLocks();
                        // Every column, the date included, goes through NullToEmpty, so the entity
                        // holds strings and a NULL column becomes an empty string.
                        entity.CDate = FunctionFactory.NullToEmpty(reader["logDateTime"]);
                        entity.Operation = FunctionFactory.NullToEmpty(reader["operation"]);
                        entity.UserName1 = FunctionFactory.NullToEmpty(reader["username1"]);
                        entity.UserName2 = FunctionFactory.NullToEmpty(reader["username2"]);
                        entity.LockName1 = FunctionFactory.NullToEmpty(reader["lockName1"]);
                        // The placeholder names "Unknown Lock" and "Blank Lock" are kept exactly
                        // as returned. For any other lock, the name is replaced by lockFullName
                        // plus a localized suffix only when the asset type is "Front Gate" or
                        // "Guard". Example: lockFullName "North Door" with asset type "Guard"
                        // gives "North Door (<localized Guard text>)". With any other asset type,
                        // LockName1 keeps the lockName1 column value and lockFullName is not used.
                        if (!entity.LockName1.Equals("Unknown Lock") && !entity.LockName1.Equals("Blank Lock"))
                        {
                            string lockName = FunctionFactory.NullToEmpty(reader["lockFullName"]);
                            string assetType = FunctionFactory.NullToEmpty(reader["LockAssetType"]);
                            // These are exact, case-sensitive comparisons on the database text;
                            // the two ifs are independent, but one string cannot equal both
                            // values, so at most one of them assigns.
                            if (assetType.Equals("Front Gate"))
                            {
                                entity.LockName1 = lockName + " (" + Messages.GetMessageByKey("AssetType_FrontGate") + ")";
                            }
                            if (assetType.Equals("Guard"))
                            {
                                entity.LockName1 = lockName + " (" + Messages.GetMessageByKey("AssetType_Guard") + ")";
                            }

                        }
                        entity.LockName2 = FunctionFactory.NullToEmpty(reader["lockName2"]);
                        entity.SiteId = FunctionFactory.NullToEmpty(reader["SiteId"]);
                        entity.LockGroup1 = FunctionFactory.NullToEmpty(reader["lockGroup1"]);
                        entity.LockGroup2 = FunctionFactory.NullToEmpty(reader["lockGroup2"]);
                        entity.DepartmentName1 = FunctionFactory.NullToEmpty(reader["DepartmentName1"]);
                        entity.DepartmentName2 = FunctionFactory.NullToEmpty(reader["DepartmentName2"]);
                        list.Add(entity);
                    }
                    // Closing the reader here, inside the block, is what lets the output error
                    // parameter receive its value before it is read below.
                    reader.Close();
                }

                // The status code is checked only after all rows are mapped, so the list is
                // returned only if this call returns normally; a null output value or non-numeric
                // text would make ToString or int.Parse throw into the general catch.
                FunctionFactory.GetBusinessException(int.Parse(paramError.Value.ToString()));

            }
            catch (BusinessException ex)
            {
                // Business exceptions, including any raised from the status check, leave the
                // method without being wrapped again.
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other failure (connection, SQL, column lookup or parsing) becomes a
                // BusinessException with this method's ErrorType code and localized message, and
                // the original is kept as the inner exception.
                throw new BusinessException((int)ErrorType.getListOfAccessLogsOfLocks,
                                Messages.GetMessageByKey((int)ErrorType.getListOfAccessLogsOfLocks), ex);
            }
            return list;
        }

        /// <summary>
        /// Gets the list of logs which are related to userkeys.
        /// </summary>
        public List<ListOfAccessLogsOfUserKeys> GetListOfAccessLogsOfUserKeysByCondition(string connectString,
                                                                                int accountID,
                                                                                string sessionID,
                                                                                int departmentId,
                                                                                string startTime,
                                                                                string endTime,
                                                                                 string timezone = "")
        {
            // Follows the same parameter, reader and status sequence as the lock-log query, but
            // against usp_getListOfAccessLogsOfUsers, and it also maps VendorName.
            List<ListOfAccessLogsOfUserKeys> list = new List<ListOfAccessLogsOfUserKeys>();
            SqlParameter paramError = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(new SqlParameter("@accountid", accountID));
                paramList.Add(new SqlParameter("@session", sessionID));
                paramList.Add(new SqlParameter("@departmentId", departmentId));
                paramList.Add(new SqlParameter("@startTime", startTime));
                paramList.Add(new SqlParameter("@endTime", endTime));
                if (!string.IsNullOrEmpty(timezone))
                {
                    paramList.Add(new SqlParameter("@timezone", timezone));
                }
                paramList.Add(paramError);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn,
                                                                        "usp_getListOfAccessLogsOfUsers",
                                                                        CommandType.StoredProcedure,
                                                                        paramList);
                    while (reader.Read())
                    {
                        ListOfAccessLogsOfUserKeys entity = new ListOfAccessLogsOfUserKeys();
                        entity.CDate = FunctionFactory.NullToEmpty(reader["logDateTime"]);
                        entity.Operation = FunctionFactory.NullToEmpty(reader["operation"]);
                        entity.UserName1 = FunctionFactory.NullToEmpty(reader["username1"]);
                        entity.UserName2 = FunctionFactory.NullToEmpty(reader["username2"]);
                        string lockname = FunctionFactory.NullToEmpty(reader["lockName1"]);
                        entity.LockName1 = lockname;
                        // Unlike the lock-log query, the name stays lockName1 and every
                        // non-placeholder lock gets a suffix. "Front Gate" and "Guard" are
                        // localized, and any other asset type text is appended as returned.
                        // Example: "Store Room" with asset type "Cabinet" gives "Store Room
                        // (Cabinet)"; with an empty asset type it gives "Store Room ()".
                        if (!lockname.Equals("Unknown Lock") && !lockname.Equals("Blank Lock"))
                        {
                            string assetType = FunctionFactory.NullToEmpty(reader["LockAssetType"]);
                            if (assetType.Equals("Front Gate"))
                            {
                                assetType = Messages.GetMessageByKey("AssetType_FrontGate");
                            }
                            else if (assetType.Equals("Guard"))
                            {
                                assetType = Messages.GetMessageByKey("AssetType_Guard");
                            }

                            entity.LockName1 = lockname + " (" + assetType + ")";
                        }
                        entity.LockName2 = FunctionFactory.NullToEmpty(reader["lockName2"]);
                        entity.SiteId = FunctionFactory.NullToEmpty(reader["SiteId"]);
                        entity.LockGroup1 = FunctionFactory.NullToEmpty(reader["lockGroup1"]);
                        entity.LockGroup2 = FunctionFactory.NullToEmpty(reader["lockGroup2"]);
                        // The lowercase column names here differ from "DepartmentName1" in the
                        // lock query. The SqlDataReader name lookup falls back to a
                        // case-insensitive match, so either spelling finds the column.
                        entity.DepartmentName1 = FunctionFactory.NullToEmpty(reader["departmentName1"]);
                        entity.DepartmentName2 = FunctionFactory.NullToEmpty(reader["departmentName2"]);
                        entity.VendorName = FunctionFactory.NullToEmpty(reader["VendorName"]);
                        list.Add(entity);
                    }
                    reader.Close();
                }

                // Same status check as the other methods; it runs after the reader has been closed
                // so the output value is available.
                FunctionFactory.GetBusinessException(int.Parse(paramError.Value.ToString()));

            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Non-business failures are reported under the user-key log error code rather than
                // the lock-log one.
                throw new BusinessException((int)ErrorType.getListOfAccessLogsOfUserKeys,
                                Messages.GetMessageByKey((int)ErrorType.getListOfAccessLogsOfUserKeys), ex);
            }
            return list;
        }

        /// <summary>
        /// Gets the list of access rights which are belonging to userkeys.
        /// </summary>
        public RightsTimeSlotsCollection GetListOfAccessRightsOfUserKeys(string connectString,
                                                                        int accountID,
                                                                        string sessionID,
                                                                        int departmentId,
                                                                        string startTime,
                                                                        string endTime,
                                                                        string keyUserIds,
                                                                        string vendorNames,
                                                                        string timezone = "")
        {
            // Read after the using block, like in the other methods, once the reader has been
            // closed and the output value filled.
            SqlParameter paramError = CreateErrorParameter();
            // Receives both the merged rights list and the generated time slots; it is returned
            // only if the status check passes.
            RightsTimeSlotsCollection result = new RightsTimeSlotsCollection();

            // key: rightId, value: dailySlots

            // kvList to store the key value pair of arid and slots inorder to sort basing arid.
            List<KeyValuePair<int, List<RightSlotMapping>>> kvList = new List<KeyValuePair<int, List<RightSlotMapping>>>();
            // Points at the entity for the current row's right. The initial instance is always
            // replaced on the first row, either by the Find result, by null, or by a new entity.
            ListOfAccessRightOfUserKey curUKeyRights = new ListOfAccessRightOfUserKey();
            // One entity per distinct non-zero right id, in order of first appearance, plus one
            // entity for each row whose id is zero.
            List<ListOfAccessRightOfUserKey> list = new List<ListOfAccessRightOfUserKey>();
            try
            {
                // Asset types are fetched once, before the main query, through a separate call.
                // They are used only to name asset ids other than 1 and 2 below, and failures in
                // that call go through the same catch blocks.
                List<AssetType> listAssetTypes = GetAssetTypes(connectString, accountID, sessionID, string.Empty, 0);
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(new SqlParameter("@accountId", accountID));
                paramList.Add(new SqlParameter("@deptId", departmentId));
                paramList.Add(new SqlParameter("@session", sessionID));
                paramList.Add(new SqlParameter("@startTime", startTime));
                paramList.Add(new SqlParameter("@endTime", endTime));
                // keyUserIds and vendorNames are passed through as single strings; this method
                // does not split or check them.
                paramList.Add(new SqlParameter("@keyUsrIds", keyUserIds));
                paramList.Add(new SqlParameter("@vendors", vendorNames));
                // The procedure receives the current language's texts for the Front Gate and Guard
                // asset types as parameters.
                paramList.Add(new SqlParameter("@lang_FrontGate", Messages.GetMessageByKey("AssetType_FrontGate")));
                paramList.Add(new SqlParameter("@lang_Guard", Messages.GetMessageByKey("AssetType_Guard")));
                if (!string.IsNullOrEmpty(timezone))
                {
                    paramList.Add(new SqlParameter("@timezone", timezone));
                }
                paramList.Add(paramError);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn,
                                                                            "usp_GetUserKeyAccessRights",
                                                                            CommandType.StoredProcedure,
                                                                            paramList);
                    // Several rows can share one right id. The first row builds the right, and
                    // later rows only contribute extra daily slots when the right is weekly.
                    while (reader.Read())
                    {
                        int rightID = FunctionFactory.NullToZero(reader["id"]);
                        // An id of zero, including a NULL id mapped by NullToZero, is never
                        // matched against earlier rows, so each such row falls into the else
                        // branch and becomes its own entity.
                        if (rightID == 0)
                            curUKeyRights = null;
                        else
                            curUKeyRights = list.Find(r => r.ARID == rightID);

                        // For a right already seen, only weekly rights collect anything. Repeat
                        // rows of other right types are ignored, so only the first row's columns
                        // are used for them.
                        if (curUKeyRights != null)
                        {
                            // Lowercasing and trimming let values such as " Weekly " match as
                            // well.
                            if (curUKeyRights.AccessRightType.ToLower().Trim() == "weekly")
                            {
                                RightSlotMapping curSlot = new RightSlotMapping();
                                curSlot.RightID = curUKeyRights.ARID;
                                curSlot.SlotType = (Dormenia.Common.Enums.EnumDailySlotType)FunctionFactory.NullToZero(reader["dailyType"]);
                                curSlot.StartTime = FunctionFactory.NullToEmpty(reader["startTime"]);
                                curSlot.EndTime = FunctionFactory.NullToEmpty(reader["endTime"]);
                                // The kvList entry exists here because the first row of this right
                                // added it in the else branch, under the same stored
                                // AccessRightType check. The slot is added to the list object that
                                // the KeyValuePair references, so copying the struct out of kvList
                                // does not lose the addition.
                                KeyValuePair<int, List<RightSlotMapping>> kv = kvList.Find(r => r.Key == curSlot.RightID);
                                List<RightSlotMapping> slots = kv.Value;
                                slots.Add(curSlot);
                            }
                        }
                        else
                        {
                            // First row for this right: the entity is filled from this row's
                            // columns only.
                            curUKeyRights = new ListOfAccessRightOfUserKey();
                            curUKeyRights.ARID = FunctionFactory.NullToZero(reader["id"]);
                            curUKeyRights.DepartNameLang1 = FunctionFactory.NullToEmpty(reader["departNameLang1"]);
                            curUKeyRights.DepartNameLang2 = FunctionFactory.NullToEmpty(reader["departNameLang2"]);
                            curUKeyRights.KeyID = FunctionFactory.NullToZero(reader["keyid"]);
                            curUKeyRights.KeyNameLang1 = FunctionFactory.NullToEmpty(reader["keyNameLang1"]);
                            curUKeyRights.KeyNameLang2 = FunctionFactory.NullToEmpty(reader["keyNameLang2"]);
                            curUKeyRights.KeySerialNumber = FunctionFactory.NullToEmpty(reader["serialnumber"]);
                            curUKeyRights.KeyFirmVersion = FunctionFactory.NullToEmpty(reader["KeyFirmVersion"]);
                            // LockGroupNameLang1 is filled from SiteId and LockGroupNameLang2 from
                            // lgNameLang1, as the columns are named here.
                            curUKeyRights.LockGroupNameLang1 = FunctionFactory.NullToEmpty(reader["SiteId"]);
                            curUKeyRights.LockGroupNameLang2 = FunctionFactory.NullToEmpty(reader["lgNameLang1"]);
                            curUKeyRights.LockNameLang1 = FunctionFactory.NullToEmpty(reader["lockNameLang1"]);
                            curUKeyRights.LockNameLang2 = FunctionFactory.NullToEmpty(reader["lockNameLang2"]);
                            curUKeyRights.AccessRightType = FunctionFactory.NullToEmpty(reader["ARTypeName"]);
                            curUKeyRights.StartDate = FunctionFactory.NullToEmpty(reader["startDateTime"]);
                            curUKeyRights.EndDate = FunctionFactory.NullToEmpty(reader["endDateTime"]);
                            curUKeyRights.RenewableType = FunctionFactory.NullToEmpty(reader["ARRTypeName"]);
                            // RenewableDate and RenewTime are both filled from the renewTime
                            // column.
                            curUKeyRights.RenewableDate = FunctionFactory.NullToEmpty(reader["renewTime"]);
                            curUKeyRights.DayNumber = FunctionFactory.NullToZero(reader["dayNumber"]);
                            curUKeyRights.NumberInterval = FunctionFactory.NullToZero(reader["numberInterval"]);
                            curUKeyRights.RenewTime = FunctionFactory.NullToEmpty(reader["renewTime"]);
                            curUKeyRights.KeyUserNameLang1 = FunctionFactory.NullToEmpty(reader["keyUserNameLang1"]);
                            curUKeyRights.KeyUserNameLang2 = FunctionFactory.NullToEmpty(reader["keyUserNameLang2"]);
                            curUKeyRights.KGNameLang1 = FunctionFactory.NullToEmpty(reader["kgNameLang1"]);
                            curUKeyRights.KGNameLang2 = FunctionFactory.NullToEmpty(reader["kgNameLang2"]);
                            // Both language variants of the key user's department take the same
                            // Organization column.
                            curUKeyRights.KeyUserDepartNameLang1 = FunctionFactory.NullToEmpty(reader["Organization"]);
                            curUKeyRights.KeyUserDepartNameLang2 = FunctionFactory.NullToEmpty(reader["Organization"]);


                            // The first slot of a weekly right starts a new slot list and creates
                            // the kvList entry that later rows of the same right extend; kvList
                            // keeps the order in which rights first appear.
                            if (curUKeyRights.AccessRightType.ToLower().Trim() == "weekly")
                            {
                                // create new daily slots for current right
                                RightSlotMapping curSlot = new RightSlotMapping();
                                curSlot.RightID = curUKeyRights.ARID;
                                curSlot.SlotType = (Dormenia.Common.Enums.EnumDailySlotType)FunctionFactory.NullToZero(reader["dailyType"]);
                                curSlot.StartTime = FunctionFactory.NullToEmpty(reader["startTime"]);
                                curSlot.EndTime = FunctionFactory.NullToEmpty(reader["endTime"]);
                                List<RightSlotMapping> slots = new List<RightSlotMapping>();
                                slots.Add(curSlot);
                                KeyValuePair<int, List<RightSlotMapping>> kv = new KeyValuePair<int, List<RightSlotMapping>>(curSlot.RightID, slots);
                                kvList.Add(kv);
                            }
                            curUKeyRights.VendorName = FunctionFactory.NullToEmpty(reader["VendorName"]);
                            curUKeyRights.KeyCmpName = FunctionFactory.NullToEmpty(reader["KeyCmpName"]);
                            curUKeyRights.KeyUsrMobile = FunctionFactory.NullToEmpty(reader["KeyUsrMobile"]);
                            curUKeyRights.KeyMgrNumber = FunctionFactory.NullToEmpty(reader["KeyMgrNumber"]);
                            curUKeyRights.KeyMgrName = FunctionFactory.NullToEmpty(reader["KeyMgrName"]);
                            // AssetTypeId is handled as text: either exactly "0", or a
                            // comma-separated list of ids.
                            curUKeyRights.AssetType = FunctionFactory.NullToEmpty(reader["AssetTypeId"]);
                            // Only the exact text "0" maps to the localized "All"; a value such as
                            // "0,1" takes the split path, where id 0 is looked up like any other
                            // id.
                            if (curUKeyRights.AssetType.Equals("0"))
                            {
                                // Get all
                                curUKeyRights.AssetType = Messages.GetMessageByKey("All");
                            }
                            else
                            {
                                // Get detail of asset
                                string[] assetIds = curUKeyRights.AssetType.Split(',');
                                if (assetIds != null)
                                {
                                    StringBuilder assetString = new StringBuilder();
                                    foreach (string id in assetIds)
                                    {
                                        // The separator test looks at the builder's content rather
                                        // than the position. Example: ids "1,7" with 7 unknown
                                        // give "<Front Gate text>; ", while "7,1" give "<Front
                                        // Gate text>" with no separator.
                                        if (!string.IsNullOrEmpty(assetString.ToString()))
                                        {
                                            assetString.Append("; ");
                                        }
                                        string assetName = string.Empty;
                                        // Ids 1 and 2 are always named from Messages, whatever
                                        // listAssetTypes holds for them.
                                        if (id.Equals("1"))
                                        {
                                            assetName = Messages.GetMessageByKey("AssetType_FrontGate");
                                        }
                                        else if (id.Equals("2"))
                                        {
                                            assetName = Messages.GetMessageByKey("AssetType_Guard");
                                        }
                                        else
                                        {
                                            // Each other id is parsed with Int32.Parse. An empty
                                            // AssetTypeId column splits into one empty item, and
                                            // an empty or non-numeric id throws FormatException,
                                            // which the general catch turns into this method's
                                            // error. A numeric id missing from listAssetTypes
                                            // yields an empty name.
                                            AssetType assetType = listAssetTypes.Find(item => item.AssetTypeID == Int32.Parse(id));
                                            if (assetType != null)
                                            {
                                                assetName = assetType.Name;
                                            }
                                        }
                                        assetString.Append(assetName);
                                    }
                                    curUKeyRights.AssetType = assetString.ToString();
                                }
                            }
                            // The entity is added only after its asset text is resolved, so a
                            // parse failure in the asset ids leaves it out of the list.
                            list.Add(curUKeyRights);
                        }
                    }
                    // The reader is closed before the results are assigned and before the output
                    // error code is read.
                    reader.Close();

                    // The result is filled inside the using block, but it is returned only if the
                    // status check below does not throw.
                    result.Rights = list;
                    // Only weekly rights ever add entries to kvList, so TimeSlots is built from
                    // the slots of weekly rights alone; when there are none,
                    // GenerateListOfDailySlots receives an empty list.
                    result.TimeSlots = GenerateListOfDailySlots(kvList);
                }
                // Status check after the reader is closed, as in the other methods.
                FunctionFactory.GetBusinessException(int.Parse(paramError.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                // Unlike the other methods, a business exception is passed through
                // FunctionFactory.CreateBusinessException before being thrown again.
                throw FunctionFactory.CreateBusinessException(ex);
            }
            catch (Exception ex)
            {
                // Other failures, including FormatException from the asset id parsing, are
                // reported under the user-key access-rights error code.
                throw new BusinessException((int)ErrorType.getListOfAccessRightsOfUserKeys,
                                Messages.GetMessageByKey((int)ErrorType.getListOfAccessRightsOfUserKeys), ex);
            }
            return result;
        }

        /// <summary>
        /// Gets the list of programmers.
        /// </summary>
        public List<ListOfProgrammers> GetListOfProgrammersByCondition(string connectString,
                                                                                int accountID,
                                                                                string sessionID,
                                                                                int departmentId)
        {
            // No date range or timezone applies here; the procedure is filtered by account,
            // session and department only.
            List<ListOfProgrammers> list = new List<ListOfProgrammers>();
            SqlParameter paramError = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(new SqlParameter("@accountid", accountID));
                paramList.Add(new SqlParameter("@session", sessionID));
                paramList.Add(new SqlParameter("@departmentId", departmentId));
                paramList.Add(paramError);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn,
                                                                        "usp_getListOfProgrammers",
                                                                        CommandType.StoredProcedure,
                                                                        paramList);
                    // Each row maps to exactly one programmer with no grouping, and NULL text
                    // columns become empty strings.
                    while (reader.Read())
                    {
                        ListOfProgrammers entity = new ListOfProgrammers();
                        entity.Name1 = FunctionFactory.NullToEmpty(reader["name1"]);
                        entity.Name2 = FunctionFactory.NullToEmpty(reader["name2"]);
                        entity.Location1 = FunctionFactory.NullToEmpty(reader["location1"]);
                        entity.Location2 = FunctionFactory.NullToEmpty(reader["location2"]);
                        entity.Description1 = FunctionFactory.NullToEmpty(reader["descLang1"]);
                        entity.Description2 = FunctionFactory.NullToEmpty(reader["descLang2"]);
                        entity.Station = FunctionFactory.NullToEmpty(reader["station"]);
                        list.Add(entity);
                    }
                    reader.Close();
                }

                // Same status check after the reader is closed.
                FunctionFactory.GetBusinessException(int.Parse(paramError.Value.ToString()));

            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Non-business failures are reported under the programmer-list error code.
                throw new BusinessException((int)ErrorType.getListOfProgrammers,
                                Messages.GetMessageByKey((int)ErrorType.getListOfProgrammers), ex);
            }
            return list;
        }

        /// <summary>
        /// get list of transferKey's operations
        /// </summary>
        public List<ListOfTransferKeyOperations> GetListOfTransferKeyOperations(string connectString,
                                                                                int accountID,
                                                                                string sessionID,
                                                                                int departmentId,
                                                                                string startTime,
                                                                                string endTime,
                                                                                string timezone = "")
        {

            List<ListOfTransferKeyOperations> list = new List<ListOfTransferKeyOperations>();
            SqlParameter paramError = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                // The department and account parameters are named @departId and @accountId here.
                // Stored procedure parameters are bound by name, so their order in the list does
                // not matter, but the names must match the procedure's.
                paramList.Add(new SqlParameter("@departId", departmentId));
                paramList.Add(new SqlParameter("@accountId", accountID));
                paramList.Add(new SqlParameter("@session", sessionID));
                paramList.Add(new SqlParameter("@startTime", startTime));
                paramList.Add(new SqlParameter("@endTime", endTime));
                if (!string.IsNullOrEmpty(timezone))
                {
                    paramList.Add(new SqlParameter("@timezone", timezone));
                }
                paramList.Add(paramError);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn,
                                                                        "usp_GetTransKeyEvents",
                                                                        CommandType.StoredProcedure,
                                                                        paramList);
                    while (reader.Read())
                    {
                        ListOfTransferKeyOperations entity = new ListOfTransferKeyOperations();
                        entity.TransKeyNameLang1 = FunctionFactory.NullToEmpty(reader["tKeyNameLang1"]);
                        entity.TransKeyNameLang2 = FunctionFactory.NullToEmpty(reader["tKeyNameLang2"]);
                        entity.AccountNameLang1 = FunctionFactory.NullToEmpty(reader["acctNameLang1"]);
                        entity.AccountNameLang2 = FunctionFactory.NullToEmpty(reader["acctNameLang2"]);
                        entity.Action = FunctionFactory.NullToEmpty(reader["evtAction"]);
                        entity.Date = FunctionFactory.NullToEmpty(reader["eventDate"]);
                        entity.DepartNameLang1 = FunctionFactory.NullToEmpty(reader["deptNameLang1"]);
                        entity.DepartNameLang2 = FunctionFactory.NullToEmpty(reader["deptNameLang2"]);
                        entity.TargetKeyNameLang1 = FunctionFactory.NullToEmpty(reader["keyNameLang1"]);
                        entity.TargetKeyNameLang2 = FunctionFactory.NullToEmpty(reader["keyNameLang2"]);
                        // The asset type is decided by its numeric id here rather than by its name
                        // text. Ids 1 and 2 are localized, and any other id keeps
                        // LockAssetTypeName as returned, which is empty when NULL.
                        int assetType = FunctionFactory.NullToZero(reader["LockAssetTypeId"]);
                        string lockAssetTypeName = FunctionFactory.NullToEmpty(reader["LockAssetTypeName"]);
                        if (assetType == 1)
                        {
                            lockAssetTypeName = Messages.GetMessageByKey("AssetType_FrontGate");
                        }
                        else if (assetType == 2)
                        {
                            lockAssetTypeName = Messages.GetMessageByKey("AssetType_Guard");
                        }
                        string lockName = FunctionFactory.NullToEmpty(reader["lockNameLang1"]);
                        // The suffix is added only when lockNameLang1 is non-empty; otherwise
                        // TargetLockNameLang1 is left unassigned. Example: "Gate A" with id 1
                        // gives "Gate A (<localized Front Gate text>)", and id 5 named "Vault"
                        // gives "Gate A (Vault)". TargetLockNameLang2 never gets a suffix.
                        if (!string.IsNullOrEmpty(lockName))
                        {
                            entity.TargetLockNameLang1 = lockName + " (" + lockAssetTypeName + ")";
                        }
                        entity.TargetLockNameLang2 = FunctionFactory.NullToEmpty(reader["lockNameLang2"]);
                        // The reader returns DBNull.Value for SQL NULL, and its ToString is empty,
                        // so a NULL result maps to "pending" just like an empty string.
                        object result = reader["actionResult"];
                        if (result == null || result.ToString() == string.Empty)
                        {
                            entity.ActionResult = "pending";
                        }
                        else if (result.ToString().ToLower() == "true")
                        {
                            // The result is stored as the enum member's name text, not as a
                            // localized message.
                            entity.ActionResult = Dormenia.Common.Enums.EnumKeyEventActionResult.successful.ToString();
                        }
                        else if (result.ToString().ToLower() == "false")
                        {
                            entity.ActionResult = Dormenia.Common.Enums.EnumKeyEventActionResult.failed.ToString();
                        }

                        list.Add(entity);
                    }
                    reader.Close();
                }

                // Same status check after the reader is closed.
                FunctionFactory.GetBusinessException(int.Parse(paramError.Value.ToString()));

            }
            catch (BusinessException ex)
            {
                // Business exceptions pass through unchanged.
                throw ex;
            }
            catch (Exception ex)
            {
                // Non-business failures are reported under the transfer-key operations error code.
                throw new BusinessException((int)ErrorType.getListOfTransferKeyOperations,
                                Messages.GetMessageByKey((int)ErrorType.getListOfTransferKeyOperations), ex);
            }
            return list;
        }
    }
}
