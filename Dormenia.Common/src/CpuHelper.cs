/*
 * Reads processor IDs from WMI's win32_processor class, either the first non-empty one or all
 * distinct ones, with spaces stripped; any exception is logged via Logger.Write and turns into an
 * empty result.
 */
using System.Collections.Generic;
using System.Windows;
using System.Management; 

namespace Dormenia.Common
{
    public class CpuHelper
    {
        public static string GetCupID()
        {
            try
            {
                // CPU SerialNo could not get
                string processId = string.Empty;
                ManagementClass mc = new ManagementClass("win32_processor");
                ManagementObjectCollection moc = mc.GetInstances();

                foreach (ManagementObject mo in moc)
                {
                    if (mo.Properties["processorid"] != null)
                    {
                        // If the property exists but its value is null, ToString throws and the
                        // catch below returns an empty string.
                        processId = mo.Properties["processorid"].Value.ToString().Replace(" ", "").Trim();
                    }

                    // A blank ID moves on to the next processor; the first non-empty one ends the
                    // loop.
                    if (string.IsNullOrEmpty(processId)) { continue; }
                    break;
                }

                return processId;
            }
            catch (System.Exception ex)
            {
                Logger.Write("Failed to get CPU ID becuase of an exception. " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Unlike GetCupID, collects IDs from every processor instance in enumeration order.
        /// </summary>
        public static List<string> GetCupIDs()
        {
            List<string> processIds = new List<string>();
            
            try
            {
                // CPU SerialNo could not get
                ManagementClass mc = new ManagementClass("win32_processor");
                ManagementObjectCollection moc = mc.GetInstances();

                foreach (ManagementObject mo in moc)
                {
                    string processId = string.Empty;
                    if (mo.Properties["processorid"] != null)
                    {
                        processId = mo.Properties["processorid"].Value.ToString().Replace(" ", "").Trim();
                    }

                    if (!string.IsNullOrEmpty(processId))
                    {
                        // Contains keeps each ID once, so identical IDs from several processors
                        // produce a single entry.
                        if (processIds != null && ! processIds.Contains(processId))
                        {
                            processIds.Add(processId);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // IDs gathered before the failure are dropped; callers get an empty list, never
                // null.
                processIds = new List<string>();
                Logger.Write("Failed to get CPU ID becuase of an exception. " + ex.Message);
            }

            return processIds;
        }
    }
}
