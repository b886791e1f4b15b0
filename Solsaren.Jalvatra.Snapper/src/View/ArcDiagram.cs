
namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    /// Interaction logic for ArcDiagram.xaml
    /// </summary>
    public partial class ArcDiagram
    {
        /// <summary>
        /// XAML needs this parameterless constructor to create the control inside CallDiagrams.
        /// </summary>
        public ArcDiagram()
        {
            InitializeComponent();
        }
    }
}
