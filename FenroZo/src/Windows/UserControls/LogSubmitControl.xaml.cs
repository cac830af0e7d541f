/*
 * Asks the user to confirm, then uploads the current log to the log submission API in work queued
 * with Threaded, and shows the returned token in a text box. If the user declines, the main view
 * is shown and nothing is sent.
 */
using System.Windows;
using System.Windows.Controls;
using FenroZo.Code.API;
using FenroZo.Code.API.Requests;
using FenroZo.Code.Handlers;
using System.Web;
using FenroZo.Code.Helpers;

namespace FenroZo.Windows.UserControls
{
    public partial class LogSubmitControl : UserControl
    {
        private int UploadProgress { get; set; }

        public LogSubmitControl()
        {
            InitializeComponent();
            UploadProgress = 0;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UploadProgress = 0;
            // Yes is the default button, and only an explicit No cancels the upload.
            if (MessageBox.Show("By submitting your log and providing this token to LorbeRel Customer Support (via live chat or e-mail) will help your issues to be solved in a shorter time period.", "Submit log file", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.No)
            {
                UserControlHandler.Instance.ShowMain();
                return;
            }
            // Shrinks to 43 while the upload runs, with the token box not yet shown.
            Dispatcher.Invoke(() => {
                Height = 43;
            });
            Threaded.Add(() =>
            {
                // URL-encoding keeps the log text intact inside the "data=" form field.
                var encType = HttpUtility.UrlEncode(Log.FetchLog());

                var token = ApiBase.Create<LogSubmitApi>(new[] { "data=" + encType }).GetData<string>(true);
                // The TokenBox and Height updates go through the Dispatcher because this code runs
                // inside the Threaded work.
                Dispatcher.Invoke(() =>
                {
                    TokenBox.Visibility = Visibility.Visible;
                    TokenBox.Text = token;
                    Height = 72;
                    // Height is set to 72 and the handler is also asked to animate to 72, so both
                    // agree on the final size.
                    UserControlHandler.Instance.ReanimateTo(72, 100);
                });
            });
        }
    }
}
