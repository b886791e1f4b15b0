using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    /// Interaction logic for HeaderNotifications.xaml
    /// </summary>
    public partial class HeaderNotifications : UserControl
    {
        public HeaderNotifications()
        {
            // InitializeComponent builds the bar from its paired XAML; named elements exist only
            // after this call.
            InitializeComponent();
        }
    }
}
