/*
 * Introductory trial step that only builds its XAML-defined content.
 */
using System.Windows.Controls;

namespace FenroZo.Windows.UserControls.Trial
{
    public partial class StepIntro : UserControl
    {
        public StepIntro()
        {
            InitializeComponent();
        }
    }
}
