/*
 * WPF user control that builds its markup content when constructed and exposes two dependency
 * properties: a contact action and a sequence of endpoints. Neither property has a change
 * callback, so set values are only stored for the property system to serve.
 */
using System.Windows.Controls;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Client.GUI.Interface;

namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    /// Interaction logic for NumpadResultOption.xaml
    /// </summary>
    public partial class NumpadResultOption : UserControl
    {
        #region Action
        /// <summary>
        /// Until it is set, Action reads as ContactAction.Unknown, the default given in the
        /// metadata.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ActionProperty = System.Windows.DependencyProperty.Register(
            "Action",
            typeof(ContactAction),
            typeof(NumpadResultOption),
            new System.Windows.PropertyMetadata(Client.GUI.Components.Enum.ContactAction.Unknown)
        );

        public ContactAction Action
        {
            get { return (ContactAction)GetValue(ActionProperty); }
            set { SetValue(ActionProperty, value); }
        }
        #endregion

        #region Endpoints
        /// <summary>
        /// No default is given, so Endpoints is null until assigned, and adding or removing items
        /// in the same collection is no property change, because only assigning a different
        /// reference counts as one.
        /// </summary>
        public static readonly System.Windows.DependencyProperty EndpointsProperty = System.Windows.DependencyProperty.Register(
            "Endpoints",
            typeof(System.Collections.Generic.IEnumerable<IEndpoint>),
            typeof(NumpadResultOption),
            new System.Windows.PropertyMetadata()
        );

        public System.Collections.Generic.IEnumerable<IEndpoint> Endpoints
        {
            get { return (System.Collections.Generic.IEnumerable<IEndpoint>)GetValue(EndpointsProperty); }
            set { SetValue(EndpointsProperty, value); }
        }
        #endregion

        public NumpadResultOption()
        {
            InitializeComponent();
        }
    }
}
