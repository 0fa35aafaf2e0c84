/*
 * Reports this machine's IPv4 address and a MAC address chosen by interface type. GetMyIP resolves
 * the host name through DNS. GetMACAddress walks the network interfaces and prefers an up Ethernet
 * interface, then an up wireless one, then any other up non-tunnel interface with a physical
 * address. It returns the chosen address dash-separated. The class has no fields, so calls are
 * independent.
 */
using System;
using System.Linq;
using System.Net;//需导入using System.Net;命名空间
using System.Net.NetworkInformation;

namespace Dormenia.Common
{
    public class StationIPHelper
    {
        /// <summary>
        /// 获取本机IP地址
        /// </summary>
        public string GetMyIP()
        {
            string strMyIP = "";
            string strHostName = Dns.GetHostName();//获取本机名
            IPAddress[] addressList = Dns.GetHostEntry(strHostName).AddressList;

            IPHostEntry ipEntry = Dns.GetHostEntry(Dns.GetHostName());
            // There is no break, so with several IPv4 addresses the last one in the DNS list is
            // returned. The result is an empty string when there is none.
            foreach (IPAddress ipaddress in ipEntry.AddressList)
            {
                if (ipaddress.AddressFamily.Equals(System.Net.Sockets.AddressFamily.InterNetwork))
                {
                    strMyIP = Convert.ToString(ipaddress);
                }
            }
            return strMyIP;
        }

        /// <summary>
        /// 获取本机MAC地址
        /// </summary>
        public string GetMACAddress()
        {
            String sMacAddress = "";
            String sEtherMacAddress = "";
            String sWifieMacAddress = "";
            String sPppMacAddress = "";
            String sO_MacAddress = "";
            try
            {
                System.Net.NetworkInformation.NetworkInterface[] interfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                for (int i = 0; i < interfaces.Length; i++)
                {
                    // Matching is on the lower-cased enum name, so any type whose name contains
                    // "ethernet" counts. Within each category a later interface overwrites an
                    // earlier one.
                    if (interfaces[i].NetworkInterfaceType.ToString().ToLower().Contains("Ethernet".ToLower()) && interfaces[i].OperationalStatus == OperationalStatus.Up)
                    {
                        sEtherMacAddress = interfaces[i].GetPhysicalAddress().ToString();
                    }
                    else if (interfaces[i].NetworkInterfaceType.ToString().ToLower().Contains("Wireless".ToLower()) && interfaces[i].OperationalStatus == OperationalStatus.Up)
                    {
                        sWifieMacAddress = interfaces[i].GetPhysicalAddress().ToString();
                    }
                    else if (interfaces[i].OperationalStatus == OperationalStatus.Up && !interfaces[i].NetworkInterfaceType.ToString().ToLower().Contains("Tunnel".ToLower()) && interfaces[i].GetPhysicalAddress().ToString() != "")
                    {
                        sO_MacAddress = interfaces[i].GetPhysicalAddress().ToString();
                    }
                }

                if (sEtherMacAddress != "")
                {
                    sMacAddress = sEtherMacAddress;
                }
                else if (sWifieMacAddress != "")
                {
                    sMacAddress = sWifieMacAddress;
                }
                else
                {
                    sMacAddress = sO_MacAddress;
                }

                // This inserts a dash after every two hex digits: "001A2B3C4D5E" gets dashes at
                // positions 2, 5, 8, 11 and 14, giving "00-1A-2B-3C-4D-5E". Each insert lengthens
                // the string by one, hence the stride of three; an empty address stays empty.
                for (int i = 2; i < sMacAddress.Length; i += 3)
                {
                    sMacAddress = sMacAddress.Insert(i, "-");
                }
                Logger.Write("MAC address : " + sMacAddress);
                return sMacAddress;
            }
            catch (Exception ex)
            {
                Logger.Write("Exception raised: GetMACAddress()" + ex);
                // On any exception the error is logged and the empty string this variable started
                // with is returned.
                return sPppMacAddress;
            }
        }
    }
}
