/*
 * Checks the connection rules: which server config follows from the protocol setting, that a
 * remembered login survives an AES round trip, and which partial or complete name-server addresses
 * the input pattern helper accepts.
 */
using System.Collections.Generic;
using FenroZo.Code;
using FenroZo.Code.DataTypes;
using FenroZo.Code.Helpers;
using Xunit;

namespace FenroZo.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// The chosen config follows the setting only when the server offers that protocol.
        /// Otherwise the server's one protocol is used, for example a TCP setting with a UDP-only
        /// server gives "nl1_udp1194".
        /// </summary>
        [Theory]
        [InlineData(ProtocolSupport.TCP, ProtocolSupport.TCP | ProtocolSupport.UDP, "nl1_tcp443")]
        [InlineData(ProtocolSupport.UDP, ProtocolSupport.TCP | ProtocolSupport.UDP, "nl1_udp1194")]
        [InlineData(ProtocolSupport.TCP, ProtocolSupport.UDP, "nl1_udp1194")]
        [InlineData(ProtocolSupport.UDP, ProtocolSupport.TCP, "nl1_tcp443")]
        public void ProtocolFollowsTheSettingWhereTheServerHasIt(ProtocolSupport setting, ProtocolSupport server, string config)
        {
            // This setting is shared state, which is one more reason tests run one at a time.
            AdvIniParser.Set("proto", setting);
            var vpnServer = new VpnServer("nl", "Netherlands", "nl1", "nl1.vpn.example", server);

            Assert.Equal(config, OpenVpnHelper.GetUserDefinedOrAvailableProtocol(vpnServer));
        }

        [Fact]
        public void RememberedLoginDecryptsToWhatWasSaved()
        {
            var saved = Crypto.EncryptAES("someone@mail.example");

            // The saved bytes must differ from the plain UTF-8 text, yet still decrypt back to it.
            Assert.NotEqual("someone@mail.example", System.Text.Encoding.UTF8.GetString(saved));
            Assert.Equal("someone@mail.example", Crypto.DecryptAES(saved));
        }

        [Fact]
        public void NameServerInputKeepsOnlyAddressesBeingTyped()
        {
            var helper = new InputPaternHelper(StaticValues.IpMatchRules, StaticValues.IpMatchFinal);
            var shown = new List<string>();
            helper.OnUpdate += text => shown.Add(text);

            Assert.True(helper.Update(""));
            Assert.True(helper.Update("192.168."));
            // An octet of 300 or a fifth part is rejected. The recorded texts show two copies of
            // the accepted partial address and none of the rejected strings.
            Assert.False(helper.Update("192.168.300"));
            Assert.False(helper.Update("192.168.1.1.1"));
            Assert.Equal(new[] { "192.168.", "192.168." }, shown);

            // Only a complete four-part address passes the final check, and it becomes the third
            // recorded text.
            Assert.True(helper.UpdateFinal("192.168.1.1"));
            Assert.False(helper.UpdateFinal("192.168.1"));
            Assert.Equal("192.168.1.1", shown[2]);
        }
    }
}
