/*
 * A panel for inactive accounts whose only action formats the premium link with the login user
 * name and opens it through Process.Start.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace FenroZo.Windows.UserControls
{
    /// <summary>
    /// Interaction logic for AccountInactive.xaml
    /// </summary>
    public partial class AccountInactive : UserControl
    {
        public AccountInactive()
        {
            InitializeComponent();
        }

        private void UseDetailsButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(String.Format(Code.Configuration.GetPremiumLink, Code.Login.UserName));
        }
    }
}
