/*
 * WPF user control that builds its markup content when constructed and exposes one dependency
 * property, PlacementTarget, which accepts any object.
 */
using System.Windows.Controls;

namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    /// Interaction logic for NumpadResultEndpoints.xaml
    /// </summary>
    public partial class NumpadResultEndpoints : UserControl
    {
        #region PlacementTarget
        /// <summary>
        /// The metadata is empty, so the property defaults to null and has no change callback, and
        /// setting it only stores the value in the property system.
        /// </summary>
        public static readonly System.Windows.DependencyProperty PlacementTargetProperty = System.Windows.DependencyProperty.Register(
            "PlacementTarget",
            typeof(object),
            typeof(NumpadResultEndpoints),
            new System.Windows.PropertyMetadata()
        );

        public object PlacementTarget
        {
            get { return (object)GetValue(PlacementTargetProperty); }
            set { SetValue(PlacementTargetProperty, value); }
        }
        #endregion

        public NumpadResultEndpoints()
        {
            InitializeComponent();
        }
    }
}
