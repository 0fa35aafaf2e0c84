/*
 * Wraps the stored procedures that create, change, delete and read key access rights and
 * access-right profiles for the partial CommandsManager class. Each public method builds a list of
 * SqlParameters that begins with the account ID and session ID, runs one procedure through
 * DBHelper, and most then hand a status code to FunctionFactory.GetBusinessException. That code is
 * read either from an output error parameter made by CreateErrorParameter or from the procedure's
 * RETURN value. A BusinessException raised inside a method leaves it as is, while any other
 * exception is wrapped in a new BusinessException with a method-specific GenericReturnCode and its
 * message. The read methods turn SqlDataReader rows into AccessRight, Slot and AccessRightProfile
 * objects, and the private helpers sort slots into the per-day lists of DailySlots.
 */
using System;
using System.Collections.Generic;
using Dormenia.Common;
using Dormenia.Common.Entities;
using System.Data.SqlClient;
using System.Data;
using Dormenia.Common.Enums;

namespace Dormenia.DataAccess
{
    public partial class CommandsManager
    {

        /// <summary>
        /// Creates access rights for a key from an XML document via usp_CreateAccessRights and
        /// hands back, through arIdString, the list of access right IDs the procedure writes to its
        /// output parameter.
        /// </summary>
        public void InsertNewAccessRight(string connectString, int accountID, string sessionID,string xmlAccessRight,int keyId,ref string arIdString)
        {
            // Created before the try block, so an exception thrown while building it is not
            // wrapped into InsertNewAccessRightFailure.
            SqlParameter errorParam = CreateErrorParameter();

            try
            {
                List<SqlParameter> paramCollection = new List<SqlParameter>();

                paramCollection.Add(new SqlParameter("@accountid", accountID));
                paramCollection.Add(new SqlParameter("@sessionID", sessionID));
                paramCollection.Add(new SqlParameter("@keyid", keyId));
                paramCollection.Add(new SqlParameter("@ARXML", xmlAccessRight));
                // Size -1 maps to nvarchar(max), so a long ID list returned by the procedure is
                // not cut to a fixed length.
                SqlParameter arIdParam = new SqlParameter("@accessRightIdList", SqlDbType.NVarChar, -1);
                arIdParam.Direction = ParameterDirection.Output;
                paramCollection.Add(arIdParam);
                paramCollection.Add(errorParam);

                DBHelper.ExecuteCommand(connectString, "usp_CreateAccessRights", CommandType.StoredProcedure, paramCollection);

                // The error code is parsed only when the procedure set it; a NULL output skips the
                // GetBusinessException call entirely.
                if (errorParam.Value != null && errorParam.Value != DBNull.Value)
                    FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));

