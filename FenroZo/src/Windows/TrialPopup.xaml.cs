/*
 * The trial countdown window, which ConnectedToVPNControl creates when a trial reaches set
 * thresholds. It shows the remaining seconds as HH:MM:SS through a binding to itself and sits at
 * the bottom-right of the screen that reaches furthest right. Tick updates the text and notifies
 * the binding. The close button only hides the window, which keeps MainWindow.Instance.TrialPopup
 * set. The other close button and the upgrade button call Close, which fires the Closed handler
 * that ConnectedToVPNControl attaches to clear that reference. The upgrade button also opens the
 * premium link for the logged-in user, and the window can be dragged by its grid with the left
 * mouse button.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

using System.Windows.Forms;
using System.Windows.Input;

namespace FenroZo.Windows
{
    /// <summary>
    /// Interaction logic for TrialPopup.xaml
    /// </summary>
    public partial class TrialPopup : Window, INotifyPropertyChanged
    {
        private int Seconds { get; set; }
        public String TimeLeft { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        public TrialPopup()
        {
            TimeLeft = "00:00:00";
            Seconds = 0;
            DataContext = this;
            // Applied before InitializeComponent, together with the DataContext, so both are in
            // place when the markup loads.
            Code.UI.DwmDropShadow.DropShadowToWindow(this);
            InitializeComponent();

            var rightmost = Screen.AllScreens[0];

            foreach (var screen in Screen.AllScreens)
                if (screen.WorkingArea.Right > rightmost.WorkingArea.Right)
                    rightmost = screen;

            // Leaves a 6-pixel margin from the right and bottom of the chosen screen's working
            // area.
            Left = rightmost.WorkingArea.Right - Width - 6;
            Top = rightmost.WorkingArea.Bottom - Height - 6;
        }

        public void Tick(int time)
        {
            Seconds = time;

            var t = TimeSpan.FromSeconds(Seconds);

            // Days are not shown: 3599 seconds becomes "00:59:59", but anything past 24 hours
            // wraps around, since only t.Hours is used.
            TimeLeft = String.Format(Code.Configuration.Locale, "{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);
            NotifyPropertyChanged("TimeLeft");
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void UpgradeNowButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // GetPremiumLink acts as a format string, with the login user name filling placeholder
            // 0, and the result is handed to Process.Start.
            Process.Start(String.Format(Code.Configuration.GetPremiumLink, Code.Login.UserName));
            Close();
        }
        private void ClosePopUpButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void Window_GotFocus(object sender, RoutedEventArgs e)
        {

        }
    }
}
