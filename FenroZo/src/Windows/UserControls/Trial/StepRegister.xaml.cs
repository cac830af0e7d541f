/*
 * Trial registration step whose Next button switches the shown user control to the one registered
 * as "3.StepEmail".
 */
using System.Windows;
using System.Windows.Controls;
using FenroZo.Code.Handlers;

namespace FenroZo.Windows.UserControls.Trial
{
    public partial class StepRegister : UserControl
    {
        public StepRegister()
        {
            InitializeComponent();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            UserControlHandler.Instance.Show("3.StepEmail", false);
        }
    }
}
