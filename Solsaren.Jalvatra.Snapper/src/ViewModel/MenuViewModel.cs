using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Resources.Properties;
using Solsaren.Jalvatra.Snapper.Styles.Shapes.Menu;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    /// <summary>
    /// Side menu view model: keeps the menu items, the Settings gear item, the current page and the
    /// collapsed state, and reacts to messenger messages and to changes of the MenuLayout config
    /// value.
    /// </summary>
    public class MenuViewModel : ObservableRecipient
    {
        private ObservableRecipient _currentPageViewModel;

        private ICommand _changePageCommand;
        private ICommand _changeToSettingCommand;

        private ObservableCollection<MenuItemViewModel> _items;
        private Client.GUI.Components.Controls.MenuItem _selectedItem;
        private MenuItemViewModel _settings;
        private bool _settingsChecked;

        private string _titleSelected;

        private Orientation _orientation;
        private bool _isCollapsed;
        private ObservableRecipient _lastSelectedPageViewModel;
        private ConfigModule _configModule;
        private bool _menuInit;
        private bool _isLogoActionTriggered;

        public MenuViewModel()
        {
            _items = new ObservableCollection<MenuItemViewModel>();
            Orientation = Orientation.Vertical;
            var settingsView = Ioc.Default.GetRequiredService<SettingsOverviewViewModel>();

            // The Settings item is built here and never added to Items; ChangeViewModel checks for
            // SettingsOverviewViewModel so it is not added when chosen.
            _settings = new MenuItemViewModel(Resources.Properties.Resources.ResourceManager.GetString("Title_Settings", Thread.CurrentThread.CurrentUICulture), "#FFFFFF")
            {
                Content = new SettingsIcon(),
                Identifier = OpenMenuOption.Settings,
                ViewModel = settingsView,
                Selected = false
            };

            // The messenger holds this recipient weakly, so these handlers run only while
            // something else keeps the menu alive.
            WeakReferenceMessenger.Default.Register<UpdateMenuNotificationMessage>(this, UpdateNotificationAction);
            WeakReferenceMessenger.Default.Register<OpenMenuItemMessage>(this, OnOpenMenuItemMessage);
            WeakReferenceMessenger.Default.Register<CollapsedMessage>(this, OnCollapsedMessage);
            // The view starts collapsed, so the first page set after init sends a CollapsedMessage
            // that expands it.
            _isCollapsed = true;
            // False until the first CurrentPageViewModel assignment, so the default page set by
            // Initialize never sends a collapse or expand message.
            _menuInit = false;
        }

        /// <summary>Gets a command with a method to adjust the current viewmodel and change the view.</summary>
        public ICommand ChangePageCommand =>
            _changePageCommand ?? (_changePageCommand =
                new RelayCommand<SelectionChangedEventArgs>(
                    args =>
                    {
                        // Only the first newly selected MenuItemViewModel counts; a deselection
                        // with no added item gives null, which ChangeViewModel ignores.
                        ChangeViewModel(args.AddedItems.OfType<MenuItemViewModel>().FirstOrDefault());
                    }));

        /// <summary>Gets the command that changes the current page to the given menu item.</summary>
        public ICommand ChangeToSettingCommand
        {
            get { return _changeToSettingCommand ?? (_changeToSettingCommand = new RelayCommand<MenuItemViewModel>(ChangeViewModel)); }
        }

        /// <summary>Gets or sets the collection containing the menu items.</summary>
        public ObservableCollection<MenuItemViewModel> Items
        {
            get => _items;
            set
            {
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        /// <summary>Gets or sets the selected item on the Menu view.</summary>
        public Client.GUI.Components.Controls.MenuItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>Gets or sets the Settings menu item, which contains the information and represents the gear-icon on the menu
        /// bar.</summary>
        public MenuItemViewModel Settings
        {
            get => _settings;
            set
            {
                _settings = value;
                OnPropertyChanged("Settings");
            }
        }

        /// <summary>Gets or sets whether the Gear-icon is checked or not.</summary>
        public bool SettingsChecked
        {
            get => _settingsChecked;
            set
            {
                _settingsChecked = value;
                OnPropertyChanged("SettingsChecked");
            }
        }

        /// <summary>Gets or sets the title selected.</summary>
        public string TitleSelected
        {
            get => _titleSelected;
            set
            {
                _titleSelected = value;
                OnPropertyChanged("TitleSelected");
            }
        }

        /// <summary>Gets or sets the orientation of the Menu.</summary>
        public Orientation Orientation
        {
            get => _orientation;
            set
            {
                _orientation = value;
                OnPropertyChanged("Orientation");
            }
        }

        /// <summary>Gets or sets whether the logo action is Triggered.</summary>
        public bool IsLogoActionTriggered
        {
            get => _isLogoActionTriggered;
            set
            {
                _isLogoActionTriggered = value;
                OnPropertyChanged("IsLogoActionTriggered");
            }
        }

        /// <summary>Gets or sets the current page viewmodel, which will be used in the binding onto the LargeContentGrid.</summary>
        public ObservableRecipient CurrentPageViewModel
        {
            get => _currentPageViewModel;
            set
            {
                // Once initialised, a non-null page toggles the view when it is collapsed (expand)
                // or when the same page is chosen again while expanded (collapse); null never
                // toggles.
                if (_menuInit && value != null)
                {
                    // If the application is in expanded mode and the current location is already on the same page as where you re-clicked the logo, then collapse the view.
                    if (_isCollapsed || (!_isCollapsed && _currentPageViewModel == value))
                        WeakReferenceMessenger.Default.Send(new CollapsedMessage(this, !_isCollapsed));
                }

                _menuInit = true;
                // ToList forces the lazy Select to run; without it no item would be deselected.
                _items.Select(c =>
                {
                    c.Selected = false;
                    return c;
                }).ToList();

                if (SelectedItem != null)
                {
                    // Only items that are MenuItemViewModel get the mark; any other kind gives
                    // null here and the next line would throw.
                    var item = SelectedItem as MenuItemViewModel;

                    // Marked only while expanded, so a collapsed view shows no selected item.
                    if (!_isCollapsed)
                        item.Selected = true;
                }

                // Cleared so the next click on the same item raises a selection change again.
                SelectedItem = null;

                // The change notification is raised only when the page really differs, yet the
                // collapse toggle above still runs for a repeated page.
                if (_currentPageViewModel != value)
                {
                    _currentPageViewModel = value;
                    OnPropertyChanged("CurrentPageViewModel");
                }
            }
        }

        /// <summary>Initializes the Menu to keep track of changes to the menu orientation.</summary>
        /// <param name="generalConfigModule">The general config module.</param>
        public void Initialize(ConfigModule generalConfigModule)
        {
            _configModule = generalConfigModule ?? throw new ArgumentNullException(nameof(generalConfigModule));

            UpdateOrientation();

            _configModule.CommitUpdateEvent += OnCommitUpdateEvent;
        }

        /// <summary>
        /// Initializes the Menu to keep track of and update the items visible within the menu, as well as loading the default page on the content area.
        /// </summary>
        /// <param name="menuItems">A list of the available menu items.</param>
        public void Initialize(IEnumerable<MenuItemViewModel> menuItems)
        {
            // The field is replaced without a change notification for Items, and the page is set
            // through the property, so the first item becomes the default page with _menuInit
            // still false.
            _items = new ObservableCollection<MenuItemViewModel>(menuItems);
            CurrentPageViewModel = Items.FirstOrDefault()?.ViewModel;
            TitleSelected = Items.FirstOrDefault()?.Title;
        }

        private void ChangeViewModel(MenuItemViewModel viewModel)
        {
            if (viewModel == null)
                return;

            // Three cases: an item not in the menu is added and opened, the Settings page checks
            // the gear and clears the selection, and any other known item unchecks the gear.
            if (!Items.Contains(viewModel) && !(viewModel.ViewModel is SettingsOverviewViewModel))
            {
                // Add the menu item to the menu
                Items.Add(viewModel);
            }
            else if (viewModel.ViewModel is SettingsOverviewViewModel)
            {
                SettingsChecked = true;
                SelectedItem = null;
            }
            else
            {
                // A wrap-up item that is already in the menu does not change the page.
                if (viewModel.ViewModel is WrapupViewModel)
                {
                    return;
                }

                if (SettingsChecked)
                    SettingsChecked = false;
            }

            CurrentPageViewModel = viewModel.ViewModel;
            TitleSelected = viewModel.Title;
        }

        /// <summary>
        /// Update the current value of the orientation of the menu.
        /// </summary>
        private void UpdateOrientation()
        {
            // With no MenuLayout value the menu stays vertical; a value that is not an Orientation
            // name makes Enum.Parse throw.
            var menuLayout = _configModule.Value("MenuLayout")?.Value ?? Orientation.Vertical.ToString();
            Orientation = (Orientation)System.Enum.Parse(typeof(Orientation), menuLayout);
        }

        /// <summary>
        /// Update the menu item with the new notification text
        /// </summary>
        /// <param name="recipient">the recipient sending the update notification message.</param>
        /// <param name="obj">The message </param>
        private void UpdateNotificationAction(object recipient, UpdateMenuNotificationMessage obj)
        {
            // Items whose Identifier matches no option are skipped, so a badge for an absent item
            // has no effect.
            var item = Items.FirstOrDefault(i => i?.Identifier == obj.Option);

            if (item == null)
                return;

            item.NotificationText = obj.Text;
        }

        /// <summary>Receives a message to open a specific menu item in the applications menu bar.</summary>
        /// <param name="recipient">The recipient.</param>
        /// <param name="message">The message.</param>
        private void OnOpenMenuItemMessage(object recipient, OpenMenuItemMessage message)
        {
            MenuItemViewModel item = null;
            var viewmodel = message.ViewModel;
            switch (viewmodel)
            {
                case DashboardAgentStatisticsViewModel _:
                    // The dashboard statistics page is reached through the agent overview item,
                    // not an item of its own type.
                    item = _items.FirstOrDefault(vm => vm.ViewModel is AgentOverviewViewModel);

                    break;
                case CallStatisticsViewModel _:
                    item = _items.FirstOrDefault(vm => vm.ViewModel is CallStatisticsViewModel);
                    break;
                case CallHistoryOverviewViewModel _:
                    item = _items.FirstOrDefault(vm => vm.ViewModel is CallHistoryOverviewViewModel);
                    break;
                case WrapupViewModel _:
                    item = _items.FirstOrDefault(vm => vm.ViewModel is WrapupViewModel);
                    break;
                case AdvancedStatisticsOverviewViewModel _:
                    item = _items.FirstOrDefault(vm => vm.ViewModel is AdvancedStatisticsOverviewViewModel);
                    break;
            }

            // With an unlisted page type item stays null and the selection is cleared.
            SelectedItem = item;
        }

        private void OnCollapsedMessage(object recipient, CollapsedMessage message)
        {
            if (message.IsCollapsed)
            {
                // Save the current page if the sender is not the Menu and the menu is horizontal
                if (!message.Sender.Equals(this) && Orientation == Orientation.Horizontal)
                    _lastSelectedPageViewModel = CurrentPageViewModel;

                SelectedItem = null;
                // Null here never sends a further CollapsedMessage, because the setter only
                // toggles for a non-null page.
                CurrentPageViewModel = null;

                SettingsChecked = false;
            }
            else
            {
                if (!message.Sender.Equals(this) && Orientation == Orientation.Horizontal)
                {
                    // Check if current viewmodel is one of the menu items.
                    SelectedItem = Items.FirstOrDefault(i => i.ViewModel == _lastSelectedPageViewModel);

                    // The Settings page is not in Items, so it is restored through ChangeViewModel
                    // instead of the selection.
                    if (SelectedItem == null && Settings.ViewModel.Equals(_lastSelectedPageViewModel))
                        ChangeViewModel(Settings);

                    _lastSelectedPageViewModel = null;
                }
            }

            // Set last, so the page changes above still run under the previous collapsed state.
            _isCollapsed = message.IsCollapsed;
        }

        private void OnCommitUpdateEvent(object sender, CommitUpdateEventArgs eventArgs)
        {
            foreach (var update in eventArgs.CommitUpdates)
            {
                // Only updates of the MenuLayout item re-read the orientation; adds, removes and
                // other items are ignored.
                if (update.UpdateType != UpdateType.Update || !update.ConfigurableItem.Name.Equals("MenuLayout"))
                    continue;

                UpdateOrientation();
            }
        }
    }
}
