/*
 * Screen for an expired trial whose upgrade button opens the premium link, formatted with the
 * configured locale and the logged-in user's name, through Process.Start.
 */
using System.Diagnostics;
using FenroZo.Code;
using System.Windows;
using System.Windows.Controls;
using FenroZo.Code.Helpers;
using Core = FenroZo.Code;

namespace FenroZo.Windows.UserControls
{
    public partial class TrialExpired : UserControl
    {
        public TrialExpired()
        {
            InitializeComponent();
        }

        private void UpgradeNowButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(string.Format(Core.Configuration.Locale, Core.Configuration.GetPremiumLink, Core.Login.UserName));
        }
    }
}
