using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Client.GUI.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.Model;
using Solsaren.Jalvatra.Snapper.Service;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    /// <summary>
    /// The agent's call history at the selected UCC: the calls CallHistoryService keeps, of the kind of
    /// the selected tab (every kind while none is selected), grouped by day, as CallHistoryItemViewModels
    /// while the view is loaded. The selected call shows the other calls with its contact, and the option
    /// menu, shared by all items, shows or closes them and deletes calls.
    /// </summary>
    public class CallHistoryOverviewViewModel : ObservableRecipient
    {
        private static readonly Logger _log = new Logger(nameof(CallHistoryOverviewViewModel));

        private readonly CallHistoryService _callHistoryService;
        private readonly IIdentityService _identityService;

        /// <summary>
        /// The calls shown, in the order of the days they are grouped by.
        /// </summary>
        private readonly ObservableCollection<CallHistoryItemViewModel> _callHistoryItems;

        /// <summary>
        /// The item view models made for calls while the view is loaded; each looks its contact up once.
        /// </summary>
        private readonly Dictionary<CallHistoryModel, CallHistoryItemViewModel> _items;

        private IContactManager? _contactManager;
        private CallHistoryType? _selectedCallHistoryType;
        private CallHistoryItemViewModel? _selectedItem;
        private bool _isLoaded;
        private bool _isSwitchingOptionMenu;

        public CallHistoryOverviewViewModel()
        {
            _log.Debug("ctor");

            _identityService = Ioc.Default.GetRequiredService<IIdentityService>();
            _callHistoryService = new CallHistoryService(Ioc.Default.GetRequiredService<ISessionManager>(), _identityService, TimeProvider.System);
            _callHistoryService.CallAdded += OnCallAdded;

            _items = new Dictionary<CallHistoryModel, CallHistoryItemViewModel>();
            _callHistoryItems = new ObservableCollection<CallHistoryItemViewModel>();
            BindingOperations.EnableCollectionSynchronization(_callHistoryItems, new object());

            // The items come day by day, so grouping on the day keeps that order.
            CallHistoryViewSource = new CollectionViewSource { Source = _callHistoryItems };
            CallHistoryViewSource.GroupDescriptions.Add(new PropertyGroupDescription(
                $"{nameof(CallHistoryItemViewModel.Model)}.{nameof(CallHistoryModel.TimeOfCall)}.{nameof(DateTime.Date)}"));

            ContactHistoryViewSource = new CollectionViewSource();

            CallHistoryOptionMenuViewModel = new CallHistoryOptionMenuViewModel();
            CallHistoryOptionMenuViewModel.PropertyChanged += OnOptionMenuPropertyChanged;
        }

        /// <summary>
        /// The option menu shared by all items.
        /// </summary>
        public CallHistoryOptionMenuViewModel CallHistoryOptionMenuViewModel { get; }

        /// <summary>
        /// The calls shown, grouped by day (the list of the view).
        /// </summary>
        public CollectionViewSource CallHistoryViewSource { get; }

        /// <summary>
        /// The other calls with the contact of the selected call, the latest first; set when the view asks
        /// for them (GetCallHistoryOfContactV8).
        /// </summary>
        public CollectionViewSource ContactHistoryViewSource { get; }

        /// <summary>
        /// The tab selected (the view's tab list); null shows calls of every kind.
        /// </summary>
        public CallHistoryType? SelectedCallHistoryType
        {
            get => _selectedCallHistoryType;
            set
            {
                _selectedCallHistoryType = value;
                OnPropertyChanged(nameof(SelectedCallHistoryType));
                ShowCalls();
            }
        }

        public void ConfigureUccAsync(IUccManager uccManager)
        {
            try
            {
                // The contact manager is looked up once the client is logged on; a client without one
                // (Teams) shows its calls without contacts.
                if (_contactManager == null && _identityService.IsLoggedOn)
                {
                    _contactManager = Ioc.Default.GetService<IContactManager>();
                }

                _callHistoryService.ConfigureUcc(uccManager);
                ShowCalls();
            }
            catch (Exception exception)
            {
                _log.Error("ConfigureUccAsync error", exception);
            }
        }

        public void OnCallHistoryOverViewLoaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = true;
            ShowCalls();
        }

        /// <summary>
        /// The items are let go with their contacts; the next load makes them anew, so their day names
        /// are those of that day.
        /// </summary>
        public void OnCallHistoryOverViewUnloaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = false;
            CallHistoryOptionMenuViewModel.IsOptionMenuShowing = false;
            ContactHistoryViewSource.Source = null;
            _selectedItem = null;
            _callHistoryItems.Clear();
            foreach (var model in _items.Keys.ToList())
            {
                Forget(model);
            }
        }

        /// <summary>
        /// The call selected in the list is the one whose other calls with its contact are shown.
        /// </summary>
        public void OnCallHistoryItemsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (var item in e.RemovedItems.OfType<CallHistoryItemViewModel>())
            {
                Deselect(item);
            }

            foreach (var item in e.AddedItems.OfType<CallHistoryItemViewModel>())
            {
                Select(item);
            }
        }

        private void OnCallAdded(CallHistoryModel call)
        {
            ShowCalls();
        }

        /// <summary>
        /// The menu's actions raise PropertyChanged with their method's name and are carried out for
        /// its HoverItem; the V8 history of a contact is that of the selected call.
        /// </summary>
        private void OnOptionMenuPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            var menu = CallHistoryOptionMenuViewModel;
            var item = menu.HoverItem;
            switch (e.PropertyName)
            {
                case nameof(CallHistoryOptionMenuViewModel.IsOptionMenuShowing):
                case nameof(CallHistoryOptionMenuViewModel.HoverItem):
                    if (!_isSwitchingOptionMenu)
                    {
                        ShowOptionMenu();
                    }

                    break;
                case nameof(CallHistoryOptionMenuViewModel.OpenConversationItemV8):
                    if (item != null)
                    {
                        Select(item);
                    }

                    break;
                case nameof(CallHistoryOptionMenuViewModel.CloseConversationItemV8):
                    if (item != null)
                    {
                        Deselect(item);
                    }

                    break;
                case nameof(CallHistoryOptionMenuViewModel.GetCallHistoryOfContact):
                    ShowContactHistory(item);
                    break;
                case nameof(CallHistoryOptionMenuViewModel.GetCallHistoryOfContactV8):
                    ShowContactHistory(_selectedItem);
                    break;
                case nameof(CallHistoryOptionMenuViewModel.DeleteCallItem):
                    if (item != null)
                    {
                        _callHistoryService.Delete(item.Model);
                        Forget(item.Model);
                        ShowCalls();
                    }

                    break;
                case nameof(CallHistoryOptionMenuViewModel.DeleteRelatedConversationsItemV8):
                    if (item != null)
                    {
                        foreach (var call in _callHistoryService.DeleteRelated(item.Model))
                        {
                            Forget(call);
                        }

                        ShowCalls();
                    }

                    break;
            }
        }

        /// <summary>
        /// An item selected or deselected by the view is followed at once, before the view asks for the
        /// selected call's contact history. An item's IsOptionMenuOpen set by its options button, other
        /// than what the shared menu shows, shows the menu for that item or closes it.
        /// </summary>
        private void OnItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is not CallHistoryItemViewModel item)
            {
                return;
            }

            if (e.PropertyName == nameof(CallHistoryItemViewModel.IsSelected))
            {
                if (item.IsSelected)
                {
                    Select(item);
                }
                else
                {
                    Deselect(item);
                }

                return;
            }

            if (e.PropertyName != nameof(CallHistoryItemViewModel.IsOptionMenuOpen))
            {
                return;
            }

            var menu = CallHistoryOptionMenuViewModel;
            if (_isSwitchingOptionMenu || item.IsOptionMenuOpen == (menu.IsOptionMenuShowing && menu.HoverItem == item))
            {
                return;
            }

            _isSwitchingOptionMenu = true;
            try
            {
                menu.ShowOrCloseCallHistoryMenu(item);
            }
            finally
            {
                _isSwitchingOptionMenu = false;
            }

            ShowOptionMenu();
        }

        /// <summary>
        /// Marks the item the menu is showing for, if any, as the one whose menu is open.
        /// </summary>
        private void ShowOptionMenu()
        {
            var menu = CallHistoryOptionMenuViewModel;
            menu.IsSelectedAndHoverItemIdentical = menu.HoverItem != null && menu.HoverItem == _selectedItem;
            _isSwitchingOptionMenu = true;
            try
            {
                foreach (var item in _items.Values)
                {
                    var isOpen = menu.IsOptionMenuShowing && menu.HoverItem == item;
                    if (item.IsOptionMenuOpen != isOpen)
                    {
                        item.IsOptionMenuOpen = isOpen;
                    }
                }
            }
            finally
            {
                _isSwitchingOptionMenu = false;
            }
        }

        /// <summary>
        /// One call at a time is selected.
        /// </summary>
        private void Select(CallHistoryItemViewModel item)
        {
            var previous = _selectedItem;
            _selectedItem = item;
            if (previous != null && previous != item)
            {
                previous.IsSelected = false;
            }

            if (!item.IsSelected)
            {
                item.IsSelected = true;
            }

            CallHistoryOptionMenuViewModel.IsSelectedAndHoverItemIdentical = CallHistoryOptionMenuViewModel.HoverItem == item;
        }

        private void Deselect(CallHistoryItemViewModel item)
        {
            if (item.IsSelected)
            {
                item.IsSelected = false;
            }

            if (_selectedItem == item)
            {
                _selectedItem = null;
                CallHistoryOptionMenuViewModel.IsSelectedAndHoverItemIdentical = false;
            }
        }

        private void ShowContactHistory(CallHistoryItemViewModel? item)
        {
            ContactHistoryViewSource.Source = item == null ? null : _callHistoryService.RelatedTo(item.Model);
        }

        /// <summary>
        /// Shows the calls of the selected kind by day; calls no longer shown leave view, so their
        /// contacts are let go.
        /// </summary>
        private void ShowCalls()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (!_isLoaded)
                {
                    return;
                }

                var shown = _callHistoryService.Days(SelectedCallHistoryType).SelectMany(day => day).Select(GetItem).ToList();
                foreach (var item in _callHistoryItems.Except(shown).ToList())
                {
                    if (item.IsInView)
                    {
                        item.IsInView = false;
                    }

                    _callHistoryItems.Remove(item);
                }

                // Items shown before stay in the list, so the view keeps their selection.
                for (var i = 0; i < shown.Count; i++)
                {
                    var index = _callHistoryItems.IndexOf(shown[i]);
                    if (index < 0)
                    {
                        _callHistoryItems.Insert(i, shown[i]);
                    }
                    else if (index != i)
                    {
                        _callHistoryItems.Move(index, i);
                    }
                }
            });
        }

        private CallHistoryItemViewModel GetItem(CallHistoryModel call)
        {
            if (!_items.TryGetValue(call, out var item))
            {
                item = new CallHistoryItemViewModel(call, _contactManager, _identityService);
                // The shared menu is rendered in each item; an item shows it while its menu is open.
                item.OptionsPlaceholder = new CallHistoryOptionModel { ViewModel = item, PlaceHolder = CallHistoryOptionMenuViewModel };
                item.PropertyChanged += OnItemPropertyChanged;
                _items[call] = item;
            }

            return item;
        }

        private void Forget(CallHistoryModel call)
        {
            if (!_items.Remove(call, out var item))
            {
                return;
            }

            item.PropertyChanged -= OnItemPropertyChanged;
            if (item.IsInView)
            {
                item.IsInView = false;
            }

            item.DetachPropertyChangedEventHandler();
            if (_selectedItem == item)
            {
                _selectedItem = null;
                ContactHistoryViewSource.Source = null;
            }
        }
    }
}
