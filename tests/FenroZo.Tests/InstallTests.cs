/*
 * Checks that set-up writes every bundled helper and server config to disk byte for byte from the
 * embedded content, and that running set-up again restores a file whose content was changed.
 * Installed.Ensure prepares the install before the first test reads the files. A second test
 * checks that KillAll ends only processes whose program path was registered with RegisterKill.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FenroZo.Code;
using FenroZo.Code.Handlers;
using FenroZo.Code.Helpers;
using Xunit;

namespace FenroZo.Tests
{
    public class InstallTests
    {
        /// <summary>
        /// Picks "_32" on x32 machines and "_64" otherwise, so resource names such as "openvpn_64"
        /// match the machine.
        /// </summary>
        private static string Arch => Configuration.MachineType == Code.DataTypes.MachineType.x32 ? "_32" : "_64";

        [Fact]
        public void SetUpWritesEveryHelperAndRestoresAChangedOne()
        {
            Installed.Ensure();
            var expected = new[]
            {
                (Configuration.OpenVPNBinary + "\\openvpn.exe", "openvpn" + Arch),
                (Configuration.OpenVPNDriver + "\\devcon.exe", "devcon" + Arch),
                (Configuration.OpenVPNDriver + "\\OemWin2k.inf", "OemWin2k" + Arch),
                (Configuration.AppDataWatch, "ProcessOverwatch"),
                (Configuration.AppDataUpdate, "Updater"),
                (Configuration.AppDataSharpZipLib, "ICSharpCode_SharpZipLib"),
                (Configuration.AppDataTaskScheduler, "Microsoft_Win32_TaskScheduler")
            }.Concat(Configuration.Servers.SelectMany(g => g.Servers).SelectMany(s => s.Configs)
                .Select(c => (Configuration.OpenVPNConfig + "\\" + c + ".ovpn", c))).ToList();

            // Eleven is the seven fixed helpers plus four .ovpn configs from the configured
            // servers, so this count must change whenever the server list does.
            Assert.Equal(11, expected.Count);
            foreach (var (file, resource) in expected)
            {
                Assert.Equal(Content.Get<byte[]>(resource), File.ReadAllBytes(file));
            }

            // Overwriting a file that already exists shows that SetUp rewrites changed files, not
            // only missing ones.
            File.WriteAllText(Configuration.AppDataWatch, "changed");
            ResourceHandler.SetUp();
            Assert.Equal(Content.Get<byte[]>("ProcessOverwatch"), File.ReadAllBytes(Configuration.AppDataWatch));
        }

        [Fact]
        public void KillAllEndsOnlyRegisteredPrograms()
        {
            var registered = Path.Combine(Installed.Folder, "killme");
            var other = Path.Combine(Installed.Folder, "keepme");
            // Both programs are copies of /bin/sleep under different names, so only their paths
            // tell them apart.
            File.Copy("/bin/sleep", registered, true);
            File.Copy("/bin/sleep", other, true);
            var registeredProcess = Process.Start(new ProcessStartInfo(registered, "60") { UseShellExecute = false });
            var otherProcess = Process.Start(new ProcessStartInfo(other, "60") { UseShellExecute = false });
            try
            {
                // Gives both processes time to start before KillAll looks for them.
                Thread.Sleep(200);
                ProcessHelper.RegisterKill(registered);
                ProcessHelper.KillAll();

                Assert.True(registeredProcess.WaitForExit(5000));
                Assert.False(otherProcess.HasExited);
            }
            finally
            {
                // Unregistering in finally keeps the path off the kill list for later tests.
                ProcessHelper.RemoveKill(registered);
                otherProcess.Kill();
            }
        }
    }
}
