/*
 * Swaps the DNS servers of every IP-enabled network adapter for ones fetched from the SmartDns API
 * while a VPN connection is set up, and writes the earlier servers back on disconnect. This only
 * happens when Configuration.SmartDNS is on. SmartDnsInit hooks the OpenVpn events. On connecting,
 * each adapter's current servers are saved to RegistryHelper under its SettingID and then
 * replaced. On connected, they are replaced again. On disconnect, the saved lists are applied
 * again. All three methods work through WMI's Win32_NetworkAdapterConfiguration class.
 */
using Newtonsoft.Json.Linq;
using FenroZo.Code.API;
using FenroZo.Code.API.Requests;
using FenroZo.Code.DataTypes;
using FenroZo.Code.Handlers;
using System;
using System.Linq;
using System.Management;
using Microsoft.Win32;

namespace FenroZo.Code.Helpers
{
    public static class SmartDns
    {
        public static void SmartDnsInit()
        {
            // Each call adds another set of handlers. Configuration.SmartDNS is read when each
            // event fires, not when the handlers are added.
            OpenVpn.OnConnecting += delegate()
            {
                Log.Add(LogType.Debug, "Configuration.SmartDns = {0}", Configuration.SmartDNS);
                if (Configuration.SmartDNS)
                {
                    // Saving has to come first, because ResetInterfaces overwrites the values that
                    // are saved here.
                    SaveInterfaceDomains();
                    ResetInterfaces();
                }
            };

            OpenVpn.OnConnected += delegate()
            {
                Log.Add(LogType.Debug, "Configuration.SmartDns = {0}", Configuration.SmartDNS);
                
                if (Configuration.SmartDNS)
                {
                    // Only replaces the servers. The values saved while connecting are kept for
                    // the restore.
                    ResetInterfaces();
                }
            };
            
            OpenVpn.OnDisconnect += delegate()
            {
                Log.Add(LogType.Debug, "Configuration.SmartDns = {0}", Configuration.SmartDNS);

                if (Configuration.SmartDNS)
                {
                    RestoreInterfaces();
                }
            };
        }
        
        public static void SaveInterfaceDomains()
        {
            Log.Add(LogType.Info, "SmartDns::SaveInterfaceDomains()");

            try
            {
                ManagementClass objMC = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection objMOC = objMC.GetInstances();

                foreach (ManagementObject objMO in objMOC)
                {
                    if ((bool)objMO["IPEnabled"])
                    {
                        // Adapters with no search order are skipped, and nothing is saved for
                        // them.
                        string[] dns = (string[])objMO["DNSServerSearchOrder"];

                        if (dns != null)
                        {
                            RegistryHelper.SetKey((string)objMO["SettingID"], String.Join(";", dns));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // One exception also stops the saving of any remaining adapters.
                Log.Add(LogType.Error, "Unable to save old interface DNS servers... SmartDns will not work");
                Log.Exception(ex);
            }
        }

        public static void ResetInterfaces()
        {
            Log.Add(LogType.Info, "SmartDns::ResetInterfaces()");

            try
            {
                ManagementClass objMC = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection objMOC = objMC.GetInstances();

                foreach (ManagementObject objMO in objMOC)
                {
                    if ((bool)objMO["IPEnabled"])
                    {
                        ManagementBaseObject objNdc = objMO.GetMethodParameters("SetDNSServerSearchOrder");

                        // The server list is requested once for each IP-enabled adapter. An empty
                        // result leaves that adapter as it is.
                        string dnsResult = ApiBase.Create<SmartDnsApi>().GetData<string>(true).ToString();
                        if (!String.IsNullOrEmpty(dnsResult))
                        {
                            string[] dnsArray = JArray.Parse(dnsResult).Values<string>().ToArray();

                            objNdc["DNSServerSearchOrder"] = dnsArray;
                            objMO.InvokeMethod("SetDNSServerSearchOrder", objNdc, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // One failure also stops the remaining adapters from being changed.
                Log.Add(LogType.Error, "Unable to set DNS servers... SmartDns will not work");
                Log.Exception(ex);
            }
        }

        public static void RestoreInterfaces()
        {
            Log.Add(LogType.Info, "SmartDnsLeak::RestoreInterfaces()");

            // There is no try/catch here, so WMI or registry errors propagate to whatever raised
            // OnDisconnect.
            ManagementClass objMC = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection objMOC = objMC.GetInstances();

            foreach (ManagementObject objMO in objMOC)
            {
                if ((bool)objMO["IPEnabled"])
                {
                    string settingID = (string)objMO["SettingID"];
                    string oldDns = RegistryHelper.GetKey(settingID);

                    if (oldDns != null)
                    {
                        ManagementBaseObject objNdc = objMO.GetMethodParameters("SetDNSServerSearchOrder");
                        objNdc["DNSServerSearchOrder"] = oldDns.Split(';');
                        objMO.InvokeMethod("SetDNSServerSearchOrder", objNdc, null);
                    }
                }
            }
        }
    }
}
