using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.GUI.Components.Interfaces;
using Solsaren.Jalvatra.Client.GUI.Interface;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Helpers;
using Solsaren.Jalvatra.Client.GUI.WPF.Helpers;
using Solsaren.Jalvatra.Snapper.Model;
using Solsaren.Jalvatra.Snapper.Service;
using Solsaren.Jalvatra.Snapper.Resources.Properties;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    /// <summary>
    ///     The call history item view model.
    /// </summary>
    public class CallHistoryItemViewModel : ObservableRecipient, IScrollViewItem
    {
        /// <summary>
        ///     The contact.
        /// </summary>
        private IContact _contact;

        /// <summary>
        ///     The contact manger.
        /// </summary>
        private IContactManager _contactManager;
        
        /// <summary>
        ///     The identity service.
        /// </summary>
        private IIdentityService _identityService;

        /// <summary>
        ///     The call history model.
        /// </summary>
        private CallHistoryModel _model;

        /// <summary>
        ///     The phone number.
        /// </summary>
        private string _phoneNumber;

        /// <summary>
        ///     Checks if this view model is selected.
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// Checks if this view model is in view.
        /// </summary>
        private bool _isInView;
        
        /// <summary>
        /// The option menu if visible.
        /// </summary>
        private bool _isOptionMenuOpen;

        /// <summary>
        /// The placeholder that needs to render the CallHistoryOptionsMenu object, see CallHistoryOptionsMenu.
        /// </summary>
        private object _optionsPlaceholder;

        /// <summary>
        /// Checks if the property changed event handler is is already attached.
        /// </summary>
        private bool _isPropertyChangedAttached;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CallHistoryItemViewModel"/> class.
        /// </summary>
        /// <param name="data">The call history model.</param>
        /// <param name="contactManager">The contact manager.</param>
        /// <param name="identityService">The identity service.</param>
        public CallHistoryItemViewModel(CallHistoryModel data, IContactManager contactManager, IIdentityService identityService)
        {
            Model = data;
            
            // Only the date part is compared, so any call from today or yesterday gets the
            // relative label and older calls the day name.
            switch (Model.TimeOfCall.Date)
            {
                case var d when d.Equals(DateTime.Today):
                    NameOfTheDay = Resources.Properties.Resources.CallHistory_Today;
                    break;
                case var d when d.Equals(DateTime.Today.AddDays(-1)):
                    NameOfTheDay = Resources.Properties.Resources.CallHistory_Yesterday;
                    break;
                default:
                    {
                        // Use casing rule for presentation of the day of the week. 
                        var day = Model.TimeOfCall.ToString("dddd");
                        // The day name is formatted with the current culture and then given an
                        // initial capital, for example "monday" becomes "Monday".
                        NameOfTheDay = char.ToUpper(day.First()) + day.Substring(1).ToLower();
                    }

                    break;
            }

            _contactManager = contactManager;
            _identityService = identityService;
            ClientType = _identityService.ClientType;
            // This is a substring test against the agent's URI, ignoring case, and it is only made
            // while the identity service reports being logged on.
            IsAgentAndContactIdentical = _identityService is { IsLoggedOn: true } && _identityService.AgentSipUri.Contains(Model.SipUri, StringComparison.OrdinalIgnoreCase);
            ParsedSipAddress = ContactHelper.ParseSipAddress(Model.SipUri);
            // Addresses with the "tel:" prefix are shown as phone numbers and never get a contact
            // lookup.
            if (ParsedSipAddress.StartsWith("tel:"))
            {
                IsPhone = true;
                // Remove "tel:" to remove extended dial strings is still included into PhoneNumber
                PhoneNumber = ParsedSipAddress.Replace("tel:", string.Empty); 
            }
            else
            {
                IsPhone = false;
                // The lookup is started on the UI thread but not awaited; Invoke returns once the
                // task has started, so Contact may still be null when the constructor ends.
                Application.Current.Dispatcher.Invoke(() => GetContactAsync());
            }
        }
        
        /// <summary>
        /// Gets or sets the OptionsPlaceholder for this CallHistoryViewModel. This will render the CallHistoryOptionMenu. Note that the CallHistoryOptionMenu is shared between the callhistoryitems.
        /// </summary>
        public object OptionsPlaceholder
        {
            get => _optionsPlaceholder;
            set { _optionsPlaceholder = value; OnPropertyChanged(nameof(OptionsPlaceholder)); }
        }

        /// <summary>
        ///     Gets or sets the contact.
        /// </summary>
        public IContact Contact
        {
            get => _contact;
            set
            {
                _contact = value;
                OnPropertyChanged(nameof(Contact));
            }
        }

        /// <summary>
        ///     Gets or sets if the contact is selected.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));                    
            }
        }

        /// <summary>
        /// Gets or sets if the option menu is visible
        /// </summary>
        public bool IsOptionMenuOpen
        {
            get => _isOptionMenuOpen;
            set
            {
                _isOptionMenuOpen = value;
                OnPropertyChanged(nameof(IsOptionMenuOpen));
            }
        }
        
        /// <summary>
        ///     Gets or sets the call history model.
        /// </summary>
        public CallHistoryModel Model
        {
            get => _model;
            set
            {
                _model = value;
                OnPropertyChanged(nameof(Model));
            }
        }

        public string NameOfTheDay { get; }

        /// <summary>
        ///     Gets the parsed sip address.
        /// </summary>
        public string ParsedSipAddress { get; }
        
        public ClientType ClientType { get; }

        /// <summary>
        ///     Gets if the model is a phone number or not.
        /// </summary>
        public bool IsPhone { get; }
        public bool IsAgentAndContactIdentical { get; }
        
        /// <summary>
        ///     Gets or sets if the item is in view.
        /// </summary>
        public bool IsInView
        {
            get => _isInView;
            set
            {
                _isInView = value;
                OnPropertyChanged(nameof(IsInView));
            }
        }

        /// <summary>
        /// Gets the phonenumber of the statement if Uri is a phonenumber.
        /// </summary>
        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                _phoneNumber = value;
                OnPropertyChanged(nameof(PhoneNumber));
            }
        }
        
        /// <summary>
        ///     Inititiates the call history item view model.
        /// </summary>
        public async Task InitAsync()
        {            
              // Items without a resolved contact, such as phone numbers, have nothing to
              // initialize.
              if (Contact != null)
              {
                  await Contact.InitAsync();
              }
        }
        
        /// <summary>
        ///     Uninitiates the call history item view model.
        /// </summary>
        public async Task UninitAsync()
        {
            if (Contact != null)
            {
                /*
                 * That contacts needs to be uninitialized after it is not shown anymore. However, if the contact is uninitialized too long after it
                 * is not shown that it throws an AudioVideo exception that contactmanager can't be removed because a subscription is still active.
                 * Currently, that has no impact on the rest of the client, contactmanager is properly closed on logout, redundant contacts closing it seems.
                 */
                await Contact.UninitAsync();
            }
        }
        
        /// <summary>
        /// Attach property changed event handler.
        /// </summary>
        internal void AttachPropertyChangedEventHandler()
        {
            // The flag keeps the handler from being attached twice, which would initialize and
            // uninitialize the contact twice on each visibility change.
            if (_isPropertyChangedAttached)
            {
                return;
            }

            // The item subscribes to its own PropertyChanged event so that visibility changes
            // drive contact initialization.
            PropertyChanged += OnPropertyChanged;
            _isPropertyChangedAttached = true;
        }

        /// <summary>
        /// Detach property changed event handler.
        /// </summary>
        internal void DetachPropertyChangedEventHandler()
        {
            PropertyChanged -= OnPropertyChanged;
            _isPropertyChangedAttached = false;
        }

        /// <summary>
        ///     Event triggered when the view model properties are changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The args.</param>
        internal async void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(IsInView))
            {
                return;
            }

            // The contact is initialized while the item is visible and uninitialized when it
            // scrolls out of view.
            if (IsInView)
            {
                await InitAsync();
            }
            else
            {
                await UninitAsync();
            }
        }

        /// <summary>
        /// Gets the contact of the call history item view model.
        /// </summary>
        private async Task GetContactAsync()
        {
            try
            {
                if (_contactManager != null)
                {
                    Contact = await _contactManager.GetContactBySipUriAsync(ContactHelper.StringToSip(ParsedSipAddress));
                    // The visibility handler is attached only after a contact has been found, so
                    // items without a contact never react to IsInView.
                    AttachPropertyChangedEventHandler();
                    if (IsInView)
                    {
                        await InitAsync();
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(nameof(GetContactAsync), e);
            }
        }

        private static readonly Logger _log = new Logger(nameof(CallHistoryItemViewModel));
    }
}
