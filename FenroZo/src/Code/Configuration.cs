using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using FenroZo.Code.DataTypes;

namespace FenroZo.Code
{
    /// <summary>
    /// Paths, links and the settings the client runs with. The settings are copied here from the
    /// settings file when the client starts.
    /// </summary>
    public static class Configuration
    {
        // Formatting
        public static CultureInfo Locale = new CultureInfo("en-US");

        // Certificates accepted whatever their policy errors
        public static List<X509Certificate> KnownCerts = new List<X509Certificate>();

        // Application key; its SHA-256 is the AES key of the remembered login
        public static byte[] Key = Encoding.UTF8.GetBytes("LorbeRel-Client application key");

        // Folders and files
        public static string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\LorbeRel-Client";
        public static string IniFile = AppData + "\\config.ini";
        public static string OpenVPNBinary = AppData + "\\OpenVPN";
        public static string OpenVPNDriver = AppData + "\\Driver";
        public static string OpenVPNConfig = AppData + "\\config";
        public static string OpenVPNConfigDynamic = AppData + "\\configDynamic";
        public static string AppDataExe = AppData + "\\LorbeRel.exe";
        public static string AppDataWatch = AppData + "\\ProcessOverwatch.exe";
        public static string AppDataUpdate = AppData + "\\Updater.exe";
        public static string AppDataSharpZipLib = AppData + "\\ICSharpCode.SharpZipLib.dll";
        public static string AppDataTaskScheduler = AppData + "\\Microsoft.Win32.TaskScheduler.dll";
        public static string TempLogins = AppData + "\\logins.tmp";
        public static string Exe = Assembly.GetExecutingAssembly().Location;
        public static string PathDesktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        public static string PathStartmenu = Environment.GetFolderPath(Environment.SpecialFolder.Programs);

        // Bundled files: resource name (less _32/_64) to file name
        public static Dictionary<string, string> Drivers = new Dictionary<string, string>
        {
            { "devcon", "devcon.exe" },
            { "OemWin2k", "OemWin2k.inf" }
        };
        public static Dictionary<string, string> Binaries = new Dictionary<string, string>
        {
            { "openvpn", "openvpn.exe" }
        };
        public static MachineType MachineType = Environment.Is64BitOperatingSystem ? MachineType.x64 : MachineType.x32;

        // Server lists
        // The static list serves when the downloaded one cannot be had; its profiles are embedded
        public static List<ServerGroup> Servers = new List<ServerGroup>
        {
            new ServerGroup
            {
                Title = "Standard VPN",
                Servers = new List<VpnServer>
                {
                    new VpnServer("nl", "Netherlands", "nl1_vpn_example", "nl1.vpn.example", ProtocolSupport.TCP | ProtocolSupport.UDP, null, true),
                    new VpnServer("de", "Germany", "de1_vpn_example", "de1.vpn.example", ProtocolSupport.UDP),
                    new VpnServer("us", "United States", "us1_vpn_example", "us1.vpn.example", ProtocolSupport.TCP)
                }
            }
        };
        public static List<ServerGroup> ServersDynamic = new List<ServerGroup>();
        public static List<ServerGroup> ServersByCountry = new List<ServerGroup>();

        // Settings
        public static string LatestEtagForDynamicConfigs;
        public static string LastConnectedServer;
        public static string NS1;
        public static string NS2;
        public static bool DnsLeakProtect;
        public static bool SmartDNS;
        public static ProtocolSupport Proto = ProtocolSupport.UDP;
        public static WebProxy WebProxy;
        public static bool NoKill;

        // Version
        public static string ShortVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(2);
        public static string VersionString = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        // The provider's web API and its profile bundle; the settings key "api" points both elsewhere
        public static string ApiAddress = "https://api.vpn.example/";
        public static string ConfigZipAddress = "https://api.lorberel.com/files/zipv2";

        // Links
        public static string WebsiteLink = "https://www.vpn.example/";
        public static string GetPremiumLink = "https://www.vpn.example/premium?user={0}";
        public static string AccountCreateLink = "https://www.vpn.example/register";
        public static string ForgotPasswordLink = "https://www.vpn.example/forgot-password";
    }
}
