/*
 * Runs the driver and connection handlers the way App.OnStartup sets them up, with OpenVpnSetup
 * before DriverInit. The fixture then installs the driver once for the class with
 * InstallDriver(false). The first test toggles the TAP adapter and checks the state it reports.
 * The second connects with the first static server's UDP profile and waits for OnConnected.
 */
using System.Collections.Generic;
using System.Threading;
using FenroZo.Code;
using FenroZo.Code.Handlers;
using FenroZo.Code.Helpers;
using Xunit;

namespace FenroZo.Tests
{
    public class ConnectFixture
    {
        public ConnectFixture()
        {
            Installed.Ensure();
            OpenVpn.OpenVpnSetup();
            Driver.DriverInit();
            Driver.InstallDriver(false);
        }
    }

    public class ConnectTests : IClassFixture<ConnectFixture>
    {
        [Fact]
        public void DriverToolReportsTheAdapterState()
        {
            Driver.EnableTapAdapter();
            Assert.True(Driver.IsTapAdapterEnabled());

            Driver.DisableTapAdapter();
            Assert.False(Driver.IsTapAdapterEnabled());
        }

        [Fact]
        public void ConnectAnswersThePromptsAndReportsTheTunnelUp()
        {
            var events = new List<string>();
            var connected = new ManualResetEventSlim();
            OpenVpn.OnConnecting += () => events.Add("connecting");
            OpenVpn.OnConnected += () => { events.Add("connected"); connected.Set(); };
            Login.UserName = "someone";
            Login.Password = "secret";
            // The adapter is disabled first, so the final assertion shows it was enabled again
            // while the connection was made.
            Driver.DisableTapAdapter();

            OpenVpn.Connect(Configuration.Servers[0].Servers[0].ConfigUDP);

            // Wait returns false after 30 seconds, which fails the test instead of letting it
            // hang.
            Assert.True(connected.Wait(30000));
            Assert.Equal(new[] { "connecting", "connected" }, events);
            Assert.True(OpenVpn.Connected);
            // The OnConnecting handler of DriverInit enabled the adapter again
            Assert.True(Driver.IsTapAdapterEnabled());
        }
    }
}
