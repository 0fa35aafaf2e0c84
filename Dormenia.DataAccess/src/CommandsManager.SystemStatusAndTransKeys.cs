/*
 * Wraps stored procedures, plus one inline query, that manage stations, client IP entries, pending
 * system-status items, timezones, transfer keys and user keys, running them through DBHelper and
 * mapping result rows into entities with FunctionFactory.NullToZero and NullToEmpty. Most methods
 * add a parameter from CreateErrorParameter, run the command, close any reader, then parse that
 * parameter's value and hand it to FunctionFactory.GetBusinessException. A BusinessException is
 * re-thrown as it is, while any other exception is wrapped in a BusinessException carrying a
 * numeric code or keyed message from Messages. GetSystemPendingData pulls in GetBlacklistedKeys,
 * and both transfer-key listings call GetDepartmentDetail once per row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using Dormenia.Common.Entities;
using Dormenia.Common;
using Dormenia.Common.Enums;
using System.Data.SqlTypes;

namespace Dormenia.DataAccess
{
    public partial class CommandsManager
    {      
        /// <summary>
        /// Delete station
        /// </summary>
        /// <param name="connectString">database connect string</param>
        /// <param name="accountID"></param>
        /// <param name="session"></param>
        /// <param name="stationID"></param>
        public void DeleteStation(string connectString, int accountID, string session, int stationID)
        {
            // The error parameter is created before the try and added to the list so the procedure
            // can set it; its value is read only after the command has run.
            SqlParameter errorCode = CreateErrorParameter();

            try
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(new SqlParameter("@accountId", accountID));
                sqlParams.Add(new SqlParameter("@session", session));
                sqlParams.Add(new SqlParameter("@stationid", stationID));
                sqlParams.Add(errorCode);
                // ExecuteCommand is given the connect string rather than a connection, so this
                // method creates no connection of its own.
                DBHelper.ExecuteCommand(connectString, "usp_deleteStation", CommandType.StoredProcedure, sqlParams);
                // The return value is discarded, so this call matters only if it throws for the
                // code the procedure wrote. If the parameter's Value is null, ToString throws
                // NullReferenceException; if it is DBNull, int.Parse gets an empty string and
                // throws FormatException. Either way the failure ends in the 1075 wrapper below.
                FunctionFactory.GetBusinessException(int.Parse(errorCode.Value.ToString()));
            }
            catch (BusinessException bee)
            {
                // Business errors raised by the code check above are re-thrown as they are, so
                // their own code is not replaced by 1075.
                throw bee;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a connection or parse error, becomes business error
                // 1075 with the original exception kept as the inner exception.
                throw new BusinessException(1075, Messages.GetMessageByKey(1075), ex);
            }
        }     
        
        /// <summary>
        /// Add new IP
        /// </summary>
        /// <param name="connectString">database connect string</param>
        /// <param name="ClientId"></param>
        /// <param name="IPAddr"></param>
        public void AddNewIp(string connectString, int ClientId, string IPAddr)
        {
            SqlParameter errorCode = CreateErrorParameter();

            try
            {
                // Only the client id and address are sent. No error parameter is in this list, so
                // there is no code check after the call, and the outcome is known only from
                // whether ExecuteCommand throws.
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(new SqlParameter("@ClientId", ClientId));
                sqlParams.Add(new SqlParameter("@IPAddr", IPAddr));
                DBHelper.ExecuteCommand(connectString, "DormeniaX_NewIpEntry", CommandType.StoredProcedure, sqlParams);
            }
            catch (Exception ex)
            {
                // Exceptions go back to the caller without being wrapped in a BusinessException,
                // unlike the other methods here.
                throw ex;
            }
        }
        
        /// <summary>
        /// Get pending data, such as pending delete keys, locks, transfer keys, keys
        /// </summary>
        /// <param name="connectString">database connect string</param>
        /// <param name="deptId">department id</param>
        /// <param name="entityType">enumSystemStatus</param>
        /// <returns>List of SystemStatusEntity</returns>
        public List<SystemStatusEntity> GetSystemPendingData(string connectString, int deptId, EnumSystemStatus entityType)
        {
            // syncStatus is shared across rows but reassigned whenever a row carries a value, so
            // no earlier row's text reaches a later entity's SyncStatus.
            string syncStatus = string.Empty;
            string procName = string.Empty; // sp name to ruturn statusEntity information 
            string description = string.Empty; // status description
            // Stays null unless the pending-deleted-keys case loads it; the row loop checks for
            // null before using it.
            List<KeyValuePair<int, int>> blacklisted = null;
            List<SystemStatusEntity> statusEntityLst = new List<SystemStatusEntity>();
            SqlParameter errorCode = CreateErrorParameter();
            try
            {
                // Each of the five handled statuses picks its own procedure and description
                // message key. The three pending-delete types share 'tobeDeleted', renew uses
                // 'tobeRenewed' and edit uses 'tobeInit'. A value outside these cases leaves
                // procName as an empty string.
                switch (entityType)
                {
                    case EnumSystemStatus.PendingDeletedKeys:
                        procName = "usp_ACGetPendingDeleteKeys";
                        description = Messages.GetMessageByKey("tobeDeleted");
                        // The blacklist is read on its own connection before the main reader
                        // opens, and only for deleted keys, the one type whose rows are matched
                        // against it.
                        blacklisted = GetBlacklistedKeys(connectString);
                        break;

                    case EnumSystemStatus.PendingDeletedLocks:
                        procName = "usp_ACGetPendingDeleteLocks";
                        description = Messages.GetMessageByKey("tobeDeleted");
                        break;

                    case EnumSystemStatus.PendingDeletedTransferKeys:
                        procName = "usp_ACGetPendingDeleteTransKeys";
                        description = Messages.GetMessageByKey("tobeDeleted");
                        break;

                    case EnumSystemStatus.PendingRenewKeys:
                        procName = "usp_ACGetPendingRenewKeys";
                        description = Messages.GetMessageByKey("tobeRenewed");
                        break;

                    case EnumSystemStatus.PendingEditedKeys:
                        procName = "usp_ACGetPendingEditKeys";
                        description = Messages.GetMessageByKey("tobeInit");
                        break;
                }

                // Only the department id and the error parameter are sent, whichever procedure was
                // chosen.
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(new SqlParameter("@deptid", deptId));
                sqlParams.Add(errorCode);
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // The reader runs on the connection owned by this using block, which disposes
                    // the connection when the block ends, including when an exception leaves it.
                    SqlDataReader dataReader = DBHelper.ExecuteDataReader(conn, procName, CommandType.StoredProcedure, sqlParams);
                    while (dataReader.Read())
                    {
                        SystemStatusEntity statusEntity = new SystemStatusEntity();
                        // ID and nameLang1 are read for every type, so each chosen procedure must
                        // return these columns. Otherwise the indexer throws
                        // IndexOutOfRangeException, which becomes the 'unableGetPendingData'
                        // error.
                        statusEntity.ID = FunctionFactory.NullToZero(dataReader["ID"]);
                        statusEntity.Name = FunctionFactory.NullToEmpty(dataReader["nameLang1"]);
                        statusEntity.EntityType = entityType;
                        statusEntity.Description = description;                        
                        // For the three key types the shown name is the serial number, which
                        // replaces nameLang1. For example, a key row with nameLang1 'Room 5' and
                        // serialnumber 'A12' shows 'A12'. Those procedures must also return a
                        // serialnumber column.
                        if (entityType == EnumSystemStatus.PendingRenewKeys ||
                           entityType == EnumSystemStatus.PendingEditedKeys ||
                           entityType == EnumSystemStatus.PendingDeletedKeys)
                        {
                            statusEntity.Name = FunctionFactory.NullToEmpty(dataReader["serialnumber"]);
                        }
                        // Only deleted keys are marked against the blacklist, and only when it
                        // holds at least one pair. FindAll compares each pair's Key, the keyid
                        // column, with the row ID. With pairs (12, 3) and (40, 1), a row with ID
                        // 12 gets the 'tobeBlacklisted' description and a row with ID 7 keeps
                        // 'tobeDeleted'.
                        if (entityType == EnumSystemStatus.PendingDeletedKeys &&
                            blacklisted != null && blacklisted.Count > 0)
                        {
                            if (blacklisted.FindAll(delegate(KeyValuePair<int, int> list)
                            {
                                return list.Key.Equals(statusEntity.ID);
                            }).Count > 0)
                            {
                                statusEntity.Description = Messages.GetMessageByKey("tobeBlacklisted");
                            }
                            else if (blacklisted.FindAll(delegate(KeyValuePair<int, int> list)
                            {
                                return list.Key.Equals(statusEntity.ID);
                            }).Count > 0)
                            {
                                statusEntity.Description = Messages.GetMessageByKey("keyIsBlacklisted");
                            }
                        }

                        // Sync status is mapped only for deleted locks; other types leave
                        // SyncStatus unset. A missing or DBNull value also leaves it unset.
                        if (entityType == EnumSystemStatus.PendingDeletedLocks)
                        {
                            if (dataReader["syncStatus"] != null && dataReader["syncStatus"] != System.DBNull.Value)
                            {
                                syncStatus = FunctionFactory.NullToEmpty(dataReader["syncStatus"]);

                                // Comparisons are exact and case-sensitive. 'needUpdate' shows the
                                // 'tobeInit' message, 'pending' shows 'pendingInTK', and any other
                                // text, such as 'ok', is shown as stored.
                                if (syncStatus.Equals("needUpdate"))
                                {
                                    statusEntity.SyncStatus = Messages.GetMessageByKey("tobeInit");
                                }
                                else if (syncStatus.Equals("pending"))
                                {
                                    statusEntity.SyncStatus = Messages.GetMessageByKey("pendingInTK");
                                }
                                else
                                {
                                    statusEntity.SyncStatus = syncStatus;
                                }
                            }
                        }

                        statusEntityLst.Add(statusEntity);
                    }

                    // The reader is closed before the error code is read because SqlClient fills
                    // output parameters only once the reader is closed; reading earlier would not
                    // give the procedure's value.
                    dataReader.Close();
                    FunctionFactory.GetBusinessException(int.Parse(errorCode.Value.ToString()));
                }
            }
            catch (BusinessException bee)
            {
                throw bee;
            }
            catch (Exception ex)
            {
                // Other failures become a BusinessException with code 0 and the
                // 'unableGetPendingData' message.
                throw new BusinessException(0, Messages.GetMessageByKey("unableGetPendingData"), ex);
            }

            // Rows come back in the order the procedure returned them; with no rows the list is
            // empty, not null.
            return statusEntityLst;
        }
        /// <summary>
        /// Get the locks whose keys are in blacklist
        /// </summary>
        /// <returns>List of SystemStatusEntity</returns>
        public List<SystemStatusEntity> GetBlacklistedLocksKeysData(string connectString, int deptId, EnumSystemStatus entityType)
        {
            // Unlike in GetSystemPendingData, entityType does not choose the procedure here; it is
            // only stamped on every entity returned.
            string syncStatus = string.Empty;
            string lockName = string.Empty;
            string keyName = string.Empty;
            List<SystemStatusEntity> pendingDatas = new List<SystemStatusEntity>();            
            SqlParameter errorCode = CreateErrorParameter();
            try
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(new SqlParameter("@deptid", deptId));
                sqlParams.Add(errorCode);
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // One fixed procedure, filtered by department, returns a lock name, a key name
                    // and a sync status for each row.
                    SqlDataReader dataReader = DBHelper.ExecuteDataReader(conn, "usp_ACGetBlacklistedLocksKeys", CommandType.StoredProcedure, sqlParams);
                    while (dataReader.Read())
                    {
                        SystemStatusEntity statusEntity = new SystemStatusEntity();
                        statusEntity.EntityType = entityType;
                        lockName = FunctionFactory.NullToEmpty(dataReader["lockNameLang1"]);
                        keyName = FunctionFactory.NullToEmpty(dataReader["keyNameLang1"]);

                        statusEntity.Name = lockName;
                        // The lock name becomes the entity name. The 'keyBlacklisted' message is
                        // used as a format string, with the key name as argument {0}.
                        statusEntity.Description = string.Format(Messages.GetMessageByKey("keyBlacklisted"), keyName);

                        // Rows with a null or DBNull sync status are kept, with SyncStatus left
                        // unset.
                        if (dataReader["syncStatus"] != null && dataReader["syncStatus"] != System.DBNull.Value)
                        {
                            syncStatus = FunctionFactory.NullToEmpty(dataReader["syncStatus"]);
                            // 'ok' is matched ignoring case, and such rows are skipped entirely,
                            // so only locks still needing work are returned. 'needUpdate' and
                            // 'pending' are matched exactly, and other text is shown as stored.
                            // For example, 'OK' is skipped, but 'Pending' falls through and is
                            // shown as 'Pending'.
                            if (syncStatus.ToLower().Equals("ok"))
                            {
                                continue;
                            }
                            else if(syncStatus.Equals("needUpdate"))
                            {
                                statusEntity.SyncStatus = Messages.GetMessageByKey("tobeInit");
                            }
                            else if (syncStatus.Equals("pending"))
                            {
                                statusEntity.SyncStatus = Messages.GetMessageByKey("pendingInTK");
                            }
                            else
                            {
                                statusEntity.SyncStatus = syncStatus;
                            }
                        }

                        pendingDatas.Add(statusEntity);
                    }

                    // Closed before the error parameter is read, for the same output-parameter
                    // reason as in GetSystemPendingData.
                    dataReader.Close();
                    FunctionFactory.GetBusinessException(int.Parse(errorCode.Value.ToString()));
                }
            }
            catch (BusinessException bee)
            {
                throw bee;
            }
            catch (Exception ex)
            {
                // Uses the same code 0 and 'unableGetPendingData' message as GetSystemPendingData.
                throw new BusinessException(0, Messages.GetMessageByKey("unableGetPendingData"), ex);
            }

            return pendingDatas;
        }

        
        /// <summary>
        /// Loads every row of blacklistedKeys as pairs of keyid and syncStatusId, for
        /// GetSystemPendingData to mark pending-deleted keys. It is not filtered by department and
        /// sends no error parameter, so there is no code check after the read.
        /// </summary>
        private  List<KeyValuePair<int, int>> GetBlacklistedKeys(string connectString)
        {
            List<KeyValuePair<int, int>> blacklisted = new List<KeyValuePair<int, int>>();
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // The nolock table hint reads without taking shared locks, so rows from uncommitted
            // transactions can be included.
            string sql =
                    "select keyid, syncStatusId from blacklistedKeys with (nolock)";
                
            try
            {
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // An empty parameter list is passed because the query takes no parameters.
                    SqlDataReader dataReader = DBHelper.ExecuteDataReader(conn, sql, CommandType.Text, sqlParams);
                    while (dataReader.Read())
                    {
                        // Each row becomes one pair. Duplicate keyid values give duplicate pairs,
                        // which the FindAll check in GetSystemPendingData tolerates, since it only
                        // tests for a count above zero.
                        KeyValuePair<int,int> pair = new KeyValuePair<int,int>
                            (FunctionFactory.NullToZero(dataReader["keyid"]),
                            FunctionFactory.NullToZero(dataReader["syncStatusId"]));
                        blacklisted.Add(pair);
                    }
                    dataReader.Close();
                }
            }
            catch (BusinessException bee)
            {
                throw bee;
            }
            catch (Exception ex)
            {
                // This is the same error as the caller's own. The caller catches BusinessException
                // and re-throws it, so this error reaches the caller's caller unchanged.
                throw new BusinessException(0, Messages.GetMessageByKey("unableGetPendingData"), ex);
            }
           return blacklisted;
        }
        
        /// <summary>
        /// Get all timezones
        /// </summary>
        /// <param name="connectString">database connect string</param>
        /// <returns>timezone list</returns>
        public List<Timezone> GetTimezones(string connectString)
        {
            List<Timezone> timezoneLst = new List<Timezone>();
            SqlParameter errorCode = CreateErrorParameter();

            try
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(errorCode);
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // The procedure takes no filter, only the error parameter.
                    SqlDataReader dataReader = DBHelper.ExecuteDataReader(conn, "usp_getTimezones", CommandType.StoredProcedure, sqlParams);
                    while (dataReader.Read())
                    {
                        Timezone zone = new Timezone();
                        zone.ID = FunctionFactory.NullToZero(dataReader["id"]);
                        zone.Name = FunctionFactory.NullToEmpty(dataReader["name"]);
                        // Offset goes through ToString and double.Parse with the current culture
                        // rather than a null helper. A DBNull offset yields an empty string, so
                        // double.Parse throws FormatException and the whole call fails as error
                        // 1022.
                        zone.Offset = double.Parse(dataReader["offset"].ToString());

                        timezoneLst.Add(zone);
                    }

                    dataReader.Close();
                    FunctionFactory.GetBusinessException(int.Parse(errorCode.Value.ToString()));
                }
            }
            catch (BusinessException bee)
            {
                throw bee;
            }
            catch (Exception ex)
            {
                // Non-business failures while loading timezones are reported as error 1022.
                throw new BusinessException(1022, Messages.GetMessageByKey(1022), ex);
            }

            return timezoneLst;
        }

        #region TransKey

        /// <summary>
        /// Get all transfer keys
        /// </summary>
        /// <param name="connectString">database connect string</param>
        /// <param name="accountID"></param>
        /// <param name="sessionID"></param>
        /// <returns></returns>
        public List<TransKey> GetAllTransKeys(string connectString, int accountID, string sessionID)
        {
            // department is overwritten by each row's lookup, so it never carries one row's names
            // into another unless the lookup returns that same object.
            Department department = null;
            List<TransKey> transKeyLst = new List<TransKey>();
            SqlParameter errorCode = CreateErrorParameter();

            try
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(new SqlParameter("@accountid", accountID));
                sqlParams.Add(new SqlParameter("@session", sessionID));
                sqlParams.Add(errorCode);
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader dataReader = DBHelper.ExecuteDataReader(conn, "usp_getTransKeys", CommandType.StoredProcedure, sqlParams);
                    while (dataReader.Read())
                    {
                        TransKey transKey = new TransKey();
                        transKey.ID = FunctionFactory.NullToZero(dataReader["ID"]);
                        transKey.NameLang1 = FunctionFactory.NullToEmpty(dataReader["nameLang1"]);
                        transKey.NameLang2 = FunctionFactory.NullToEmpty(dataReader["nameLang2"]);
                        transKey.DescLang1 = FunctionFactory.NullToEmpty(dataReader["descLang1"]);
                        transKey.DescLang2 = FunctionFactory.NullToEmpty(dataReader["descLang2"]);
                        transKey.DepartmentID = FunctionFactory.NullToZero(dataReader["deptId"]);
                        // Each row triggers a separate GetDepartmentDetail call while this reader
                        // is still open, so n transfer keys cost n further lookups. When the
                        // lookup returns null, the department names stay unset. A
                        // BusinessException from it aborts the whole listing and passes through
                        // unchanged.
                        department = GetDepartmentDetail(connectString, accountID, sessionID, transKey.DepartmentID);
                        if (department != null)
                        {
                            transKey.DepartNameLang1 = department.NameLang1;
                            transKey.DepartNameLang2 = department.NameLang2;
                        }
                        transKey.ProgrammerID = FunctionFactory.NullToZero(dataReader["programmerId"]);

                        transKeyLst.Add(transKey);
                    }

                    dataReader.Close();
                    // The error code is read only after the reader is closed, as in the other
                    // reader methods.
                    FunctionFactory.GetBusinessException(int.Parse(errorCode.Value.ToString()));
                }
            }
            catch (BusinessException bee)
            {
                throw bee;
            }
            catch (Exception ex)
            {
                // Code 1031 is also the wrapper for the keyword search, the name check and the
                // status check.
                throw new BusinessException(1031, Messages.GetMessageByKey(1031), ex);
            }

            return transKeyLst;
        }
        
        /// <summary>
        /// Get all transfer keys by keyword
        /// </summary>
        /// <param name="connectString">database connect string</param>
        /// <param name="accountID">account id</param>
        /// <param name="sessionID">account login session</param>
        /// <param name="keyword">search keyword</param>
        /// <returns>transfer key list</returns>
        public List<TransKey> GetAllTransKeysByKeyword(string connectString, int accountID, string sessionID, string keyword)
        {
            Department department = null;
            List<TransKey> transKeyLst = new List<TransKey>();
            SqlParameter errorCode = CreateErrorParameter();

            try
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(new SqlParameter("@accountid", accountID));
                sqlParams.Add(new SqlParameter("@session", sessionID));
                // The keyword goes to the procedure as given; how it matches is decided there. The
                // rows are mapped exactly as in GetAllTransKeys.
                sqlParams.Add(new SqlParameter("@keyword", keyword));
                sqlParams.Add(errorCode);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader dataReader = DBHelper.ExecuteDataReader(conn, "usp_getTransKeysByKeyword", CommandType.StoredProcedure, sqlParams);
                    while (dataReader.Read())
                    {                        
                        TransKey transKey = new TransKey();
                        transKey.ID = FunctionFactory.NullToZero(dataReader["ID"]);
                        transKey.NameLang1 = FunctionFactory.NullToEmpty(dataReader["nameLang1"]);
                        transKey.NameLang2 = FunctionFactory.NullToEmpty(dataReader["nameLang2"]);
                        transKey.DescLang1 = FunctionFactory.NullToEmpty(dataReader["descLang1"]);
                        transKey.DescLang2 = FunctionFactory.NullToEmpty(dataReader["descLang2"]);
                        transKey.DepartmentID = FunctionFactory.NullToZero(dataReader["deptId"]);
                        // Same per-row department lookup as GetAllTransKeys, with the same cost
                        // and null handling.
                        department = GetDepartmentDetail(connectString, accountID, sessionID, transKey.DepartmentID);
                        if (department != null)
                        {
                            transKey.DepartNameLang1 = department.NameLang1;
                            transKey.DepartNameLang2 = department.NameLang2;
                        }
                        transKey.ProgrammerID = FunctionFactory.NullToZero(dataReader["programmerId"]);

                        transKeyLst.Add(transKey);
                    }

                    dataReader.Close();
                    FunctionFactory.GetBusinessException(int.Parse(errorCode.Value.ToString()));
                }
            }
            catch (BusinessException bee)
            {
                throw bee;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1031, Messages.GetMessageByKey(1031), ex);
            }

            return transKeyLst;
        }        

        /// <summary>
        /// Insert new transfer keys
        /// </summary>
        /// <param name="connectString">database connect string</param>
        /// <param name="accountID"></param>
        /// <param name="sessionID"></param>
        /// <param name="sqlXml">transKey data</param>
        /// <param name="output">output id</param>
        /// <param name="systemName"></param>
        /// <param name="systemCode"></param>
        public void InsertNewTransKeys(string connectString, int accountID, string sessionID, SqlXml sqlXml, ref int output,
            ref byte[] systemName, ref byte[] systemCode)
        {
            SqlParameter errorCode = CreateErrorParameter();

            try
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(new SqlParameter("@accountid", accountID));
                sqlParams.Add(new SqlParameter("@session", sessionID));
                // sqlXml.Value gives the XML as a string. If sqlXml is SQL null, reading Value
                // throws SqlNullValueException, and the call ends as error 1030 before anything
                // runs.
                sqlParams.Add(new SqlParameter("@transKeys", sqlXml.Value));

                // This output parameter receives the new transfer key id. It is typed Int and
                // seeded with 0.
                SqlParameter paramTransKeyID = new SqlParameter("@transkeyid", SqlDbType.Int);
                paramTransKeyID.Direction = ParameterDirection.Output;
                paramTransKeyID.Value = 0;
                sqlParams.Add(paramTransKeyID);
                sqlParams.Add(errorCode);
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // A reader is used instead of ExecuteCommand because the procedure also
                    // returns a result row carrying the systemName and systemCode byte arrays.
                    SqlDataReader dataReader = DBHelper.ExecuteDataReader(conn, "DormeniaX_createTransKeys", CommandType.StoredProcedure, sqlParams);
                    // Only the first row is read; the break leaves the loop after one pass. With
                    // no rows, the caller's systemName and systemCode keep their incoming values.
                    // The casts need binary values; a DBNull column throws InvalidCastException,
                    // reported as 1030.
                    while (dataReader.Read())
                    {
                        systemName = (byte[])dataReader["systemName"];
                        systemCode = (byte[])dataReader["systemCode"];
                        break;
                    }
                    dataReader.Close();
                    // The output id is read only after the reader is closed. If it comes back
                    // DBNull, ToString gives an empty string and output keeps its incoming value;
                    // if it comes back 57, output becomes 57.
                    if (!string.IsNullOrEmpty(paramTransKeyID.Value.ToString()))
                        output = int.Parse(paramTransKeyID.Value.ToString());
                    // The error code is checked last. Because output, systemName and systemCode
                    // are ref parameters, they may already hold new values when a business
                    // exception is thrown.
                    FunctionFactory.GetBusinessException(int.Parse(errorCode.Value.ToString()));
                }
            }
            catch (BusinessException bee)
            {
                throw bee;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1030, Messages.GetMessageByKey(1030), ex);
            }
        }

        /// <summary>
        /// Modify trans key
        /// </summary>
        /// <param name="connectString">database connect string</param>
        /// <param name="transKey">transfer key object</param>
        public void ModifyTransKey(string connectString, TransKey transKey)
        {
            SqlParameter errorCode = CreateErrorParameter();
            try
            {
                // The error parameter is first in the list here, unlike in other methods. This
                // does not matter for a stored procedure call, since SqlClient binds the
                // parameters by name.
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(errorCode);
                // Account and session come from the entity's CUserID and SessionID, so the caller
                // must fill them before calling. A null transKey throws here and is reported as
                // 1032.
                sqlParams.Add(new SqlParameter("@accountId", transKey.CUserID));
                sqlParams.Add(new SqlParameter("@session", transKey.SessionID));
                sqlParams.Add(new SqlParameter("@transkeyid", transKey.ID));
                sqlParams.Add(new SqlParameter("@deptid", transKey.DepartmentID));
                sqlParams.Add(new SqlParameter("@programmerid", transKey.ProgrammerID));
                sqlParams.Add(new SqlParameter("@namelang1", transKey.NameLang1));
                sqlParams.Add(new SqlParameter("@namelang2", transKey.NameLang2));
                sqlParams.Add(new SqlParameter("@desclang1", transKey.DescLang1));
                sqlParams.Add(new SqlParameter("@desclang2", transKey.DescLang2));
                DBHelper.ExecuteCommand(connectString, "usp_updateTranskey", CommandType.StoredProcedure, sqlParams);
                FunctionFactory.GetBusinessException(int.Parse(errorCode.Value.ToString()));
            }
            catch (BusinessException bee)
            {
                throw bee;
            }
            catch (Exception ex)
            {
                // Code 1032 is also used by UpdateTransferKeyStatus.
                throw new BusinessException(1032, Messages.GetMessageByKey(1032), ex);
            }
        }
        
        /// <summary>
        /// Delete trans key
        /// </summary>
        /// <param name="connectString">database connect string</param>
        /// <param name="accountID"></param>
        /// <param name="session"></param>
        /// <param name="transKeyID"></param>
        public void DeleteTransKey(string connectString, int accountID, string session, int transKeyID)
        {
            SqlParameter errorCode = CreateErrorParameter();
            try
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(errorCode);
                sqlParams.Add(new SqlParameter("@accountId", accountID));
                sqlParams.Add(new SqlParameter("@session", session));
                sqlParams.Add(new SqlParameter("@transkeyid", transKeyID));
                // Runs like DeleteStation; failures other than business errors are reported as
                // 1036.
                DBHelper.ExecuteCommand(connectString, "usp_deleteTranskey", CommandType.StoredProcedure, sqlParams);
                FunctionFactory.GetBusinessException(int.Parse(errorCode.Value.ToString()));
            }
            catch (BusinessException bee)
            {
                throw bee;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1036, Messages.GetMessageByKey(1036), ex);
            }
        }
        
        /// <summary>
        /// Check transfer key name is exist
        /// </summary>
        /// <param name="connectString">database connect string</param>
        /// <param name="accountID">account id</param>
        /// <param name="session">account login session</param>
        /// <param name="nameLang1">name of language 1</param>
        /// <param name="nameLang2">name of language 2</param>
        /// <param name="transKeyId">transfer key id</param>
        /// <returns>-1:duplicate name; 1:not duplicate name</returns>
        public int CheckTransKeyNameIsExist(string connectString, int accountID, string session, string nameLang1, string nameLang2, int transKeyId)
        {
            SqlParameter errorCode = CreateErrorParameter();
            // retVal stays 0 when the procedure returns no value or DBNull. That result is neither
            // of the documented -1 or 1.
            int retVal = 0;

            try
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(new SqlParameter("@accountid", accountID));
                sqlParams.Add(new SqlParameter("@session", session));
                sqlParams.Add(new SqlParameter("@namelang1", nameLang1));
                sqlParams.Add(new SqlParameter("@namelang2", nameLang2));
                sqlParams.Add(new SqlParameter("@transkeyid", transKeyId));
                sqlParams.Add(errorCode);
                // ExecuteScalar yields the first column of the first row, and the error parameter
                // is read only after this call returns.
                object obj = DBHelper.ExecuteScalar(connectString, "usp_CheckTransKeyNameExist", CommandType.StoredProcedure, sqlParams);
                if (obj != null && obj != System.DBNull.Value)
                {
                    // The unboxing cast requires the value to be a boxed int. A bigint or smallint
                    // column would throw InvalidCastException and surface as error 1031.
                    retVal = (int)obj;
                }
                FunctionFactory.GetBusinessException(int.Parse(errorCode.Value.ToString()));
            }
            catch (BusinessException bee)
            {
                throw bee;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1031, Messages.GetMessageByKey(1031), ex);
            }

            return retVal;
        }
        
        /// <summary>
        /// Check transfer key is used
        /// </summary>
        /// <param name="connectString">database connect string</param>
        /// <param name="accountID">account id</param>
        /// <param name="session">account login session</param>
        /// <param name="transKeyId">transfer key id</param>
        /// <returns>status value; 1:active; 0:inactive; -1:not find</returns>
        public int IsActiveTransferKey(string connectString, int accountID, string session, int transKeyId)
        {
            SqlParameter errorCode = CreateErrorParameter();
            // retVal defaults to 0, so an empty result cannot be told apart from the documented 0
            // for inactive.
            int retVal = 0;

            try
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(new SqlParameter("@accountid", accountID));
                sqlParams.Add(new SqlParameter("@session", session));
                sqlParams.Add(new SqlParameter("@transkeyid", transKeyId));
                sqlParams.Add(errorCode);
                object obj = DBHelper.ExecuteScalar(connectString, "usp_GetTransKeyStatus", CommandType.StoredProcedure, sqlParams);
                if (obj != null && obj != System.DBNull.Value)
                {
                    // As in the name check, the scalar must be a SQL int for this unboxing cast to
                    // succeed.
                    retVal = (int)obj;
                }
                FunctionFactory.GetBusinessException(int.Parse(errorCode.Value.ToString()));
            }
            catch (BusinessException bee)
            {
                throw bee;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1031, Messages.GetMessageByKey(1031), ex);
            }

            return retVal;
        }        
        
        /// <summary>
        /// Update transfer key status
        /// </summary>
        /// <param name="connectString">database connect string</param>
        /// <param name="systemName"></param>
        public void UpdateTransferKeyStatus(string connectString, byte[] systemName)
        {
            SqlParameter errorCode = CreateErrorParameter();

            try
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                // The bytes go as @keySysName. They have the same type as the systemName array
                // that InsertNewTransKeys hands back.
                sqlParams.Add(new SqlParameter("@keySysName", systemName));
                
                sqlParams.Add(errorCode);
                DBHelper.ExecuteCommand(connectString, "DormeniaX_UpdateTransKeyAfterInit", CommandType.StoredProcedure, sqlParams);
                FunctionFactory.GetBusinessException(int.Parse(errorCode.Value.ToString()));                
            }
            catch (BusinessException bee)
            {
                throw bee;
            }
            catch (Exception ex)
            {
                // Shares code 1032 with ModifyTransKey.
                throw new BusinessException(1032, Messages.GetMessageByKey(1032), ex);
            }            
        }

        #endregion

        #region KeyGroup
        /// <summary>
        /// Get all keys
        /// </summary>
        /// <param name="connectString">database connect string</param>
        /// <param name="accountID">account id</param>
        /// <param name="sessionID">account login session</param>
        /// <returns>UserKeys</returns>
        public List<UserKey> GetAllKeys(string connectString, int accountID, string sessionID)
        {   
            SqlParameter errorCode = CreateErrorParameter();

            List<UserKey> userkeyLst = new List<UserKey>();

            try
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                sqlParams.Add(new SqlParameter("@accountid", accountID));
                sqlParams.Add(new SqlParameter("@session", sessionID));
                sqlParams.Add(errorCode);
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader dataReader = DBHelper.ExecuteDataReader(conn, "usp_getAllKeys", CommandType.StoredProcedure, sqlParams);
                    while (dataReader.Read())
                    {   
                        UserKey userKey = new UserKey();

                        // AccountID and SessionID are copied from the arguments onto every key
                        // rather than read from the row, so each returned key carries the caller's
                        // own account and session.
                        userKey.AccountID = accountID;
                        userKey.SessionID = sessionID;

                        // The column names here are lower case ('id', 'namelang1'). SqlDataReader
                        // name lookup falls back to a case-insensitive match, so they resolve even
                        // if the procedure capitalises them.
                        userKey.UserKeyID = FunctionFactory.NullToZero(dataReader["id"]);
                        userKey.NameLang1 = FunctionFactory.NullToEmpty(dataReader["namelang1"]);
                        userKey.NameLang2 = FunctionFactory.NullToEmpty(dataReader["namelang2"]);

                        userkeyLst.Add(userKey);
                    }
                    dataReader.Close();
                    FunctionFactory.GetBusinessException(int.Parse(errorCode.Value.ToString()));
                }
            }
            catch (BusinessException bee)
            {
                throw bee;
            }
            catch (Exception ex)
            {
                // Non-business failures while listing keys are reported as error 1006.
                throw new BusinessException(1006, Messages.GetMessageByKey(1006), ex);
            }

            return userkeyLst;
        }

        /// <summary>
        /// Get keys in keygroup
        /// </summary>
        /// <param name="connectString">database connect string</param>
        /// <param name="keyGroupID">key group id</param>
        /// <returns>keys of the keygroup</returns>
        public List<UserKey> GetKeysInKeyGroup(string connectString, int keyGroupID)
        {   
            SqlParameter errorCode = CreateErrorParameter();

            List<UserKey> userkeyLst = new List<UserKey>();

            try
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                // Only the group id and the error parameter are sent; this method passes no
                // account or session.
                sqlParams.Add(new SqlParameter("@keygroupid", keyGroupID));
                sqlParams.Add(errorCode);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader dataReader = DBHelper.ExecuteDataReader(conn, "usp_getKeysInKeygroup", CommandType.StoredProcedure, sqlParams);
                    while (dataReader.Read())
                    {   
                        UserKey userKey = new UserKey();
                        userKey.UserKeyID = FunctionFactory.NullToZero(dataReader["id"]);
                        userKey.NameLang1 = FunctionFactory.NullToEmpty(dataReader["namelang1"]);
                        userKey.NameLang2 = FunctionFactory.NullToEmpty(dataReader["namelang2"]);
                        // UserKeyGroupID comes from the argument, and AccountID and SessionID are
                        // left unset, unlike in GetAllKeys.
                        userKey.UserKeyGroupID = keyGroupID;
                        userkeyLst.Add(userKey);
                    }

                    dataReader.Close();
                    FunctionFactory.GetBusinessException(int.Parse(errorCode.Value.ToString()));
                }
            }
            catch (BusinessException bee)
            {
                throw bee;
            }
            catch (Exception ex)
            {
                // Non-business failures while listing a group's keys are reported as error 1025.
                throw new BusinessException(1025, Messages.GetMessageByKey(1025), ex);
            }

            return userkeyLst;
        }
        #endregion
    }
}
