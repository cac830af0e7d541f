/*
 * Shows VPN servers as grid rows, turns row double-clicks and selections into EOnConnect and
 * EOnSelect events, and fills in each server's load and ping after the fact. Separator rows are
 * kept from being selected or connected to. Pings are queued through Threaded.Add, and their
 * callbacks write the result straight onto the VpnServer object of the row, so one reload can
 * cover many servers at once. Load figures come in through NotifyStats and are applied on the
 * grid's dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Windows.Controls;
using FenroZo.Code.DataTypes;
using FenroZo.Code.DataTypes.Api;
using FenroZo.Code.Handlers;
using FenroZo.Code.Helpers;

namespace FenroZo.Windows.UserControls.Peaces
{
    /// <summary>
    /// Interaction logic for ServerGroupControl.xaml
    /// </summary>
    public partial class ServerGroupControl : UserControl
    {
        public ServerGroupControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised on double-click with the selected non-separator server.
        /// </summary>
        public event LVpnServer EOnConnect;
        /// <summary>
        /// Raised on every selection change that leaves a non-separator row selected.
        /// </summary>
        public event LVpnServer EOnSelect;

        public delegate void LVpnServer(VpnServer Server);

        /// <summary>Updates the servers' load statistics.</summary>
        public void NotifyStats(Dictionary<String, ServerStat> stats)
        {
            if (stats != null)
            {
                // Dispatcher.Invoke runs the update on the grid's owning thread and blocks the
                // caller until it finishes, so NotifyStats may be called from any thread.
                ServerList.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
                {
                    // The third column (index 2) is hidden until the first non-null stats arrive.
                    ServerList.Columns[2].Visibility = System.Windows.Visibility.Visible;

                    foreach (VpnServer server in ServerList.Items)
                    {
                        // Stats are matched by exact address; a server with no entry keeps its
                        // previous Load.
                        if (stats.ContainsKey(server.Address))
                        {
                            server.Load = stats[server.Address].Percent;
                        }
                    }

                }));
            }
        }

        private void ServerList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks on the scroll bar or on empty grid space come from the ScrollViewer;
            // without this check they would connect to whichever row is still selected.
            if (e.OriginalSource is System.Windows.Controls.ScrollViewer) return;

            if (EOnConnect != null && ServerList.SelectedItem != null && !(ServerList.SelectedItem as VpnServer).IsSeparator)
            {
                EOnConnect(ServerList.SelectedItem as VpnServer);
            }
        }

        private void ServerList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selected separator is cleared at once and no select event, log entry or ping
            // follows.
            if (ServerList.SelectedItem != null && (ServerList.SelectedItem as VpnServer).IsSeparator)
            {
                DeselectItems();
                return;
            }

            if (EOnSelect != null && ServerList.SelectedItem != null)
            {
                EOnSelect(ServerList.SelectedItem as VpnServer);
            }

            Log.Add(Code.DataTypes.LogType.INFO, "ServersController::ServerList_SelectionChanged()");

            VpnServer Server;

            // A fresh ping is measured only when exactly one row is selected and that server
            // allows connecting.
            if (ServerList.SelectedItems.Count == 1)
            {
                Server = ServerList.SelectedItem as VpnServer;

                if (!Server.AllowConnect) return;

                Log.Add(Code.DataTypes.LogType.INFO, "       Selected Item: {0}", Server.Address);
                Threaded.Add(new Action(() =>
                {
                    // The callback writes the ping onto the captured server object, not onto
                    // whatever row is selected when it returns.
                    Pinger.GetPing(Server.Address, (Int64 ping) =>
                    {
                        Server.Ping = (int)ping;
                    });
                }));
            }
        }

        /// <summary>Clears the selection of the table's rows.</summary>
        public void DeselectItems()
        {
            if (ServerList != null && ServerList.SelectedItems != null && ServerList.SelectedItems.Count == 1)
            {
                var row = (Microsoft.Windows.Controls.DataGridRow)ServerList.ItemContainerGenerator.ContainerFromItem(ServerList.SelectedItem);
                // A row still under the mouse pointer stays selected.
                if (!row.IsMouseOver)
                {
                    row.IsSelected = false;
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void ReloadPings()
        {
            LoadNewPings();
        }

        private void LoadNewPings()
        {
            bool usehostnames = AdvIniParser.Get<bool>("use_hostnames");
            // This setting and the rows are read once, on the UI thread that owns the rows, before
            // the work is queued, so every server in a single reload uses the same value.
            var servers = new VpnServer[ServerList.Items.Count];
            ServerList.Items.CopyTo(servers, 0);
            // The outer action only walks the snapshot; each eligible server's ping is queued as
            // its own action.
            Threaded.Add(new Action(() =>
            {
                foreach (VpnServer server in servers)
                {
                    // Servers that don't allow connecting are neither renamed nor pinged.
                    if (server.AllowConnect)
                    {
                        // Name becomes the address with a fixed domain suffix removed; an address
                        // without that suffix is used unchanged.
                        if (usehostnames) server.Name = server.Address.Replace(".lorberel.com", "");
                        Threaded.Add(new Action(() =>
                        {
                            Pinger.GetPing(server.Address, (Int64 ping) =>
                            {
                                server.Ping = (int)ping;
                            });
                        }));
                    }
                }
            }));
        }
    }
}
