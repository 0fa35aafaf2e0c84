/*
 * Appends error reports to one text file per day, kept under the application's
 * ExceptionDetailsFile folder in a year folder and then a month-name folder. One overload takes an
 * Exception, copies its parts into the static fields and writes a framed block that holds those
 * fields followed by the full exception text. The other overload takes a plain string and writes
 * it behind a date and time prefix. Both overloads create any missing folders and the file before
 * appending, and both swallow failures raised inside their try block. Both need a current HTTP
 * request so that the virtual path can be mapped.
 */
using System;
using System.IO;
using System.Web;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ServiceModel.Channels;
using System.ServiceModel;

namespace EvmeRen.Class
{
    /// <summary>
    /// class to maintain error log
    /// </summary>
    public class ExceptionLogging
    {
        // Used to set url of web page from where error is generated
        private static String ErrorlineNo, Errormsg, extype, exurl, hostIp, ErrorLocation, HostAdd;

        // Function to send error log to text file
        public static void SendErrorToText(Exception ex)
        {
            var line = Environment.NewLine;
            string strPath = String.Empty;
            // These captures run before the try block, so a failure here reaches the caller
            // instead of being swallowed. Examples are a stack trace shorter than seven
            // characters, a null stack trace, or no current HTTP context. The seven characters
            // taken are the tail of the trace text, which is where the line-number text usually
            // ends.
            ErrorlineNo = ex.StackTrace.Substring(ex.StackTrace.Length - 7, 7);
            Errormsg = ex.GetType().Name.ToString();
            extype = ex.GetType().ToString();
            exurl = HttpContext.Current.Request.Url.ToString();
            ErrorLocation = ex.Message.ToString();
            try
            {
                DriveInfo[] alldrives = DriveInfo.GetDrives();
                bool anyDdrive = isDriveExists(alldrives, @"d:\");
                bool anyCdrive = isDriveExists(alldrives, @"c:\");
                strPath = HttpContext.Current.Server.MapPath("~/ExceptionDetailsFile/");

                if (!Directory.Exists(strPath))
                {
                    Directory.CreateDirectory(strPath);
                }
                // The year folder is checked and created before the month folder so that the
                // nested path exists one level at a time.
                if (!Directory.Exists(strPath + "/" + DateTime.Now.Year))
                {
                    Directory.CreateDirectory(strPath + "/" + DateTime.Now.Year);
                }
                // The "MMMM" format gives the full month name in the current culture, so folder
                // names change with the server's culture settings.
                string month = DateTime.Now.ToString("MMMM");
                if (!Directory.Exists(strPath + "/" + DateTime.Now.Year + "/" + month))
                {
                    Directory.CreateDirectory(strPath + "/" + DateTime.Now.Year + "/" + month);
                }
                // The path is mapped again with the year and month appended, giving the physical
                // month folder. The "dd-MM-yy" pattern then names the file with a two-digit day, a
                // two-digit month and a two-digit year joined by hyphens.
                strPath = HttpContext.Current.Server.MapPath(@"~/ExceptionDetailsFile/\" + DateTime.Now.Year + @"\" + month + @"\");
                strPath = strPath + DateTime.Today.ToString("dd-MM-yy") + ".txt";
                if (!File.Exists(strPath))
                {
                    // File.Create returns an open stream. Disposing it releases the handle so that
                    // AppendText below can open the same file.
                    File.Create(strPath).Dispose();
                }
                using (StreamWriter sw = File.AppendText(strPath))
                {
                    string logLine = "Log Written Date: " + DateTime.Now.ToString() + line +
                                     "Error Line No : " + ErrorlineNo + line +
                                     "Error Message: " + Errormsg + line +
                                     "Exception Type: " + extype + line +
                                     "Error Location : " + ErrorLocation + line +
                                     " Error Page Url: " + exurl + line +
                                     "User Host IP: " + hostIp + line;

                    // Each entry is written as a header line, the summary fields, the exception's
                    // full ToString output with its stack trace, an end marker and a blank line.
                    sw.WriteLine("-----------Exception Details on  " + DateTime.Now.ToString() + "-----------------");
                    sw.WriteLine(logLine);
                    sw.WriteLine(ex);
                    sw.WriteLine("--------------------------------*End*------------------------------------------");
                    sw.WriteLine(line);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception exc)
            {
                // The exception is swallowed, so a failed log write never interrupts the caller.
                exc.ToString();
            }
        }

        // Function to send string error log to text file
        public static void SendErrorToText(string ex)
        {
            string strPath = string.Empty;
            string line = Environment.NewLine;
            try
            {
                DriveInfo[] alldrives = DriveInfo.GetDrives();
                bool anyDdrive = isDriveExists(alldrives, @"d:\");
                bool anyCdrive = isDriveExists(alldrives, @"c:\");
                // The prefix uses the current culture's short date and long time, followed by "
                // ==> ", and is written in front of the message on the same line.
                var errorFile = DateTime.Now.ToShortDateString().ToString() + " "
                                      + DateTime.Now.ToLongTimeString().ToString()
                                      + " ==> ";
                strPath = HttpContext.Current.Server.MapPath("~/ExceptionDetailsFile/");

                if (!Directory.Exists(strPath))
                {
                    Directory.CreateDirectory(strPath);
                }
                if (!Directory.Exists(strPath + "/" + DateTime.Now.Year))
                {
                    Directory.CreateDirectory(strPath + "/" + DateTime.Now.Year);
                }
                string month = DateTime.Now.ToString("MMMM");
                if (!Directory.Exists(strPath + "/" + DateTime.Now.Year + "/" + month))
                {
                    Directory.CreateDirectory(strPath + "/" + DateTime.Now.Year + "/" + month);
                }
                strPath = HttpContext.Current.Server.MapPath(@"~/ExceptionDetailsFile/\" + DateTime.Now.Year + @"\" + month + @"\");
                strPath = strPath + DateTime.Today.ToString("dd-MM-yy") + ".txt";
                if (!File.Exists(strPath))
                {
                    File.Create(strPath).Dispose();
                }
                using (StreamWriter sw = File.AppendText(strPath))
                {
                    // Each message is one line followed by the end marker, with no blank line
                    // between entries.
                    sw.WriteLine(errorFile + ex);
                    sw.WriteLine("--------------------------------*End*------------------------------------------");
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception exc)
            {
                // The exception is swallowed, so a failed log write never interrupts the caller.
                exc.ToString();
            }
        }
        /// <summary>
        /// Returns true as soon as any drive's text form contains the given text, ignoring case.
        /// For example, "d:\" matches a drive that prints as "D:\". An empty array returns false.
        /// </summary>
        public static bool isDriveExists(System.IO.DriveInfo[] driveArr, string drive)
        {
            bool exists = false; //Initialize bool for return                       
            for (int i = 0; i < driveArr.Length; i++) // Note I am using < and not <=
            {
                if (driveArr[i].ToString().IndexOf(drive, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    exists = true; //if Drive driveArr[i] contains driveLetter bool must be true
                    break; //break and avoid  extra work
                }
            }
            return exists;
        }      
    }
}
