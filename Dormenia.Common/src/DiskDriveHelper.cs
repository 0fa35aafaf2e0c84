/*
 * Reads hard-disk serial numbers from WMI's Win32_DiskDrive class, returning either the first
 * non-empty serial or every distinct one with spaces removed; exceptions are logged and yield an
 * empty string or an empty list.
 */
using System.Windows;
using System.Collections.Generic;
using System.Management; 

namespace Dormenia.Common
{
    public class DiskDriveHelper
    {
        public static string GetHddSerialNumber()
        {
            try
            {
                ManagementClass driveInfo = new ManagementClass("Win32_DiskDrive");
                ManagementObjectCollection driveInfoCollection = driveInfo.GetInstances();

                string serial = string.Empty;
                foreach (ManagementObject mo in driveInfoCollection)
                {
                    if (mo.Properties["SerialNumber"] != null)
                    {
                        // A null SerialNumber value makes ToString throw, which the catch turns
                        // into an empty string.
                        serial = mo.Properties["SerialNumber"].Value.ToString().Replace(" ", "").Trim();
                    }
                    // serial is not reset between drives, but the loop stops at the first
                    // non-empty value, so it holds that drive's serial.
                    if (!string.IsNullOrEmpty(serial)) { break; }
                }
                return serial;
            }
            catch (System.Exception ex)
            {
                Logger.Write("Failed to get Hard Disk Serial Number becuase of an exception. " + ex.Message);
                return string.Empty;
            }
        }

        public static List<string> GetHddSerialNumbers()
        {
            List<string> serials = new List<string>();
            try
            {
                ManagementClass driveInfo = new ManagementClass("Win32_DiskDrive");
                ManagementObjectCollection driveInfoCollection = driveInfo.GetInstances();
                foreach (ManagementObject mo in driveInfoCollection)
                {
                    // Fresh for each drive, so a drive without a serial cannot repeat the previous
                    // drive's value.
                    string serial = string.Empty;
                    if (mo.Properties["SerialNumber"] != null)
                    {
                        serial = mo.Properties["SerialNumber"].Value.ToString().Replace(" ", "").Trim();
                    }
                    if (! string.IsNullOrEmpty(serial))
                    {
                        if(serials != null)
                        {
                            // Duplicate serials are added once; order follows WMI enumeration.
                            if (!serials.Contains(serial))
                            {
                                serials.Add(serial);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Write("Failed to get Hard Disk Serial Number becuase of an exception. " + ex.Message);
                // Partial results are dropped on any exception, so the caller sees an empty list
                // rather than null.
                serials = new List<string>();
            }
            return serials;
        }
    }
}
