// Stand-in for Telerik UI for WPF (not served here): Telerik.Windows.Data.OperatorValueFilterDescriptorBase.
namespace Telerik.Windows.Data
{
    /// <summary>
    /// Base of the filters that compare with a value.
    /// </summary>
    public abstract class OperatorValueFilterDescriptorBase
    {
        /// <summary>
        /// The value of a filter that has none; such a filter lets every row through.
        /// </summary>
        public static readonly object UnsetValue = new();
    }
}
