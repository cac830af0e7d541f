/*
 * Runs the application's main window and its tray icon. The constructor builds the tray menu, maps
 * OpenVpn events to tray icon, tooltip and balloon changes, loads a news post in the background
 * when enabled, and registers every screen with a UserControlHandler under a string key. Once the
 * content has rendered, a background task records the current address and checks for updates. The
 * Loading screen then shows until Coordinator reports loading done, or OnLoaded runs at once.
 * OnLoaded applies a saved proxy and, with saved credentials and an autoconnect address, logs in
 * and connects in the background; otherwise it shows Login.
 */
using FenroZo.Code;
using FenroZo.Code.API;
using FenroZo.Code.API.Requests;
using FenroZo.Code.DataTypes;
using FenroZo.Code.DataTypes.Api;
using FenroZo.Code.Handlers;
using FenroZo.Code.Helpers;
using FenroZo.Windows.UserControls;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Drawing = System.Drawing;

namespace FenroZo.Windows
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Set in the constructor; ShowPopUp and the background login task in OnLoaded reach the
		/// window through it, so a MainWindow must exist before they run.
		/// </summary>
		public static MainWindow Instance;

		/// <summary>
		/// Holds the open trial popup or null; ShowPopUp uses null to avoid opening a second one,
		/// and the popup's Closed handler sets it back to null.
		/// </summary>
		public TrialPopup TrialPopup;

		/// <summary>
		/// Switches screens by the string keys registered at the end of the constructor; Show,
		/// SetMain and ShowMain elsewhere in this class must use those same keys.
		/// </summary>
		private UserControlHandler CHelper;

		public NotifyIcon NIcon;
		private ContextMenuStrip CStrip;

		public delegate void LNone();
		/// <summary>
		/// Raised at the end of OnContentRendered, after the first screen has been chosen.
		/// </summary>
		public event LNone EOnContentRender;

		public MainWindow()
		{
			InitializeComponent();

			Instance = this;

			CStrip = new ContextMenuStrip();
			// The open, settings and help entries each restore and focus the window first, because
			// it may be hidden by ExitButton_Click or minimized.
			CStrip.Items.Add(MStrip.Create("Open Application", "application", () =>
			{
				Show();
				WindowState = WindowState.Normal;
				Focus();
			}));
			CStrip.Items.Add(MStrip.Create("Website", "world", () =>
			{
				Process.Start(Configuration.WebsiteLink);
			}));
			CStrip.Items.Add(MStrip.Create("Settings", "cog", () =>
			{
				Show();
				WindowState = WindowState.Normal;
				Focus();
				CHelper.Show("Settings");
			}));
			CStrip.Items.Add(MStrip.Create("Help", "help", () =>
			{
				Show();
				WindowState = WindowState.Normal;
				Focus();
				CHelper.Show("Help");
			}));
			CStrip.Items.Add(MStrip.Create("Exit", "door_open", () =>
			{
				// Helper processes are killed only while a connection is up; Close then fires
				// Window_Closed, which hides the icon and triggers shutdown.
				if (OpenVpn.Connected)
				{
					ProcessHelper.KillAll();
				}

				Close();
			}));

			NIcon = new NotifyIcon();
			NIcon.Icon = global::Content.Get<Drawing.Icon>("disconected");
			NIcon.Visible = true;
			NIcon.ContextMenuStrip = CStrip;
			NIcon.Text = "Disconnected";
			// Only a left click restores the window; a right click opens the context menu assigned
			// above.
			NIcon.MouseClick += (sender, e) =>
			{
				if (e.Button == MouseButtons.Left)
				{
					Show();
					WindowState = WindowState.Normal;
					Focus();
				}
			};

			// These handlers keep the tray icon, tooltip and a balloon in step with the connection
			// state; the connecting handler changes icon and balloon but leaves the tooltip text
			// as it was.
			OpenVpn.OnAuthFail += () =>
			{
				NIcon.Icon = global::Content.Get<Drawing.Icon>("disconected");
				NIcon.ShowBalloonTip(1000, "Error", "Connection failed, invalid login credentials.\nTip: Username and password are both case sensitive.", ToolTipIcon.Error);
				NIcon.Text = "Disconnected";
			};
			OpenVpn.OnConnected += () =>
			{
				NIcon.Icon = global::Content.Get<Drawing.Icon>("connected");
				NIcon.ShowBalloonTip(1000, "Info", "Connected successfuly.", ToolTipIcon.Info);
				NIcon.Text = "Connected to: " + OpenVpn.ConnectedServer.Name;
			};
			OpenVpn.OnConnecting += () =>
			{
				NIcon.Icon = global::Content.Get<Drawing.Icon>("connecting1");
				NIcon.ShowBalloonTip(1000, "Info", "Connecting to: " + OpenVpn.ConnectedServer.Name, ToolTipIcon.Info);
			};
			OpenVpn.OnDisconnect += () =>
			{
				NIcon.Icon = global::Content.Get<Drawing.Icon>("disconected");
				NIcon.ShowBalloonTip(1000, "Info", "You have disconnected from VPN.", ToolTipIcon.Info);
				NIcon.Text = "Disconnected";
			};
			OpenVpn.OnTapFail += () =>
			{
				NIcon.Icon = global::Content.Get<Drawing.Icon>("disconected");
				NIcon.ShowBalloonTip(1000, "Error", "There appears to be a problem with TAP driver, please restart your computer.", ToolTipIcon.Error);
				NIcon.Text = "Disconnected";
			};
			OpenVpn.OnServerFail += () =>
			{
				NIcon.Icon = global::Content.Get<Drawing.Icon>("disconected");
				NIcon.ShowBalloonTip(1000, "Whoops", "There was error while connecting to vpn server...", ToolTipIcon.Error);
				NIcon.Text = "Disconnected";
			};

			if (AdvIniParser.Get<bool>("minimized"))
			{
				WindowState = WindowState.Minimized;
			}

			if (!AdvIniParser.Get<bool>("news"))
			{
				// The window shrinks by the height of NewsContainer so no empty strip is left at
				// the bottom.
				NewsContainer.Visibility = Visibility.Hidden;
				// The window shrinks by the height of NewsContainer so no empty strip is left at
				// the bottom.
				Height -= NewsContainer.Height;
			}
			else
			{
				// The post is fetched on a background task and a null result leaves the block
				// untouched; text and click handler are set through the dispatcher because the
				// TextBlock belongs to the UI thread.
				Threaded.Add(new Action(() =>
				{
					NewPost np = ApiBase.Create<NewsApi>().GetData<NewPost>();
					if (np == null)
					{
						return;
					}

					NewsTextBlock.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
					{
						NewsTextBlock.Text = np.Text;
						NewsTextBlock.MouseLeftButtonUp += (sender, e) =>
						{
							Uri Link;
							// Only an absolute http or https address is opened, so a relative path
							// or any other scheme in the post does nothing on click.
							if (Uri.TryCreate(np.Address, UriKind.Absolute, out Link) &&
								(Link.Scheme == Uri.UriSchemeHttp || Link.Scheme == Uri.UriSchemeHttps))
							{
								Process.Start(Link.AbsoluteUri);
							}
						};
					}));
				}));
			}

			VersionString.Content = "Version: " + Configuration.ShortVersion;

			CHelper = new UserControlHandler(this, MainGrid);
			// OnMain and OnOther toggle the back button through the dispatcher, since screen
			// switches may be requested from background tasks.
			CHelper.OnMain += () =>
			{
				Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { BackButton.Visibility = Visibility.Hidden; }));
			};
			CHelper.OnOther += () =>
			{
				Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { BackButton.Visibility = Visibility.Visible; }));
			};
			CHelper.OnCreate += (Control) =>
			{
				Control.VerticalAlignment = VerticalAlignment.Top;
				// Every screen starts as far down as LayoutHeader is tall, so it sits below it.
				Control.Margin = new Thickness(0, LayoutHeader.Height, 0, 0);
				return Control;
			};

			// Keys registered here are the names passed to Show and SetMain, such as "Login",
			// "Settings" and "Connecting".
			CHelper.LoadControl<LoadingControl>("Loading");
			CHelper.LoadControl<WelcomeControl>("Welcome");
			CHelper.LoadControl<UserLoginControl>("Login");
			CHelper.LoadControl<GetTrialControl>("Trial");
			CHelper.LoadControl<SettingsControl>("Settings");
			CHelper.LoadControl<HelpControl>("Help");
			CHelper.LoadControl<ServersControl>("Servers");
			CHelper.LoadControl<ConnectingControl>("Connecting");
			CHelper.LoadControl<ConnectedToVPNControl>("Connected");
			CHelper.LoadControl<TrialExpired>("TrialExpired");
			CHelper.LoadControl<AccountInactive>("AccountInactive");
			CHelper.LoadControl<LogSubmitControl>("LogSubmit");

			// When loading finishes later, OnLoaded runs with Animate true, so Show receives false
			// as its second argument, unlike the direct call in OnContentRendered.
			Coordinator.EOnLoadingDone += () => { OnLoaded(true); };
		}

		protected override void OnContentRendered(EventArgs e)
		{
			base.OnContentRendered(e);

			Threaded.Add(new Action(() =>
			{
				// The update answer counts only when it is exactly "true"; on Yes the current
				// credentials are saved through TempLogins before the updater is started.
				IpData.OldIpAddress = ApiBase.Create<UserAddressApi>().GetData<string>();
				string NUpdate = ApiBase.Create<VersionCheckApi>(Configuration.ShortVersion).GetData<string>();
				if (NUpdate == "true")
				{
					if (System.Windows.Forms.MessageBox.Show("There is new version available for download, would you like to update?", "LorbeRel Client - Update available", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
					{
						TempLogins.Save(Login.UserName, Login.Password);
						Process.Start(Configuration.AppDataUpdate);
					}
				}
			}));

			if (Coordinator.Loading)
			{
				CHelper.SetMain("Loading");
				CHelper.Show("Loading", true);
			}
			else
			{
				OnLoaded();
			}

			// Moves the window up from its current position; for example Top 400 and Height 300
			// give (400 - 150) / 2 = 125.
			Top = (int)((float)(Top - (Height / 2)) / 2);

			if (EOnContentRender != null)
			{
				EOnContentRender();
			}
		}

		public void OnLoaded(bool Animate = false)
		{
			// A proxy is applied only when credentials are also saved, not just the proxy address.
			if (!string.IsNullOrEmpty(AdvIniParser.Get<string>("proxy")) &&
				!string.IsNullOrEmpty(Login.UserName) &&
				!string.IsNullOrEmpty(Login.Password))
			{
				VpnServer Proxy;
				// The dynamic server list wins whenever it has entries; the built-in list is
				// searched only when it is empty, and autoconnect below chooses the same way.
				if (Configuration.ServersDynamic.Count == 0)
				{
					// A saved address that no server has any more gives null, and no proxy is
					// set.
					Proxy = (from c in Configuration.Servers.SelectMany(c => c.Servers) where c.Address == AdvIniParser.Get<string>("proxy") select c).FirstOrDefault();
				}
				else
				{
					Proxy = (from c in Configuration.ServersDynamic.SelectMany(c => c.Servers) where c.Address == AdvIniParser.Get<string>("proxy") select c).FirstOrDefault();
				}

				if (Proxy != null)
				{
					Configuration.WebProxy = new WebProxy(string.Format(@"http://{0}:{1}/", Proxy.Address, 80));
				}
			}

			if (!string.IsNullOrEmpty(AdvIniParser.Get<string>("autoconnect")) &&
				!string.IsNullOrEmpty(Login.UserName) &&
				!string.IsNullOrEmpty(Login.Password))
			{
				// First throws when no server matches the saved autoconnect address; the catch
				// logs it and falls back to Login, but the queued task below runs outside this
				// try.
				try
				{
					VpnServer Server;
					if (Configuration.ServersDynamic.Count == 0)
					{
						Server = (from c in Configuration.Servers.SelectMany(c => c.Servers) where c.Address == AdvIniParser.Get<string>("autoconnect") select c).First();
					}
					else
					{
						Server = (from c in Configuration.ServersDynamic.SelectMany(c => c.Servers) where c.Address == AdvIniParser.Get<string>("autoconnect") select c).First();
					}

					Threaded.Add(new Action(() =>
					{
						// Clears any earlier token before the login request is made.
						Login.Token = null;

						bool Connected = ApiBase.Create<UserLoginApi>().GetData<bool>();
						if (!Connected)
						{
							Instance.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(()
								=>
							{
								Instance.NIcon.Icon = global::Content.Get<Drawing.Icon>("disconected");
								Instance.NIcon.ShowBalloonTip(1000, "Error", "Connection failed, invalid login credentials.\nTip: Username and password are both case sensitive.", ToolTipIcon.Error);
								Instance.NIcon.Text = "Disconnected";
							}));

							CHelper.SetMain("Login");
							CHelper.Show("Login", !Animate);
							return;
						}

						Login.UserData = ApiBase.Create<UserDataByTokenApi>().GetData<UserData>();

						// Only a remaining time of exactly zero stops here, sending trial users to
						// TrialExpired and other users to AccountInactive.
						if (Login.UserData.IsTrial && Login.UserData.Seconds == 0)
						{
							UserControlHandler.Instance.Show("TrialExpired");
							return;
						}

						if (!Login.UserData.IsTrial && Login.UserData.Seconds == 0)
						{
							UserControlHandler.Instance.Show("AccountInactive");
							return;
						}

						// Connecting becomes the main screen, so the back button returns there;
						// the server is stored before Connect so the OnConnecting handler can show
						// its name.
						UserControlHandler.Instance.SetMain("Connecting");
						UserControlHandler.Instance.ShowMain();
						ShowPopUp();

						OpenVpn.ConnectedServer = Server;
						OpenVpn.Connect(OpenVpnHelper.GetUserDefinedOrAvailableProtocol(Server));
					}));
				}
				catch (Exception Ex)
				{
					Log.Exception(Ex);

					CHelper.SetMain("Login");
					CHelper.Show("Login", !Animate);
				}
			}
			else
			{
				CHelper.SetMain("Login");
				CHelper.Show("Login", !Animate);
			}
		}

		private void ExitButton_Click(object sender, RoutedEventArgs e)
		{
			// The window close button only hides the window; the application keeps running in the
			// tray until its Exit entry is used.
			Hide();
			NIcon.ShowBalloonTip(1000, "Information", "Application is still running.", ToolTipIcon.Info);
		}

		private void MinimizeButton_Click(object sender, RoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
		}

		private void SettingsButton_Click(object sender, RoutedEventArgs e)
		{
			CHelper.Show("Settings");
		}

		private void HelpButton_Click(object sender, RoutedEventArgs e)
		{
			CHelper.Show("Help");
		}

		private void BackButton_Click(object sender, RoutedEventArgs e)
		{
			CHelper.ShowMain();
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			NIcon.Visible = false;
			Coordinator.TriggerShutDown();
		}

		private void LayoutHeader_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				// DragMove returns only once the drag ends, so the handle stays reset while the
				// window is being dragged, and MouseUp sets it again.
				CHelper.DragWaitHandle.Reset();
				DragMove();
			}
		}

		private void LayoutHeader_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				CHelper.DragWaitHandle.Set();
			}
		}

		public static void ShowPopUp()
		{
			// Opens at most one popup and only for trial users; creation goes through the
			// dispatcher because OnLoaded calls this from a background task.
			if (Instance.TrialPopup == null && Login.UserData.IsTrial)
			{
				Instance.Dispatcher.Invoke(new Action(() =>
				{
					Instance.TrialPopup = new TrialPopup();
					Instance.TrialPopup.Show();
					Instance.TrialPopup.Closed += (sender, e) =>
					{
						Instance.TrialPopup = null;
					};
				}));
			}
		}
	}
}
