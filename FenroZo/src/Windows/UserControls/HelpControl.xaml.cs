/*
 * A help panel whose only handler asks UserControlHandler.Instance to show the control named
 * "LogSubmit", passing false.
 */
using System.Windows;
using System.Windows.Controls;
using FenroZo.Code.Handlers;

namespace FenroZo.Windows.UserControls
{
    public partial class HelpControl : UserControl
    {
        public HelpControl()
        {
            InitializeComponent();
        }

        private void LogSubmitButton_Click(object sender, RoutedEventArgs e)
        {
            UserControlHandler.Instance.Show("LogSubmit", false);
        }
    }
}
