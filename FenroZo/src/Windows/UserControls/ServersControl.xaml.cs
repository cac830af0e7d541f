/*
 * Shows the VPN servers in two lists that swap places, a flat server list and a list grouped by
 * country, and starts a connection when a server is picked. The constructor adds both child lists
 * to MainDockPanel and shows the country list only when country data exists. On the first Loaded
 * event it may store the login, fills the flat list from dynamic or static configuration, then on
 * a worker builds the country list on the UI thread and pushes fetched server stats into both
 * lists. Selection events from either list and the reconnect handler all write the shared
 * SelectedServer, which Connect reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using FenroZo.Code;
using FenroZo.Code.API;
using FenroZo.Code.API.Requests;
using FenroZo.Code.DataTypes;
using FenroZo.Code.DataTypes.Api;
using FenroZo.Code.Handlers;
using FenroZo.Code.Helpers;
using FenroZo.Windows.UserControls.Peaces;
using LogType = FenroZo.Code.DataTypes.LogType;

namespace FenroZo.Windows.UserControls
{
	/// <summary>
	/// Interaction logic for ServersControl.xaml
	/// </summary>
	public partial class ServersControl : UserControl
	{
		#region Variables
		/// <summary>
		/// Pointer to the selected server in our controller
		/// </summary>
		private VpnServer SelectedServer;
		/// <summary>
		/// Load in the server statistics uppon loading of the client
		/// </summary>
		private Dictionary<string, ServerStat> stats;

		/// <summary>
		/// Set to true before any setup work in UserControl_Loaded, so a repeated Loaded event
		/// skips the whole block, including the handler wiring.
		/// </summary>
		private bool CLoaded;
		/// <summary>
		/// Set once the country list's handlers are added, so a refresh does not add them again
		/// </summary>
		private bool CountryHandlers;
		#endregion
        /// <summary>
        /// Starts as TCP and is replaced by Configuration.Proto in the constructor.
        /// </summary>
        private ProtocolSupport Proto = ProtocolSupport.TCP;
        private ServerGroupControl ServerList;
        private CountryGroupControl CountryList;

		#region Initializer
		/// <summary>
		/// Initializer of this usercontrol
		/// </summary>
        public ServersControl()
        {
            InitializeComponent();
            // Both lists are added to the same DockPanel, and only their Visibility is toggled
            // between them. Collapsed leaves the hidden list no layout space.
            CountryList = new CountryGroupControl();
            CountryList.Margin = new Thickness(14, 0, 14, 0);
            MainDockPanel.Children.Add(CountryList);

            ServerList = new ServerGroupControl();
            ServerList.Visibility = Visibility.Collapsed;
            ServerList.Margin = new Thickness(14, 0, 14, 0);
            MainDockPanel.Children.Add(ServerList);

            // When OpenVpn asks for a reconnect, the server held in ConnectedServer becomes
            // SelectedServer and is reconnected with the same protocol choice Connect uses. A
            // later Connect click then targets that server.
            OpenVpn.OnReconnectRequired += () => {
                SelectedServer = Code.Handlers.OpenVpn.ConnectedServer;
                Code.Handlers.OpenVpn.Connect(OpenVpnHelper.GetUserDefinedOrAvailableProtocol(SelectedServer));
            };
            Proto = Configuration.Proto;
            // Same test as Switch_Country. The country view is the default only when at least one
            // country entry exists, and the storyboard for the matching tab is started.
            if (Configuration.ServersByCountry != null && Configuration.ServersByCountry.Count > 0)
            {
                ServerList.Visibility = Visibility.Collapsed;
                CountryList.Visibility = Visibility.Visible;
                Storyboard CountryButtonClick = (Storyboard)FindResource("Country_Button_Click");
                CountryButtonClick.Begin();
            }
            else
            {
                ServerList.Visibility = Visibility.Visible;
                CountryList.Visibility = Visibility.Collapsed;
                Storyboard ServerButtonClick = (Storyboard)FindResource("Server_Button_Click");
                ServerButtonClick.Begin();
            }
        }
		#endregion

		#region Button handlers
		/// <summary>
		/// Called when the ConnectButton is clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ConnectButton_Click(object sender, RoutedEventArgs e)
		{
			Log.Add(LogType.FunctionCall, "ServersController::ConnectButton_Click()");
			Connect();
		}

		/// <summary>
		/// Initalize connection with gathered SelectedServer's information.
		/// </summary>
		private void Connect()
		{
			// Ignore if no server
			if (SelectedServer != null)
			{
				// Separator rows are header entries built by the UpdateServerList methods. Picking
				// one does nothing, and the Connecting screen is not shown.
				if (SelectedServer.IsSeparator)
					return;

				UserControlHandler.Instance.SetMain("Connecting");
				UserControlHandler.Instance.ShowMain();

				// ConnectedServer is set before Connect runs, so the OnReconnectRequired handler
				// can reuse this server later.
				Code.Handlers.OpenVpn.ConnectedServer = SelectedServer;
				Code.Handlers.OpenVpn.Connect(OpenVpnHelper.GetUserDefinedOrAvailableProtocol(SelectedServer));
			}
		}

		/// <summary>
		/// Called when Server button is clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Switch_Server(object sender, MouseButtonEventArgs e)
		{
			Log.Add(LogType.FunctionCall, "ServersController::Switch_Server()");
            ServerList.Visibility = Visibility.Visible;
            CountryList.Visibility = Visibility.Collapsed;

			Storyboard ServerButtonClick = (Storyboard)FindResource("Server_Button_Click");
			ServerButtonClick.Begin();
		}

		/// <summary>
		/// Called when country button is clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Switch_Country(object sender, MouseButtonEventArgs e)
		{
            // Without country data, the current list stays visible and only the message box
            // appears.
            if (Configuration.ServersByCountry != null && Configuration.ServersByCountry.Count > 0) {
                Log.Add(LogType.FunctionCall, "ServersController::Switch_Country()");
                ServerList.Visibility = Visibility.Collapsed;
                CountryList.Visibility = Visibility.Visible;

                Storyboard CountryButtonClick = (Storyboard)FindResource("Country_Button_Click");
                CountryButtonClick.Begin();
                return;
            }
            MessageBox.Show("Country list could not be loaded.\r\nPlease use the Server list!", "Unable to use Country list", MessageBoxButton.OK, MessageBoxImage.Information);
		}
		#endregion

		#region Loading
		/// <summary>
		/// Called when the UserControl is loaded
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// The Loaded event can fire more than once; only initialize the first time
			if (!CLoaded)
			{
				CLoaded = true;

				// Keep Account
				if (Login.Remember)
				{
					// The values are written only when Remember is set. Name and password go
					// through Crypto.EncryptAES before being stored, and Save writes them to disk.
					AdvIniParser.Set("remember", Login.Remember);
					AdvIniParser.Set("name", Crypto.EncryptAES(Login.UserName));
					AdvIniParser.Set("password", Crypto.EncryptAES(Login.Password));
					AdvIniParser.Save();
				}

				// A non-empty dynamic list is used. When it is empty, the static
				// Configuration.Servers is used instead.
				if (Configuration.ServersDynamic.Count == 0)
				{
					UpdateServerListUsingStaticData();
				}
				else
				{
					UpdateServerListUsingDynamicData();
				}

				// The body runs on a worker. CreateServersByCountry is sent to the UI thread
				// because it sets DataContext and attaches handlers on a control.
				// Dispatcher.Invoke blocks, so the country list is in place before the stats
				// request runs off the UI thread. Each NotifyStats call is then sent back to the
				// UI thread.
				Code.Helpers.Threaded.Add(() =>
				{
					Dispatcher.Invoke(() =>
					{
						CreateServersByCountry();
					});
					// Load in server stats
					stats = ApiBase.Create<ServerStatsApi>().GetData<Dictionary<string, ServerStat>>(true);

					#region Update Stats
					// Update Stats
					ServerList.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
					{
						ServerList.NotifyStats(stats);
					}));
					CountryList.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
					{
						CountryList.NotifyStats(stats);
					}));
					#endregion
				});
			}
		}

        /// <summary>
        /// Flattens the groups into one list. Each group adds a separator row carrying its Title,
        /// followed by its servers. Example: group A with servers a1 and a2, then group B with b1,
        /// gives five rows: A, a1, a2, B, b1. The handlers are attached here, and this method is
        /// called only from the one-time Loaded block.
        /// </summary>
        private void UpdateServerListUsingDynamicData() {
            var srvs = new ServerGroup();
            srvs.Servers = new List<VpnServer>();
            foreach (var serverGroup in Configuration.ServersDynamic) {
                var sep = new VpnServer("", serverGroup.Title, "", "", ProtocolSupport.TCP, null, false, false);
                sep.IsSeparator = true;
                srvs.Servers.Add(sep);
                srvs.Servers.AddRange(serverGroup.Servers);
            }
            ServerList.DataContext = srvs;
            // Connect requests ignore separators. Any other server is recorded and connected at
            // once, while EOnSelect only records the server.
            ServerList.EOnConnect += s => {
                if (s.IsSeparator)
                    return;
                SelectedServer = s;
                Connect();
            };
            ServerList.EOnSelect += s => {
                SelectedServer = s;
            };
            // Every selection change in the inner ListBox calls DeselectItems. The chosen server
            // is kept in SelectedServer through EOnSelect.
            ServerList.ServerList.SelectionChanged += (sender, e) => {
                ServerList.DeselectItems();
            };
        }

        /// <summary>
        /// Same flattening and handler wiring as the dynamic version, fed from
        /// Configuration.Servers.
        /// </summary>
        private void UpdateServerListUsingStaticData() {
            var srvs = new ServerGroup();
            srvs.Servers = new List<VpnServer>();
            foreach (var serverGroup in Configuration.Servers) {
                var sep = new VpnServer("", serverGroup.Title, "", "", ProtocolSupport.TCP, null, false, false);
                sep.IsSeparator = true;
                srvs.Servers.Add(sep);
                srvs.Servers.AddRange(serverGroup.Servers);
            }
            ServerList.DataContext = srvs;
            ServerList.EOnConnect += s => {
                if (s.IsSeparator)
                    return;
                SelectedServer = s;
                Connect();
            };
            ServerList.EOnSelect += s => {
                SelectedServer = s;
            };
            ServerList.ServerList.SelectionChanged += (sender, e) => {
                ServerList.DeselectItems();
            };
        }

        private void CreateServersByCountry()
        {
            if (Configuration.ServersByCountry == null || Configuration.ServersByCountry.Count == 0)
                return;

            // Only the first entry of ServersByCountry is shown.
            var countrylist = Configuration.ServersByCountry[0];

            // For trial users, OrderBy on the bool places false before true. Reverse then puts
            // trial servers first and flips the original order within each group. Example:
            // [x(false), y(true), z(false)] sorts to [x, z, y] and reverses to [y, z, x]. The
            // result is assigned back into the configuration entry.
            if (Login.UserData != null && Login.UserData.IsTrial)
            {
                countrylist.Servers = countrylist.Servers.OrderBy(o => o.Trial).ToList();
                countrylist.Servers.Reverse();
            }
            CountryList.DataContext = countrylist;
            // DataContext is replaced on every call, including refreshes. The handlers are
            // attached only the first time.
            if (CountryHandlers)
                return;
            CountryHandlers = true;
            CountryList.EOnConnect += s => {
                if (s.IsSeparator)
                    return;
                SelectedServer = s;
                Connect();
            };
            CountryList.EOnSelect += s => {
                SelectedServer = s;
            };
            CountryList.CountryServerList.SelectionChanged += (sender, e) => {
                CountryList.DeselectItems();
            };
        }
		#endregion

        private void RefreshServers_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled and the loading image stays visible until the UI-thread
            // callback below restores them, so a second refresh cannot start while one is running.
            RefreshServers.IsEnabled = false;
            LoadingImage.Opacity = 1;
            Code.Helpers.Threaded.Add(() =>
            {
                // Load in server stats
                stats = ApiBase.Create<ServerStatsApi>().GetData<Dictionary<string, ServerStat>>(true);

                #region Update Stats
                // Update Stats
                ServerList.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    ServerList.NotifyStats(stats);
                    // DynamicServerManagerInit runs before CreateServersByCountry, so the country
                    // list is rebuilt and re-sorted from the refreshed configuration, then given
                    // the new stats.
                    Code.Helpers.DynamicServerManager.DynamicServerManagerInit();
                    // Replaces the country list's DataContext and, for trial users, sorts it
                    // again. Handlers are not attached again.
                    CreateServersByCountry();
                    CountryList.NotifyStats(stats);
                    LoadingImage.Opacity = 0;
                    RefreshServers.IsEnabled = true;
                }));
                #endregion
            });
        }

        /// <summary>
        /// Switches lists by visibility only. There is no log entry and no storyboard.
        /// </summary>
        private void Servers_MouseUp(object sender, MouseButtonEventArgs e) {
            ServerList.Visibility = Visibility.Visible;
            CountryList.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the country list without the ServersByCountry check that Switch_Country makes.
        /// </summary>
        private void Countries_MouseUp(object sender, MouseButtonEventArgs e) {
            ServerList.Visibility = Visibility.Collapsed;
            CountryList.Visibility = Visibility.Visible;
        }
    }
}
