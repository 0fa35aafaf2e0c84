/*
 * Serves as the data-access front for encoders, keys, locks, access rights and device status logs.
 * Most public methods read the ConnectString app setting, build a fresh CommandsManager and pass
 * their arguments to a like-named method there, returning its result unchanged. Errors mostly
 * follow one pattern: a BusinessException is rebuilt through
 * FunctionFactory.CreateBusinessException and thrown, and any other exception is logged by its
 * message and rethrown. Several methods differ: UpdateLastSeen runs its own SQL, GetSystemPassword
 * ends the process on a SqlException, and a few have no catch clauses at all. The only state is
 * the static DeviceRealStateId, which UpdateDeviceOnlineOfflineStatus sets when an encoder goes
 * online and the parameterless UpdateDeviceOfflineStatus clears, so the online report must come
 * first for that offline call to do anything; ids of the current user and client come from Login
 * statics.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using Dormenia.Common.Entities;
using Dormenia.Common;
using Dormenia.DataAccess;
using System.Data;
using Dormenia.Common.Enums;

namespace Dormenia.Communication
{
    public class EncoderManager
    {
        /// <summary>
        /// Static, so every instance shares one value. It holds the device status log record id
        /// opened when an encoder last came online, and 0 means no record is waiting to be closed.
        /// UpdateDeviceOnlineOfflineStatus writes it, and the parameterless
        /// UpdateDeviceOfflineStatus closes that record and then sets it back to 0.
        /// </summary>
        public static int DeviceRealStateId = 0;

        /// <summary>
        /// Get PendDelLocks.
        /// </summary>
        public List<Dormenia.Common.Entities.Lock> GetPendingDeleteLocks(int deptID = 0)
        {
            // The empty list is only a starting value. On success it is replaced by whatever
            // CommandsManager returns, so a null from there reaches the caller as null. deptID
            // defaults to 0 and is passed on unchanged.
            List<Dormenia.Common.Entities.Lock> locks = new List<Dormenia.Common.Entities.Lock>();
            // As in every method here, the connection string is read on each call. A missing key
            // yields null, which is handed on as is.
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            // BusinessException must be caught before Exception, because C# rejects a catch for a
            // derived type placed after the catch for its base. It is rebuilt by
            // FunctionFactory.CreateBusinessException and thrown. Any other exception is logged by
            // message only and rethrown with throw ex, which restarts its stack trace at this
            // method. Most methods below repeat this pattern.
            try
            {
                // A new CommandsManager is made for each call, and none is kept between calls.
                CommandsManager cmd = new CommandsManager();
                locks = cmd.GetPendingDeleteLocks(connect, deptID);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
            return locks;
        }

        public List<Dormenia.Common.Entities.Lock> GetBlankLocks(int deptID = 0)
        {
            // Same shape as GetPendingDeleteLocks: the list placeholder is overwritten by the
            // CommandsManager result, and the default deptID of 0 passes through.
            List<Dormenia.Common.Entities.Lock> locks = new List<Dormenia.Common.Entities.Lock>();
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                locks = cmd.GetBlankLocks(connect, deptID);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
            return locks;
        }

        /// <summary>
        /// keyType and keySystemName select the key, and stationID and programmerID are forwarded
        /// untouched. Nothing is returned, so the only sign of success is that no exception was
        /// thrown.
        /// </summary>
        public void UpdateKeyStatusAfterDelete(string keyType, byte[] keySystemName, int stationID, int programmerID)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateKeysStatusAfterDelete(connect, keyType, keySystemName, stationID, programmerID);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        /// <summary>
        /// The programmer id here is a long, while most methods in this class take int programmer
        /// ids.
        /// </summary>
        public void UpdateProgrammerVersion(Dormenia.Common.Entities.ProgrammerInformation encoderInfo, long progId)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateProgrammerVersion(connect, encoderInfo, progId);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        /// <summary>
        /// The lock is named by its raw system-name bytes. Success shows only as the absence of an
        /// exception.
        /// </summary>
        public void UpdateLockAfterDeleteSendToTransKey(byte[] lockSystemName, int stationID, int programmerID)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateLockStatusAfterDeleteSendToTransKey(connect, lockSystemName, stationID, programmerID);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        /// <summary>
        /// keySysNames arrives as one string, while the lock and transfer key names are raw bytes.
        /// The string's layout is not checked here.
        /// </summary>
        public void UpdateBlackListAfterSendToTransKey(string keySysNames, byte[] lockSysName,
            int stationID, int programmerID, byte[] transKeySysName)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateBlackListAfterSendToTransKey(connect, keySysNames, lockSysName,
                    stationID, programmerID, transKeySysName);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        public void UpdateLockStatusAfterInitilized(byte[] lockSystemName, int stationID, int programmerID)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            // The flag is set before the try, so it stays true even when the database update below
            // throws.
            Login.isLockInit = true;
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateLockStatusAfterNewLockSendToTranskey(connect, lockSystemName, stationID, programmerID);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        /// <summary>
        /// This matches UpdateLockStatusAfterInitilized but looks the lock up by id, and it does
        /// not set Login.isLockInit.
        /// </summary>
        public void UpdateLockStatusAfterInitilizedById(int LockId, int stationID, int programmerID)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateLockStatusAfterNewLockSendToTranskeyById(connect, LockId, stationID, programmerID);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        /// <summary>
        /// strEvents is forwarded as text to CommandsManager.UpdateTransferKeyEvents, which has a
        /// longer name than this method.
        /// </summary>
        public void UpdateEvents(byte[] keySysName, int stationId, int programmerId, string strEvents)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateTransferKeyEvents(connect, keySysName, stationId, programmerId, strEvents);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        /// <summary>
        /// Has the same argument shape as UpdateTransferKeyAfterInitSent below; only the
        /// CommandsManager method it reaches differs.
        /// </summary>
        public void UpdateUserKeyAfterInitSent(byte[] keySystemName, int stationId, int programmerId)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateUserKeyAfterInitSent(connect, keySystemName, stationId, programmerId);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        public void UpdateTransferKeyAfterInitSent(byte[] keySystemName, int stationId, int programmerId)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateTransferKeyAfterInitSent(connect, keySystemName, stationId, programmerId);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        /// <summary>
        /// The access right is named by its int id, and the station and programmer ids go along
        /// with it.
        /// </summary>
        public void UpdateUserKeyAfterAccessRightSent(int accessRightId, int stationId, int programmerId)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateUserKeyAfterAccessRightSent(connect, accessRightId, stationId, programmerId);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        /// <summary>
        /// Takes only the access right id, with no station or programmer id, unlike
        /// UpdateUserKeyAfterAccessRightSent above.
        /// </summary>
        public void UpdateNormalUserKeyAfterAccessRightSent(int ARId)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateNormalUserKeyAfterAccessRightSent(connect, ARId);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        public void UpdateUKeyAfterDeletedAR(int accessRightId, int stationId, int programmerId)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateUKeyAfterDeletedAR(connect, accessRightId, stationId, programmerId);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        /// <summary>
        /// programmerId is a long here, as in UpdateTransferKeyLogs, while the station id stays an
        /// int. The log text is passed through unparsed.
        /// </summary>
        public void UpdateUserKeyAccessLogs(byte[] keySysName, int stationId,
            long programmerId, string strKeyLogs)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateUserKeyAccessLogs(connect, keySysName, stationId, programmerId, strKeyLogs);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        // For new online download
        public byte[] GetSystemPasswordNew(int ClientId)
        {
            // There is no try/catch here. Any exception, including a BusinessException, reaches
            // the caller without being logged or rebuilt.
            string connect = ConfigurationManager.AppSettings["ConnectString"];

            // If is does not found directly, it will throw exception
            CommandsManager cmd = new CommandsManager();
            byte[] result = cmd.GetSystemPasswordNew(connect, ClientId);
            return result;
        }

        public byte[] GetSystemPassword(string hostNameOrCpuId, string macAddrOrHddId, bool isCheckCpuID)
        {
            // hostNameOrCpuId and macAddrOrHddId identify the machine. isCheckCpuID is passed on
            // with them and is not read in this method.
            string connect = ConfigurationManager.AppSettings["ConnectString"];

            // Get Language and InputLanguageType for handling connect exception
            string language = ConfigurationManager.AppSettings["Language"].ToString();
            // These reads sit outside the try. AppSettings returns null for a missing key, so a
            // missing Language, InputLanguageType or MultiLanguage entry makes ToString throw a
            // NullReferenceException before the database is reached.
            string inputLanguageType = ConfigurationManager.AppSettings["InputLanguageType"].ToString();
            string lang1 = ConfigurationManager.AppSettings["MultiLanguageLang1"].ToString();
            string lang2 = ConfigurationManager.AppSettings["MultiLanguageLang2"].ToString();
            // Because SqlException is caught before the general Exception clause, database errors
            // take the exit path below rather than being logged and rethrown. A BusinessException
            // is still rebuilt first.
            try
            {
                CommandsManager cmd = new CommandsManager();
                return cmd.GetSystemPassword(connect, hostNameOrCpuId, macAddrOrHddId, isCheckCpuID);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (SqlException e)
            {
                string message = string.Empty;
                // Only the exact, case-sensitive value "single" gives one message in the default
                // language. Any other value, including "Single" or a missing-but-empty one, builds
                // two lines: lang1's text, a newline, then lang2's text.
                if (inputLanguageType == "single")
                {
                    message = Messages.GetMessageByKey("connectException");
                }
                else
                {
                    message = string.Format("{0}\n{1}",
                        Messages.GetMessageByKey(lang1, "connectException"),
                        Messages.GetMessageByKey(lang2, "connectException"));
                }
                // The message box is modal, so this thread waits until the user closes it, and
                // only then is the error logged.
                System.Windows.MessageBox.Show(message, "iAMSConnect", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                Logger.Write(e.Message);
                // Environment.Exit(0) ends the whole process with exit code 0, so callers never
                // get a SqlException from this method. The return below exists only because the
                // compiler does not treat Exit as never returning.
                System.Environment.Exit(0);
                return null;
            }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        /// <summary>
        /// Takes the same machine identifiers as GetSystemPassword. A SqlException here follows the
        /// ordinary log-and-rethrow path instead of ending the process.
        /// </summary>
        public Dictionary<string, string> GetSystemSettings(string hostNameOrCpuId, string macAddrOrHddId, bool isCheckCpuID)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                return cmd.GetSystemSettings(connect, hostNameOrCpuId, macAddrOrHddId, isCheckCpuID);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        public Dormenia.Common.Entities.KeyInformation GetKeyDetailInfo(string keyType, byte[] systemName)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                // The KeyInformation object comes straight from CommandsManager and is not checked
                // or copied here.
                return cmd.GetKeyDetailInfo(connect, keyType, systemName);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        /// <summary>
        /// The logs string is forwarded untouched, and no parsing or validation happens in this
        /// method.
        /// </summary>
        public void UpdateTransferKeyLogs(byte[] keySysName, int stationId, long programmerId, string xmlTransferKeyLogs)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateTransferKeyLogs(connect, keySysName, stationId, programmerId, xmlTransferKeyLogs);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        public bool IsPendingDeleteKey(string keyType, byte[] keySysName)
        {
            // false is only a starting value. Any failure throws before the return, so a false
            // result never stands for a failed query.
            bool isPendingDeleteKey = false;

            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                isPendingDeleteKey = cmd.IsPendingDeleteKey(connect, keyType, keySysName);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }

            return isPendingDeleteKey;
        }

        public void UpdateKeyLastSeen(string keyType, byte[] keySysName)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateKeyLastSeen(connect, keyType, keySysName);
                // This line runs only after the update returns, so a logged success means the call
                // did not throw.
                Logger.WriteCommand("EncoderManager:updatekeyLastseen(): succeed.");
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        /// <summary>
        /// The battery status is a single byte and the version is a string, both passed through
        /// unchecked.
        /// </summary>
        public void UpdateKeyBatteryStatusAndVersion(string keyType, byte[] keySysName, byte keyBatteryStatus, string keyVersion)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateKeyBatteryStatusAndVersion(connect, keyType, keySysName, keyBatteryStatus, keyVersion);
                Logger.WriteCommand("EncoderManager:UpdateKeyBatteryStatusAndVersion(): succeed.");
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        /// <summary>
        /// Get black list locks
        /// </summary>
        /// <returns>List of locks.</returns>
        public Dictionary<string, BlackLock> GetBlackListLocks()
        {
            // As with the lock lists, the placeholder is replaced by the CommandsManager result.
            // Entries are keyed by string.
            Dictionary<string, BlackLock> hashResult = new Dictionary<string, BlackLock>();
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                hashResult = cmd.GetBlackListLocks(connect);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }

            return hashResult;
        }

        /// <summary>
        /// Uses the same argument and result shape as GetKeyRenewAccessRights below, keyed by int,
        /// and differs only in the CommandsManager method it reaches.
        /// </summary>
        public Dictionary<int, AccessRight> GetKeyRenewAccessRightsForIP(byte[] keySysName)
        {
            Dictionary<int, AccessRight> dict = new Dictionary<int, AccessRight>();

            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                dict = cmd.GetKeyRenewAccessRightsForIP(connect, keySysName);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }

            return dict;
        }

        public Dictionary<int, AccessRight> GetKeyRenewAccessRights(byte[] keySysName)
        {
            Dictionary<int, AccessRight> dict = new Dictionary<int, AccessRight>();

            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                dict = cmd.GetKeyRenewAccessRights(connect, keySysName);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }

            return dict;
        }

        /// <summary>
        /// The list goes through as given. An empty or null list is not checked here.
        /// </summary>
        public void UpdateRenewAccessRights(List<AccessRight> rights)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateRenewAccessRights(connect, rights);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        /// <summary>
        /// The false default is overwritten on success, and on failure the method throws, as in
        /// IsPendingDeleteKey.
        /// </summary>
        public bool IsPendingRenewableKey(byte[] keySysName)
        {
            bool ret = false;

            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                ret = cmd.IsPendingRenewableKey(connect, keySysName);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }

            return ret;
        }

        /// <summary>
        /// The empty dictionary is replaced by the CommandsManager result, keyed by int like the
        /// renew variants.
        /// </summary>
        public Dictionary<int, AccessRight> GetKeyUpdatedAccessRights(byte[] keySysName)
        {
            Dictionary<int, AccessRight> dict = new Dictionary<int, AccessRight>();

            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                dict = cmd.GetKeyUpdatedAccessRights(connect, keySysName);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }

            return dict;
        }

        public DateTime GetUTCDateInServer()
        {
            // UtcNow is only a starting value. Success overwrites it with the server's time and
            // failure throws, so the local clock never reaches the caller.
            DateTime serverTimeUTC = DateTime.UtcNow;
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                serverTimeUTC = cmd.GetUTCDateTimeInServer(connect);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
            return serverTimeUTC;
        }

        public bool ValidateDatabase()
        {
            bool ret = false;
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                // Errors here are logged and rethrown, so a false result means only that the check
                // itself returned false.
                ret = cmd.ValidateDatabase(connect);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
            return ret;
        }

        /// <summary>
        /// Unlike ValidateDatabase just above, there is no try/catch, so any exception reaches the
        /// caller unlogged and not rebuilt.
        /// </summary>
        public bool IsValidDatabase()
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            CommandsManager cmd = new CommandsManager();
            return cmd.IsValidDatabase(connect);
        }

        /// <summary>
        /// The pending, offline and MAC address values are each one string, forwarded without
        /// checks.
        /// </summary>
        public void UpdateIPEncoderStatus(string pendingIps, string offlineIps, string macAddresses)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateIPEncoderStatus(connect, pendingIps, offlineIps, macAddresses);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        /// <summary>
        /// A USB encoder is named by its host name, and isOnline gives its new state.
        /// </summary>
        public void UpdateUsbEncoderStatus(string hostname, bool isOnline, string macAddress)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateUsbEncoderStatus(connect, hostname, isOnline, macAddress);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        public void UpdateLoginStatus(int UserId,Boolean isLogin,Boolean start)
        {

            string connect = ConfigurationManager.AppSettings["ConnectString"];
            // This method catches only the general Exception and rethrows it. Nothing is logged,
            // and a BusinessException is not rebuilt as it is elsewhere in this class.
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateLoggedInStatus(connect,UserId,isLogin,start);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        
        }

        /// <summary>
        /// Unlike UpdateKeyLastSeen, this skips CommandsManager, runs its own SQL, takes no key
        /// type, and has no catch clauses, so a SqlException reaches the caller unlogged.
        /// </summary>
        public void UpdateLastSeen(byte[] keySysName)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            // The using block disposes the connection when the block ends, even if ExecuteNonQuery
            // throws.
            using (SqlConnection sqlConnection = new SqlConnection(connect))
            {
                // CONVERT turns the parameter into exactly five bytes before the comparison, so a
                // name of another length is padded or cut first. CURRENT_TIMESTAMP uses the
                // database server's clock, not this machine's. Every keys row with a matching
                // systemName is updated.
                string sqlStr = "update keys set lastseen = Current_Timestamp where systemName = CONVERT(binary(5), @systemName)";
                SqlCommand sqlCommand = new SqlCommand(sqlStr, sqlConnection);
                sqlCommand.CommandType = CommandType.Text;
                // The byte array is sent as a VarBinary parameter, so its value never becomes part
                // of the SQL text.
                sqlCommand.Parameters.Add("@systemName", SqlDbType.VarBinary).Value = keySysName;
                // The connection opens just before the single statement runs and stays open only
                // for it.
                sqlConnection.Open();
                sqlCommand.ExecuteNonQuery();
            }
        }

        public List<string> GetProcedureParameters(string procedureName)
        {
            List<string> parameters = new List<string>();

            return parameters;
        }

        #region For Online Download

        /// <summary>
        /// The four ref arguments go straight through to CommandsManager, so the caller reads the
        /// delete, renew and update flags and the server time from its own variables afterward. C#
        /// requires those variables to be assigned before the call.
        /// </summary>
        public void GetUserKeyStatusInfo(string keyType, byte[] keySysName,
            ref bool isDeleteKey, ref bool isRenewKey, ref bool isUpdateKey, ref DateTime serverTime)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.GetUserKeyStatusInfo(connect, keyType, keySysName, ref isDeleteKey, ref isRenewKey,
                    ref isUpdateKey, ref serverTime);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        /// <summary>
        /// One call carries the battery status, version, station and programmer ids and the access
        /// log text for the same key.
        /// </summary>
        public void DownloadUserKeyStatusInfoToDB(string keyType, byte[] keySysName, byte keyBatteryStatus,
            string keyVersion, int stationId, int programmerId, string accesslogs)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.DownloadUserKeyStatusInfoToDB(connect, keyType, keySysName, keyBatteryStatus,
                    keyVersion, stationId, programmerId, accesslogs);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        /// <summary>
        /// The edited rights list is forwarded as given, with no empty or null check.
        /// </summary>
        public void UpdateEditedAccessRights(List<AccessRight> rights)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateEditedAccessRights(connect, rights);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        #endregion

        #region DeviceOnlineOfflineStatus

        public void UpdateDeviceOnlineOfflineStatus(EnumDeviceType deviceType, EnumDeviceStatus deviceStatus, ProgrammerInformation encoderInfo, KeyInformation keyInfo, long progId)
        {
            // recordID stays 0 unless an online path fills it through the ref argument. Device
            // types that match neither branch below do nothing.
            int recordID = 0;
            // The class keeps no instance state, so calling through this new instance acts the
            // same as calling on this one. DeviceRealStateId is static and shared either way.
            EncoderManager em = new EncoderManager();

            // This range test depends on the numeric order of EnumDeviceType. Every value between
            // UsbProgrammer and MoPro counts as an encoder, so adding or reordering enum
            // members changes which devices take this branch.
            if (deviceType >= EnumDeviceType.UsbProgrammer && deviceType <= EnumDeviceType.MoPro)//CotypeEncoder
            {
                // A null encoderInfo makes the encoder branch do nothing, without an error.
                if (encoderInfo != null)
                {
                    if (deviceStatus == EnumDeviceStatus.Online)
                    {
                        // For an encoder, the same device type value is passed as both the device
                        // type and the programmer type.
                        em.UpdateDeviceOnlineStatus(encoderInfo.ProgrammerID, (byte)deviceType, (byte)deviceType,
                            encoderInfo.ProgrammerName, progId, ref recordID);
                        // The new record id is kept in two places. For example, record 42 sets
                        // encoderInfo.DeviceStatusLogID to 42 and DeviceRealStateId to 42. A later
                        // parameterless UpdateDeviceOfflineStatus closes 42 and sets the static
                        // back to 0.
                        encoderInfo.DeviceStatusLogID = recordID;
                        DeviceRealStateId = recordID;
                    }
                    else
                    {
                        // The record is closed only when a positive id shows one was opened.
                        // Neither encoderInfo.DeviceStatusLogID nor DeviceRealStateId is cleared
                        // afterward.
                        if (encoderInfo.DeviceStatusLogID > 0)
                        {
                            em.UpdateDeviceOfflineStatus(encoderInfo.DeviceStatusLogID);
                        }
                    }
                }
            }
            else if (deviceType == EnumDeviceType.UserKey || deviceType == EnumDeviceType.TransferKey)//LockProgrammerCotypeKey
            {
                // Only keyInfo is null-checked, but the online call below also reads
                // encoderInfo.ProgrammerType and ProgrammerName, so encoderInfo must be non-null
                // on that path. Keys never touch DeviceRealStateId.
                if (keyInfo != null)
                {
                    if (deviceStatus == EnumDeviceStatus.Online)
                    {
                        // The record uses the key's id and device type, combined with the
                        // programmer type and name of the encoder that read the key.
                        em.UpdateDeviceOnlineStatus(keyInfo.KeyID, (byte)deviceType, (byte)encoderInfo.ProgrammerType,
                            encoderInfo.ProgrammerName, progId, ref recordID);
                        keyInfo.DeviceStatusLogID = recordID;
                    }
                    else
                    {
                        // The positive guard works as in the encoder branch, and
                        // keyInfo.DeviceStatusLogID is left unchanged after closing.
                        if (keyInfo.DeviceStatusLogID > 0)
                        {
                            em.UpdateDeviceOfflineStatus(keyInfo.DeviceStatusLogID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The user id comes from the static Login.LoggedInUserId, so it must be set before this is
        /// called.
        /// </summary>
        public void WriteUpdateProgId(long progId)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.writeUpdateProgId(connect, progId, Login.LoggedInUserId);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        public Boolean CheckIfExistingProg(long progId)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                // The result is returned from inside the try. Both catch clauses throw, so no
                // return is needed after them.
                return cmd.CheckProgId(connect, progId);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        /// <summary>
        /// Login.ClientId and Login.LoggedInUserId are added to the arguments. The id of the new
        /// status record comes back through recordID.
        /// </summary>
        public void UpdateDeviceOnlineStatus(int deviceID, byte deviceType, byte programmerType,
            string programmerName, long programmerId, ref int recordID)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateDeviceOnlineStatus(connect, deviceID, deviceType, programmerType,
                    programmerName, programmerId, ref recordID, Login.ClientId, Login.LoggedInUserId);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        public void UpdateDeviceOfflineStatus()
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            // When no encoder record is open, the call does nothing and does not touch the
            // database.
            if (DeviceRealStateId > 0)
            {
                try
                {
                    CommandsManager cmd = new CommandsManager();
                    cmd.UpdateDeviceOfflineStatus(connect, DeviceRealStateId);
                    // The reset happens only after a successful update. If the update throws, the
                    // id is kept, so a later call tries to close the same record again.
                    DeviceRealStateId = 0;
                }
                catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
                catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
            }
        }

        /// <summary>
        /// This overload has no positive-id guard and leaves DeviceRealStateId alone. In this
        /// class, callers check DeviceStatusLogID &gt; 0 before using it.
        /// </summary>
        public void UpdateDeviceOfflineStatus(int recordID)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.UpdateDeviceOfflineStatus(connect, recordID);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }
        #endregion

        public void WriteLogfileException()
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                // The only data sent are the current user and client ids from Login.
                cmd.writeLogFileException(connect, Login.LoggedInUserId, Login.ClientId);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }

        /// <summary>
        /// The lock is named by a string here, not by bytes as in UpdateLockStatusAfterInitilized.
        /// Login.isLockInit is not changed.
        /// </summary>
        public void SetLockInitFailed(string InitializedLockSysname)
        {
            string connect = ConfigurationManager.AppSettings["ConnectString"];
            try
            {
                CommandsManager cmd = new CommandsManager();
                cmd.SetLockInitFailed(connect, InitializedLockSysname, Login.LoggedInUserId, Login.ClientId);
            }
            catch (BusinessException ex) { throw FunctionFactory.CreateBusinessException(ex); }
            catch (Exception ex) { Logger.Write(ex.Message); throw ex; }
        }
    }
}
