/*
 * Pairs a localized tab header with the view model shown under it; both are fixed at construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class SettingsTabViewModel : ObservableRecipient
    {
        public SettingsTabViewModel(string header, ObservableRecipient viewmodel)
        {
            Header = header;
            ViewModel = viewmodel;
        }

        public string Header { get; }
        public ObservableRecipient ViewModel { get; }
    }
}
