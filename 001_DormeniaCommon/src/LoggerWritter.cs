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
    }
}
