/*
 * Welcome screen whose Continue button makes "Login" the main control and then displays it;
 * SetMain must come first so ShowMain shows the login control.
 */
using System.Windows;
using System.Windows.Controls;
using FenroZo.Code;
using FenroZo.Code.Handlers;
using FenroZo.Code.Helpers;
using Core = FenroZo.Code;

namespace FenroZo.Windows.UserControls
{
    public partial class WelcomeControl : UserControl
    {
        public WelcomeControl()
        {
            InitializeComponent();
        }

        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            UserControlHandler.Instance.SetMain("Login");
            UserControlHandler.Instance.ShowMain();
        }
    }
}
