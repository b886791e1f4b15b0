/*
 * Switches the me-person panel between its overview and settings pages and owns the view model for
 * the presence list. Initialize hands the presence view model this instance, which it uses to
 * switch to settings. InitializePageViews must run before ChangeViewCommand will execute.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.Service;
using Solsaren.Jalvatra.Snapper.View;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class MePersonViewModel : ObservableRecipient
    {
        public event EventHandler ViewChanged;
        public ICommand ChangeViewCommand { get; private set; }

        private Dictionary<SnapperV8MePersonPageView, UserControl> _pageDictionary;
        private UserControl _selectedItem;
        private bool _isOpen;

        public MePersonViewModel()
        {
            // Created here and kept for this instance's lifetime; it has no identity service until
            // Initialize runs.
            MePersonPresence = new MePersonPresenceViewModel();

            // The pages exist only once the me-person panel has loaded, which the classic window never
            // does, so the command waits for them.
            ChangeViewCommand = new RelayCommand<SnapperV8MePersonPageView>(ChangeToView, _ => _pageDictionary != null);
        }

        public UserControl SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                _isOpen = value;
                OnPropertyChanged(nameof(IsOpen));
            }
        }

        public MePersonPresenceViewModel MePersonPresence { get; }

        /// <summary>
        /// Forwards to the presence view model together with this instance, so its settings buttons
        /// can drive ChangeViewCommand.
        /// </summary>
        public void Initialize(IIdentityService identityService, MainViewModelV8 mainViewModelV8)
        {
            MePersonPresence.Initialize(identityService, mainViewModelV8, this);
        }

        public void InitializePageViews()
        {
            // Each call builds new page instances, replacing any from a previous call, and shows
            // the overview page first.
            _pageDictionary = new Dictionary<SnapperV8MePersonPageView, UserControl>
            {
                { SnapperV8MePersonPageView.MePerson, new MePersonOverview() },
                { SnapperV8MePersonPageView.Settings, new SettingsOverviewV8() }
            };

            // ChangeViewCommand can execute only after this has run.
            SelectedItem = _pageDictionary[SnapperV8MePersonPageView.MePerson];
        }

        /// <summary>
        /// Sets SelectedItem before raising ViewChanged, so handlers see the new page. A page value
        /// missing from the dictionary throws KeyNotFoundException.
        /// </summary>
        private void ChangeToView(SnapperV8MePersonPageView page)
        {
            SelectedItem = _pageDictionary[page];
            ViewChanged.Invoke(this, System.EventArgs.Empty);
        }
    }
}
