/*
 * Appends plain-text log entries to one file per day and, for business exceptions, adds error
 * details read from SQL Server. GetLogFileName finds and creates the day's file on every call,
 * under Log\yyyyMM below C:\iAMSConnect\Latest when drive C: is listed, or below the application
 * base directory if that setup throws. Write and WriteCommand append to that file under one shared
 * lock. Write(BusinessException) formats the exception chain plus the row usp_getDBErrorLog
 * returns for its ErrorIndex, then hands the text to Write(string). FilePrefix is static shared
 * state that names every later file; isLogDirectoryCreated and showBalloon work on their own.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Management;


namespace Dormenia.Common
{
    using System;
    using System.Configuration;
    using System.Data.SqlClient;
    using System.Windows.Forms;

    using System.Data;
    using System.Drawing;

    public class Logger
    {
        #region Private Variable Declaration

        private static string FileNamePrefix = string.Empty;
        /// <summary>
        /// Serialises appends from Write and WriteCommand within this process; it does not cover
        /// GetLogFileName, which runs before the lock is taken.
        /// </summary>
        private static object lockObj = new object();

        private static string GetErrorCommand = "usp_getDBErrorLog";

        private static string seperator = "---------------------------------------------------------------------------";
        private static string LoggerWorkMode = string.Empty;
        private static bool logFailureWritten = false;

        #endregion

        /// <summary>
        /// A change affects only names built afterwards; with prefix "Svc" the file name is "Svc"
        /// followed by the year, two-digit month and two-digit day, then ".txt".
        /// </summary>
        public static string FilePrefix
        {
            get
            {
                return Logger.FileNamePrefix;
            }
            set
            {
                Logger.FileNamePrefix = value;
            }
        }

        /// <summary>
        /// Writes only when the LoggerWorkMode app setting equals "debug" in any casing; the text
        /// goes out raw with a trailing newline, without the time and separators that Write adds.
        /// </summary>
        public static void WriteCommand(string log)
        {
            string config = ConfigurationManager.AppSettings["LoggerWorkMode"];
            if (config != null && config.ToLower() == "debug")
            {
                string logFileName = GetLogFileName();
                // GetLogFileName returns "" when the file could not be created, and that skips the
                // write.
                if (logFileName != "")
                {
                    lock (lockObj)
                    {
                        // Unlike Write, nothing here catches I/O exceptions, so a locked or
                        // unwritable file throws to the caller.
                        StreamWriter sw = File.AppendText(logFileName);
                        sw.Write(log);
                        sw.WriteLine();
                        sw.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Each entry is a separator line, the local time, the text and another separator; every
        /// exception, including one from the file lookup, is swallowed, so logging never fails the
        /// caller.
        /// </summary>
        public static void Write(string LogText)
        {

            #region
            try
            {
                string logFile = GetLogFileName();
                if (logFile != "")
                {
                    StringBuilder log = new StringBuilder();
                    log.AppendLine(seperator);
                    log.AppendLine("Log Time:" + System.DateTime.Now.ToString());
                    log.AppendLine("Log Context:" + LogText);
                    log.AppendLine(seperator);
                    string newValue = log.ToString();

                    lock (lockObj)
                    {

                        StreamWriter sw = File.AppendText(logFile);
                        sw.Write(newValue);
                        sw.Close();
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                GC.Collect();
            }

            #endregion
        }

        /// <summary>
        /// Logs the exception ID and message, then the inner exception and its own inner exception
        /// with their stack traces, then the database error row. GetErrorDetailInfo can throw, so
        /// the text collected so far is written before the exception is rethrown.
        /// </summary>
        public static void Write(BusinessException ex)
        {

            try
            {
                StringBuilder log = new StringBuilder();
                log.AppendLine("Log ExID:" + ex.ID);
                log.AppendLine("Log ExMsg:" + ex.ExceptionMessage);
                if (ex.InnerExcept != null)
                {
                    log.AppendLine("Log InnerEx:" + ex.InnerExcept.ToString());
                    log.AppendLine("Log Trace:" + ex.InnerExcept.StackTrace);
                    if (ex.InnerExcept.InnerException != null)
                    {
                        log.AppendLine("Log InnerEx's InnerException:" + ex.InnerExcept.InnerException.ToString());
                        log.AppendLine("Log InnerEx's InnerException StackTrace:" + ex.InnerExcept.InnerException.StackTrace.ToString());
                    }
                }

                string str = log.ToString();

                string errStr;
                try
                {
                    // ErrorIndex is sent as the @errorId parameter of usp_getDBErrorLog; a
                    // SqlException while opening or executing arrives here wrapped as
                    // BusinessException 1100.
                    errStr = GetErrorDetailInfo(ex.ErrorIndex);
                }
                catch
                {
                    // Keeps the exception text in the log even when the error lookup fails.
                    Write(str);
                    throw;
                }
                str += errStr;
                Write(str);
            }
            catch (BusinessException ex1)
            {
                throw ex1;
            }
            catch (Exception ex2)
            {
                throw ex2;
            }
        }

        /// <summary>
        /// Returns the full path of today's log file, creating its directory and an empty file if
        /// they are missing, or "" when the file cannot be created.
        /// </summary>
        public static string GetLogFileName()
        {
            string fileName = string.Empty;
            // Holds the year followed by the month padded to two digits, so month 3 ends in "03";
            // it names the monthly folder and begins the daily file name.
            string year = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString().PadLeft(2, '0');
             string rootPath = string.Empty;
            string filePath = string.Empty;
            string fullFileName = string.Empty;

            DriveInfo[] allDrives;
            allDrives = System.IO.DriveInfo.GetDrives();

            bool isDdrive = isDriveExists(allDrives, "d:\\");
            isDdrive = false;

            bool isCdrive = isDriveExists(allDrives, "c:\\");

            try
            {
                if (isDdrive)
                {
                    rootPath = "D:\\iAMSConnect\\Latest";
                }
                else if (isCdrive)
                {
                    rootPath = "C:\\iAMSConnect\\Latest";
                }

                // If neither drive is listed, rootPath stays empty and the path becomes
                // "\Log\yyyyMM", rooted on the current drive.
                filePath = string.Format("{0}\\{1}\\{2}", rootPath, "Log", year);
                fullFileName = FileNamePrefix + year + DateTime.Now.Day.ToString().PadLeft(2, '0') + ".txt";

                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }
            }
            catch 
            {
                // Runs when anything in the first attempt throws, and builds the same layout under
                // the application's base directory.
                rootPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                filePath = string.Format("{0}\\{1}\\{2}", rootPath, "Log", year);
                fullFileName = FileNamePrefix + year + DateTime.Now.Day.ToString().PadLeft(2, '0') + ".txt";

                try
                {
                    if (!Directory.Exists(filePath))
                    {
                        Directory.CreateDirectory(filePath);
                    }
                }
                catch (Exception)
                {
                    fileName = "";
                }
            }

            fileName = filePath + "\\" + fullFileName;

            try
            {
                // If this create fails, for example on a permission error, the method returns ""
                // and callers skip writing.
                if (!File.Exists(fileName))
                {
                    FileStream fs = File.Create(fileName);
                    fs.Close();
                }
            }
            catch 
            {
                fileName = "";
            }

            return fileName;
        }

        /// <summary>
        /// Uses the same path rules as GetLogFileName, trying D: first and then C:, and returns
        /// true when the Log\yyyyMM directory exists or was created; it creates no file.
        /// </summary>
        public static bool isLogDirectoryCreated()
        {
            string fileName = string.Empty;
            string year = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString().PadLeft(2, '0');
            string rootPath = string.Empty;
            string filePath = string.Empty;
            string fullFileName = string.Empty;

            DriveInfo[] allDrives;
            allDrives = System.IO.DriveInfo.GetDrives();

            bool isDdrive = isDriveExists(allDrives, "d:\\");
            bool isCdrive = isDriveExists(allDrives, "c:\\");

            try
            {
                if (isDdrive)
                {
                    rootPath = "D:\\iAMSConnect\\Latest";
                }
                else if(isCdrive)
                {
                    rootPath = "C:\\iAMSConnect\\Latest";
                }

                filePath = string.Format("{0}\\{1}\\{2}", rootPath, "Log", year);
                fullFileName = FileNamePrefix + year + DateTime.Now.Day.ToString().PadLeft(2, '0') + ".txt";

                // A failing CreateDirectory returns false at once; only exceptions thrown outside
                // this inner try reach the application-base fallback.
                if (!Directory.Exists(filePath))
                {
                    try
                    {
                        Directory.CreateDirectory(filePath);
                        return true;
                    }
                    catch 
                    {
                        return false;
                    }
                }
                else 
                {
                    return true;
                }

            }
            catch 
            {
                rootPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                filePath = string.Format("{0}\\{1}\\{2}", rootPath, "Log", year);
                fullFileName = FileNamePrefix + year + DateTime.Now.Day.ToString().PadLeft(2, '0') + ".txt";

                try
                {
                    if (!Directory.Exists(filePath))
                    {
                        Directory.CreateDirectory(filePath);
                        return true;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Each call creates a new tray icon, loads its image from a path relative to the current
        /// directory and asks for a 400 millisecond balloon; a null title or body keeps the
        /// NotifyIcon defaults.
        /// </summary>
        public static void showBalloon(string title, string body)
        {
            NotifyIcon oBalloonHelp = new NotifyIcon();
            oBalloonHelp.Visible = true;
            if (title != null)
                oBalloonHelp.BalloonTipTitle = title;
            if (body != null)
                oBalloonHelp.BalloonTipText = body;
            if (oBalloonHelp.Icon == null)
            {
                oBalloonHelp.Icon = new Icon(@"resources\images\DormeniaXconnect_icon.ico", 40, 40);
                oBalloonHelp.ShowBalloonTip(400);
            }
            // The tray icon is disposed once the balloon is closed or clicked.
            if (oBalloonHelp.Icon != null)
            {
                oBalloonHelp.BalloonTipClosed += delegate { oBalloonHelp.Dispose(); };
                oBalloonHelp.BalloonTipClicked += delegate { oBalloonHelp.Dispose(); };
            }
        }

        /// <summary>
        /// Matches case-insensitively by substring against each drive's text form, which is its
        /// root name such as "C:\", so passing "c:\" finds drive C:.
        /// </summary>
        public static bool isDriveExists(DriveInfo[] driveArr, string drive)
        {
            bool isExists = false;

            for (int i = 0; i < driveArr.Length; i++)
            {
                if (driveArr[i].ToString().IndexOf(drive,StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    isExists = true;
                    break;
                }
            }

            return isExists;
        }


        #region Error Private Function Declaration

        /// <summary>
        /// Reads only the first row returned by usp_getDBErrorLog and writes five of its columns as
        /// name:value lines; with no row the result is "". The connection string comes from the
        /// ConnectString app setting, and the reader is closed before the using block closes the
        /// connection.
        /// </summary>
        private static string GetErrorDetailInfo(int errorIndex)
        {
            string log = string.Empty;

            StringBuilder erroLog = new StringBuilder();

            string LogStatusList = ConfigurationManager.AppSettings["ConnectString"];

            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@errorId", errorIndex));


            using (SqlConnection connect = new SqlConnection(LogStatusList))
            {
                // ExecuteDataReader opens this connection itself, so it has to be passed in
                // closed; opening an already open connection throws.
                SqlDataReader reader = ExecuteDataReader(connect, GetErrorCommand, System.Data.CommandType.StoredProcedure, parameters);

                if (reader.Read())
                {
                    erroLog.AppendLine("ErrorNumber:" + FunctionFactory.NullToEmpty(reader["ErrorNumber"]));
                    erroLog.AppendLine("ErrorSeverity:" + FunctionFactory.NullToEmpty(reader["ErrorSeverity"]));
                    erroLog.AppendLine("ErrorState:" + FunctionFactory.NullToEmpty(reader["ErrorState"]));
                    erroLog.AppendLine("ErrorProcedure:" + FunctionFactory.NullToEmpty(reader["ErrorProcedure"]));
                    erroLog.AppendLine("ErrorMessage:" + FunctionFactory.NullToEmpty(reader["ErrorMessage"]));
                }

                reader.Close();

                log = erroLog.ToString();
            }

            return log;

        }

        /// <summary>
        /// Opens the given connection and leaves both the connection and the returned reader for
        /// the caller to close; only a SqlException is turned into BusinessException 1100, with its
        /// text from Messages.GetMessageByKey.
        /// </summary>
        private static SqlDataReader ExecuteDataReader(SqlConnection connect, string cmdText, CommandType cmdType, List<SqlParameter> parameters)
        {
            SqlDataReader reader = null;
            try
            {
                SqlCommand cmd = new SqlCommand(cmdText);
                cmd.CommandType = cmdType;
                SetParameters(cmd, parameters);
                cmd.Connection = connect;
                connect.Open();
                reader = cmd.ExecuteReader();
            }
            catch (SqlException ex)
            {
                throw new BusinessException(1100, Messages.GetMessageByKey(1100), ex);
            }
            return reader;
        }

        /// <summary>
        /// Adds each parameter again by name and value through AddWithValue, so the SQL type is
        /// inferred from the value and not copied.
        /// </summary>
        private static void SetParameters(SqlCommand command, List<SqlParameter> parameters)
        {
            foreach (SqlParameter parameter in parameters)
            {
                command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
            }
        }

        #endregion
    }
}
