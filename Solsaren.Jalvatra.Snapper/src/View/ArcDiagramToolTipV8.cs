/*
 * Partial view class whose constructor only initializes its generated components.
 */
namespace Solsaren.Jalvatra.Snapper.View
{
    public partial class ArcDiagramToolTipV8
    {
        public ArcDiagramToolTipV8()
        {
            InitializeComponent();
        }
    }
}
