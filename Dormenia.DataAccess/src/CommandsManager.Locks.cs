/*
 * Turns stored procedures about locks, key users and lock checks into typed calls. Each method
 * builds a list of SqlParameter objects, runs a named procedure through DBHelper, and maps the
 * returned rows or scalar into entities, lists or integers. Nearly every method adds the output
 * error parameter from CreateErrorParameter, reads it once the reader or command has finished, and
 * passes its integer value to FunctionFactory.GetBusinessException. A BusinessException raised
 * along the way is usually rethrown, and most methods wrap any other exception in a new
 * BusinessException with a fixed code and the matching text from Messages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Dormenia.Common;
using Dormenia.Common.Entities;

namespace Dormenia.DataAccess
{
    public partial class CommandsManager
    {
        /// <summary>
        /// Runs usp_getInactiveKeyUsersByKeyword for one key user and builds one UserAccessRight
        /// per returned row. KeyUserId comes from the ID column and Department from departname, and
        /// each column passes through a FunctionFactory helper first. An empty result set yields an
        /// empty list, not null.
        /// </summary>
        public List<UserAccessRight> GetKeyUserAccessRights(string connectString, Int32 accountID, string session, Int32 keyUserId)
        {
            List<UserAccessRight> keyUserList = new List<UserAccessRight>();
            SqlParameter errorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(new SqlParameter("@keyUserId", keyUserId));
                parameters.Add(errorParameter);

                // The connection is created here but handed to DBHelper. The using block disposes
                // it when mapping finishes or when an exception leaves the block.
                using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getInactiveKeyUsersByKeyword", CommandType.StoredProcedure, parameters);

                    while (reader.Read())
                    {
                        UserAccessRight userAccessRight = new UserAccessRight();
                        userAccessRight.KeyUserId = FunctionFactory.NullToZero(reader["ID"]);
                        userAccessRight.SiteId = FunctionFactory.NullToEmpty(reader["SiteId"]);
                        userAccessRight.SiteName = FunctionFactory.NullToEmpty(reader["SiteName"]);
                        userAccessRight.StartTime = FunctionFactory.NullToNow(reader["StartTime"]);
                        userAccessRight.EndTime = FunctionFactory.NullToNow(reader["EndTime"]);
                        userAccessRight.LockGroupId = FunctionFactory.NullToZero(reader["LockGroupId"]);
                        userAccessRight.Department = FunctionFactory.NullToEmpty(reader["departname"]);
                        keyUserList.Add(userAccessRight);
                    }
                    // The reader has to be closed before errorParameter.Value is read, because
                    // SqlClient fills output parameters only after the result set is consumed and
                    // the reader closed.
                    reader.Close();
                    // The value is parsed through ToString. A null Value throws
                    // NullReferenceException, and a DBNull becomes an empty string that
                    // Int32.Parse rejects. Both cases fall into the general catch below.
                    FunctionFactory.GetBusinessException(Int32.Parse(errorParameter.Value.ToString()));
                }
            }
            catch (BusinessException ex)
            {
                // Catching BusinessException first stops a code raised by GetBusinessException
                // from being replaced by the fixed code in the general catch.
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other failure, including SQL errors and parse errors, becomes
                // BusinessException 1228, with the original exception kept as the inner exception.
                throw new BusinessException(1228, Messages.GetMessageByKey(1228), ex);
            }
            return keyUserList;
        }

        public List<string>CheckKeyUserPhones(string connectString, Int32 accountID, string session, Int32 keyUserId, string telephones)
        {
            List<string> phonesExisted = new List<string>();
            SqlParameter errorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@AccountId", accountID));
                parameters.Add(new SqlParameter("@Session", session));
                parameters.Add(new SqlParameter("@UserPhones", telephones));
                parameters.Add(new SqlParameter("@KeyUserId", keyUserId));                
                parameters.Add(errorParameter);

                using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "[dbo].[usp_CheckKeyUserPhones]", CommandType.StoredProcedure, parameters);
                                        
                    while (reader.Read())
                    {
                        string keyUserTel = FunctionFactory.NullToEmpty(reader["KeyUserTelephone"]);
                        phonesExisted.Add(keyUserTel);
                    }
                    reader.Close();
                    FunctionFactory.GetBusinessException(Int32.Parse(errorParameter.Value.ToString()));
                }
            }            
            catch(BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Unwrapped failures here map to code 1000029 rather than the codes used by the
                // lock methods.
                throw new BusinessException(1000029, Messages.GetMessageByKey(1000029), ex);
            }
            return phonesExisted;
        }     
   
        /// <summary>
        /// Returns the first cell of usp_CheckIsIMEIExisted's result as an int, or 0 when
        /// ExecuteScalar yields null. The meaning of the number is defined by the procedure. Only
        /// BusinessException is caught, so a SqlException, a cast error or a parse error on the
        /// error parameter reaches the caller unwrapped.
        /// </summary>
        public int CheckIsIMEIExisted(string connectString, Int32 accountID, string session, Int32 keyUserId, string imei)
        {
            SqlParameter errorParameter = CreateErrorParameter();
            Int32 ret = 0;
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(new SqlParameter("@KeyUserId", keyUserId));
                parameters.Add(new SqlParameter("@IMEI", imei));
                parameters.Add(errorParameter);

                // This overload takes the connection string itself, so DBHelper creates and owns
                // the connection for this call.
                object retObject = DBHelper.ExecuteScalar(connectString, "[dbo].[usp_CheckIsIMEIExisted]", CommandType.StoredProcedure, parameters);
                if (retObject != null)
                {
                    // An unboxing cast needs a boxed Int32 exactly. A DBNull, a bigint or any
                    // other boxed type throws InvalidCastException here.
                    ret = (int)retObject;
                }
                
                // ret is returned only if this call completes normally after the scalar has been
                // read.
                FunctionFactory.GetBusinessException(Int32.Parse(errorParameter.Value.ToString()));
            }
             catch (BusinessException ex)
            {
                throw ex;
            }
            return ret;
        }

        /// <summary>
        /// Keyword search over locks. It delegates to the private overload with
        /// usp_getLocksByKeyword, so it shares row mapping and error handling with
        /// GetLocksWithoutRight.
        /// </summary>
        public List<Common.Entities.Lock> GetLocksByCondition(string connectString, Int32 accountID, string sessionID, string keyWord)
        {
            return GetLocksByCondition(connectString, accountID, sessionID, keyWord, "usp_getLocksByKeyword");
        }

        /// <summary>
        /// Reads only the first row of usp_getLockInfo into a Lock, filling the group id and the
        /// two names. When no row comes back, the returned Lock is still non-null but keeps its
        /// default values, including ID, because every assignment sits inside the if.
        /// </summary>
        public Lock GetLockInfo(string connectString, Int32 accountID, string sessionID, Int32 lockId)
        {
            Lock l = new Lock();
            SqlParameter errorParameter = CreateErrorParameter();

            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", sessionID));
                parameters.Add(new SqlParameter("@lockid", lockId));
                parameters.Add(errorParameter);

                using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getLockInfo", CommandType.StoredProcedure, parameters);
            
                    if (reader.Read())
                    {                        
                        // ID comes from the lockId argument, not from a result column.
                        l.ID = lockId;
                        l.LockGroupID = FunctionFactory.NullToZero(reader["lockgroupid"]);
                        l.NameLang1 = FunctionFactory.NullToEmpty(reader["nameLang1"]);
                        l.NameLang2 = FunctionFactory.NullToEmpty(reader["nameLang2"]);                       
                    }
                    reader.Close();
                    FunctionFactory.GetBusinessException(Int32.Parse(errorParameter.Value.ToString()));
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1044, Messages.GetMessageByKey(1044), ex);
            }
            return l;
        }
        
        /// <summary>
        /// Same search as GetLocksByCondition, run against usp_getAvailableLocksByKeyword instead.
        /// Because only the procedure name differs, both procedures must return the column set that
        /// the private overload reads.
        /// </summary>
        public List<Common.Entities.Lock> GetLocksWithoutRight(string connectString, Int32 accountID, string sessionID, string keyWord)
        {
            return GetLocksByCondition(connectString, accountID, sessionID, keyWord, "usp_getAvailableLocksByKeyword");            
        }

        /// <summary>
        /// Shared worker for keyword lock searches. It binds the account, session and keyword, runs
        /// the procedure named by command, and maps every row into a fully populated Lock. Every
        /// column read below must exist in each procedure passed as command: the reader's indexer
        /// throws IndexOutOfRangeException for an unknown name, and that surfaces as
        /// BusinessException 1044.
        /// </summary>
        private List<Common.Entities.Lock> GetLocksByCondition(string connectString, Int32 accountID, string sessionID, string keyWord, string command)
        {
            List<Common.Entities.Lock> lockList = new List<Common.Entities.Lock>();
            SqlParameter errorParameter = CreateErrorParameter();

            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", sessionID));
                parameters.Add(new SqlParameter("@keyword", keyWord));
                parameters.Add(errorParameter);

                using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(connectString))
                {
                    // command is always run with CommandType.StoredProcedure, so it must be the
                    // name of a procedure, not SQL text.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, command, CommandType.StoredProcedure, parameters);
            
                    while (reader.Read())
                    {
                        Common.Entities.Lock Lock = new Common.Entities.Lock();
                        Lock.ID = FunctionFactory.NullToZero(reader["id"]);
                        Lock.NameLang1 = FunctionFactory.NullToEmpty(reader["namelang1"]);
                        Lock.NameLang2 = FunctionFactory.NullToEmpty(reader["namelang2"]);
                        Lock.LocLang1 = FunctionFactory.NullToEmpty(reader["locLang1"]);
                        Lock.LocLang2 = FunctionFactory.NullToEmpty(reader["locLang2"]);
                        Lock.DescLang1 = FunctionFactory.NullToEmpty(reader["descLang1"]);
                        Lock.DescLang2 = FunctionFactory.NullToEmpty(reader["descLang2"]);
                        // systemCode and systemname are binary columns. A database NULL arrives as
                        // DBNull.Value and is skipped, leaving the property at its default,
                        // because a direct byte[] cast of DBNull would throw.
                        if (reader["systemCode"] != null && reader["systemCode"] != System.DBNull.Value)
                        {
                            Lock.SystemCode = (byte[])reader["systemCode"];
                        }
                        if (reader["systemname"] != null && reader["systemname"] != System.DBNull.Value)
                        {
                            Lock.SystemName = (byte[])reader["systemname"];
                        }                        
                        Lock.LockGroupID = FunctionFactory.NullToZero(reader["lockgroupId"]);
                        // LockGroupName and LockGroupName1 are both filled from
                        // lockgroupNamelang1. SiteName further down copies LockGroupName.
                        Lock.LockGroupName = FunctionFactory.NullToEmpty(reader["lockgroupNamelang1"]);
                        Lock.LockGroupName1 = FunctionFactory.NullToEmpty(reader["lockgroupNamelang1"]);
                        Lock.LockGroupName2 = FunctionFactory.NullToEmpty(reader["lockgroupNamelang2"]);
                        Lock.TimezoneName = FunctionFactory.NullToEmpty(reader["tzname"]);
                        Lock.TimezoneOffset = Convert.ToDouble(reader["offset"]);
                        Lock.DepartNameLang1 = FunctionFactory.NullToEmptyTrimEnd(reader["deptNameLang1"]);
                        Lock.DepartNameLang2 = FunctionFactory.NullToEmptyTrimEnd(reader["deptNameLang2"]);        
                        Lock.AssetTypeId = FunctionFactory.NullToZero(reader["AssetTypeId"]);
                        Lock.AssetName = FunctionFactory.NullToEmpty(reader["AssetName"]);
                        
                        // For asset types 1 and 2, the AssetName column is replaced by text from
                        // Messages under a fixed key. Any other type id keeps the column value.
                        // For example, a row with AssetTypeId 2 and AssetName "X" ends up with the
                        // message for AssetType_Guard.
                        if (Lock.AssetTypeId == 1)
                        {
                            Lock.AssetName = Messages.GetMessageByKey("AssetType_FrontGate");
                        }
                        else if (Lock.AssetTypeId == 2)
                        {
                            Lock.AssetName = Messages.GetMessageByKey("AssetType_Guard");
                        }

                        Lock.LockNumber = FunctionFactory.NullToEmpty(reader["LockNumber"]);
                        Lock.SiteId = FunctionFactory.NullToEmpty(reader["SiteId"]);
                        // SiteName is set from the group name, not from a site column, while
                        // SiteId does come from the SiteId column.
                        Lock.SiteName = Lock.LockGroupName;  
                        lockList.Add(Lock);
                    }
                    reader.Close();
                }
                // Here the error check sits after the using block, so the connection is already
                // disposed when the output is parsed. The parameter object still holds the value
                // that was filled when the reader closed.
                FunctionFactory.GetBusinessException(Int32.Parse(errorParameter.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1044, Messages.GetMessageByKey(1044), ex);
            }
            return lockList;
        }


        /// <summary>
        /// Lists the locks of one group through usp_getLocksInLockgroup, passing only the group id
        /// with no account or session. The mapping is a subset of the keyword search: it reads no
        /// department, asset or site fields, and it sets LockGroupID from the argument. Unwrapped
        /// failures become BusinessException 1026.
        /// </summary>
        public List<Common.Entities.Lock> GetLocksInLockGroup(string connectString, Int32 lockGroupID)
        {
            List<Common.Entities.Lock> lockList = new List<Common.Entities.Lock>();
            SqlParameter errorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();

                parameters.Add(new SqlParameter("@lockgroupid", lockGroupID));
                parameters.Add(errorParameter);

                using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getLocksInLockgroup", CommandType.StoredProcedure, parameters);

                    while (reader.Read())
                    {
                        Common.Entities.Lock Lock = new Common.Entities.Lock();
                        Lock.ID = FunctionFactory.NullToZero(reader["id"]);
                        Lock.NameLang1 = FunctionFactory.NullToEmpty(reader["namelang1"]);
                        Lock.NameLang2 = FunctionFactory.NullToEmpty(reader["namelang2"]);
                        Lock.LocLang1 = FunctionFactory.NullToEmpty(reader["locLang1"]);
                        Lock.LocLang2 = FunctionFactory.NullToEmpty(reader["locLang2"]);
                        Lock.DescLang1 = FunctionFactory.NullToEmpty(reader["descLang1"]);
                        Lock.DescLang2 = FunctionFactory.NullToEmpty(reader["descLang2"]);
                        Lock.LockGroupName = FunctionFactory.NullToEmpty(reader["lockgroupNamelang1"]);
                        if (reader["systemCode"] != null && reader["systemCode"] != System.DBNull.Value)
                        {
                            Lock.SystemCode = (byte[])reader["systemCode"];
                        }
                        // This code spells the column systemName, where the keyword search reads
                        // systemname. SqlDataReader tries a case-sensitive match first and then a
                        // case-insensitive one, so both resolve to the same column.
                        if (reader["systemName"] != null && reader["systemName"] != System.DBNull.Value)
                        {
                            Lock.SystemName = (byte[])reader["systemName"];
                        }
                        Lock.TimezoneName = FunctionFactory.NullToEmpty(reader["tzname"]);
                        Lock.TimezoneOffset = Convert.ToDouble(reader["offset"]);

                        Lock.LockNumber = FunctionFactory.NullToEmpty(reader["LockNumber"]);
                        Lock.LockGroupID = lockGroupID;
                        lockList.Add(Lock);
                    }
                    reader.Close();
                }
                FunctionFactory.GetBusinessException(Int32.Parse(errorParameter.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1026, Messages.GetMessageByKey(1026), ex);
            }
            return lockList;
        }

        /// <summary>
        /// Sends the locks to create as one XML string to usp_createLocks. For each returned row it
        /// appends a pair keyed by rowid, whose value holds systemName first and systemCode second.
        /// Entries are added to whatever resultList already holds; unlike ResetLockIdentity, it is
        /// not cleared here. errorRowID carries back the row the procedure reports.
        /// </summary>
        public void InsertNewLocks(string connectString, string xmlLocks, Int32 accountID, string sessionID, ref Int32 errorRowID, ref List<KeyValuePair<Int32, KeyValuePair<byte[], byte[]>>> resultList)
        {
            SqlParameter errorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", sessionID));
                parameters.Add(new SqlParameter("@locks", xmlLocks));
                // The errorRowID passed in only seeds the parameter. The next two lines turn it
                // into an output and overwrite its value with 0.
                parameters.Add(new SqlParameter("@errorRowID", errorRowID));
                // parameters[3] is addressed by position, so it must stay the fourth item added.
                // Inserting another parameter before it would make these lines, and the read after
                // the loop, act on the wrong parameter.
                parameters[3].Direction = ParameterDirection.Output;
                parameters[3].Value = 0;
                parameters.Add(errorParameter);

                using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_createLocks", CommandType.StoredProcedure, parameters);

                    while (reader.Read())
                    {
                        // The byte[] casts expect non-NULL binary columns. A NULL in either column
                        // throws InvalidCastException and ends the call as BusinessException 1033,
                        // with the pairs from earlier rows already in resultList and errorRowID
                        // not updated.
                        KeyValuePair<Int32, KeyValuePair<byte[], byte[]>> kp = new KeyValuePair<int, KeyValuePair<byte[], byte[]>>(FunctionFactory.NullToZero(reader["rowid"]),
                                    new KeyValuePair<byte[], byte[]>((byte[])reader["systemName"], (byte[])reader["systemCode"]));
                        resultList.Add(kp);
                    }
                    reader.Close();

                    // A NULL output arrives as DBNull, whose ToString is empty, so errorRowID
                    // keeps the caller's value. A returned 7 sets errorRowID to 7. This read has
                    // to come after reader.Close for the output to be filled.
                    if (!string.IsNullOrEmpty(parameters[3].Value.ToString()))
                        errorRowID = Int32.Parse(parameters[3].Value.ToString());
                    FunctionFactory.GetBusinessException(Int32.Parse(errorParameter.Value.ToString()));
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1033, Messages.GetMessageByKey(1033), ex);
            }
        }

        /// <summary>
        /// Same contract as InsertNewLocks, but it runs usp_resetLocksInfo and clears resultList
        /// first, so on return the list holds only the pairs from this call. Clear runs before the
        /// try, so a null resultList throws NullReferenceException straight to the caller instead
        /// of a BusinessException.
        /// </summary>
        public void ResetLockIdentity(string connectString, string xmlLocks, Int32 accountID, string sessionID, ref Int32 errorRowID, ref List<KeyValuePair<Int32, KeyValuePair<byte[], byte[]>>> resultList)
        {
            resultList.Clear();
            SqlParameter errorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", sessionID));
                parameters.Add(new SqlParameter("@locks", xmlLocks));
                parameters.Add(new SqlParameter("@errorRowID", errorRowID));
                parameters[3].Direction = ParameterDirection.Output;
                parameters[3].Value = 0;
                parameters.Add(errorParameter);

                using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_resetLocksInfo", CommandType.StoredProcedure, parameters);

                    while (reader.Read())
                    {
                        KeyValuePair<Int32, KeyValuePair<byte[], byte[]>> kp = new KeyValuePair<int, KeyValuePair<byte[], byte[]>>(FunctionFactory.NullToZero(reader["rowid"]),
                                    new KeyValuePair<byte[], byte[]>((byte[])reader["systemName"], (byte[])reader["systemCode"]));
                        resultList.Add(kp);
                    }
                    reader.Close();

                    if (!string.IsNullOrEmpty(parameters[3].Value.ToString()))
                        errorRowID = Int32.Parse(parameters[3].Value.ToString());
                    FunctionFactory.GetBusinessException(Int32.Parse(errorParameter.Value.ToString()));
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1033, Messages.GetMessageByKey(1033), ex);
            }
        }

        /// <summary>
        /// Updates one lock through usp_updateLock, sending cLock's names, descriptions, asset
        /// type, id and lock number; its location, group and binary fields are not sent. Adding the
        /// error parameter first does no harm, because stored-procedure parameters are bound by
        /// name. A null cLock fails on the first property read inside the try and surfaces as
        /// BusinessException 1034.
        /// </summary>
        public void ModifyLockInfo(string connectString, Common.Entities.Lock cLock, Int32 accountID, string sessionID)
        {
            SqlParameter errorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(errorParameter);
                parameters.Add(new SqlParameter("@accountId", accountID));
                parameters.Add(new SqlParameter("@session", sessionID));
                parameters.Add(new SqlParameter("@namelang1", cLock.NameLang1));
                parameters.Add(new SqlParameter("@namelang2", cLock.NameLang2));
                parameters.Add(new SqlParameter("@desclang1", cLock.DescLang1));
                parameters.Add(new SqlParameter("@desclang2", cLock.DescLang2));
                parameters.Add(new SqlParameter("@assetTypeId", cLock.AssetTypeId));

                parameters.Add(new SqlParameter("@lockid", cLock.ID));
                parameters.Add(new SqlParameter("@LockNumber", cLock.LockNumber));

                DBHelper.ExecuteCommand(connectString, "usp_updateLock", CommandType.StoredProcedure, parameters);
                FunctionFactory.GetBusinessException(Int32.Parse(errorParameter.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                // Unlike the other methods here, a BusinessException is passed through
                // FunctionFactory.CreateBusinessException before it is rethrown.
                throw Common.FunctionFactory.CreateBusinessException(ex);
            }
            catch (Exception ex)
            {
                throw new BusinessException(1034, Messages.GetMessageByKey(1034), ex);
            }
        }

        /// <summary>
        /// Deletes one lock by id through usp_deletelock, using the account and session. Other
        /// failures become BusinessException 1035. It does not call CheckIsAllowDeleteLocks itself.
        /// </summary>
        public void DeleteLock(string connectString, Int32 accountID, string session, Int32 lockID)
        {
            SqlParameter errorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();

                parameters.Add(new SqlParameter("@accountId", accountID));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(new SqlParameter("@lockid", lockID));

                parameters.Add(errorParameter);
                DBHelper.ExecuteCommand(connectString, "usp_deletelock", CommandType.StoredProcedure, parameters);

                FunctionFactory.GetBusinessException(Int32.Parse(errorParameter.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1035, Messages.GetMessageByKey(1035), ex);
            }
        }

        /// <summary>
        /// Returns the ids of locks in the given groups. lockGroupIDList goes to
        /// usp_getLocksByLockGroupIDList as one string, so its format is whatever that procedure
        /// parses. The empty list is returned when no rows match.
        /// </summary>
        public List<Int32> GetLocksByLockGroupIDList(string connectString, Int32 accountID, string sessionID, string lockGroupIDList)
        {
            List<Int32> lockIdLst = new List<Int32>();
            SqlParameter errorParameter = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", sessionID));
                parameters.Add(new SqlParameter("@lockgroupidlist", lockGroupIDList));
                parameters.Add(errorParameter);

                using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getLocksByLockGroupIDList", CommandType.StoredProcedure, parameters);

                    while (reader.Read())
                    {
                        // The id is read by ordinal from the first column, so the procedure's
                        // column order matters, not the column name.
                        Int32 lockId = FunctionFactory.NullToZero(reader[0]);
                        lockIdLst.Add(lockId);
                    }

                    reader.Close();
                    FunctionFactory.GetBusinessException(Int32.Parse(errorParameter.Value.ToString()));
                }
            }        
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1044, Messages.GetMessageByKey(1044), ex);
            }
            return lockIdLst;
        }

        /// <summary>
        /// Chooses one of two procedures from createLocksOK and sends the same locks XML to
        /// whichever is chosen. No account or session is passed. Failures other than
        /// BusinessException become 1034, the same code ModifyLockInfo uses.
        /// </summary>
        public void UpdateLocksStatus(string connectString, string locksXml, bool createLocksOK)
        {
            string cmd = string.Empty;
            SqlParameter errorParameter = CreateErrorParameter();
            try
            {
                
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@locks", locksXml));
                parameters.Add(errorParameter);
                // true selects usp_ACUpdateLocksAfterTransKeyBackInEncoder; false selects
                // usp_ACUpdateFailedLocksStatus.
                if (createLocksOK)
                {
                    cmd = "usp_ACUpdateLocksAfterTransKeyBackInEncoder";
                }
                else
                {
                    cmd = "usp_ACUpdateFailedLocksStatus";
                }
                DBHelper.ExecuteCommand(connectString, cmd, CommandType.StoredProcedure, parameters);
                FunctionFactory.GetBusinessException(Int32.Parse(errorParameter.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1034, Messages.GetMessageByKey(1034), ex);
            }
        }

        /// <summary>
        /// Reads the RETURN value of usp_GetBlacklistStatusAfterCreateLocks and answers true only
        /// when it is exactly 1. A 0, any other number, or a DBNull (which prints as empty) all
        /// give false. No error parameter is added, and every exception is swallowed, so a failed
        /// call also returns false and looks the same as a negative answer.
        /// </summary>
        public bool GetBlacklistStatusAfterCreateLocks(string connectString, string locksXml)
        {
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@locks", locksXml));

                SqlParameter retval = new SqlParameter("@returnvalue", SqlDbType.Int);
                // A ReturnValue parameter receives the procedure's RETURN integer, which is filled
                // in once ExecuteCommand completes.
                retval.Direction = ParameterDirection.ReturnValue;
                parameters.Add(retval);

                DBHelper.ExecuteCommand(connectString, "usp_GetBlacklistStatusAfterCreateLocks", CommandType.StoredProcedure, parameters);
                if (!string.IsNullOrEmpty(retval.Value.ToString()))
                {
                    return retval.Value.ToString().Equals("1");                    
                }
                else
                {
                    return false;
                }                
            }
            catch
            {
                return false;
            }            
        }
        
        /// <summary>
        /// Returns the first result cell of usp_CheckLockNameExist for the two names and lockId.
        /// Both null and DBNull leave ret at 0, so an empty result and a NULL first cell read the
        /// same. Failures other than BusinessException become 1044.
        /// </summary>
        public Int32 CheckLockNameIsExist(string connectString, Int32 accountID, string session, string nameLang1, string nameLang2, Int32 lockId)
        {
            SqlParameter errorParameter = CreateErrorParameter();
            Int32 ret = 0;
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(new SqlParameter("@namelang1", nameLang1));
                parameters.Add(new SqlParameter("@namelang2", nameLang2));
                parameters.Add(new SqlParameter("@lockid", lockId));
                parameters.Add(errorParameter);

                object retObject = DBHelper.ExecuteScalar(connectString, "usp_CheckLockNameExist", CommandType.StoredProcedure, parameters);
                if (retObject != null && retObject != System.DBNull.Value)
                {
                    ret = (Int32)retObject;
                }                
                FunctionFactory.GetBusinessException(Int32.Parse(errorParameter.Value.ToString()));                
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1044, Messages.GetMessageByKey(1044), ex);
            }
            return ret;
        }
        
        /// <summary>
        /// Forwards one lookup string, along with the group id, check type and lock id, to
        /// usp_CheckIsLockExisted and returns the first result cell, or 0 when the result is null.
        /// As in CheckIsIMEIExisted, only BusinessException is caught, so other exceptions reach
        /// the caller unchanged, including an InvalidCastException from a DBNull result.
        /// </summary>
        public Int32 CheckIsLockExisted(string connectString, Int32 accountID, string session, string lockNumberOrName, Int32 lockGroupId, Int32 chkType, Int32 lockId)
        {
            SqlParameter errorParameter = CreateErrorParameter();
            Int32 ret = 0;
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(new SqlParameter("@Checker", lockNumberOrName));
                parameters.Add(new SqlParameter("@LockGroupId", lockGroupId));
                parameters.Add(new SqlParameter("@CheckType", chkType));
                parameters.Add(new SqlParameter("@LockId", lockId));
                
                parameters.Add(errorParameter);

                object retObject = DBHelper.ExecuteScalar(connectString, "[dbo].[usp_CheckIsLockExisted]", CommandType.StoredProcedure, parameters);
                if (retObject != null)
                {
                    ret = (Int32)retObject;
                }
                
                FunctionFactory.GetBusinessException(Int32.Parse(errorParameter.Value.ToString()));
            }
             catch (BusinessException ex)
            {
                throw ex;
            }
            return ret;
        }

        /// <summary>
        /// Same scalar pattern for usp_IsAllowChangeLockAssetType, with the lock and the proposed
        /// asset type. The returned number is interpreted by the caller, and 0 comes back when the
        /// result is null.
        /// </summary>
        public Int32 CheckIsAllowChangeLockAssetType(string connectString, Int32 accountID, string session, Int32 lockId, Int32 assetTypeId)
        {
            SqlParameter errorParameter = CreateErrorParameter();
            Int32 ret = 0;
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(new SqlParameter("@LockId", lockId));
                parameters.Add(new SqlParameter("@AssetTypeId", assetTypeId));
                parameters.Add(errorParameter);

                object retObject = DBHelper.ExecuteScalar(connectString, "[dbo].[usp_IsAllowChangeLockAssetType]", CommandType.StoredProcedure, parameters);
                if (retObject != null)
                {
                    ret = (Int32)retObject;
                }
                
                FunctionFactory.GetBusinessException(Int32.Parse(errorParameter.Value.ToString()));
            }
             catch (BusinessException ex)
            {
                throw ex;
            }
            return ret;
        }

        /// <summary>
        /// Same scalar pattern for usp_IsAllowDeleteLocks on a single lock id. Only
        /// BusinessException is caught, so any other failure propagates unwrapped.
        /// </summary>
        public Int32 CheckIsAllowDeleteLocks(string connectString, Int32 accountID, string session, Int32 lockId)
        {
            SqlParameter errorParameter = CreateErrorParameter();
            Int32 ret = 0;
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(new SqlParameter("@LockId", lockId));
                parameters.Add(errorParameter);

                object retObject = DBHelper.ExecuteScalar(connectString, "[dbo].[usp_IsAllowDeleteLocks]", CommandType.StoredProcedure, parameters);
                if (retObject != null)
                {
                    ret = (Int32)retObject;
                }
                
                FunctionFactory.GetBusinessException(Int32.Parse(errorParameter.Value.ToString()));
            }
             catch (BusinessException ex)
            {
                throw ex;
            }
            return ret;
        }        
    }
}
