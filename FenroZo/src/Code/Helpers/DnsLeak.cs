/*
 * Keeps DNS queries on the VPN's servers by rewriting the DNS server list of each IP-enabled
 * network adapter through WMI. DnsLeakInit hooks OpenVpn events. On connecting it saves every
 * adapter's list to the registry and then sets Configuration.NS1 and NS2; on connected it sets
 * them again; on disconnect it writes the saved lists back. Each handler reads DnsLeakProtect when
 * it fires, so turning the setting off while connected skips the restore.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Management;

using FenroZo.Code.Handlers;
using FenroZo.Code.DataTypes;

namespace FenroZo.Code.Helpers
{
    public static class DnsLeak
    {
        /// <summary>
        /// Call once: each further call adds another set of handlers, and the work then repeats on
        /// every event.
        /// </summary>
        public static void DnsLeakInit()
        {
            OpenVpn.OnConnecting += delegate
            {
                Log.Add(LogType.EventFyi, "Configuration.DnsLeakProtect = {0}", Configuration.DnsLeakProtect);
                if (Configuration.DnsLeakProtect)
                {
                    SaveInterfaceDomains();
                    ResetInterfaces();
                }
            };
            OpenVpn.OnConnected += delegate
            {
                Log.Add(LogType.EventFyi, "Configuration.DnsLeakProtect = {0}", Configuration.DnsLeakProtect);
                if (Configuration.DnsLeakProtect)
                    ResetInterfaces();
            };
            OpenVpn.OnDisconnect += delegate
            {
                Log.Add(LogType.EventFyi, "Configuration.DnsLeakProtect = {0}", Configuration.DnsLeakProtect);
                if (Configuration.DnsLeakProtect)
                    RestoreInterfaces();
            };
        }
        /// <summary>
        /// Stores each adapter's list in the registry under its SettingID, joined by ';'. An adapter
        /// with no list is recorded as empty, and RestoreInterfaces gives it no list again.
        /// </summary>
        public static void SaveInterfaceDomains()
        {
            Log.Add(LogType.EventCall2, "DnsLeak::SaveInterfaceDomains()");
            try
            {
                ManagementClass mgmtClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection objCol = mgmtClass.GetInstances();
                foreach (ManagementObject obj in objCol)
                    if ((bool)obj["IPEnabled"])
                    {
                        string[] dnsServers = (string[])obj["DNSServerSearchOrder"] ?? new string[0];
                        // Each save overwrites the stored value for that SettingID, so the latest
                        // connect wins.
                        RegistryHelper.SetKey((string)obj["SettingID"], String.Join(";", dnsServers));
                    }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so connecting goes on without the saved
                // lists.
                Log.Add(LogType.Trivial, "Unable to save old interface DNS servers... Dns Leak protection will not work");
                Log.Exception(ex);
            }
        }
        public static void ResetInterfaces()
        {
            Log.Add(LogType.EventCall2, "DnsLeak::ResetInterfaces()");
            try
            {
                ManagementClass mgmtClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection objCol = mgmtClass.GetInstances();
                foreach (ManagementObject obj in objCol)
                    if ((bool)obj["IPEnabled"])
                    {
                        ManagementBaseObject setDNS = obj.GetMethodParameters("SetDNSServerSearchOrder");
                        // Both configured servers replace the whole list, NS1 first and then NS2,
                        // on every IP-enabled adapter.
                        setDNS["DNSServerSearchOrder"] = new[] { Configuration.NS1, Configuration.NS2 };
                        obj.InvokeMethod("SetDNSServerSearchOrder", setDNS, null);
                    }
            }
            catch (Exception ex)
            {
                Log.Add(LogType.Trivial, "Unable to set DNS servers... Dns Leak protection will not work");
                Log.Exception(ex);
            }
        }
        /// <summary>
        /// Unlike the save and reset methods it has no try/catch, so a WMI failure passes to
        /// whoever raised OnDisconnect.
        /// </summary>
        public static void RestoreInterfaces()
        {

            Log.Add(LogType.EventCall2, "DnsLeak::RestoreInterfaces()");
            ManagementClass mgmtClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection objCol = mgmtClass.GetInstances();
            foreach (ManagementObject obj in objCol)
                if ((bool)obj["IPEnabled"])
                {
                    string settingID = (string)obj["SettingID"];
                    string dnsServers;
                    // Adapters for which GetKey returns null, such as ones enabled after the save,
                    // keep their current list.
                    if ((dnsServers = RegistryHelper.GetKey(settingID)) != null)
                    {
                        ManagementBaseObject setDNS = obj.GetMethodParameters("SetDNSServerSearchOrder");
                        setDNS["DNSServerSearchOrder"] = dnsServers.Length > 0 ? dnsServers.Split(';') : null;
                        obj.InvokeMethod("SetDNSServerSearchOrder", setDNS, null);
                    }
                }
        }
    }
};
