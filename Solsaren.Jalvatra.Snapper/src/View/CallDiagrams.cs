
namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    /// Interaction logic for CallDiagrams.xaml
    /// </summary>
    public partial class CallDiagrams
    {
        public CallDiagrams()
        {
            // Creates the four named ArcDiagram fields, which stay null until this call runs.
            InitializeComponent();
        }
    }
}
