using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web;
using FenroZo.Code;
using FenroZo.Code.API;
using FenroZo.Code.API.Requests;
using FenroZo.Code.DataTypes.Api;
using FenroZo.Code.Handlers;
using FenroZo.Code.Helpers;
using Xunit;

namespace FenroZo.Tests
{
    /// <summary>
    /// The web API stand-in on a free port, with both of the client's addresses pointed at it.
    /// </summary>
    public class ApiFixture : IDisposable
    {
        public readonly ApiServer.Server Server;
        public readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        public ApiFixture()
        {
            Installed.Ensure();
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            Server = new ApiServer.Server(port, Data);
            Server.Start();
            // Both addresses are set the way App.OnStartup sets them from the "api" setting. The
            // trailing slash lets "files/zipv2" join onto the address as a path.
            Configuration.ApiAddress = "http://127.0.0.1:" + port + "/";
            Configuration.ConfigZipAddress = Configuration.ApiAddress + "files/zipv2";
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    public class ApiTests : IClassFixture<ApiFixture>
    {
        private readonly ApiFixture Api;

        public ApiTests(ApiFixture api)
        {
            Api = api;
        }

        private void SignInAs(string name, string password)
        {
            Login.UserName = name;
            Login.Password = password;
            // Clearing the token means a call cannot reuse one left by an earlier test.
            Login.Token = null;
        }

        [Fact]
        public void LoginWithTheRightPasswordHoldsATokenAndReadsTheAccount()
        {
            Api.Server.AddAccount("paid", "right");
            Api.Server.GiveTime("paid", 3600);
            SignInAs("paid", "right");

            Assert.True(ApiBase.Create<UserLoginApi>().GetData<bool>());
            Assert.NotNull(Login.Token);
            var data = ApiBase.Create<UserDataByTokenApi>().GetData<UserData>();
            Assert.Equal(3600, data.Seconds);
            Assert.Equal(1, data.Devices.Current);
        }

        [Fact]
        public void LoginWithAWrongPasswordHoldsNoToken()
        {
            Api.Server.AddAccount("someone", "right");
            SignInAs("someone", "wrong");

            Assert.False(ApiBase.Create<UserLoginApi>().GetData<bool>());
            Assert.Null(Login.Token);

            // Accented letters count as themselves: another one is wrong, the right one signs in
            Api.Server.AddAccount("accented", "café");
            SignInAs("accented", "cafè");
            Assert.False(ApiBase.Create<UserLoginApi>().GetData<bool>());
            SignInAs("accented", "café");
            Assert.True(ApiBase.Create<UserLoginApi>().GetData<bool>());
        }

        [Fact]
        public void AStaleTokenSignsInAfreshAndTheDataStillComes()
        {
            Api.Server.AddAccount("unpaid", "right");
            SignInAs("unpaid", "right");
            Login.Token = "stale";

            var data = ApiBase.Create<UserDataByTokenApi>().GetData<UserData>();

            Assert.Equal(0, data.Seconds);
            Assert.NotEqual("stale", Login.Token);
        }

        [Fact]
        public void DynamicServerListIsGroupedFromTheDownloadedServers()
        {
            // The bundle of this ETag is already unpacked, as a download would leave it
            Directory.CreateDirectory(Configuration.OpenVPNConfigDynamic);
            foreach (var file in Directory.GetFiles(Path.Combine(Api.Data, "profiles")))
            {
                // Only top-level files are copied. A name such as "x.y.udp1194.ovpn" becomes
                // "x_y_udp1194_ovpn" after the first Replace and "x_y_udp1194.ovpn" after the
                // second.
                File.Copy(file, Path.Combine(Configuration.OpenVPNConfigDynamic, Path.GetFileName(file).Replace(".", "_").Replace("_ovpn", ".ovpn")), true);
            }
            Configuration.LatestEtagForDynamicConfigs = Api.Server.ETag;

            DynamicServerManager.DynamicServerManagerInit();

            Assert.Equal(new[] { "Anti DDoS", "Ultra Fast TV", "Double VPN", "Onion over VPN", "Dedicated IP servers", "Standard VPN" },
                Configuration.ServersDynamic.Select(g => g.Title));
            var standard = Configuration.ServersDynamic.Last().Servers;
            // Sorted by country then load; Poland has no profile and stays out
            Assert.Equal(new[] { "at1.vpn.example", "de2.vpn.example", "de1.vpn.example", "se1.vpn.example" }, standard.Select(s => s.Address));
            Assert.Equal(new[] { "at", "de", "de", "se" }, standard.Select(s => s.Code));
            Assert.Equal(new[] { "at1_vpn_example_tcp443", "at1_vpn_example_udp1194" }, standard[0].Configs);
            Assert.Equal(new[] { Code.DataTypes.ServerSpecial.Orf, Code.DataTypes.ServerSpecial.Netflix }, standard[0].Special.ToArray());
            Assert.Equal(new[] { "Austria", "Germany", "Sweden" }, Configuration.ServersByCountry.Single().Servers.Select(s => s.Name).OrderBy(n => n));

            // A newer bundle, with a folder entry, is downloaded and unpacked whole before its ETag
            // is kept (the ini write that follows needs WPF types)
            Configuration.LatestEtagForDynamicConfigs = "older";
            // Record.Exception swallows whatever Init throws, so only the kept ETag and the file
            // unpacked under "retired" are checked.
            Record.Exception(() => DynamicServerManager.DynamicServerManagerInit());
            Assert.Equal(Api.Server.ETag, Configuration.LatestEtagForDynamicConfigs);
            Assert.True(File.Exists(Path.Combine(Configuration.OpenVPNConfigDynamic, "retired", "pl1_vpn_example_udp1194.ovpn")));
        }

        [Fact]
        public void NewsReadsThePost()
        {
            var post = ApiBase.Create<NewsApi>().GetData<NewPost>();

            Assert.Equal("New servers in Austria and Sweden.", post.Text);
            Assert.Equal("https://www.vpn.example/news/1", post.Address);
        }

        [Fact]
        public void UpdateCheckSeesOnlyANewerVersion()
        {
            Assert.True(ApiBase.Create<VersionCheckApi>("1.0").GetData<bool>());
            Assert.False(ApiBase.Create<VersionCheckApi>("1.1").GetData<bool>());
        }

        [Fact]
        public void LogUploadArrivesWhole()
        {
            Log.Add(Code.DataTypes.LogType.Info, "a = b & c + {{d}} !~Green~ 100% done\n next line");
            var log = Log.FetchLog();

            var token = ApiBase.Create<LogSubmitApi>("data=" + HttpUtility.UrlEncode(log)).GetData<string>();

            Assert.Equal(log, Api.Server.Logs[token]);
        }

        [Fact]
        public void ServerStatsGiveEachServersLoad()
        {
            var stats = ApiBase.Create<ServerStatsApi>().GetData<Dictionary<string, ServerStat>>();

            Assert.Equal(10, stats.Count);
            Assert.Equal(20, stats["at1.vpn.example"].Percent);
        }
    }
}
