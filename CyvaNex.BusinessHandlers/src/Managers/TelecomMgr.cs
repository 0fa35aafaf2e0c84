/*
 * Handles requests from mobile devices, each identified by an IMEI, by building SqlParameter lists
 * and passing them to a new TelecomHelper, which runs the database procedures. Every call reads
 * the connection string from the ConnectString app setting and keeps no state, so the methods can
 * be called in any order. Methods that read rows open their own SqlConnection and map the reader
 * into result objects. The others pass only the connection string and then check an output or
 * return-value parameter. Every public method catches all exceptions and writes them to
 * LoggerWritter. Failure comes back as null, false or 0, or, for the two void methods, shows only
 * in the log.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Security.Cryptography;
using Dormenia.Common;
using CyvaNex.BusinessHandlers.Common;
using CyvaNex.BusinessHandlers.Entities;
using CyvaNex.BusinessHandlers.Enumerators;
using CyvaNex.DataAccess;

namespace CyvaNex.BusinessHandlers.Managers
{
    /// <summary>
    /// Has no fields: each call builds its own TelecomHelper and parameter list, so no instance
    /// data is shared between calls.
    /// </summary>
    public class TelecomMgr
    {
        #region Methods

        #region Registration of User and Mobile

        /// <summary>
        /// Registers a device and key with the database, using the procedure's ReturnCode to decide
        /// the outcome. Returns null after any exception. If the procedure yields no row, the
        /// result comes back without any reader values set. Otherwise Description holds the message
        /// looked up for the language under the enum member's name.
        /// </summary>
        public RegisterUserKeyResult RegisterUserMobileAndKey(string IMEI, string UserPassword, string KeySerialNumber, int Rand1, string language)
        {
            RegisterUserKeyResult result = new RegisterUserKeyResult();
            try
            {
                string connectionString = ConfigurationManager.AppSettings["ConnectString"];

                // The connection is owned here and handed to the helper. Because the reader's
                // using is nested inside, the reader is disposed before the connection.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    List<SqlParameter> parameterList = new List<SqlParameter>();
                    parameterList.Add(new SqlParameter("@KeySerialNumber", KeySerialNumber));
                    parameterList.Add(new SqlParameter("@IMEI", IMEI));
                    // The password is AES-encrypted by AesHelper before it reaches the procedure;
                    // the IMEI and key serial number go in unchanged.
                    parameterList.Add(new SqlParameter("@UserPassword", AesHelper.AesEncrypt(UserPassword)));
                    TelecomHelper dataAccess = new TelecomHelper();

                    using (SqlDataReader reader = dataAccess.RegisterUserMobileAndKey(connection, parameterList))
                    {
                        if (reader.Read())
                        {
                            // Enum.Parse accepts numeric text, so ReturnCode 107 becomes
                            // Registered and 1 becomes RegisterSuccess. A number with no matching
                            // member still parses and then prints as its digits, so the message
                            // lookup uses that digit string as its key.
                            result.RegisterResult = (EnumRegisterResult)Enum.Parse(typeof(EnumRegisterResult), reader["ReturnCode"].ToString());
                            result.Description = MessageReader.GetMessageByKey(language, result.RegisterResult.ToString());
                            // Both a fresh registration (1) and an already registered device (107)
                            // receive the key system data. Every other code leaves Rand2,
                            // KeySysName, SystemPassword and IsCheckGPS unset.
                            if (result.RegisterResult == EnumRegisterResult.Registered || result.RegisterResult == EnumRegisterResult.RegisterSuccess)
                            {
                                // Rand2 is drawn from 0 to 999,999 by NextSecureRandom below.
                                result.Rand2 = NextSecureRandom(1000000);
                                // These are direct casts: if a column is NULL it arrives as
                                // DBNull, the cast throws, and the catch turns the whole call into
                                // a null return.
                                result.KeySysName = (byte[])reader["KeySysName"];
                                result.SystemPassword = (byte[])reader["SystemPassword"];
                                // bool.Parse throws if IsCheckGPS is missing or is not "true" or
                                // "false" (case-insensitive), which also ends in a null result.
                                result.IsCheckGPS = bool.Parse(ConfigurationManager.AppSettings["IsCheckGPS"]);
                            }
                        }

                        // Returning inside the using blocks still disposes the reader and the
                        // connection after the value has been taken.
                        return result;
                    }
                }

            }
            catch (Exception ex)
            {
                // Only the stack trace is logged here, not the exception message.
                LoggerWritter.WriteLine(ex.StackTrace, false);
            }
            // Reached only after an exception, because the try block always returns earlier.
            return null;
        }

        #endregion

        #region Load System Info

        /// <summary>
        /// As registration does, this sends the password through AesHelper.AesEncrypt before
        /// passing it to the procedure.
        /// </summary>
        public TelecomAppLoadSystemInfo LoadSystemInfo(string IMEI, string UserPassword, string language)
        {
            TelecomAppLoadSystemInfo info = new TelecomAppLoadSystemInfo();
            try
            {
                string connectionString = ConfigurationManager.AppSettings["ConnectString"];

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    List<SqlParameter> parameterList = new List<SqlParameter>();
                    parameterList.Add(new SqlParameter("@IMEI", IMEI));
                    parameterList.Add(new SqlParameter("@UserPassword", AesHelper.AesEncrypt(UserPassword)));

                    TelecomHelper dataAccess = new TelecomHelper();
                    using (SqlDataReader reader = dataAccess.LoadSystemInfo(connection, parameterList))
                    {
                        if (reader.Read())
                        {
                            // The (int) cast requires the column to hold a SQL int; ReturnCode 1
                            // is the only value treated as success below.
                            info.ReturnCode = reader["ReturnCode"] == null ? 0 : (int)reader["ReturnCode"];

                            // Only when ReturnCode is 1 are the key system name and code, server
                            // time, password and a new Rand2 filled in; any other code leaves them
                            // unset.
                            if (info.ReturnCode == 1)
                            {
                                info.KeySysName = (byte[])reader["KeySysName"];
                                info.KeySysCode = (byte[])reader["KeySysCode"];
                                info.ServerTime = (DateTime)reader["ServerTime"];
                                info.SystemPassword = (byte[])reader["SystemPassword"];
                                info.Rand2 = NextSecureRandom(1000000);
                            }

                            info.IsSuccessful = info.ReturnCode == 1;
                            // The code is cast through EnumRegisterResult to find the message key,
                            // so 1 looks up "RegisterSuccess" and 104 looks up "DeletedKey". A
                            // code with no matching member looks up its digits instead.
                            info.Description = MessageReader.GetMessageByKey(language, ((EnumRegisterResult)info.ReturnCode).ToString());
                        }
                    }

                    // If the reader returns no row, info comes back without any reader values set.
                    return info;
                }
            }
            catch (Exception ex)
            {
                LoggerWritter.WriteLine(ex.StackTrace, false);
            }
            // null tells the caller that an exception occurred, which is different from a
            // ReturnCode other than 1.
            return null;
        }
        #endregion

        /// <summary>
        /// Passes the sent and failed ticket id strings to the procedure unchanged. Nothing is
        /// returned, so a failure is visible only in the log.
        /// </summary>
        public void UpdateTicketsStatus(string succeedIds, string failedIds)
        {
            try
            {
                string connectionString = ConfigurationManager.AppSettings["ConnectString"];

                List<SqlParameter> parameterList = new List<SqlParameter>();
                parameterList.Add(new SqlParameter("@sentSucceedIds", succeedIds));
                parameterList.Add(new SqlParameter("@sentFailedIds", failedIds));

                TelecomHelper dataAccess = new TelecomHelper();
                // The helper receives the connection string rather than a connection, so the
                // connection is created inside the helper.
                dataAccess.UpdateTicketsStatus(connectionString, parameterList);
            }
            catch (Exception e)
            {
                LoggerWritter.WriteLine(e.StackTrace, false);
            }
        }

        #region Update Ticket Status

        /// <summary>
        /// Records the result of an operation on a ticket for the device with this IMEI. Returns
        /// the new ticket log id read back from an output parameter, or 0 if any step fails.
        /// </summary>
        public int UpdateTicketStatus(string TicketNo, string Operation, bool OperationResult, string Description, string imei)
        {
            int result = 0;

            try
            {
                string connectionString = ConfigurationManager.AppSettings["ConnectString"];

                List<SqlParameter> parameterList = new List<SqlParameter>();
                parameterList.Add(new SqlParameter("@TicketNo", TicketNo));
                parameterList.Add(new SqlParameter("@Operation", Operation));
                parameterList.Add(new SqlParameter("@OperateResult", OperationResult));
                parameterList.Add(new SqlParameter("@Description", Description));
                parameterList.Add(new SqlParameter("@IMEI", imei));
                // Passing the int variable rather than a literal 0 selects the constructor that
                // takes an object value. A literal 0 would convert to SqlDbType and select the
                // type overload instead.
                SqlParameter id = new SqlParameter("@TicketLogId", result);
                id.Direction = System.Data.ParameterDirection.Output;
                parameterList.Add(id);

                TelecomHelper dataAccess = new TelecomHelper();
                dataAccess.UpdateTicketStatus(connectionString, parameterList);
                // The output value can be read only after the command has run. If the procedure
                // leaves it NULL, DBNull prints as an empty string, int.Parse throws, and the
                // method returns 0.
                result = int.Parse(id.Value.ToString());

            }
            catch (Exception ex)
            {
                LoggerWritter.WriteLine(ex.StackTrace, false);
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Builds one TelecomTicketInfo per returned row, each with nested user, name and site
        /// objects. Returns an empty list when there are no rows and null after an exception.
        /// </summary>
        public List<TelecomTicketInfo> GetPendingToSendTickets()
        {
            try
            {
                List<TelecomTicketInfo> result = new List<TelecomTicketInfo>();
                string connectionString = ConfigurationManager.AppSettings["ConnectString"];

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    TelecomHelper dataAccess = new TelecomHelper();
                    // No parameters are passed, so the procedure alone decides which tickets are
                    // returned.
                    using (SqlDataReader reader = dataAccess.GetPendingToSendTickets(connection, null))
                    {
                        while (reader.Read())
                        {
                            TelecomTicketInfo ticket = new TelecomTicketInfo();
                            ticket.TicketId = FunctionFactory.NullToEmpty(reader["ID"]);
                            ticket.TicketTitle = FunctionFactory.NullToEmpty(reader["Title"]);
                            ticket.Description = FunctionFactory.NullToEmpty(reader["MissionDescr"]);
                            ticket.UserInfo = new TelecomUserInfo();
                            // FunctionFactory.NullToZero and NullToEmpty turn missing column
                            // values into 0 or empty text, so these fields are always set.
                            ticket.UserInfo.UserId = FunctionFactory.NullToZero(reader["KeyUserID"]);
                            ticket.UserInfo.UserName = new KeyUserName();
                            ticket.UserInfo.UserName.FirstName = FunctionFactory.NullToEmpty(reader["KeyUserFirstName"]);
                            ticket.UserInfo.UserName.LastName = FunctionFactory.NullToEmpty(reader["KeyUserLastName"]);
                            ticket.UserInfo.Telephone = FunctionFactory.NullToEmpty(reader["telephone"]);
                            ticket.UserInfo.IMEI = FunctionFactory.NullToEmpty(reader["IMEI"]);
                            ticket.VendorName = FunctionFactory.NullToEmpty(reader["VendorName"]);
                            ticket.SiteInfo = new TelecomSiteInfo();
                            ticket.SiteInfo.SiteName = FunctionFactory.NullToEmpty(reader["SiteName"]);
                            // SQL NULL arrives as DBNull, whose ToString is empty, so NULL and
                            // blank coordinates both parse as "0". float.Parse uses the current
                            // culture's decimal separator.
                            ticket.SiteInfo.Latitude = float.Parse(((reader["Latitude"] != null && reader["Latitude"].ToString() != string.Empty) ? reader["Latitude"].ToString() : "0"));
                            ticket.SiteInfo.Longitude = float.Parse(((reader["Longitude"] != null && reader["Longitude"].ToString() != string.Empty) ? reader["Longitude"].ToString() : "0"));
                            ticket.RegionName = FunctionFactory.NullToEmpty(reader["RegionName"]);
                            ticket.ClusterName = FunctionFactory.NullToEmpty(reader["ClusterName"]);
                            // StatusId is reduced by 6 to match EnumTicketStatus: StatusId 6 gives
                            // Created (0) and 12 gives Sent (6). The cast does no range check, so
                            // any other value yields an unnamed enum value.
                            ticket.Status = (EnumTicketStatus)(FunctionFactory.NullToZero(reader["StatusId"]) - 6);
                            // A NULL or empty time is replaced by the current local time rather
                            // than left unset; the same applies to EndTime.
                            ticket.StartTime = string.IsNullOrEmpty(reader["CreatedTime"].ToString()) ? DateTime.Now : (DateTime)reader["CreatedTime"];
                            ticket.EndTime = string.IsNullOrEmpty(reader["ModifiedTime"].ToString()) ? DateTime.Now : (DateTime)reader["ModifiedTime"];
                            result.Add(ticket);
                        }
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                LoggerWritter.WriteLine(ex.StackTrace, false);
            }
            return null;
        }

        #region Upload of the photo of Ticket

        public void UploadTicketPhoto(string ticketId, int ticketLogId, byte[] photo, string description)
        {
            try
            {
                string connectionString = ConfigurationManager.AppSettings["ConnectString"];

                List<SqlParameter> parameterList = new List<SqlParameter>();
                parameterList.Add(new SqlParameter("@ticketId", ticketId));
                parameterList.Add(new SqlParameter("@ticketLogId", ticketLogId));
                parameterList.Add(new SqlParameter("@image", photo));
                parameterList.Add(new SqlParameter("@description", description));

                TelecomHelper dataAccess = new TelecomHelper();
                dataAccess.UploadTicketPhoto(connectionString, parameterList);
            }
            catch (Exception e)
            {
                LoggerWritter.WriteLine(e.StackTrace, false);
            }
        }

        #endregion

        #region UnRegister User Data

        /// <summary>
        /// Removes the registration for this IMEI. Returns true when the procedure's return value
        /// is zero or negative, and false for a positive value or any exception.
        /// </summary>
        public bool UnRegisterUserKey(string IMEI)
        {
            bool flag = false;

            try
            {
                string connectionString = ConfigurationManager.AppSettings["ConnectString"];
                TelecomHelper dataAccess = new TelecomHelper();
                List<SqlParameter> parameterList = new List<SqlParameter>();
                parameterList.Add(new SqlParameter("@IMEI", IMEI));
                // The BigInt type given here is replaced by Int on the next line. With ReturnValue
                // direction the parameter receives the procedure's RETURN status, and the name
                // @result serves only as a label.
                SqlParameter result = new SqlParameter("@result", System.Data.SqlDbType.BigInt);
                result.SqlDbType = System.Data.SqlDbType.Int;
                result.Direction = System.Data.ParameterDirection.ReturnValue;
                parameterList.Add(result);

                dataAccess.UnRegisterUserKey(connectionString, parameterList);

                if (result != null)
                {
                    // A positive return code is turned into an exception so the catch below logs
                    // it and flag stays false.
                    if (int.Parse(result.Value.ToString()) > 0)
                    {
                        throw new Exception("Unregister failed because database exception");
                    }
                }

                flag = true;
            }
            catch (Exception ex)
            {
                // Unlike the reader-based methods above, these methods log the exception message
                // as well as the stack trace.
                LoggerWritter.WriteLine(ex.Message, false);
                LoggerWritter.WriteLine(ex.StackTrace, false);
            }

            return flag;
        }

        #endregion

        #region Upload Photo Of Key User

        /// <summary>
        /// Stores a photo for the key user linked to this IMEI. It uses the same return-value
        /// parameter as unregistering, but a different rule for deciding failure.
        /// </summary>
        public bool UploadKeyUserPhoto(string IMEI, byte[] Photo)
        {
            bool flag = false;

            try
            {
                string connectionString = ConfigurationManager.AppSettings["ConnectString"];
                TelecomHelper dataAccess = new TelecomHelper();
                List<SqlParameter> parameterList = new List<SqlParameter>();
                parameterList.Add(new SqlParameter("@IMEI", IMEI));
                parameterList.Add(new SqlParameter("@image", Photo));
                SqlParameter result = new SqlParameter("@result", System.Data.SqlDbType.BigInt);
                result.SqlDbType = System.Data.SqlDbType.Int;
                result.Direction = System.Data.ParameterDirection.ReturnValue;
                parameterList.Add(result);

                dataAccess.UploadKeyUserPhoto(connectionString, parameterList);

                if (result != null)
                {
                    if (int.Parse(result.Value.ToString()) > 0)
                    {
                        // Only a return of 1 counts as failure; by the exception text, it means
                        // the user already has an image. A return of 0, or of 2 or more, passes
                        // both checks and yields true.
                        if (int.Parse(result.Value.ToString()) == 1)
                        {
                            throw new Exception("The image of specific key user has already exist.");
                        }
                    }
                }

                flag = true;
            }
            catch (Exception ex)
            {
                LoggerWritter.WriteLine(ex.Message, false);
                LoggerWritter.WriteLine(ex.StackTrace, false);
            }

            return flag;
        }
        #endregion

        #region Upload Instance Message

        /// <summary>
        /// Saves a message for a ticket, with its send time and the sender's IMEI. It uses the same
        /// rule as the photo upload: only a return of 1 makes it return false.
        /// </summary>
        public bool UploadInstanceMessage(string TicketNo, string Message, DateTime SendTime, string IMEI)
        {
            bool flag = false;

            try
            {
                string connectionString = ConfigurationManager.AppSettings["ConnectString"];
                TelecomHelper dataAccess = new TelecomHelper();
                List<SqlParameter> parameterList = new List<SqlParameter>();
                parameterList.Add(new SqlParameter("@TicketNo", TicketNo));
                parameterList.Add(new SqlParameter("@IMessage", Message));
                parameterList.Add(new SqlParameter("@SendTime", SendTime));
                parameterList.Add(new SqlParameter("@IMEI", IMEI));
                SqlParameter result = new SqlParameter("@result", System.Data.SqlDbType.BigInt);
                result.SqlDbType = System.Data.SqlDbType.Int;
                result.Direction = System.Data.ParameterDirection.ReturnValue;
                parameterList.Add(result);

                dataAccess.UploadInstanceMessage(connectionString, parameterList);

                if (result != null)
                {
                    if (int.Parse(result.Value.ToString()) > 0)
                    {
                        if (int.Parse(result.Value.ToString()) == 1)
                        {
                            throw new Exception("Failed to upload instance message.");
                        }
                    }
                }

                flag = true;
            }
            catch (Exception ex)
            {
                LoggerWritter.WriteLine(ex.Message, false);
                LoggerWritter.WriteLine(ex.StackTrace, false);
            }

            return flag;
        }
        #endregion

        #region Upload User Profile

        /// <summary>
        /// Saves a profile text sent by the device, with its send time and IMEI. Only a procedure
        /// return of 1, or an exception, yields false.
        /// </summary>
        public bool UploadUserProfile(string Profile, DateTime SendTime, string IMEI)
        {
            bool flag = false;

            try
            {
                string connectionString = ConfigurationManager.AppSettings["ConnectString"];
                TelecomHelper dataAccess = new TelecomHelper();
                List<SqlParameter> parameterList = new List<SqlParameter>();
                // The user id is always sent as DBNull, so the IMEI is the only identifying value
                // this call supplies.
                parameterList.Add(new SqlParameter("@UserId", DBNull.Value));
                parameterList.Add(new SqlParameter("@UserProfile", Profile));
                parameterList.Add(new SqlParameter("@SendTime", SendTime));
                parameterList.Add(new SqlParameter("@IMEI", IMEI));
                SqlParameter result = new SqlParameter("@result", System.Data.SqlDbType.BigInt);
                result.SqlDbType = System.Data.SqlDbType.Int;
                result.Direction = System.Data.ParameterDirection.ReturnValue;
                parameterList.Add(result);

                dataAccess.UploadUserProfile(connectionString, parameterList);

                if (result != null)
                {
                    if (int.Parse(result.Value.ToString()) > 0)
                    {
                        if (int.Parse(result.Value.ToString()) == 1)
                        {
                            throw new Exception("Failed to upload user profile.");
                        }
                    }
                }

                flag = true;
            }
            catch (Exception ex)
            {
                LoggerWritter.WriteLine(ex.Message, false);
                LoggerWritter.WriteLine(ex.StackTrace, false);
            }

            return flag;
        }
        #endregion

        #region Upload GPS Info Of User

        /// <summary>
        /// Stores the device's latest coordinates for this IMEI. It fails only on an exception or a
        /// procedure return of 1.
        /// </summary>
        public bool UpdateUserGPSInfo(string imei, double longtitude, double latitude)
        {
            bool flag = false;

            try
            {
                string connectionString = ConfigurationManager.AppSettings["ConnectString"];
                TelecomHelper dataAccess = new TelecomHelper();
                List<SqlParameter> parameterList = new List<SqlParameter>();
                parameterList.Add(new SqlParameter("@IMEI", imei));
                // These names, including the @longtitude spelling, are what the procedure
                // receives. Both coordinates are passed as double, while tickets above read site
                // coordinates as float.
                parameterList.Add(new SqlParameter("@longtitude", longtitude));
                parameterList.Add(new SqlParameter("@latitude", latitude));
                SqlParameter result = new SqlParameter("@result", System.Data.SqlDbType.BigInt);
                result.SqlDbType = System.Data.SqlDbType.Int;
                result.Direction = System.Data.ParameterDirection.ReturnValue;
                parameterList.Add(result);

                dataAccess.UpdateUserGPSInfo(connectionString, parameterList);

                if (result != null)
                {
                    if (int.Parse(result.Value.ToString()) > 0)
                    {
                        if (int.Parse(result.Value.ToString()) == 1)
                        {
                            throw new Exception("Failed to upload user GPS information.");
                        }
                    }
                }

                flag = true;
            }
            catch (Exception ex)
            {
                LoggerWritter.WriteLine(ex.Message, false);
                LoggerWritter.WriteLine(ex.StackTrace, false);
            }

            return flag;
        }

        #endregion

        #region System

        /// <summary>
        /// Saves the register id sent by the app for this IMEI, under the same rule: false only on
        /// an exception or a procedure return of 1.
        /// </summary>
        public bool UpdateAppRegisterInfo(string imei, string registerId)
        {
            bool flag = false;

            try
            {
                string connectionString = ConfigurationManager.AppSettings["ConnectString"];
                TelecomHelper dataAccess = new TelecomHelper();
                List<SqlParameter> parameterList = new List<SqlParameter>();
                parameterList.Add(new SqlParameter("@IMEI", imei));
                parameterList.Add(new SqlParameter("@RegisterId", registerId));
                SqlParameter result = new SqlParameter("@result", System.Data.SqlDbType.BigInt);
                result.SqlDbType = System.Data.SqlDbType.Int;
                result.Direction = System.Data.ParameterDirection.ReturnValue;
                parameterList.Add(result);

                dataAccess.UpdateAppRegisterInfo(connectionString, parameterList);

                if (result != null)
                {
                    if (int.Parse(result.Value.ToString()) > 0)
                    {
                        if (int.Parse(result.Value.ToString()) == 1)
                        {
                            throw new Exception("Failed to upload APP register information.");
                        }
                    }
                }

                flag = true;
            }
            catch (Exception ex)
            {
                LoggerWritter.WriteLine(ex.Message, false);
                LoggerWritter.WriteLine(ex.StackTrace, false);
            }

            return flag;
        }

        #endregion

        /// <summary>
        /// Returns a value from 0 to maxValue - 1, built from four bytes of the platform's
        /// cryptographic random generator. maxValue must be positive, because 0 makes the modulo
        /// throw DivideByZeroException.
        /// </summary>
        private static int NextSecureRandom(int maxValue)
        {
            byte[] buffer = new byte[4];
            // A new provider is created and disposed on each call, so no generator is kept between
            // calls.
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(buffer);
            }

            // The four bytes become an unsigned 32-bit number that is reduced modulo maxValue; for
            // example, 3,000,123,456 % 1,000,000 gives 123,456, which fits in an int.
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)maxValue);
        }

        #endregion
    }
}
