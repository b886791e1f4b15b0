// Stand-in for Telerik UI for WPF (not served here): Telerik.Windows.Data.SortDescriptorCollection.
using System.Collections.ObjectModel;

namespace Telerik.Windows.Data
{
    /// <summary>
    /// The sorts of a grid, first one first; the grid re-sorts its rows whenever this changes.
    /// </summary>
    public class SortDescriptorCollection : ObservableCollection<ISortDescriptor>
    {
    }
}
