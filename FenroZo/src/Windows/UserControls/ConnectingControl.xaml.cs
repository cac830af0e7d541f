/*
 * Shows the connecting view and switches the main view when the OpenVpn connection reports an
 * outcome: a disconnect, a server failure or a TAP failure return to "Servers", a success moves to
 * "Connected", and an authentication failure goes to "Login". Each handler runs its view change
 * through the main window's dispatcher so the UI is changed on its own thread.
 */
using System.Windows;
using System.Windows.Controls;
using FenroZo.Code.Handlers;

namespace FenroZo.Windows.UserControls
{
    /// <summary>
    /// Interaction logic for ConnectingControl.xaml
    /// </summary>
    public partial class ConnectingControl : UserControl
    {
        public ConnectingControl()
        {
            InitializeComponent();
            // Each new instance adds another set of handlers to these events, and none are removed
            // here.
            OpenVpn.OnDisconnect += () =>
            {
                // Invoke is synchronous, so whoever raises the event waits until the view has
                // switched.
                MainWindow.Instance.Dispatcher.Invoke(() =>
                {
                    // SetMain picks the view first and ShowMain then displays it, so the calls
                    // must stay in this order.
                    UserControlHandler.Instance.SetMain("Servers");
                    UserControlHandler.Instance.ShowMain();
                });
            };

            OpenVpn.OnServerFail += () =>
            {
                MainWindow.Instance.Dispatcher.Invoke(() =>
                {
                    UserControlHandler.Instance.SetMain("Servers");
                    UserControlHandler.Instance.ShowMain();
                });
            };

            OpenVpn.OnTapFail += () =>
            {
                MainWindow.Instance.Dispatcher.Invoke(() =>
                {
                    UserControlHandler.Instance.SetMain("Servers");
                    UserControlHandler.Instance.ShowMain();
                });
            };

            OpenVpn.OnConnected += () =>
            {
                MainWindow.Instance.Dispatcher.Invoke(() =>
                {
                    UserControlHandler.Instance.SetMain("Connected");
                    UserControlHandler.Instance.ShowMain();
                });
            };

            OpenVpn.OnAuthFail += () =>
            {
                MainWindow.Instance.Dispatcher.Invoke(() =>
                {
                    UserControlHandler.Instance.SetMain("Login");
                    UserControlHandler.Instance.ShowMain();
                });
            };
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel only calls Disconnect and switches no view itself.
            OpenVpn.Disconnect(false);
        }
    }
}