                // A DBNull output turns into an empty string through ToString, so in that case
                // arIdString keeps whatever value the caller passed in.
                if (!string.IsNullOrEmpty(arIdParam.Value.ToString()))
                    arIdString = arIdParam.Value.ToString();
            }
            catch (BusinessException be)
            {
                // Business errors, including those raised from the procedure's error code, pass
                // out without being re-wrapped into the generic failure below.
                throw be;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a connection error or an unparsable error code, is
                // reported as InsertNewAccessRightFailure with the original exception kept as the
                // inner exception.
                throw new BusinessException((int)GenericReturnCode.InsertNewAccessRightFailure, Dormenia.Common.Messages.GetMessageByKey((int)GenericReturnCode.InsertNewAccessRightFailure), ex);
            }
        }

        public void ModifyAccessRight(string connectString, int accountID, string sessionID, int accessRightID,string xmlAccessRight)
        {
            SqlParameter errorParam = CreateErrorParameter();
            try
            {
                List<SqlParameter> paramCollection = new List<SqlParameter>();

                paramCollection.Add(new SqlParameter("@accountid", accountID));
                paramCollection.Add(new SqlParameter("@session", sessionID));
                paramCollection.Add(new SqlParameter("@accessRightID", accessRightID));
                paramCollection.Add(new SqlParameter("@accessRightXML", xmlAccessRight));
                paramCollection.Add(errorParam);

                DBHelper.ExecuteCommand(connectString, "usp_UpdateAccessRights", CommandType.StoredProcedure, paramCollection);

                // Unlike InsertNewAccessRight there is no NULL check here: a DBNull error value
                // gives an empty string, int.Parse then throws FormatException, and that ends up
                // in the generic catch as ModififyAccessRightFailure.
                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception ex)
            {
                throw new BusinessException((int)GenericReturnCode.ModififyAccessRightFailure, Dormenia.Common.Messages.GetMessageByKey((int)GenericReturnCode.ModififyAccessRightFailure), ex);
            }
        }

        /// <summary>
        /// modify access rights of a key
        /// </summary>
        public void ModifyKeyAccessRight(string connectString, int accountID, string sessionID, string xmlAccessRight, int keyId, ref string arIdString)
        {
            // Calls the same usp_UpdateAccessRights procedure as ModifyAccessRight, but keyed by
            // key ID with an ARXML document, and it reads the outcome from the procedure's RETURN
            // value instead of an error output parameter; no CreateErrorParameter call is made.
            try
            {
                List<SqlParameter> paramCollection = new List<SqlParameter>();

                paramCollection.Add(new SqlParameter("@accountid", accountID));
                paramCollection.Add(new SqlParameter("@sessionID", sessionID));
                paramCollection.Add(new SqlParameter("@keyid", keyId));
                paramCollection.Add(new SqlParameter("@ARXML", xmlAccessRight));
                SqlParameter arIdParam = new SqlParameter("@accessRightIdList", SqlDbType.NVarChar, -1);
                arIdParam.Direction = ParameterDirection.Output;
                paramCollection.Add(arIdParam);
                // A ReturnValue-direction parameter receives the integer the procedure passes to
                // RETURN; its name does not have to match anything in the procedure.
                SqlParameter returnValue = new SqlParameter("@returnvalue", SqlDbType.Int);
                returnValue.Direction = ParameterDirection.ReturnValue;
                paramCollection.Add(returnValue);

                DBHelper.ExecuteCommand(connectString, "usp_UpdateAccessRights", CommandType.StoredProcedure, paramCollection);

                // The return code is only parsed when present, mirroring the error-parameter check
                // in InsertNewAccessRight.
                if (returnValue.Value != null && returnValue.Value != DBNull.Value)
                    FunctionFactory.GetBusinessException(int.Parse(returnValue.Value.ToString()));

                // As in InsertNewAccessRight, an empty or NULL ID list leaves the caller's
                // arIdString unchanged.
                if (!string.IsNullOrEmpty(arIdParam.Value.ToString()))
                    arIdString = arIdParam.Value.ToString();
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception ex)
            {
                throw new BusinessException((int)GenericReturnCode.ModififyAccessRightFailure, Dormenia.Common.Messages.GetMessageByKey((int)GenericReturnCode.ModififyAccessRightFailure), ex);
            }
        }

        /// <summary>
        /// Sends a key ID and an access right ID string to usp_UpdateCgsPlusUserKeyAccessRights; no
        /// status code from the procedure is checked after the call, so only exceptions signal
        /// failure.
        /// </summary>
        public void UpdateAccessRightStatus(string connectString, int accountID, string sessionID, int keyId,string arIdString)
        {
            try
            {
                List<SqlParameter> paramCollection = new List<SqlParameter>();

                paramCollection.Add(new SqlParameter("@accountId", accountID));
                paramCollection.Add(new SqlParameter("@session", sessionID));
                paramCollection.Add(new SqlParameter("@KeyId", keyId));
                paramCollection.Add(new SqlParameter("@AccessRightIDs", arIdString));
                SqlParameter returnValue = new SqlParameter("@returnvalue", SqlDbType.Int);
                returnValue.Direction = ParameterDirection.ReturnValue;
                paramCollection.Add(returnValue);

                DBHelper.ExecuteCommand(connectString, "[dbo].[usp_UpdateCgsPlusUserKeyAccessRights]", CommandType.StoredProcedure, paramCollection);
            }
            catch (BusinessException be)
            {
                // A BusinessException can only come from inside DBHelper here, since this method
                // raises none itself.
                throw be;
            }
            catch (Exception ex)
            {
                // Failures are reported with the same ModififyAccessRightFailure code used by the
                // two modify methods.
                throw new BusinessException((int)GenericReturnCode.ModififyAccessRightFailure, Dormenia.Common.Messages.GetMessageByKey((int)GenericReturnCode.ModififyAccessRightFailure), ex);
            }
        }

        /// <summary>
        /// Deletes a single access right by ID through usp_deleteAccessRight, then checks the
        /// procedure's error output.
        /// </summary>
        public void DeleteAccessRight(string connectString, int accountID, string sessionID, int accessRightID)
        {
            SqlParameter errorParam = CreateErrorParameter();

            try
            {
                List<SqlParameter> paramCollection = new List<SqlParameter>();

                paramCollection.Add(new SqlParameter("@accountid", accountID));
                paramCollection.Add(new SqlParameter("@session", sessionID));
                paramCollection.Add(new SqlParameter("@accessRightID", accessRightID));
                paramCollection.Add(errorParam);

                DBHelper.ExecuteCommand(connectString, "usp_deleteAccessRight", CommandType.StoredProcedure, paramCollection);

                // No NULL guard: a DBNull error value makes int.Parse throw, which is reported as
                // DeleteAccessRightFailure.
                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception ex)
            {
                throw new BusinessException((int)GenericReturnCode.DeleteAccessRightFailure, Dormenia.Common.Messages.GetMessageByKey((int)GenericReturnCode.DeleteAccessRightFailure), ex);
            }
        }

        /// <summary>
        /// Reads access rights for a key, or for a profile when accessRightType is
        /// AccessRightProfile, from a result set with one row per right or per right-and-slot pair.
        /// Consecutive rows sharing an ID are folded into one AccessRight, and each row carrying a
        /// dsid adds one Slot to that right's DailySlots. The result is returned even when empty.
        /// </summary>
        public AccessRights GetAccessRightsByKeyID(string connectString, int accountID, string sessionID, int keyID, EnumAccessRightType accessRightType, bool needSession)
        {
            // Sentinel for "no right read yet"; since it starts at -1, the first row starts a new
            // AccessRight unless its ID reads as -1.
            int currentId = -1;
            int newId;
            string procName = string.Empty;
            string dailySlotEndTime = string.Empty; 

            Slot beginSlot = null;
            DateTime singleDateTime = DateTime.Now;
            AccessRight beginRight = null;
            RenewableSchedule renewableSchedule;
            AccessRights accessRights = new AccessRights();

            SqlParameter errorParam = CreateErrorParameter();

            try
            {
                // Any accessRightType other than these two leaves procName empty, so the execute
                // fails and is reported as GetSingleAccessrightFailure.
                if (accessRightType == EnumAccessRightType.KeyAccessRight)
                {
                    procName = "usp_getAccessRightsByKeyID";
                }
                else if (accessRightType == EnumAccessRightType.AccessRightProfile)
                {
                    procName = "usp_getAccessRightsByProfileID";
                }

                List<SqlParameter> paramCollection = new List<SqlParameter>();

                paramCollection.Add(new SqlParameter("@accountid", accountID));
                paramCollection.Add(new SqlParameter("@session", sessionID));
                // For profiles the profile ID is passed in keyID and sent under the same @keyid
                // name; it is also copied into every AccessRight.KeyID below.
                paramCollection.Add(new SqlParameter("@keyid", keyID));
                paramCollection.Add(new SqlParameter("@needsession", needSession));
                paramCollection.Add(errorParam);

                // The connection is disposed at the end of this block; the reader is closed
                // explicitly further down.
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, procName, CommandType.StoredProcedure, paramCollection);
                    
                    while (reader.Read())
                    {
                        newId = FunctionFactory.NullToZero(reader["ID"]);
                        // Grouping depends on row order: a right whose rows are not adjacent, e.g.
                        // IDs 5, 7, 5, comes back as two separate AccessRight objects with ID 5.
                        if (newId != currentId)
                        {
                            beginRight = new AccessRight();

                            beginRight.ID = newId;
                            currentId = newId;
                            beginRight.Renewable = FunctionFactory.NullToFalse(reader["ARRenewable"]);
                            beginRight.ScheduleType = (EnumScheduleType)FunctionFactory.NullToZero(reader["ARScheduleTypeID"]);
                            beginRight.KeyID = keyID;
                            beginRight.LockID = FunctionFactory.NullToZero(reader["lockId"]);
                            beginRight.LockName = FunctionFactory.NullToEmpty(reader["lnameLang1"]);
                            
                            // The system name and code columns are binary; they are only cast to
                            // byte[] when not NULL, otherwise the properties keep their defaults.
                            if (reader["lockSystemName"] != null && reader["lockSystemName"] != DBNull.Value)
                            {
                                beginRight.LockSystemName = (byte[])reader["lockSystemName"];
                            }

                            if (reader["lockSystemCode"] != null && reader["lockSystemCode"] != DBNull.Value)
                            {
                                beginRight.LockSystemCode = (byte[])reader["lockSystemCode"];
                            }

                            beginRight.LockGroupID = FunctionFactory.NullToZero(reader["lockgroupID"]);
                            beginRight.LockGroupName = FunctionFactory.NullToEmpty(reader["lgnameLang1"]);
                            
                            if (reader["lockGroupSystemName"] != null && reader["lockGroupSystemName"] != DBNull.Value)
                            {
                                beginRight.LockGroupSystemName = (byte[])reader["lockGroupSystemName"];
                            }

                            if (reader["lockGroupSystemCode"] != null && reader["lockGroupSystemCode"] != DBNull.Value)
                            {
                                beginRight.LockGroupSystemCode = (byte[])reader["lockGroupSystemCode"];
                            }

                            // A right bound to a specific lock (LockID > 0) replaces the lock
                            // group name with the value of the lockslockGroupName column; a right
                            // with LockID 0 or less is shown with the lock name "ALL".
                            if (beginRight.LockID > 0)
                            {
                                beginRight.LockGroupName = FunctionFactory.NullToEmpty(reader["lockslockGroupName"]);
                            }
                            else
                            {
                                beginRight.LockName = "ALL";
                            }

                            beginRight.XShotTimes = FunctionFactory.NullToZero(reader["shotCounter"]);
                            // Start and end dates are kept as the strings returned by NullToEmpty
                            // rather than parsed to DateTime.
                            beginRight.StartDate = FunctionFactory.NullToEmpty(reader["startDateTime"]);
                            beginRight.EndDate = FunctionFactory.NullToEmpty(reader["endDateTime"]);
                            // The timezone offset read here, in hours, is what the slot times
                            // below are shifted by.
                            beginRight.TimezoneOffset = FunctionFactory.NullToDoubleZero(reader["offset"]);
                            // Marked Unchanged so a later save treats loaded rights as untouched;
                            // UpdateAccessRightProfile removes only rights marked Deleted.
                            beginRight.EntityStatus = EnumEntityStatus.Unchanged;

                            // A renewable schedule is only attached when ARRenewableTypeID is not
                            // NULL; otherwise RenewableSchedule is left at its default.
                            if (reader["ARRenewableTypeID"] != null && reader["ARRenewableTypeID"] != DBNull.Value)
                            {
                                renewableSchedule = new RenewableSchedule();
                                renewableSchedule.RenewableType = (EnumRenewableType)FunctionFactory.NullToZero(reader["ARRenewableTypeID"]);
                                renewableSchedule.NumberInterval = FunctionFactory.NullToZero(reader["numberInterval"]);
                                renewableSchedule.DayNumber = FunctionFactory.NullToZero(reader["dayNumber"]);
                                renewableSchedule.RenewTime = FunctionFactory.NullToEmpty(reader["renewTime"]);

                                beginRight.RenewableSchedule = renewableSchedule;
                            }
                         
                            // The right is added to the result as soon as it is created; later
                            // rows with the same ID still reach it through beginRight and add
                            // their slots to the same object.
                            accessRights.Add(beginRight);
                        }

                        // Rows without a daily slot ID contribute only the right's own fields.
                        if (reader["dsid"] != null && reader["dsid"] != DBNull.Value)
                        {
                            beginSlot = new Slot();
                            beginSlot.ID = FunctionFactory.NullToZero(reader["dsid"]);

                            beginSlot.DailySlotType = (EnumDailySlotType)FunctionFactory.NullToZero(reader["dailyType"]);

                            // The slot time string is placed on today's date and shifted back by
                            // the offset; for example "08:00" with an offset of 2 becomes 06:00
                            // today, and with an offset of -3 becomes 11:00 today.
                            beginSlot.StartDateTime = DateTime.Parse((DateTime.Now.Date).ToString("yyyy-MM-dd") + " " + FunctionFactory.NullToEmpty(reader["startTime"])).AddHours(-beginRight.TimezoneOffset);
                            dailySlotEndTime = FunctionFactory.NullToEmpty(reader["endTime"]);
                            // DateTime.Parse rejects hour 24, so "24:00" is rewritten as "00:00";
                            // with offset 0 that end time becomes midnight at the start of today.
                            if (dailySlotEndTime.Equals("24:00"))
                                dailySlotEndTime = "00:00";
                            singleDateTime = (DateTime.Now.Date);
                            beginSlot.EndDateTime = DateTime.Parse(singleDateTime.ToString("yyyy-MM-dd") + " " + dailySlotEndTime).AddHours(-beginRight.TimezoneOffset);

                            // Each slot is stored only under its own type, so an Everyday slot
                            // lands in the Everyday list and is not copied into the seven day
                            // lists as SetDailySlot does; unlisted types are dropped.
                            switch (beginSlot.DailySlotType)
                            {
                                case EnumDailySlotType.Everyday:
                                    beginRight.DailySlots.Everyday.Add(beginSlot);
                                    break;
                                case EnumDailySlotType.Weekdays:
                                    beginRight.DailySlots.Weekdays.Add(beginSlot);
                                    break;
                                case EnumDailySlotType.Weekends:
                                    beginRight.DailySlots.Weekends.Add(beginSlot);
                                    break;
                                case EnumDailySlotType.Monday:
                                    beginRight.DailySlots.Monday.Add(beginSlot);
                                    break;
                                case EnumDailySlotType.Tuesday:
                                    beginRight.DailySlots.Tuesday.Add(beginSlot);
                                    break;
                                case EnumDailySlotType.Wednesday:
                                    beginRight.DailySlots.Wednesday.Add(beginSlot);
                                    break;
                                case EnumDailySlotType.Thursday:
                                    beginRight.DailySlots.Thursday.Add(beginSlot);
                                    break;
                                case EnumDailySlotType.Friday:
                                    beginRight.DailySlots.Friday.Add(beginSlot);
                                    break;
                                case EnumDailySlotType.Saturday:
                                    beginRight.DailySlots.Saturday.Add(beginSlot);
                                    break;
                                case EnumDailySlotType.Sunday:
                                    beginRight.DailySlots.Sunday.Add(beginSlot);
                                    break;
                            }
                        }
                    }
                    // Output parameters of a command that returns a reader are only filled after
                    // the reader is closed, so the error value must be read after this call.
                    reader.Close();
                    FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
                }
            }
             catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception ex)
            {
                throw new BusinessException((int)GenericReturnCode.GetSingleAccessrightFailure, Dormenia.Common.Messages.GetMessageByKey((int)GenericReturnCode.GetSingleAccessrightFailure), ex);
            }
            // Reached only when no exception was thrown; the list may be empty if the procedure
            // returned no rows.
            return accessRights;
        }

        /// <summary>
        /// Creates an access-right profile with two language names and descriptions, and with its
        /// rights serialized to XML, through usp_CreateARProfile.
        /// </summary>
        public void InsertNewAccessRightsProfile(string connectString, int accountID, string sessionID, AccessRightProfile accessRightProfile)
        {
            string xml = string.Empty;

            SqlParameter errorParam = CreateErrorParameter();

            try
            {
                List<SqlParameter> paramCollection = new List<SqlParameter>();

                paramCollection.Add(new SqlParameter("@accountid", accountID));
                paramCollection.Add(new SqlParameter("@sessionID", sessionID));
                paramCollection.Add(new SqlParameter("@namelang1", accessRightProfile.NameLang1));
                paramCollection.Add(new SqlParameter("@namelang2", accessRightProfile.NameLang2));
                paramCollection.Add(new SqlParameter("@desclang1", accessRightProfile.DescLang1));
                paramCollection.Add(new SqlParameter("@desclang2", accessRightProfile.DescLang2));

                if (accessRightProfile.AccessRightList != null)
                {
                    // When AccessRightList is null, xml stays an empty string and that empty
                    // string is what gets sent as @ARXml.
                    xml = SerializationHelper.Serialize(accessRightProfile.AccessRightList);
                }

                paramCollection.Add(new SqlParameter("@ARXml", xml));
                paramCollection.Add(errorParam);

                DBHelper.ExecuteCommand(connectString, "usp_CreateARProfile", CommandType.StoredProcedure, paramCollection);

                // As in InsertNewAccessRight, the error code is only checked when the procedure
                // set it.
                if (errorParam.Value != null && errorParam.Value != DBNull.Value)
                    FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception ex)
            {
                throw new BusinessException((int)GenericReturnCode.SaveServerARProfileFailure, Dormenia.Common.Messages.GetMessageByKey((int)GenericReturnCode.SaveServerARProfileFailure), ex);
            }
        }

        /// <summary>
        /// Saves a profile's names, descriptions and full rights list through usp_UpdateARProfile.
        /// The passed profile object is changed in place: its list may be loaded from the database
        /// and rights marked Deleted are removed from it.
        /// </summary>
        public void UpdateAccessRightProfile(string connectString, int accountID, string sessionID, AccessRightProfile accessRightProfile)
        {
            string xml = string.Empty;

            SqlParameter errorParam = CreateErrorParameter();

            try
            {
                List<SqlParameter> paramCollection = new List<SqlParameter>();

                paramCollection.Add(new SqlParameter("@accountid", accountID));
                paramCollection.Add(new SqlParameter("@sessionID", sessionID));
                paramCollection.Add(new SqlParameter("@namelang1", accessRightProfile.NameLang1));
                paramCollection.Add(new SqlParameter("@namelang2", accessRightProfile.NameLang2));
                paramCollection.Add(new SqlParameter("@desclang1", accessRightProfile.DescLang1));
                paramCollection.Add(new SqlParameter("@desclang2", accessRightProfile.DescLang2));
                paramCollection.Add(new SqlParameter("@ARProfileId", accessRightProfile.ID));

                // With no rights in memory the current ones are read back from the database,
                // presumably so the update does not send an empty list; they come back marked
                // Unchanged.
                if (accessRightProfile.AccessRightList == null || accessRightProfile.AccessRightList.Count == 0)
                {
                    //need to load accessright
                    accessRightProfile.AccessRightList = this.GetAccessRightsByKeyID(connectString, accountID, sessionID, accessRightProfile.ID, EnumAccessRightType.AccessRightProfile, true);
                }

                // Rights marked Deleted are removed before serializing, so the XML sent holds only
                // the rights that remain.
                accessRightProfile.AccessRightList.RemoveAll(s => s.EntityStatus == EnumEntityStatus.Deleted);

                if (accessRightProfile.AccessRightList != null)
                {
                    xml = SerializationHelper.Serialize(accessRightProfile.AccessRightList);
                }

                paramCollection.Add(new SqlParameter("@ARXml", xml));
                paramCollection.Add(errorParam);

                DBHelper.ExecuteCommand(connectString, "usp_UpdateARProfile", CommandType.StoredProcedure, paramCollection);

                // No NULL guard on the error value here, so a DBNull result makes int.Parse throw
                // and is reported as ModifyServerARProfileFailure.
                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception ex)
            {
                throw new BusinessException((int)GenericReturnCode.ModifyServerARProfileFailure, Dormenia.Common.Messages.GetMessageByKey((int)GenericReturnCode.ModifyServerARProfileFailure), ex);
            }
        }

        /// <summary>
        /// Deletes a profile by ID through usp_DeleteARProfile; the first two language names are
        /// sent as well.
        /// </summary>
        public void DeleteAccessRightProfile(string connectString, int accountID, string sessionID, AccessRightProfile accessRightProfile)
        {
            SqlParameter errorParam = CreateErrorParameter();

            try
            {
                List<SqlParameter> paramCollection = new List<SqlParameter>();

                paramCollection.Add(new SqlParameter("@accountid", accountID));
                paramCollection.Add(new SqlParameter("@sessionID", sessionID));
                paramCollection.Add(new SqlParameter("@namelang1", accessRightProfile.NameLang1));
                paramCollection.Add(new SqlParameter("@namelang2", accessRightProfile.NameLang2));
                paramCollection.Add(new SqlParameter("@ARProfileId", accessRightProfile.ID));

                paramCollection.Add(errorParam);

                DBHelper.ExecuteCommand(connectString, "usp_DeleteARProfile", CommandType.StoredProcedure, paramCollection);

                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception ex)
            {
                throw new BusinessException((int)GenericReturnCode.DeleteServerARProfileFailure, Dormenia.Common.Messages.GetMessageByKey((int)GenericReturnCode.DeleteServerARProfileFailure), ex);
            }
        }

        /// <summary>
        /// Asks usp_CheckARProfileNameExist how many profiles match the given names and profile ID,
        /// and returns that count, or 0 when the procedure returns nothing.
        /// </summary>
        public int CheckARProfileNameIsExist(string connectString, int accountID, string session, string nameLang1, string nameLang2, int profileId)
        {
            SqlParameter errorParam = CreateErrorParameter();

            int rowCount = 0;

            try
            {

                List<SqlParameter> paramCollection = new List<SqlParameter>();

                paramCollection.Add(new SqlParameter("@accountid", accountID));
                paramCollection.Add(new SqlParameter("@session", session));
                paramCollection.Add(new SqlParameter("@namelang1", nameLang1));
                paramCollection.Add(new SqlParameter("@namelang2", nameLang2));
                paramCollection.Add(new SqlParameter("@profileid", profileId));
                paramCollection.Add(errorParam);


                // ExecuteScalar returns the first column of the first row the procedure selects.
                object result = DBHelper.ExecuteScalar(connectString, "usp_CheckARProfileNameExist", CommandType.StoredProcedure, paramCollection);

                if (result != null && result != DBNull.Value)
                {
                    // The direct cast needs a boxed int; a bigint or other type throws
                    // InvalidCastException, which is then reported as CheckProfileIsExistFailure.
                    rowCount = (int)result;
                }

                // The error code is checked after the count is read, so a business error from the
                // procedure still throws even when a count came back.
                FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception ex)
            {
                throw new BusinessException((int)GenericReturnCode.CheckProfileIsExistFailure, Dormenia.Common.Messages.GetMessageByKey((int)GenericReturnCode.CheckProfileIsExistFailure), ex);
            }

            return rowCount;
        }

        /// <summary>
        /// Lists profiles matching a keyword through usp_getAccessRightProfilesByKeyword, filling
        /// only ID, names and descriptions; AccessRightList is not loaded.
        /// </summary>
        public List<AccessRightProfile> GetAccessRightProfilesByKeyword(string connectString, int accountID, string sessionID, string keyword)
        {
            List<AccessRightProfile> accessRightProfileLst = new List<AccessRightProfile>();

            SqlParameter errorParam = CreateErrorParameter();
            
            try
            {
                List<SqlParameter> paramCollection = new List<SqlParameter>();

                paramCollection.Add(new SqlParameter("@accountid", accountID));
                paramCollection.Add(new SqlParameter("@session", sessionID));
                paramCollection.Add(new SqlParameter("@keyword", keyword));
                paramCollection.Add(errorParam);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getAccessRightProfilesByKeyword", CommandType.StoredProcedure, paramCollection);
                    // One AccessRightProfile per row; duplicate rows would give duplicate
                    // profiles, since nothing is grouped here.
                    while (reader.Read())
                    {
                        AccessRightProfile profile = new AccessRightProfile();

                        profile.ID = FunctionFactory.NullToZero(reader["ID"]);

                        profile.NameLang1 = FunctionFactory.NullToEmpty(reader["namelang1"]);
                        profile.NameLang2 = FunctionFactory.NullToEmpty(reader["namelang2"]);

                        profile.DescLang1 = FunctionFactory.NullToEmpty(reader["desclang1"]);
                        profile.DescLang2 = FunctionFactory.NullToEmpty(reader["desclang2"]);

                        accessRightProfileLst.Add(profile);
                    }
                    // Closed before the error parameter is read, because output parameters are
                    // only filled after the reader is closed.
                    reader.Close();

                    FunctionFactory.GetBusinessException(int.Parse(errorParam.Value.ToString()));
                }

            }
            catch (BusinessException be)
            {
                throw be;
            }
            catch (Exception ex)
            {
                // Failures here are reported with the CheckProfileIsExistFailure code.
                throw new BusinessException((int)GenericReturnCode.CheckProfileIsExistFailure, Dormenia.Common.Messages.GetMessageByKey((int)GenericReturnCode.CheckProfileIsExistFailure), ex);
            }

            return accessRightProfileLst;
        }

        #region private methods 
        /// <summary>
        /// Adds one slot with the given start and end strings to the day lists its type covers:
        /// Everyday to all seven, Weekdays to Monday through Friday, Weekends to Saturday and
        /// Sunday, a single day to that day only. The same Slot instance is shared by every list it
        /// is added to, so a change made through one day's list shows in the others; unknown types
        /// add nothing.
        /// </summary>
        private void SetDailySlot(ref AccessRight right, EnumDailySlotType slotType, string startTime, string endTime)
        {
            Slot slot = new Slot();
            slot.StartTime = startTime;
            slot.EndTime = endTime;

            switch (slotType)
            {
                case EnumDailySlotType.Everyday: 
                    right.DailySlots.Monday.Add(slot);
                    right.DailySlots.Tuesday.Add(slot);
                    right.DailySlots.Wednesday.Add(slot);
                    right.DailySlots.Thursday.Add(slot);
                    right.DailySlots.Friday.Add(slot);
                    right.DailySlots.Saturday.Add(slot);
                    right.DailySlots.Sunday.Add(slot);
                    break;
                case EnumDailySlotType.Monday:
                    right.DailySlots.Monday.Add(slot);
                    break;
                case EnumDailySlotType.Tuesday:
                    right.DailySlots.Tuesday.Add(slot);
                    break;
                case EnumDailySlotType.Wednesday:
                    right.DailySlots.Wednesday.Add(slot);
                    break;
                case EnumDailySlotType.Thursday:
                    right.DailySlots.Thursday.Add(slot);
                    break;
                case EnumDailySlotType.Friday:
                    right.DailySlots.Friday.Add(slot);
                    break;
                case EnumDailySlotType.Saturday:
                    right.DailySlots.Saturday.Add(slot);
                    break;
                case EnumDailySlotType.Sunday:
                    right.DailySlots.Sunday.Add(slot);
                    break;
                case EnumDailySlotType.Weekdays:
                    right.DailySlots.Monday.Add(slot);
                    right.DailySlots.Tuesday.Add(slot);
                    right.DailySlots.Wednesday.Add(slot);
                    right.DailySlots.Thursday.Add(slot);
                    right.DailySlots.Friday.Add(slot);
                    break;
                case EnumDailySlotType.Weekends:
                    right.DailySlots.Saturday.Add(slot);
                    right.DailySlots.Sunday.Add(slot);
                    break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Builds a DailySlots from each key/value pair's mappings, turns it into report rows with
        /// GenerateReportSlots keyed by the pair's integer key, and concatenates all rows in the
        /// order of the input pairs; an empty input gives an empty list.
        /// </summary>
        private List<ListOfDailySlots> GenerateListOfDailySlots(List<KeyValuePair<int,List<RightSlotMapping>>> kvpColl)
        {
            List<ListOfDailySlots> listOfDailySlots = new List<ListOfDailySlots>();
            DailySlots dailySlots;
            List<ListOfDailySlots> temp;

            foreach (KeyValuePair<int, List<RightSlotMapping>> kvp in kvpColl)
            {
                dailySlots = GenerateDailySlots(kvp.Value);

                temp = GenerateReportSlots(kvp.Key, dailySlots);
                
                listOfDailySlots.AddRange(temp);
            }

            return listOfDailySlots;
        }

        /// <summary>
        /// Copies each mapping's type and start and end times into a new Slot and files it under
        /// the list matching that type; unlike SetDailySlot it does not expand Everyday, Weekdays
        /// or Weekends into single days, and mappings with any other type are dropped.
        /// </summary>
        private DailySlots GenerateDailySlots(List<RightSlotMapping> mappings)
        {
            DailySlots slots = new DailySlots();
            Slot slot;
            foreach (RightSlotMapping m in mappings)
            {
                slot = new Slot();
                slot.DailySlotType = m.SlotType;
                slot.StartTime = m.StartTime;
                slot.EndTime = m.EndTime;
                switch (slot.DailySlotType)
                {
                    case EnumDailySlotType.Everyday:
                        slots.Everyday.Add(slot);
                        break;
                    case EnumDailySlotType.Weekdays:
                        slots.Weekdays.Add(slot);
                        break;
                    case EnumDailySlotType.Weekends:
                        slots.Weekends.Add(slot);
                        break;
                    case EnumDailySlotType.Monday:
                        slots.Monday.Add(slot);
                        break;
                    case EnumDailySlotType.Tuesday:
                        slots.Tuesday.Add(slot);
                        break;
                    case EnumDailySlotType.Wednesday:
                        slots.Wednesday.Add(slot);
                        break;
                    case EnumDailySlotType.Thursday:
                        slots.Thursday.Add(slot);
                        break;
                    case EnumDailySlotType.Friday:
                        slots.Friday.Add(slot);
                        break;
                    case EnumDailySlotType.Saturday:
                        slots.Saturday.Add(slot);
                        break;
                    case EnumDailySlotType.Sunday:
                        slots.Sunday.Add(slot);
                        break;
                    default:
                        break;
                }
            }
            return slots;
        }

        #endregion
    }
}
