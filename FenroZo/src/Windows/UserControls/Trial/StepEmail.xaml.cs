/*
 * Trial step whose Next button switches the shown user control to the one registered as
 * "4.StepLogin".
 */
using System.Windows;
using System.Windows.Controls;
using FenroZo.Code.Handlers;

namespace FenroZo.Windows.UserControls.Trial
{
    public partial class StepEmail : UserControl
    {
        public StepEmail()
        {
            InitializeComponent();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            UserControlHandler.Instance.Show("4.StepLogin", false);
        }
    }
}
