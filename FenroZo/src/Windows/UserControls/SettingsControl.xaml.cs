/*
 * Backs a settings panel. The constructor loads stored values from AdvIniParser into the
 * checkboxes, the server and protocol pickers, the process kill list and two name-server boxes.
 * Each click or selection handler then writes its own value back with AdvIniParser.Set followed by
 * Save, so every change persists at once. The kill list lives both in the ObservableCollection
 * shown by KillList and in the stored "process" array, and Add and Remove keep the two in step
 * with ProcessHelper's registrations. Name-server text passes through InputPaternHelper, whose
 * OnUpdate callbacks rewrite the box text.
 */
using FenroZo.Code;
using FenroZo.Code.API;
using FenroZo.Code.API.Requests;
using FenroZo.Code.DataTypes;
using FenroZo.Code.Handlers;
using FenroZo.Code.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace FenroZo.Windows.UserControls {
	/// <summary>
	/// Interaction logic for SettingsControl.xaml
	/// </summary>
	public partial class SettingsControl : UserControl, INotifyPropertyChanged {
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Replaced in the constructor by a copy of the stored "process" array before it is bound
		/// to KillList, so later edits go to the bound instance.
		/// </summary>
		private ObservableCollection<Proc> ProcKillList = new ObservableCollection<Proc>();
		/// <summary>
		/// Starts with a placeholder entry; picking it saves that entry's Address under
		/// "autoconnect" like any real server.
		/// </summary>
		private List<VpnServer> AutoconnectServers = new List<VpnServer>();
		private List<VpnServer> c = new List<VpnServer>();

		public SettingsControl() {
			InitializeComponent();

			AutoconnectServers.Add(new VpnServer("", "[no autoconnect]", "", null, ProtocolSupport.TCP, null, false, false));
			c.Add(new VpnServer("", "[none]", "", null, ProtocolSupport.TCP, null, false, false));
			// The static Configuration.Servers list is used only when ServersDynamic is empty.
			if(Configuration.ServersDynamic.Count == 0) {
				foreach(ServerGroup serverGroup in Configuration.Servers) {
					AutoconnectServers.AddRange(serverGroup.Servers);
					c.AddRange(serverGroup.Servers);
				}
			}
			else {
				foreach(ServerGroup serverGroup in Configuration.ServersDynamic) {
					AutoconnectServers.AddRange(serverGroup.Servers);
					c.AddRange(serverGroup.Servers);
				}
			}
			// ItemsSource is set before the stored selection is restored below, since SelectedItem
			// must match an item already in the source.
			DefaultServer.ItemsSource = AutoconnectServers;
			DefaultProtocol.DataContext = this;

			StartWithWindows.IsChecked = AutoRun.AutoStartTaskIsSet();
			ShowNews.IsChecked = AdvIniParser.Get<bool>("news");
			StartMinimized.IsChecked = AdvIniParser.Get<bool>("minimized");
			LeakProtection.IsChecked = AdvIniParser.Get<bool>("dns_protect");
			// The name-server boxes are editable only while leak protection is checked;
			// LeakProtection_Click keeps the same rule.
			NameServer1.IsEnabled = LeakProtection.IsChecked == true;
			NameServer2.IsEnabled = LeakProtection.IsChecked == true;
			SmartDNS.IsChecked = AdvIniParser.Get<bool>("smartdns");
			// First throws when no stored address or protocol matches, and the catch logs it and
			// leaves the picker unselected. Because the server lookup runs first, a failed server
			// match also skips the protocol restore.
			try {
				DefaultServer.SelectedItem = AutoconnectServers.Where(x => x.Address == AdvIniParser.Get<string>("autoconnect")).First();
				DefaultProtocol.SelectedItem = ProtoValues.Where(x => x == AdvIniParser.Get<ProtocolSupport>("proto")).First();
			} catch(Exception e) { Log.Exception(e); }

			ProcKillList = new ObservableCollection<Proc>(new List<Proc>(AdvIniParser.Get<Proc[]>("process")));
			KillList.ItemsSource = ProcKillList;
			// The overlay is hidden while there is at least one entry; Remove shows it again once
			// the stored list becomes empty.
			if(ProcKillList.Count >= 1) {
				NoItemsOverlay.Visibility = Visibility.Hidden;
			}


			// Each box gets its own helper instance, so the two boxes do not share input state.
			var pr1 = new InputPaternHelper(StaticValues.IpMatchRules, StaticValues.IpMatchFinal);
			var pr2 = new InputPaternHelper(StaticValues.IpMatchRules, StaticValues.IpMatchFinal);
			// Setting Text raises TextChanged again. The caret is moved to the end so typing
			// continues after the rewritten text.
			pr1.OnUpdate += (string text) => {
				NameServer1.Text = text;
				NameServer1.CaretIndex = text.Length;
			};
			pr2.OnUpdate += (string text) => {
				NameServer2.Text = text;
				NameServer2.CaretIndex = text.Length;
			};
			// Configuration.NS1 changes only when Update reports the text valid; partial input
			// stays in the box without reaching Configuration.
			NameServer1.TextChanged += (object sender, TextChangedEventArgs e) => {
				bool valid = pr1.Update(NameServer1.Text);
				if(valid) {
					Configuration.NS1 = NameServer1.Text;
				}
			};
			NameServer2.TextChanged += (object sender, TextChangedEventArgs e) => {
				bool valid = pr2.Update(NameServer2.Text);
				if(valid) {
					Configuration.NS2 = NameServer2.Text;
				}
			};
			// On focus loss the box text is stored as it stands, without the validity check used
			// in TextChanged, and then passed to UpdateFinal.
			NameServer1.LostFocus += (object sender, RoutedEventArgs e) => { AdvIniParser.Set("ns1", NameServer1.Text); AdvIniParser.Save(); pr1.UpdateFinal(NameServer1.Text); };
			NameServer2.LostFocus += (object sender, RoutedEventArgs e) => { AdvIniParser.Set("ns2", NameServer2.Text); AdvIniParser.Save(); pr2.UpdateFinal(NameServer2.Text); };

			// The initial values are assigned after the handlers are attached, so they also pass
			// through the helpers and TextChanged.
			NameServer1.Text = Configuration.NS1;
			NameServer2.Text = Configuration.NS2;
		}

		private void DefaultServer_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			Log.Add(LogType.Debug, "SettingsControl::DefaultServer_SelectionChanged( !~Green~{0} )", ((VpnServer)DefaultServer.SelectedItem).Address);
			// Choosing the placeholder stores its Address, the same way a real server's Address is
			// stored.
			AdvIniParser.Set("autoconnect", ((VpnServer)DefaultServer.SelectedItem).Address);
			AdvIniParser.Save();
		}

		private void StartWithWindows_Click(object sender, RoutedEventArgs e) {
			Log.Add(LogType.Debug, "SettingsControl::StartWithWindows_Click( !~Green~{0} )", StartWithWindows.IsChecked);
			// The checkbox ends up showing the actual result. It stays checked only if
			// CreateAutoStartTask returns true, and unchecking is undone when RemoveAutoStartTask
			// returns false.
			if(StartWithWindows.IsChecked == true) {
				StartWithWindows.IsChecked = AutoRun.CreateAutoStartTask();
			}
			else {
				StartWithWindows.IsChecked = !AutoRun.RemoveAutoStartTask();
			}
		}
		private void ShowNews_Click(object sender, RoutedEventArgs e) {
			Log.Add(LogType.Debug, "SettingsControl::ShowNews_Click( !~Green~{0} )", ShowNews.IsChecked);
			AdvIniParser.Set("news", ShowNews.IsChecked);
			AdvIniParser.Save();
		}
		private void StartMinimized_Click(object sender, RoutedEventArgs e) {
			Log.Add(LogType.Debug, "SettingsControl::StartMinimized_Click( !~Green~{0} )", StartMinimized.IsChecked);
			AdvIniParser.Set("minimized", StartMinimized.IsChecked);
			AdvIniParser.Save();
		}

		private void DeleteContextMenu_Click(object sender, RoutedEventArgs e) {
			if(KillList.SelectedItems.Count >= 1) {
				// The selected items are copied first, because removing them from ProcKillList
				// while enumerating SelectedItems would alter the collection being walked. Remove
				// is called with fromlist false, so it only updates storage and ProcessHelper.
				List<Proc> itemList = new List<Proc>();
				foreach(Proc i in KillList.SelectedItems) {
					itemList.Add(i);
					Remove((string)i, false);
				}
				foreach(Proc item in itemList) {
					ProcKillList.Remove(item);
				}
			}
		}

		/// <summary>
		/// Several files can be picked at once, and each passes through Add, which skips paths that
		/// are already listed.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e) {
			var dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.DefaultExt = ".exe";
			dlg.Filter = "Excecutables (*.exe)|*.exe";
			dlg.Multiselect = true;
			var result = dlg.ShowDialog() == true;
			if(result) {
				foreach(string file in dlg.FileNames) {
					Add(file);
				}
			}
		}

		private void Button_Click_1(object sender, RoutedEventArgs e) {
			ProcessSelection ps = new ProcessSelection();
			// Every selection raised by the modal dialog adds that process's Location.
			ps.EOnSelect += (Proc p) => { Add(p.Location); };
			ps.ShowDialog();
		}

		private void Button_Click_2(object sender, RoutedEventArgs e) {
			// Finds the grid row that holds the clicked button and removes the Proc bound to that
			// row.
			var src = UiHelper.GetVisualParent<Microsoft.Windows.Controls.DataGridRow>((Button)sender);
			Remove(((Proc)src.DataContext).Location);
		}

		/// <summary>
		/// Reads the stored array fresh. A path already present returns early, so a second Add of
		/// the same path never reaches ProcessHelper, the view or storage.
		/// </summary>
		private void Add(string executable) {
			var list = new List<Proc>(AdvIniParser.Get<Proc[]>("process"));
			if(list.Any(a => a.Location == executable)) {
				return;
			}
			ProcessHelper.RegisterKill(executable);
			list.Add(new Proc(executable));
			ProcKillList.Add(new Proc(executable));
			AdvIniParser.Set("process", list.ToArray());
			AdvIniParser.Save();
			if(list.Count >= 1) {
				NoItemsOverlay.Visibility = Visibility.Hidden;
			}
		}
		/// <summary>
		/// When fromlist is true, ProcKillList must hold exactly one entry with this Location, or
		/// Single throws. Storage is rewritten without the path whether or not it was stored.
		/// </summary>
		private void Remove(string executable, bool fromlist = true) {
			var list = new List<Proc>(AdvIniParser.Get<Proc[]>("process"));
			ProcessHelper.RemoveKill(executable);
			if(fromlist) {
				ProcKillList.Remove(ProcKillList.Where(a => a.Location == executable).Single());
			}
			AdvIniParser.Set("process", list.Where(a => a.Location != executable).ToArray());
			AdvIniParser.Save();
			// For example, removing the only stored path leaves zero entries, so the overlay
			// becomes visible.
			if(list.Where(a => a.Location != executable).ToList().Count == 0) {
				NoItemsOverlay.Visibility = Visibility.Visible;
			}
		}

		private void KillList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if(KillList.SelectedItems.Count >= 1) {
				DeleteContextMenu.IsEnabled = true;
			}
			else {
				DeleteContextMenu.IsEnabled = false;
			}
		}

		private void DefaultProtocol_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			Log.Add(LogType.Debug, "SettingsControl::DefaultProtocol_SelectionChanged( !~Green~{0} )", ((ProtocolSupport)DefaultProtocol.SelectedItem).ToString());
			AdvIniParser.Set("proto", (ProtocolSupport)DefaultProtocol.SelectedItem);
			AdvIniParser.Save();
		}

		/// <summary>
		/// Reads and writes Configuration.Proto directly; the setter also raises PropertyChanged.
		/// </summary>
		public ProtocolSupport ProtoBind {
			get { return Configuration.Proto; }
			set {
				Configuration.Proto = value;
				PropertyChanged(this, new PropertyChangedEventArgs("SelectedMyEnumType"));
			}
		}
		/// <summary>
		/// Enumerates every ProtocolSupport value, and the constructor matches the stored "proto"
		/// against this sequence.
		/// </summary>
		public IEnumerable<ProtocolSupport> ProtoValues {
			get {
				return Enum.GetValues(typeof(ProtocolSupport)).Cast<ProtocolSupport>();
			}
		}
		/// <summary>
		/// Persists the flag and enables or disables both name-server boxes to match it.
		/// </summary>
		private void LeakProtection_Click(object sender, RoutedEventArgs e) {
			Log.Add(LogType.Debug, "SettingsControl::LeakProtection_Click( !~Green~{0} )", LeakProtection.IsChecked);
			AdvIniParser.Set("dns_protect", LeakProtection.IsChecked);
			AdvIniParser.Save();
			NameServer1.IsEnabled = LeakProtection.IsChecked == true;
			NameServer2.IsEnabled = LeakProtection.IsChecked == true;
		}

		private void UpdateCheckButton_Click(object sender, RoutedEventArgs e) {
			// The button is disabled and relabelled before the version request and restored
			// afterwards; both UI changes are marshalled through Dispatcher.Invoke.
			Threaded.Add(() => {
				Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
					UpdateCheckButton.IsEnabled = false;
					UpdateCheckButton.Content = "Checking...";
				}));
				// A true result means an update is offered. On Yes the current login is saved
				// through TempLogins before the update executable at AppDataUpdate is started.
				if(ApiBase.Create<VersionCheckApi>(new[] { Configuration.ShortVersion }).GetData<bool>(true)) {
					if(System.Windows.Forms.MessageBox.Show("There is new version available for download, would you like to update?", "LorbeRel Client - Update available", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes) {
						TempLogins.Save(Login.UserName, Login.Password);
						Process.Start(Configuration.AppDataUpdate);
					}
				}
				else {
					System.Windows.Forms.MessageBox.Show("You have latest version! Hooray!", "Updates", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
				}
				Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
					UpdateCheckButton.IsEnabled = true;
					UpdateCheckButton.Content = "Check now";
				}));
			});
		}

		/// <summary>
		/// Unlike ShowNews and StartMinimized, this setting also updates Configuration immediately,
		/// in addition to being stored.
		/// </summary>
		private void SmartDNS_Click(object sender, RoutedEventArgs e) {
			Log.Add(LogType.Debug, "SettingsControl::SmartDNS_click( !~Green~{0} )", SmartDNS.IsChecked);
			Configuration.SmartDNS = SmartDNS.IsChecked == true;
			AdvIniParser.Set("smartdns", SmartDNS.IsChecked);
			AdvIniParser.Save();
		}
	}
}
