using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Solsaren.Jalvatra.Client.GUI.Components.Controls;
using Solsaren.Jalvatra.Snapper.Enum;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    /// <summary>
    /// One entry of the classic menu: its title and icon, the page it opens, the option badges
    /// are sent for, whether it is the marked entry and the text of its badge.
    /// </summary>
    public class MenuItemViewModel : MenuItem, INotifyPropertyChanged
    {
        private object _content;
        private ObservableRecipient _viewModel;
        private bool _selected;
        private string _notificationText;

        public MenuItemViewModel(string title, string color)
        {
            Title = title;
            Color = color;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get; }

        /// <summary>
        /// The colour the entry is drawn in, e.g. "#FFFFFF".
        /// </summary>
        public string Color { get; }

        /// <summary>
        /// The icon shown for the entry.
        /// </summary>
        public object Content
        {
            get => _content;
            set
            {
                _content = value;
                OnPropertyChanged(nameof(Content));
            }
        }

        public OpenMenuOption Identifier { get; set; }

        /// <summary>
        /// The page the entry opens.
        /// </summary>
        public ObservableRecipient ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public bool Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                OnPropertyChanged(nameof(Selected));
            }
        }

        public string NotificationText
        {
            get => _notificationText;
            set
            {
                _notificationText = value;
                OnPropertyChanged(nameof(NotificationText));
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
