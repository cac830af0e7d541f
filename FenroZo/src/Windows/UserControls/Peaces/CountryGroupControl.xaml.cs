/*
 * Shows one country's VPN servers in a data grid and forwards user choices to listeners through
 * two events: a selection change raises EOnSelect and a double-click raises EOnConnect. Each
 * callback gets the selected VpnServer. Ping times are measured in work queued through
 * Threaded.Add and written back onto each VpnServer's Ping. Load percentages arrive separately
 * through NotifyStats. Servers whose AllowConnect is false are never pinged.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FenroZo.Code;
using FenroZo.Code.DataTypes;
using FenroZo.Code.DataTypes.Api;
using FenroZo.Code.Handlers;
using FenroZo.Code.Helpers;
using Microsoft.Windows.Controls;

namespace FenroZo.Windows.UserControls.Peaces
{
    public partial class CountryGroupControl : UserControl
    {
        /// <summary>
        /// Signature shared by both events, so a listener gets the grid's selected VpnServer
        /// directly.
        /// </summary>
        public delegate void LVpnServer(VpnServer Server);

        public event LVpnServer EOnConnect;
        public event LVpnServer EOnSelect;

        public CountryGroupControl()
        {
            InitializeComponent();
        }

        public void NotifyStats(Dictionary<string, ServerStat> stats)
        {
            if (stats != null)
            {
                // Invoke runs the update on the grid's UI thread and blocks until it finishes.
                CountryServerList.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action) delegate
                {
                    // The third column starts out hidden and is shown once load data first
                    // arrives.
                    CountryServerList.Columns[2].Visibility = Visibility.Visible;

                    foreach (VpnServer item in CountryServerList.Items)
                    {
                        // Matching is by Address; servers absent from the dictionary keep their
                        // previous Load.
                        if (stats.ContainsKey(item.Address))
                        {
                            item.Load = stats[item.Address].Percent;
                        }
                    }
                });
            }
        }

        private void CountryServerList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Nothing is raised when no handler is attached or no row is selected.
            if (EOnConnect != null && CountryServerList.SelectedItem != null)
            {
                EOnConnect((VpnServer) CountryServerList.SelectedItem);
            }
        }

        private void CountryServerList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EOnSelect != null && CountryServerList.SelectedItem != null)
            {
                EOnSelect((VpnServer) CountryServerList.SelectedItem);
            }

            Log.Add(LogType.Debug, "ServersController::CountryServerList_SelectionChanged()");

            // Pinging happens only for a single selection; EOnSelect has already fired above even
            // if the ping is skipped.
            if (CountryServerList.SelectedItems.Count == 1)
            {
                var s = CountryServerList.SelectedItem as VpnServer;
                if (!s.AllowConnect)
                {
                    return;
                }
                Log.Add(LogType.Debug, "       Selected Item: {0}", s.Address);

                Threaded.Add(delegate
                {
                    Pinger.GetPing(s.Address, delegate(long ping)
                    {
                        // A ping of 0 is treated as a failed probe and retried once. The retry's
                        // value is stored even if it is 0 again: first 0, retry 42, so Ping
                        // becomes 42.
                        if (ping == 0)
                        {
                            Pinger.GetPing(s.Address, delegate(long retryPing)
                            {
                                s.Ping = (int) retryPing;
                            }, null);
                            return;
                        }

                        s.Ping = (int) ping;
                    }, null);
                });
            }
        }

        public void DeselectItems()
        {
            // Clears the selection only when exactly one row is selected and the pointer is not
            // over that row, so the row under the mouse stays selected.
            if (CountryServerList != null && CountryServerList.SelectedItems != null && CountryServerList.SelectedItems.Count == 1)
            {
                var row = (Microsoft.Windows.Controls.DataGridRow) CountryServerList.ItemContainerGenerator.ContainerFromItem(CountryServerList.SelectedItem);

                if (!row.IsMouseOver)
                {
                    row.IsSelected = false;
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Public entry that re-runs the ping pass over every listed server.
        /// </summary>
        public void ReloadPings()
        {
            LoadNewPings();
        }

        private void LoadNewPings()
        {
            foreach (VpnServer server in CountryServerList.Items)
            {
                if (server.AllowConnect)
                {
                    // With use_hostnames on, the displayed name is the address minus its domain
                    // suffix, e.g. "de1.servers.example" becomes "de1".
                    if (AdvIniParser.Get<bool>("use_hostnames"))
                    {
                        server.Name = server.Address.Replace(".servers.example", "");
                    }

                    // Each server gets its own queued job, with the same single retry on a 0
                    // result as for a selected row.
                    Threaded.Add(delegate
                    {
                        Pinger.GetPing(server.Address, delegate(long ping)
                        {
                            if (ping == 0)
                            {
                                Pinger.GetPing(server.Address, delegate(long retryPing)
                                {
                                    server.Ping = (int) retryPing;
                                }, null);
                                return;
                            }

                            server.Ping = (int) ping;
                        }, null);
                    });
                }
            }
        }
    }
}
