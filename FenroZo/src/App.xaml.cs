/*
 * Starts the client in a fixed order: it notes --nokill, runs ResourceHandler.Core, declares the
 * ini keys, parses Configuration.IniFile and copies the DNS, protocol, ETag and API values into
 * Configuration. With --remove it clears auto-start, deletes the shortcuts and shuts down before
 * any further setup. Otherwise it runs ResourceHandler.SetUp, restores a remembered or temporary
 * login and registers processes. It then initialises the OpenVPN, DNS, driver and power handlers
 * and shows MainWindow, loading the dynamic server list in the action given to Threaded.Add
 * between Coordinator.TriggerLoading and TriggerLoaded.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;

using FenroZo.Code;
using FenroZo.Code.DataTypes;
using FenroZo.Code.Handlers;
using FenroZo.Code.Helpers;
using FenroZo.Windows;

namespace FenroZo
{
    /// <summary>
    /// Start of the client: settings, install, handlers, then the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // NoKill is set before ResourceHandler.Core and every later step, so all of them
            // already see it.
            if (e.Args.Contains("--nokill"))
            {
                Configuration.NoKill = true;
            }

            ResourceHandler.Core();

            // Every setting the code reads, with the default its readers use when the file has none
            AdvIniParser.DefineExpectedType<bool>("minimized", false);
            AdvIniParser.DefineExpectedType<bool>("news", true);
            AdvIniParser.DefineExpectedType<string>("proxy", null);
            AdvIniParser.DefineExpectedType<string>("autoconnect", null);
            AdvIniParser.DefineExpectedType<bool>("use_hostnames", false);
            AdvIniParser.DefineExpectedType<ProtocolSupport>("proto", ProtocolSupport.UDP);
            AdvIniParser.DefineExpectedType<bool>("remember", false);
            AdvIniParser.DefineExpectedType<byte[]>("name", null);
            AdvIniParser.DefineExpectedType<byte[]>("password", null);
            AdvIniParser.DefineExpectedType<string>("ns1", "8.8.8.8");
            AdvIniParser.DefineExpectedType<string>("ns2", "8.8.4.4");
            AdvIniParser.DefineExpectedType<bool>("dns_protect", false);
            AdvIniParser.DefineExpectedType<bool>("smartdns", false);
            AdvIniParser.DefineExpectedType<Proc[]>("process", new Proc[0]);
            AdvIniParser.DefineExpectedType<string>("latest_etag", null);
            AdvIniParser.DefineExpectedType<string>("api", null);
            // Parse runs after every key is declared. Each Get below asks for the type its key was
            // declared with; for example, "dns_protect" is read with Get<bool> to match its bool
            // declaration.
            AdvIniParser.Parse(Configuration.IniFile);

            Configuration.NS1 = AdvIniParser.Get<string>("ns1");
            Configuration.NS2 = AdvIniParser.Get<string>("ns2");
            Configuration.DnsLeakProtect = AdvIniParser.Get<bool>("dns_protect");
            Configuration.SmartDNS = AdvIniParser.Get<bool>("smartdns");
            Configuration.Proto = AdvIniParser.Get<ProtocolSupport>("proto");
            Configuration.LatestEtagForDynamicConfigs = AdvIniParser.Get<string>("latest_etag");
            if (AdvIniParser.Get<string>("api") != null)
            {
                Configuration.ApiAddress = AdvIniParser.Get<string>("api");
                Configuration.ConfigZipAddress = Configuration.ApiAddress + "files/zipv2";
            }

            // The uninstall shortcut: no auto-start, no shortcuts, then end
            if (e.Args.Contains("--remove"))
            {
                Log.Add(LogType.Info, "App::Remove()");
                AutoRun.Set(false);
                AutoRun.RemoveAutoStartTask(false);
                File.Delete(Configuration.AppData + "\\Uninstall.lnk");
                File.Delete(Configuration.PathDesktop + "\\LorbeRel.lnk");
                File.Delete(Configuration.PathStartmenu + "\\LorbeRel\\LorbeRel.lnk");
                Shutdown();
                return;
            }

            ResourceHandler.SetUp();

            // All three checks must pass. A remembered flag with a missing name or password leaves
            // Login as it was, and each byte array goes through Crypto.DecryptAES before use.
            if (AdvIniParser.Get<bool>("remember") && AdvIniParser.Get<byte[]>("name") != null && AdvIniParser.Get<byte[]>("password") != null)
            {
                Login.UserName = Crypto.DecryptAES(AdvIniParser.Get<byte[]>("name"));
                Login.Password = Crypto.DecryptAES(AdvIniParser.Get<byte[]>("password"));
                Login.Remember = true;
            }

            // A login saved before an update takes the place of the remembered one
            var TempLogin = TempLogins.Read();
            // Count >= 2 guards both index reads, so a null or shorter result keeps the remembered
            // login. A temporary login replaces only UserName and Password; Remember keeps its
            // value.
            if (TempLogin != null && TempLogin.Count >= 2)
            {
                Login.UserName = TempLogin[0];
                Login.Password = TempLogin[1];
            }

            // The declared default is an empty Proc array, so RegisterKill gets an empty array
            // rather than null when the file has no "process" key.
            ProcessHelper.RegisterKill(AdvIniParser.Get<Proc[]>("process"));

            OpenVpn.OpenVpnSetup();
            DnsLeak.DnsLeakInit();
            SmartDns.SmartDnsInit();
            Driver.DriverInit();
            PowerManagement.Init();

            // TriggerLoading runs before MainWindow is built. TriggerLoaded is still reached when
            // DynamicServerManagerInit throws, because the catch only logs the exception.
            Coordinator.TriggerLoading();
            MainWindow = new MainWindow();
            Threaded.Add(() =>
            {
                // Without the downloaded list the static one serves
                try
                {
                    DynamicServerManager.DynamicServerManagerInit();
                }
                catch (Exception Ex)
                {
                    Log.Exception(Ex);
                }
                Coordinator.TriggerLoaded();
            });
            MainWindow.Show();
        }
    }
}
