/*
 * Trial login step; the constructor only builds the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace FenroZo.Windows.UserControls.Trial
{
    public partial class StepLogin : UserControl
    {
        public StepLogin()
        {
            InitializeComponent();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
