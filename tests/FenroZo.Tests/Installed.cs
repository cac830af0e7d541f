using System;
using System.IO;
using FenroZo.Code;
using FenroZo.Code.Handlers;

namespace FenroZo.Tests
{
    /// <summary>
    /// Points Configuration's folders at a new temporary folder and installs there once, as the
    /// client's start does, with the installed exe already in place.
    /// </summary>
    public static class Installed
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "fenrozo-" + Guid.NewGuid().ToString("N"));

        static Installed()
        {
            Configuration.AppData = Folder;
            Configuration.IniFile = Path.Combine(Folder, "config.ini");
            Configuration.OpenVPNBinary = Path.Combine(Folder, "OpenVPN");
            Configuration.OpenVPNDriver = Path.Combine(Folder, "Driver");
            Configuration.OpenVPNConfig = Path.Combine(Folder, "config");
            Configuration.OpenVPNConfigDynamic = Path.Combine(Folder, "configDynamic");
            Configuration.AppDataExe = Path.Combine(Folder, "LorbeRel.exe");
            Configuration.AppDataWatch = Path.Combine(Folder, "ProcessOverwatch.exe");
            Configuration.AppDataUpdate = Path.Combine(Folder, "Updater.exe");
            Configuration.AppDataSharpZipLib = Path.Combine(Folder, "ICSharpCode.SharpZipLib.dll");
            Configuration.AppDataTaskScheduler = Path.Combine(Folder, "Microsoft.Win32.TaskScheduler.dll");
            Configuration.TempLogins = Path.Combine(Folder, "logins.tmp");
            Configuration.NoKill = true;

            ResourceHandler.Core();
            File.Copy(Configuration.Exe, Configuration.AppDataExe);
            ResourceHandler.SetUp();
        }

        /// <summary>
        /// Runs the static constructor.
        /// </summary>
        public static void Ensure()
        {
        }
    }
}
