using System.Windows.Controls;

namespace Labs.Filtering
{
    /// <summary>
    /// The grid of the report documents; CAB50.xaml sets only DataGrid's own attributes on it.
    /// </summary>
    public class FilteringDataGrid : DataGrid
    {
    }
}
