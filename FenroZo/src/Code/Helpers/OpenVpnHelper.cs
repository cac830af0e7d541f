/*
 * Chooses which OpenVPN configuration of a server to use. It takes the protocol set as "proto" in
 * the ini settings when the server supports it, and otherwise falls back to UDP, then TCP.
 */
using FenroZo.Code.API.Requests;
using FenroZo.Code.DataTypes;
using FenroZo.Code.Handlers;

namespace FenroZo.Code.Helpers
{
    public static class OpenVpnHelper
    {
        public static string GetUserDefinedOrAvailableProtocol(VpnServer serverInfo)
        {
            ProtocolSupport UserDefProtocol = AdvIniParser.Get<ProtocolSupport>("proto");

            ProtocolSupport ServerSupportedProtocols = serverInfo.Protocols;

            if ((ServerSupportedProtocols & UserDefProtocol) == UserDefProtocol)
            {
                // Only an exact TCP value returns the TCP config. Any other accepted value gets
                // UDP. That includes a zero value, which always passes the check above, and a
                // combined value.
                switch (UserDefProtocol)
                {
                    case ProtocolSupport.TCP:  return serverInfo.ConfigTCP;
                    default:
                        return serverInfo.ConfigUDP;
                }
            }
            else if ((ServerSupportedProtocols & ProtocolSupport.UDP) == ProtocolSupport.UDP)
            {
                return serverInfo.ConfigUDP;
            }
            else
            {
                // Also reached when the server lists neither protocol.
                return serverInfo.ConfigTCP;
            }
        }
    }
}
