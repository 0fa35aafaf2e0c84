using System;
using System.Configuration;

namespace Dormenia.Common
{
    public class LoggerWritter
    {
        public static object AsynObj = new object();

        /// <summary>
        /// Sensitive messages are written only when BuildType is "debug". BuildType must exist in
        /// appSettings or this throws.
        /// </summary>
        public static void WriteLine(string msg, bool isSensitiveInfo)
        {
            lock (AsynObj)
            {
                string buildType = ConfigurationManager.AppSettings["BuildType"].ToLower().Trim();

                //if sensitive info only print in debug mode
                if (!isSensitiveInfo || (isSensitiveInfo && buildType == "debug"))
                {
                    Action<string> WriteLogFile = new Action<string>(Logger.Write);
                    WriteLogFile(msg);
                }
            }
        }

        /// <summary>
        /// The same as WriteLine; the CyvaNex push notification service logs through it.
        /// </summary>
        public static void WriteLineForWinService(string msg, bool isSensitiveInfo)
        {
            WriteLine(msg, isSensitiveInfo);
        }

        /// <summary>
        /// Writes through Logger.WriteCommand, so only when LoggerWorkMode is "debug". The callers
        /// pass 1 as logType; it does not change what is written.
        /// </summary>
        public static void WriteCommand(string msg, int logType)
        {
            Logger.WriteCommand(msg);
        }
    }
}
