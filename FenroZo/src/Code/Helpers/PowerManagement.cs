using Microsoft.Win32;
using FenroZo.Code.DataTypes;
using FenroZo.Code.Handlers;

namespace FenroZo.Code.Helpers
{
    /// <summary>
    /// A class for handling Power status events.
    /// </summary>
    public static class PowerManagement
    {
        /// <summary>
        /// Init event listners
        /// </summary>
        public static void Init()
        {
            // Subscribes once per call; calling Init twice would handle each power event twice.
            SystemEvents.PowerModeChanged += ManagePowerStatusChange;
        }

        /// <summary>
        /// Set only when this class disconnected the VPN, so a resume reconnects only sessions that
        /// sleep interrupted, not ones the user ended.
        /// </summary>
        static bool VpnDisconnectedBecauseOfSleep = false;
        /// <summary>
        /// Takes care of disconnecting/connecting VPN when the OS goes into Sleep mode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void ManagePowerStatusChange(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    Log.Add(LogType.Info, "Computer is going into 'Resume' power mode..");

                    //If we have disconnected it in suspend event, 
                    //reconnect it and continue where we left the process.
                    if (VpnDisconnectedBecauseOfSleep)
                    {
                        // Cleared before connecting so a second Resume event does not start
                        // another connection.
                        VpnDisconnectedBecauseOfSleep = false;
                        
                        Log.Add(LogType.Info, "Trying to connect to VPN!");
                        
                        // Reconnects to the stored last server, not to anything captured at
                        // suspend time.
                        OpenVpn.Connect(Configuration.LastConnectedServer);
                    }

                    break;

                case PowerModes.Suspend:
                    Log.Add(LogType.Info, "Computer is going into 'Suspend' power mode..");

                    //Disconnect automatically if connected when OS goes into Sleeping mode
                    if (OpenVpn.Connected)
                    {
                        VpnDisconnectedBecauseOfSleep = true;

                        Log.Add(LogType.Info, "Disconnecting VPN!");
                        // The flag is set before disconnecting so a resume arriving mid-disconnect
                        // still reconnects.
                        OpenVpn.Disconnect(false);
                    }

                    break;
            }
        }
    }
}
