// Stand-in for Telerik UI for WPF (not served here): Telerik.Windows.Controls.RadGridView.
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// The grid the views place: rows from ItemsSource, the columns given in Columns, sorting and
    /// column filters (see <see cref="GridViewDataControl"/>).
    /// </summary>
    public class RadGridView : GridViewDataControl
    {
    }
}
