/*
 * A small always-available countdown window that shows a number of seconds as HH:MM:SS text bound
 * to its own TimeLeft property. The constructor makes the window its own binding source and parks
 * it in the bottom-right corner of the screen whose working area reaches furthest right. Callers
 * push the remaining time through Tick, which rewrites the text and raises PropertyChanged so the
 * binding refreshes. The close button only hides the window, so the same instance can be shown
 * again.
 */
using System;
using System.Timers;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;

namespace FenroZo.Windows
{
    /// <summary>
    /// Interaction logic for TimeLeftPopup.xaml
    /// </summary>
    public partial class TimeLeftPopup : Window, INotifyPropertyChanged
    {
        private int Seconds { get; set; }
        public String TimeLeft { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        
        void NotifyPropertyChanged(String info)
        {
            // Raises the event only when a listener is attached, such as the WPF binding created
            // from DataContext.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        public TimeLeftPopup()
        {
            TimeLeft = "00:00:00";
            Seconds = 0;
            // Set before InitializeComponent so the markup bindings resolve against this window.
            DataContext = this;

            InitializeComponent();

            // Starts from the first screen and keeps the earlier one on ties, because the
            // comparison is strictly greater.
            var rightmost = Screen.AllScreens[0];

            foreach (var screen in Screen.AllScreens)
                if (screen.WorkingArea.Right > rightmost.WorkingArea.Right)
                    rightmost = screen;

            // Leaves a 6-pixel gap from the right and bottom edges of that screen's working area.
            Left = rightmost.WorkingArea.Right - Width - 6;
            Top = rightmost.WorkingArea.Bottom - Height - 6;
        }

        public void Tick(int time)
        {
            Seconds = time;

            var t = TimeSpan.FromSeconds(Seconds);

            // Only the hours part of the TimeSpan is shown, so whole days drop out: 3725 gives
            // "01:02:05", and 90000 gives "01:00:00".
            TimeLeft = String.Format(Code.Configuration.Locale, "{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);
            NotifyPropertyChanged("TimeLeft");
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }
    }
}
