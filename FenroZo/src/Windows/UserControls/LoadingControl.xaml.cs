using System.Windows.Controls;

namespace FenroZo.Windows.UserControls
{
    /// <summary>
    /// Shown while the server lists load.
    /// </summary>
    public partial class LoadingControl : UserControl
    {
        public LoadingControl()
        {
            InitializeComponent();
        }
    }
}
