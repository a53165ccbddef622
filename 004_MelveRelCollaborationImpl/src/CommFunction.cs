/*
 * Provides static helpers that find this machine's IPv4 address and MAC address, map table names
 * to Chinese display labels, and read the Description text of enum values. GetLocalIP first asks
 * GetLocalIPs for an address. GetLocalIPs resolves the host name and, when that gives several
 * addresses, uses WMI adapter data to choose one. The MAC lookup prefers a PCI Ethernet card found
 * through the registry and then falls back to any interface. The class keeps no state, so the
 * methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace MelveRel.Collaboration.Impl
{
    public class CommFunction
    {
        /// <summary>
        /// The address from GetLocalIPs wins. If that list is empty, the first IPv4 (InterNetwork)
        /// entry from a DNS lookup of the host name is used. The result is an empty string when
        /// neither gives an address.
        /// </summary>
        public static string GetLocalIP()
        {
            var rst = string.Empty;
            var local = GetLocalIPs();
            if (local.Count > 0)
            {
                rst = local[0];
            }
            else
            {
                var IpEntry = Dns.GetHostEntry(Dns.GetHostName());
                foreach (var ip in IpEntry.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        rst = ip.ToString();
                        break;
                    }
                }
            }

            return rst;
        }

        //GetHostName()获取当前主机名称 Dns.Resolve将主机名解析到一个IPHostEntry实例中
        private static List<string> GetLocalIPs()
        {
            // IPs is the result and holds at most one entry. IPArray holds every address the host
            // name resolves to.
            var IPs = new List<string>();
            var IPArray = new List<string>();
            try
            {
                foreach (var address in Dns.Resolve(Dns.GetHostName()).AddressList)
                {
                    IPArray.Add(address.ToString());
                }

                // With exactly one resolved address there is nothing to choose between, so it is
                // returned without querying adapters.
                if (IPArray.Count() == 1)
                {
                    IPs.Add(IPArray[0].ToString());
                    return IPs;
                }

                if (IPArray.Count() == 0
                   )
                {
                    return IPs;
                }

                // With several addresses, the first one that is listed on an IP-enabled adapter is
                // taken. That adapter must also have a default gateway and a MAC longer than 6
                // characters once colons and dashes are removed.
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();

                foreach (ManagementObject mo in moc)
                {
                    if (Convert.ToBoolean(mo["ipEnabled"]) == true)
                    {
                        foreach (var ip in (string[])mo["IPAddress"])
                        {
                            if (IPArray.Contains(ip))
                            {
                                // Adapters without a default gateway are skipped.
                                var gateways = mo["DefaultIPGateway"] as string[];
                                if (gateways != null && gateways.Length != 0)
                                {
                                    // For example, "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E",
                                    // which is 12 characters.
                                    var macAddress = mo["MacAddress"].ToString().Replace(":", "").Replace("-", "");
                                    if (!string.IsNullOrEmpty(macAddress) && macAddress.Length > 6)
                                    {
                                        IPs.Add(ip);
                                        return IPs;

                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any failure, including a WMI error, returns an empty list. An address is only
                // added right before returning, so nothing is collected when the catch runs.
                return IPs;
            }

            return IPs;
        }

        /// <summary>
        /// Only an Ethernet adapter whose registry Connection key has a PnpInstanceID starting with
        /// "PCI" qualifies. Its PhysicalAddress string is 12 hex digits with no separators.
        /// </summary>
        public static string GetLocalMachineMac()
        {

            var result = "";
            try
            {
                //先从物理网卡中查找mac地址
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.NetworkInterfaceType.ToString().Equals("Ethernet"))
                    {
                        string keyName = "SYSTEM\\CurrentControlSet\\Control\\Network\\{4D36E972-E325-11CE-BFC1-08002BE10318}\\" + adapter.Id + "\\Connection";
                        RegistryKey rk = Registry.LocalMachine.OpenSubKey(keyName, false);
                        if (rk != null)
                        {
                            var deviceId = rk.GetValue("PnpInstanceID", "").ToString();
                            if (deviceId.Length > 3 && deviceId.Substring(0, 3) == "PCI")
                            {
                                result = adapter.GetPhysicalAddress().ToString().Trim();
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
                result = "";
            }

            if (string.IsNullOrEmpty(result))
            {
                //尝试使用NetworkInterface类获取mac地址
                try
                {
                    // The fallback takes the first interface whose BitConverter string is
                    // non-empty. That form already has dashes, for example "00-1A-2B-3C-4D-5E". An
                    // interface with no address bytes gives "" and is skipped.
                    NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                    foreach (NetworkInterface wniTemp in networkInterfaces)
                    {
                        string mac = BitConverter.ToString(wniTemp.GetPhysicalAddress().GetAddressBytes());
                        if (!string.IsNullOrEmpty(mac))
                        {
                            result = mac;
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // Only the 12-character form without separators is reformatted. "001A2B3C4D5E" becomes
            // "00-1A-2B-3C-4D-5E", so both lookup paths return the same layout.
            if (!string.IsNullOrEmpty(result) && result.Length == 12)
            {
                string pattern = string.Concat(System.Linq.Enumerable.Repeat(@"([a-fA-F0-9]{2})", 6));
                string substitution = @"$1-$2-$3-$4-$5-$6";
                result = System.Text.RegularExpressions.Regex.Replace(result, pattern, substitution);
            }

            return result;
        }

        /// <summary>
        /// Unknown table names give an empty string, not the input name.
        /// </summary>
        public static string GetCHSTableName(string tableName)
        {
            switch (tableName)
            {
                case "T_User":
                    return "用户";
                case "T_Permission":
                    return "权限";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the first DescriptionAttribute text on the enum member, or the member's name
        /// when it has no such attribute.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            object[] attributes = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length > 0)
                return ((DescriptionAttribute)attributes[0]).Description;
            else
                return value.ToString();
        }
    }
}
