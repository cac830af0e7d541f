/*
 * Implements a login view: it fills the username, password and remember flag once from stored
 * values, checks that both fields are filled, then runs the login through Threaded.Add. Results
 * are shared through the static Login object: credentials go in before the request, and the token
 * and UserData are read or set during it. Depending on the outcome, the tray icon reports a
 * failure or UserControlHandler switches to the trial-expired, inactive-account or servers view.
 * UI changes made during the request are marshalled back through Dispatcher.Invoke.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using FenroZo.Code;
using FenroZo.Code.API;
using FenroZo.Code.API.Requests;
using FenroZo.Code.DataTypes;
using FenroZo.Code.DataTypes.Api;
using FenroZo.Code.Handlers;
using FenroZo.Code.Helpers;

namespace FenroZo.Windows.UserControls
{
    public partial class UserLoginControl : UserControl
    {
        private bool InitialShow = true;

        public UserLoginControl()
        {
            InitializeComponent();
            Height = 336;
            ((StackPanel)VisualTreeHelper.GetParent(FreeTrialButton)).Children.Remove(FreeTrialButton);
        }

        private void RememberMeCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing it with true turns the indeterminate
            // state (null) into false.
            Login.Remember = RememberMeCheckbox.IsChecked == true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is put back into the visual tree, so this
            // flag makes the fields load only once and later edits are not overwritten.
            if (InitialShow)
            {
                Username.Text = Login.UserName;
                Password.Password = Login.Password;
                RememberMeCheckbox.IsChecked = AdvIniParser.Get<bool>("remember");
                InitialShow = false;
            }
        }

        private void NoAccount_Click(object sender, RoutedEventArgs e)
        {
            // Opens the configured link with its default handler outside the application.
            Process.Start(Configuration.AccountCreateLink);
        }

        private void ForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Configuration.ForgotPasswordLink);
        }

        private void UseDetailsButton_Click(object sender, RoutedEventArgs e)
        {
            UseDetails();
        }

        private void Username_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Log.Add(LogType.DEBUG, "UserLoginControl::Username_KeyDown( !~Green~{0} )", e.Key.ToString());
                e.Handled = true;
                UseDetails();
            }
        }

        private void Password_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Log.Add(LogType.DEBUG, "UserLoginControl::Password_KeyDown( !~Green~{0} )", e.Key.ToString());
                e.Handled = true;
                UseDetails();
            }
        }

        private void UseDetails()
        {
            Log.Add(LogType.DEBUG, "UserLoginControl::UseDetails()");

            // Empty fields are marked red and nothing is stored; for example, user "bob" with an
            // empty password turns only the password border red and returns before Login is
            // changed. The GotFocus handlers reset the colour.
            if (Username.Text == "" || Password.Password == "")
            {
                if (Username.Text == "")
                {
                    Username.BorderBrush = Brushes.Red;
                }
                if (Password.Password == "")
                {
                    Password.BorderBrush = Brushes.Red;
                }
                return;
            }
            // Credentials are stored on the shared Login object before the request, so the API
            // classes can read them from there.
            Login.UserName = Username.Text;
            Login.Password = Password.Password;
            Threaded.Add(() =>
            {
                UseDetailsButton.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                {
                    // Dims and disables the button while the request runs.
                    UseDetailsButton.Content = "Loading...";
                    UseDetailsButton.Opacity = 0.3;
                    UseDetailsButton.IsEnabled = false;
                }));
                // Discards any token left from an earlier attempt before asking for a new login.
                Login.Token = null;
                if (!ApiBase.Create<UserLoginApi>().GetData<bool>(true))
                {
                    Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                    {
                        Username.BorderBrush = Brushes.Red;
                        Password.BorderBrush = Brushes.Red;
                    }));

                    MainWindow.Instance.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // Failure is reported through the main window's tray icon, with a balloon
                        // tip and a "Disconnected" tooltip.
                        MainWindow.Instance.NIcon.Icon = global::Content.Get<System.Drawing.Icon>("disconected");
                        MainWindow.Instance.NIcon.ShowBalloonTip(1000, "Error", "Connection failed, invalid login credentials.\nTip: Username and password are both case sensitive.", System.Windows.Forms.ToolTipIcon.Error);
                        MainWindow.Instance.NIcon.Text = "Disconnected";
                    }));
                }
                else
                {
                    // A successful login is followed by a second request for the account data,
                    // which is stored on Login for the rest of the application.
                    Login.UserData = ApiBase.Create<UserDataByTokenApi>().GetData<UserData>(true);
                    if (Login.UserData == null)
                    {
                        MainWindow.Instance.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            MainWindow.Instance.NIcon.Icon = global::Content.Get<System.Drawing.Icon>("disconected");
                            MainWindow.Instance.NIcon.ShowBalloonTip(1000, "Error", "Authentication problem. Please try again later.", System.Windows.Forms.ToolTipIcon.Error);
                            MainWindow.Instance.NIcon.Text = "Disconnected";
                        }));
                    }
                    else if (Login.UserData.IsTrial && Login.UserData.Seconds == 0)
                    {
                        UserControlHandler.Instance.Show("TrialExpired", false);
                    }
                    else if (!Login.UserData.IsTrial && Login.UserData.Seconds == 0)
                    {
                        UserControlHandler.Instance.Show("AccountInactive", false);
                    }
                    else
                    {
                        UserControlHandler.Instance.SetMain("Servers");
                        UserControlHandler.Instance.ShowMain();
                        MainWindow.ShowPopUp();
                    }
                }
                // Restores the button after whichever outcome above was taken, so another attempt
                // can be made.
                UseDetailsButton.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                {
                    UseDetailsButton.Content = "Log in";
                    UseDetailsButton.Opacity = 1;
                    UseDetailsButton.IsEnabled = true;
                }));
            });
        }

        private void Username_GotFocus(object sender, RoutedEventArgs e)
        {
            // Undoes the red error border that UseDetails may have set, returning to the default
            // grey.
            Username.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#FFCACACA");
        }

        private void Password_GotFocus(object sender, RoutedEventArgs e)
        {
            Password.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#FFCACACA");
            // Selects the whole stored password so that typing replaces it instead of adding to
            // it.
            Password.SelectAll();
        }

        private void UseFreeTrial_Click(object sender, RoutedEventArgs e)
        {
            UserControlHandler.Instance.Show("Trial", false);
        }
    }
}
