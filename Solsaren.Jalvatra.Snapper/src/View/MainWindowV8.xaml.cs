/*
 * Code-behind for the main window that routes its loading, visibility, scroll and mouse events to
 * a view model taken from the default IoC container, and stops bring-into-view requests from the
 * content control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Solsaren.Jalvatra.Snapper.ViewModel;

using DI = CommunityToolkit.Mvvm.DependencyInjection;


namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    /// Interaction logic for MainWindowV8.xaml
    /// </summary>
    public partial class MainWindowV8 : Window, IComponentConnector
    {
        /// <summary>
        /// Each access resolves the view model from the container again, and GetRequiredService
        /// throws if it isn't registered.
        /// </summary>
        protected MainViewModelV8 Model => DI.Ioc.Default.GetRequiredService<MainViewModelV8>();

        public MainWindowV8()
        {
            InitializeComponent();

            Loaded += Model.OnLoaded;
            IsVisibleChanged += Model.OnVisibleChanged;
            ContentCtrlV8.RequestBringIntoView += OnRequestBringIntoView;
            Model.ScrollViewer = ContentScrollViewer;

            ContentScrollViewer.ScrollChanged += Model.OnScrollChanged;
            View.PreviewMouseDown += Model.OnCloseMePerson;
            Header.PreviewMouseDown += Model.OnCloseMePerson;
            Logo.PreviewMouseLeftButtonDown += Model.OnEasterEgg;
        }

        private void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking this bubbling request handled keeps ancestor elements from scrolling to
            // bring a focused or requested child into view.
            e.Handled = true;
        }
    }
}
