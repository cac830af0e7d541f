// Stand-in for the WPF Toolkit DataGrid (WPFToolkit.dll). The toolkit is not served by any
// registry, so these types hand on to WPF's own System.Windows.Controls DataGrid; the toolkit
// XAML namespace is mapped to them.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "Microsoft.Windows.Controls")]

namespace Microsoft.Windows.Controls
{
    public class DataGrid : System.Windows.Controls.DataGrid
    {
        /// <summary>
        /// Rows are made as this namespace's DataGridRow, so casts of ContainerFromItem hold.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridRow();
        }
    }

    public class DataGridRow : System.Windows.Controls.DataGridRow
    {
    }

    public class DataGridTextColumn : System.Windows.Controls.DataGridTextColumn
    {
    }

    public class DataGridTemplateColumn : System.Windows.Controls.DataGridTemplateColumn
    {
    }
}
