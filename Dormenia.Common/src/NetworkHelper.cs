/*
 * Reads this machine's network identity and formats IPv4 addresses as dotted strings. It can
 * return adapter MAC addresses, the host's IPv4 address, and the gateway and subnet mask of the
 * adapter that owns a given IPv4 address. MAC lookups query WMI Win32_NetworkAdapterConfiguration
 * and return dash-separated text. getLocalMac1 builds on getLocalMac and
 * StringUtil.stringToByteArray to produce raw bytes. The IP lookups resolve the machine's own host
 * name through DNS and take the first IPv4 entry. Every member is static and nothing is kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Management;
using System.Net;

namespace Dormenia.Common
{
    /// <summary>
    /// NetworkHelper是个有关网络助手
    /// </summary>
    public class NetworkHelper
    {
        public static string getLocalMac()
        {
            // Stays null when no returned adapter has a MacAddress value, and the method then
            // returns an empty string.
            string address = null;

            ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration where MACAddress != null");
            ManagementObjectCollection queryCol = query.Get();
            foreach (ManagementObject mo in queryCol)
            {
                if (mo["MacAddress"] != null)
                {
                    address = mo["MacAddress"].ToString();
                    // Only the first matching adapter in WMI enumeration order is used, so on a
                    // machine with several adapters the result follows that order.
                    break;
                }
            }

            // WMI reports colon-separated pairs, so "00:1A:2B:3C:4D:5E" is returned as
            // "00-1A-2B-3C-4D-5E".
            if (address != null)
                return address.Replace(":", "-");
            else
                return string.Empty;
        }

        /// <summary>
        /// 获取多个本地(请求登录)Mac Address集合链表
        /// </summary>
        public static List<string> getLocalMacs()
        {
            // When no adapter has a MAC this returns an empty list, not null. Otherwise it holds
            // one entry per adapter in WMI order, with duplicates kept.
            List<string> macs = new List<string>();
            ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration where MACAddress != null");
            ManagementObjectCollection queryCol = query.Get();
            string strMac = null;
            foreach (ManagementObject mo in queryCol)
            {
                if (mo["MacAddress"] != null)
                {
                    strMac = mo["MacAddress"].ToString();
                    strMac = strMac.Replace(":", "-");

                    macs.Add(strMac);
                }
            }
            return macs;
        }

        # region --

        /// <summary>
        /// 获取(本地)请求登录MAC的16进流(在加密接口使用)
        /// </summary>
        public static byte[] getLocalMac1()
        {
            byte[] Mac = null;
            string macs = getLocalMac();
            if (string.IsNullOrEmpty(macs))
                return null;
            else
            {
                // Removing the dashes leaves twelve hex digits, e.g. "00-1A-2B-3C-4D-5E" becomes
                // "001A2B3C4D5E" and then six bytes 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E.
                Mac = StringUtil.stringToByteArray(macs.Replace("-", ""));
                return Mac;
            }
        }
        # endregion
        /// <summary>
        /// 32位IP地址（无符号整数）转换成字符串形式IP地址
        /// </summary>
        public static string ConvertUInt32ToIP(UInt32 ip)
        {
            byte[] array = BitConverter.GetBytes(ip);

            return array[0] + "." + array[1] + "." + array[2] + "." + array[3];
        }

        /// <summary>
        /// 按网络字节顺序若干字节转换成字符串形式IP地址
        /// </summary>
        public static string ConvertNetworkOrderBytesToIP(byte[] ip)
        {
            // Only the first four bytes are read, with ip[0] as the leftmost octet. An array
            // shorter than four throws IndexOutOfRangeException.
            return ip[0] + "." + ip[1] + "." + ip[2] + "." + ip[3];
        }

        public static string GetLocalExternalIP()
        {
            string externalip = string.Empty;
            IPHostEntry HosyEntry = Dns.GetHostEntry((Dns.GetHostName()));
            foreach (IPAddress address in HosyEntry.AddressList)
            {
                // IPv6 entries are skipped and the first IPv4 entry wins. An empty string is
                // returned when the host resolves to no IPv4 address.
                if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    externalip = address.ToString();
                    break;
                }
            }
            return externalip;
        }
        public static string GetDefaultGateway(string ipAddress)
        {
            // This value is returned unchanged when no enabled adapter's first address matches, or
            // when the matching adapter lists no gateway.
            string defaultGateway = "0.0.0.0";

            ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mos.Get();
            foreach (ManagementObject mo in moc)
            {
                // Only each adapter's first IPAddress entry is compared, by exact string equality,
                // so an address listed second on an adapter finds nothing.
                if (Convert.ToBoolean(mo["ipEnabled"]) && (mo["IPAddress"] as String[])[0] == ipAddress)
                {
                    String[] gateways = mo["DefaultIPGateway"] as String[];
                    if (gateways != null && gateways.Length > 0)
                        defaultGateway = gateways[0];
                    break;
                }
            }
            return defaultGateway;
        }

        public static string GetDefaultNetMask(string ipAddress)
        {
            // This value is returned when no enabled adapter's first address equals ipAddress.
            string mask = "0.0.0.0";

            ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mos.Get();
            foreach (ManagementObject mo in moc)
            {
                if (Convert.ToBoolean(mo["ipEnabled"]) && (mo["IPAddress"] as String[])[0] == ipAddress)
                {
                    // IPSubnet entries pair with IPAddress entries by position, so index 0 is the
                    // mask of the matched first address.
                    mask = (mo["IPSubnet"] as String[])[0];
                    break;
                }
            }
            return mask;
        }

        public static byte[] GetLocalIPBytes()
        {
            IPHostEntry HosyEntry = Dns.GetHostEntry((Dns.GetHostName()));
            byte[] address = null;
            foreach (IPAddress IP in HosyEntry.AddressList)
            {
                if (IP.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    // GetAddressBytes yields four bytes in network order, which
                    // ConvertNetworkOrderBytesToIP can format. The result stays null when the host
                    // has no IPv4 address.
                    address = IP.GetAddressBytes();
                    break;
                }
            }

            return address;
        }
    }
}
