/*
 * Each method wraps one database call for key activation and access rights: building named
 * parameters, running a stored procedure through DBHelper or a SQL function through a direct
 * SqlCommand, and mapping rows or scalars onto entities. Most methods add an error parameter from
 * CreateErrorParameter and pass its parsed value to FunctionFactory.GetBusinessException only
 * after the call completes. A BusinessException raised inside is rethrown as is, while any other
 * exception is wrapped in a new BusinessException carrying that method's message key. Reader-based
 * methods open their own SqlConnection in a using block, read every row, and close the reader
 * before touching the error parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dormenia.Common;
using Dormenia.Common.Entities;
using Dormenia.Common.Enums;

namespace Dormenia.DataAccess
{
    public partial class CommandsManager
    {
        public int CheckKeyAccessRightExist(
            string connectString, int accountID, string session, int arIdOrArpdId
            , int keyIdOrArpId, int lockId, int lockGroupId, EnumAccessRightType accessType)
        {

            // The same SqlParameter instance is added to the list and read after execution, so
            // whatever the procedure writes into it is seen here.
            SqlParameter error = CreateErrorParameter();
            int count = 0;
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", session));
                parameters.Add(new SqlParameter("@accessrightid", arIdOrArpdId));
                parameters.Add(new SqlParameter("@keyid", keyIdOrArpId));
                parameters.Add(new SqlParameter("@lockid", lockId));
                parameters.Add(new SqlParameter("@lockgroupid", lockGroupId));
                parameters.Add(error);

                string storeProcedure = string.Empty;

                // Any accessType other than KeyAccessRight, not just a profile value, selects the
                // profile procedure.
                if (accessType == EnumAccessRightType.KeyAccessRight)
                {
                    storeProcedure = "usp_CheckKeyAccessRightExist";
                }
                else
                {
                    storeProcedure = "usp_CheckAccessRightProfileExist";
                }

                object returnValue = DBHelper.ExecuteScalar(connectString, storeProcedure, CommandType.StoredProcedure, parameters);
                // ExecuteScalar yields null when there are no rows and DBNull.Value when the first
                // cell is NULL; both leave count at 0.
                if (returnValue != null)
                {
                    if (returnValue != DBNull.Value)
                    {
                        // This is an unboxing cast, so the scalar must be a SQL int; a bigint or
                        // decimal result throws InvalidCastException, which the general catch
                        // wraps as 1077.
                        count = (int)returnValue;
                    }
                }

                // If the error value is null, ToString throws; if it is DBNull, the empty string
                // makes int.Parse throw. Either way the general catch reports 1077.
                FunctionFactory.GetBusinessException(int.Parse(error.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                // Business errors pass through unchanged, so a code set by the procedure is not
                // replaced by 1077.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1077, Messages.GetMessageByKey(1077), ex);
            }
            return count;
        }

        /// <summary>
        /// Reports success or failure for the key identified by its binary system name; it returns
        /// nothing, and non-business failures become BusinessException 1050.
        /// </summary>
        public void UpdateAccessRightAfterUpdated(string connectString, byte[] keySystemName, bool isSucceed)
        {
            SqlParameter error = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@keySystemName", keySystemName));
                parameters.Add(new SqlParameter("@isSucceed", isSucceed));
                parameters.Add(error);

                DBHelper.ExecuteCommand(connectString, "usp_UpdateAccessRightAfterUpdated", CommandType.StoredProcedure, parameters);

                FunctionFactory.GetBusinessException(int.Parse(error.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1050, Messages.GetMessageByKey(1050), ex);
            }
        }

        /// <summary>
        /// Get Entity Serial Number By Key SystemName
        /// </summary>
        /// <returns>serialnumber</returns>
        public string GetSerialNumberByKeySystemName(string connectString, byte[] keySystemName)
        {
            string serialNumber = string.Empty;
            SqlParameter error = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@keySystemName", keySystemName));
                parameters.Add(error);

                // If no row comes back, the method returns the empty string it started with.
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "usp_getSerialNumberByKeySystemName", CommandType.StoredProcedure, parameters);
                    // Every row overwrites serialNumber, so with several rows the last non-NULL
                    // serial number wins.
                    while (reader.Read())
                    {
                        if ((reader["serialnumber"] != null) && (reader["serialnumber"] != DBNull.Value))
                            serialNumber = reader["serialnumber"].ToString();
                    }
                    // ADO.NET fills output parameters only after the data reader is closed, so
                    // Close must come before the error value is read.
                    reader.Close();
                    FunctionFactory.GetBusinessException(int.Parse(error.Value.ToString()));
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1006, Messages.GetMessageByKey(1006), ex);
            }

            return serialNumber;
        }

        /// <summary>
        /// Calls a scalar SQL function through inline parameterized text instead of DBHelper, with
        /// no error parameter and no BusinessException wrapping.
        /// </summary>
        public bool CheckRequestedSiteClosedByKey(string connectString, int keyId)
        {
            bool isClosedRequest = false;
            try
            {
                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    string queryStr = "select dbo.ufn_IsRequestedSiteClosed(@keyId) as IsClosedRequest";
                    SqlCommand comm = new SqlCommand();
                    comm.CommandText = queryStr;
                    comm.CommandType = CommandType.Text;
                    comm.Parameters.AddWithValue("@keyId", keyId);
                    comm.Connection = conn;

                    // The command is built by hand, so the connection has to be opened explicitly;
                    // the using block disposes it.
                    conn.Open();
                    object retObj = comm.ExecuteScalar();
                    // A SQL bit arrives as a bool whose ToString gives "True" or "False", which
                    // bool.Parse accepts. A null result throws NullReferenceException, and DBNull
                    // gives an empty string that makes Parse throw FormatException.
                    isClosedRequest = bool.Parse(retObj.ToString());
                }
            }
            catch (Exception ex)
            {
                // Every exception, including parse failures, is rethrown unwrapped rather than
                // turned into a BusinessException.
                throw ex;
            }

            return isClosedRequest;
        }

        /// <summary>
        /// Get Vendors
        /// </summary>
        /// <param name="connectString">连接字符串</param>
        /// <param name="keywords">关键字</param>
        /// <returns>List T</returns>
        public List<Vendor> GetVendors(string connectString, int accountID, string sessionID, string keywords)
        {
            List<Vendor> vendors = new List<Vendor>();

            SqlParameter error = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", sessionID));
                parameters.Add(new SqlParameter("@keywords", keywords));
                parameters.Add(error);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // Each row becomes one Vendor with only its name and active flag filled.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "[dbo].[usp_GetVendors]", CommandType.StoredProcedure, parameters);
                    while (reader.Read())
                    {
                        Vendor vendor = new Vendor();
                        vendor.VendorName = FunctionFactory.NullToEmpty(reader["VendorName"]);
                        vendor.IsActive = FunctionFactory.NullToZero(reader["IsActive"]);
                        vendors.Add(vendor);
                    }
                    reader.Close();

                    // Checked only after all rows are read and the reader is closed, so the output
                    // value is available.
                    FunctionFactory.GetBusinessException(int.Parse(error.Value.ToString()));
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // If the failure happened before the procedure set the error parameter, 0 is
                // passed.
                throw new BusinessException(1000223, Messages.GetMessageByKey(1000223), ex, FunctionFactory.NullToZero(error.Value));
            }

            return vendors;
        }

        /// <summary>
        /// Get TBA (To-Be-Activated) User-Key Records
        /// </summary>
        public List<UserKey> GetToBeActivatedUserKeys(string connectString, int accountID, string sessionID)
        {
            List<UserKey> vendors = new List<UserKey>();

            SqlParameter error = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", sessionID));
                parameters.Add(error);

                using (SqlConnection conn = new SqlConnection(connectString))
                {
                    // Each row becomes a UserKey with its nested KeyUser, both stamped with the
                    // caller's account and session rather than values from the row.
                    SqlDataReader reader = DBHelper.ExecuteDataReader(conn, "[dbo].[usp_GetToBeActivatedUserKeys]", CommandType.StoredProcedure, parameters);
                    while (reader.Read())
                    {
                        UserKey ukey = new UserKey();
                        // KeyUser is created before any of its fields are set, so the assignments
                        // further down do not hit a null reference.
                        ukey.KeyUser = new KeyUser();

                        ukey.ID = FunctionFactory.NullToZero(reader["KeyId"]);
                        ukey.AccountID = accountID;
                        ukey.SessionID = sessionID;
                        ukey.UserKeySerialNumber = FunctionFactory.NullToEmpty(reader["SerialNumber"]);
                        ukey.UserKeyType = FunctionFactory.NullToEmpty(reader["KeyType"]);
                        ukey.VendorName = FunctionFactory.NullToEmpty(reader["VendorName"]);

                        string organizationName = FunctionFactory.NullToEmpty(reader["OrganizationName"]);
                        if (!string.IsNullOrEmpty(organizationName))
                        {
                            ukey.DepartmentName = organizationName;

                            // Only one trailing slash is removed, and only when it is not the
                            // first character. "Sales/East/" becomes "Sales/East", "Sales/East"
                            // stays as is, and "/" stays "/" because lastIndex is 0.
                            if (organizationName.Contains("/"))
                            {
                                int lastIndex = organizationName.LastIndexOf('/');
                                if (lastIndex > 0 && lastIndex == organizationName.Length - 1)
                                {
                                    ukey.DepartmentName = organizationName.Substring(0, lastIndex);
                                }
                            }
                        }

                        ukey.OprArea = FunctionFactory.NullToZero(reader["OprArea"]);
                        // OprArea 0 leaves the area name empty. Otherwise 1 maps to the
                        // cbox_Northern text and every other nonzero value, including negatives,
                        // maps to cbox_Southern. With OprArea 1 and department "Sales", the name
                        // becomes the cbox_Northern text followed by "(Sales)".
                        if (ukey.OprArea == 0)
                        {
                            ukey.OperationAreaName = string.Empty;
                        }
                        else
                        {
                            ukey.OperationAreaName = ukey.OprArea == 1 ? Messages.GetMessageByKey("cbox_Northern") : Messages.GetMessageByKey("cbox_Southern");
                            if (!string.IsNullOrEmpty(ukey.DepartmentName))
                            {
                                ukey.OperationAreaName = string.Format("{0}({1})", ukey.OperationAreaName, ukey.DepartmentName);
                            }
                        }

                        // These are direct casts, so a NULL SystemCode or SystemName gives DBNull
                        // and throws InvalidCastException. That fails the whole list as
                        // BusinessException 1006.
                        ukey.SystemCode = (byte[])reader["SystemCode"];
                        ukey.SystemName = (byte[])reader["SystemName"];
                        ukey.FirmVersion = FunctionFactory.NullToEmpty(reader["FirmVersion"]);

                        ukey.KeyUser.UserID = FunctionFactory.NullToZero(reader["KeyUserId"]);
                        ukey.KeyUser.FnameLang1 = FunctionFactory.NullToEmpty(reader["KuFirstName"]);
                        ukey.KeyUser.LnameLang1 = FunctionFactory.NullToEmpty(reader["KuLastName"]);
                        ukey.KeyUser.AccountID = accountID;
                        ukey.KeyUser.SessionID = sessionID;

                        vendors.Add(ukey);
                    }
                    reader.Close();
                    // Checked only after all rows have been read, so a procedure error discards
                    // the list already built.
                    FunctionFactory.GetBusinessException(int.Parse(error.Value.ToString()));
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1006, Messages.GetMessageByKey(1006), ex);
            }

            return vendors;
        }

        /// <summary>
        /// Runs the blacklist procedure for one key scoped by account and session; it returns
        /// nothing, and non-business failures become BusinessException 1230.
        /// </summary>
        public void BlacklistKeyBySmsGateway(string connectString, int accountID, string sessionID, int keyID)
        {
            SqlParameter error = CreateErrorParameter();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@accountid", accountID));
                parameters.Add(new SqlParameter("@session", sessionID));
                parameters.Add(new SqlParameter("@keyId", keyID));
                parameters.Add(error);

                DBHelper.ExecuteCommand(connectString, "usp_BlacklistKeyBySmsGateway", CommandType.StoredProcedure, parameters);

                // The error value is read after ExecuteCommand returns, so an error code written
                // by the procedure still reaches GetBusinessException.
                FunctionFactory.GetBusinessException(int.Parse(error.Value.ToString()));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException(1230, Messages.GetMessageByKey(1230), ex);
            }
        }
    }
}
