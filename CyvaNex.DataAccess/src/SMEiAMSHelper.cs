/*
 * Runs SME stored procedures for user registration, key blocking, key return, key registration and
 * device-token lookup on a caller-supplied SqlConnection. The three List<string> methods pass
 * their parameters through SqlDataHelper.ExecuteDataReader and flatten each result row into two
 * entries, Result then Description. The two DataTable methods build their own SqlCommand, fill a
 * table through a SqlDataAdapter, and dispose the passed connection when they finish, so the
 * caller cannot reuse that connection afterwards. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

namespace CyvaNex.DataAccess
{
    public class SMEiAMSHelper
    {
        #region Public Methods (Write custom code between Begin/End Custom code tags)
        
        /// <summary>
        /// Registers a device by IMEI with an email and language; with two result rows the list is
        /// [Result1, Description1, Result2, Description2], and with no rows it is empty.
        /// </summary>
        public List<string> registerUser(SqlConnection connect, string imei, string emailid, string lang)
        {
            List<string> smeData = new List<string>();
            string Result = string.Empty;
            string Description = string.Empty;
            SqlDataReader dataReader = null;
            string procedureName = string.Empty;
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();
            procedureName = "iAMSSME_registerUser";
            sqlParameterList.Add(new SqlParameter("@imei", imei));
            sqlParameterList.Add(new SqlParameter("@emailid", emailid));
            sqlParameterList.Add(new SqlParameter("@language", lang));
            // procedureName was just set to a non-empty literal, so this branch is always taken.
            if (!string.IsNullOrEmpty(procedureName))
            {

                dataReader = SqlDataHelper.ExecuteDataReader(connect, procedureName, CommandType.StoredProcedure, sqlParameterList);
            }
            while (dataReader.Read())
            {
                // Convert.ToString turns a DBNull column into an empty string, so a null Result or
                // Description still adds an entry and keeps the list in pairs.
                Result = Convert.ToString(dataReader["Result"]);
                Description = Convert.ToString(dataReader["Description"]);
                smeData.Add(Result);
                smeData.Add(Description);
            }
            dataReader.Close();
            return smeData;
        }

        /// <summary>
        /// Same row-to-pairs pattern as registerUser, sending the IMEI, key serial number and PIN
        /// to iAMSSME_BlockKey.
        /// </summary>
        public List<string> BlockBlacklistKey(SqlConnection connect, string imei, string keyserialnumber, string pin)
        {
            List<string> smeData = new List<string>();
            string Result = string.Empty;
            string Description = string.Empty;
            SqlDataReader dataReader = null;
            string procedureName = string.Empty;
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();
            procedureName = "iAMSSME_BlockKey";
            sqlParameterList.Add(new SqlParameter("@imei", imei));
            sqlParameterList.Add(new SqlParameter("@KeySno", keyserialnumber));
            sqlParameterList.Add(new SqlParameter("@pin", pin));
            if (!string.IsNullOrEmpty(procedureName))
            {

                dataReader = SqlDataHelper.ExecuteDataReader(connect, procedureName, CommandType.StoredProcedure, sqlParameterList);
            }
            while (dataReader.Read())
            {
                Result = Convert.ToString(dataReader["Result"]);
                Description = Convert.ToString(dataReader["Description"]);
                smeData.Add(Result);
                smeData.Add(Description);
            }
            dataReader.Close();
            return smeData;
        }

        /// <summary>
        /// Identical to BlockBlacklistKey apart from calling iAMSSME_ReturnKey_App, so the list
        /// holds Result and Description pairs from that procedure.
        /// </summary>
        public List<string> ReturnKeyApp(SqlConnection connect, string imei, string keyserialnumber, string pin)
        {
            List<string> smeData = new List<string>();
            string Result = string.Empty;
            string Description = string.Empty;
            SqlDataReader dataReader = null;
            string procedureName = string.Empty;
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();
            procedureName = "iAMSSME_ReturnKey_App";
            sqlParameterList.Add(new SqlParameter("@imei", imei));
            sqlParameterList.Add(new SqlParameter("@KeySno", keyserialnumber));
            sqlParameterList.Add(new SqlParameter("@pin", pin));
            if (!string.IsNullOrEmpty(procedureName))
            {

                dataReader = SqlDataHelper.ExecuteDataReader(connect, procedureName, CommandType.StoredProcedure, sqlParameterList);
            }
            while (dataReader.Read())
            {
                Result = Convert.ToString(dataReader["Result"]);
                Description = Convert.ToString(dataReader["Description"]);
                smeData.Add(Result);
                smeData.Add(Description);
            }
            dataReader.Close();
            return smeData;
        }

        /// <summary>
        /// Returns the whole result set of iAMSSME_registerUserKey as a DataTable instead of string
        /// pairs; the table's columns are whatever that procedure selects.
        /// </summary>
        public DataTable ResgisterUserKey(SqlConnection connect, string imei, string keyserialnumber, string pin)
        {
            string Result = string.Empty;
            string Description = string.Empty;
            string strSQL = string.Empty;
            strSQL = "iAMSSME_registerUserKey";
            DataTable dt = new DataTable();
            string procedureName = strSQL;
            // Aliasing the caller's connection in a using block disposes that same connection when
            // the block ends.
            using (SqlConnection dormeniaConnection = connect)
            {
                SqlCommand cmd = new SqlCommand(procedureName, dormeniaConnection);
                cmd.Parameters.AddWithValue("@imei", imei);
                cmd.Parameters.AddWithValue("@KeySno", keyserialnumber);
                cmd.Parameters.AddWithValue("@pin", pin);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                // Fill opens the connection if it is closed and loads the first result set into
                // dt; an empty result leaves dt with columns but no rows.
                sda.Fill(dt);

            }
            return dt;
        }

        public DataTable GetDeviceToken(SqlConnection connect,string MsgId, string FieldUserMgr)
        {
            // Convert.ToInt32 gives 0 for a null MsgId and throws FormatException for text that is
            // not a whole number, before any database work happens.
            int msgId = Convert.ToInt32(MsgId);
            string Result = string.Empty;
            string Description = string.Empty;
            string strSQL = string.Empty;
            // The comparison is exact and case-sensitive: only "Manager" selects the auth-expired
            // procedure, and any other value, including null or "manager", selects the code-auth
            // procedure.
            if(FieldUserMgr == "Manager")
                strSQL = "iamsSme_GetDeviceTokenForAuthExpired";
            else
                strSQL = "iamsSme_GetDeviceTokenForCodeAuth";
            DataTable dt = new DataTable();
            string procedureName = strSQL;
            using (SqlConnection dormeniaConnection = connect)
            {
                SqlCommand cmd = new SqlCommand(procedureName, dormeniaConnection);
                // AddWithValue infers an int parameter from msgId, and this single parameter
                // serves whichever procedure was chosen.
                cmd.Parameters.AddWithValue("@msgId", msgId);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(dt);

            }
            return dt;
        }
        #endregion

    }
}
