/*
 * The panel shown while a VPN connection is up, bound to itself for the address, account, expiry
 * and server details. The constructor fills in placeholders and subscribes to
 * OpenVpn.OnDisconnect, which closes any trial popup and switches the main view back to Servers.
 * It also starts a one-second timer that counts down the shared Login.UserData.Seconds. For trial
 * accounts, that timer opens the trial popup at fixed thresholds and opens the premium link at
 * zero. When the count drops below zero, the timer disconnects. On Loaded, the panel shows the
 * server's country and flag and queues three background jobs: fetching the server load, polling
 * for the new public address, and refreshing the user data used to compute the days left and the
 * expiry date.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FenroZo.Code;

namespace FenroZo.Windows.UserControls
{
    /// <summary>
    /// Interaction logic for ConnectedToVPNControl.xaml
    /// </summary>
    public partial class ConnectedToVPNControl : UserControl, INotifyPropertyChanged
    {
        #region Properties
        public string Address { get; set; }
        public string UserName { get; set; }
        public string Devices { get; set; }
        public int Days { get; set; }
        public string Date { get; set; }
        public Uri Flag { get; set; }
        public string Country { get; set; }
        public int Load { get; set; }
        #endregion

        /// <summary>
        /// This is a System.Threading.Timer, so its callback runs off the UI thread, which is why
        /// the UI work inside it goes through a Dispatcher. The field keeps the timer referenced.
        /// </summary>
        private Timer Timer;

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        public ConnectedToVPNControl()
        {
            Flag = new Uri("/Resources/Images/Flags/fam.png", UriKind.Relative);
            UserName = "Loading...";
            Devices = "Loading...";
            Date = "Loading...";
            Days = 0;

            NotifyPropertyChanged("UserName");
            NotifyPropertyChanged("Devices");
            NotifyPropertyChanged("Date");
            NotifyPropertyChanged("Days");

            InitializeComponent();
            
            // Both steps go through MainWindow's dispatcher. The trial popup is closed first, and
            // then the Servers view is made the main view and shown.
            Code.Handlers.OpenVpn.OnDisconnect += () =>
            {
                if (MainWindow.Instance.TrialPopup != null)
                {
                    MainWindow.Instance.Dispatcher.Invoke(() => MainWindow.Instance.TrialPopup.Close());
                }

                MainWindow.Instance.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // Show servers list
                    Code.Handlers.UserControlHandler.Instance.SetMain("Servers");
                    Code.Handlers.UserControlHandler.Instance.ShowMain();
                }));
            };
            
            DataContext = this;

            // The callback runs immediately (due time 0) and then every 1000 ms. Each run removes
            // one second from Login.UserData.Seconds, which the user-data job on Loaded can
            // replace with fresh values.
            Timer = new Timer((State) =>
            {
                if (Login.UserData == null) return;
                
                if (Login.UserData.IsTrial)
                {
                    switch (Login.UserData.Seconds)
                    {
                        // The thresholds are 10 s, 1 min, 10 min, 1 h, 2 h and 3 h left. A popup
                        // is created only when none exists, and its Closed handler clears the
                        // reference so a later threshold can open a new one.
                        case 10:
                        case 60:
                        case 600:
                        case 3600:
                        case 7200:
                        case 10800:
                            {
                                Dispatcher.Invoke(() =>
                                {
                                    if (MainWindow.Instance.TrialPopup == null)
                                    {
                                        MainWindow.Instance.TrialPopup = new TrialPopup();
                                        MainWindow.Instance.TrialPopup.Show();
                                        MainWindow.Instance.TrialPopup.Closed += (sender, e) =>
                                        {
                                            MainWindow.Instance.TrialPopup = null;
                                        };
                                    }
                                });
                            }
                            break;
                        // Reached when the trial count hits exactly zero: any open popup is closed
                        // and the premium link is opened with the user name.
                        case 0:
                            {
                                if (MainWindow.Instance.TrialPopup != null)
                                {
                                    MainWindow.Instance.Dispatcher.Invoke(() => MainWindow.Instance.TrialPopup.Close());
                                }

                                Process.Start(String.Format(Configuration.Locale, Configuration.GetPremiumLink, Login.UserName));

                                break;
                            }
                    }
                }

                // The decrement runs after the switch and for every account, trial or not. For
                // example, a count of 0 first triggers case 0, then drops to -1, which makes this
                // check call Disconnect.
                if (--Login.UserData.Seconds < 0)
                {
                    Code.Handlers.OpenVpn.Disconnect(false);
                }

                // The popup is given the value after the decrement. At the 3600 threshold, for
                // example, it shows "00:59:59".
                if (MainWindow.Instance.TrialPopup != null && Login.UserData != null) MainWindow.Instance.TrialPopup.Tick(Login.UserData.Seconds);
            }, null, 0, 1000);
        }

        private void DisconnectButton_Click(object sender, RoutedEventArgs e)
        {
            Code.Handlers.OpenVpn.Disconnect(false);
        }

        private void ChangeServerButton_Click(object sender, RoutedEventArgs e)
        {
            Code.Handlers.UserControlHandler.Instance.Show("Servers", false);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Address = "Pending...";
            NotifyPropertyChanged("Address");
            
            Country = Code.ISO_3166_1.ShortCodeCountry[Code.Handlers.OpenVpn.ConnectedServer.Code];
            Flag = Code.Handlers.OpenVpn.ConnectedServer.Flag;

            NotifyPropertyChanged("Country");
            NotifyPropertyChanged("Flag");

            Code.Helpers.Threaded.Add(() =>
            {
                // Asks the load API about the connected server's address. If the call returns
                // nothing, Load keeps its old value.
                var stat = Code.API.ApiBase.Create<Code.API.Requests.ServerLoadApi>(Code.Handlers.OpenVpn.ConnectedServer.Address).GetData<Code.DataTypes.Api.ServerStat>(true);
                if (stat == null) return;

                Load = stat.Percent;
                NotifyPropertyChanged("Load");
            });

            Code.Helpers.Threaded.Add(() =>
            {
                int tries = 0;

                // Polls until the reported address differs from IpData.OldIpAddress. The tries
                // check lets 11 requests through, 200 ms apart, and the twelfth pass sets
                // "Failed". A null reply ends the loop and leaves "Pending...".
                while (Address == "Pending...")
                {
                    if (tries++ > 10)
                    {
                        Address = "Failed";
                        NotifyPropertyChanged("Address");
                        return;
                    }

                    var address = Code.API.ApiBase.Create<Code.API.Requests.UserAddressApi>().GetData<string>(true);
                    if (address == null) return;

                    if (address != IpData.OldIpAddress)
                    {
                        Address = address;
                        NotifyPropertyChanged("Address");
                    }

                    Thread.Sleep(200);
                }                
            });

            Code.Helpers.Threaded.Add(() => {
                // Replaces the shared user data only when the call returns something, so the timer
                // keeps counting from the earlier values otherwise.
                var ud = Code.API.ApiBase.Create<Code.API.Requests.UserDataByTokenApi>().GetData<Code.DataTypes.Api.UserData>(true);
                if (ud != null)
                    Login.UserData = ud;

                if (Login.UserData == null) return;

                // Whole days only: 200000 seconds / 86400 = 2.31, which floors to 2.
                int days = (int)Math.Floor((decimal)Login.UserData.Seconds / (60 * 60 * 24));
                string devices = Login.UserData.Devices.Current + " / " + Login.UserData.Devices.Max;
                DateTime date = DateTime.Now;
                date = date.AddSeconds(Login.UserData.Seconds);

                // The "|" is not a date format character, so ToString copies it unchanged, and
                // Replace then swaps it for the ordinal suffix. Day 22, for example, becomes
                // "22nd,".
                string dateS = date.ToString("MMMM d|, yyyy", Configuration.Locale).Replace("|", GetDaySuffix(date.Day));

                UserName = Login.UserName;
                Devices = devices;
                Date = dateS;
                Days = days;

                NotifyPropertyChanged("UserName");
                NotifyPropertyChanged("Devices");
                NotifyPropertyChanged("Date");
                NotifyPropertyChanged("Days");
            });
        }

        private string GetDaySuffix(int day)
        {
            // 11, 12 and 13 fall to the default, so they get "th".
            switch (day)
            {
                case 1:
                case 21:
                case 31:
                    return "st";
                case 2:
                case 22:
                    return "nd";
                case 3:
                case 23:
                    return "rd";
                default:
                    return "th";
            }
        }
    }
}
