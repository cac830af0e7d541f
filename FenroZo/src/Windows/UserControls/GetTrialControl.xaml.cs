using System.Windows;
using System.Windows.Controls;
using FenroZo.Code.Handlers;
using FenroZo.Windows.UserControls.Trial;

namespace FenroZo.Windows.UserControls
{
    /// <summary>
    /// First page of the trial sign-up; it registers the later steps under the names they show.
    /// </summary>
    public partial class GetTrialControl : UserControl
    {
        public GetTrialControl()
        {
            InitializeComponent();
            IntroHost.Content = new StepIntro();

            UserControlHandler.Instance.LoadControl<StepRegister>("2.StepRegister");
            UserControlHandler.Instance.LoadControl<StepEmail>("3.StepEmail");
            UserControlHandler.Instance.LoadControl<StepLogin>("4.StepLogin");
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            UserControlHandler.Instance.Show("2.StepRegister", false);
        }
    }
}
