using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Telerik.Windows.Controls;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Client.GUI.Interface;
using Solsaren.Jalvatra.Client.GUI.Models;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Conversation;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Model;
using Solsaren.Jalvatra.Snapper.Resources.Properties;
using Solsaren.Jalvatra.Snapper.ViewModel.Converter;
using IContact = Solsaren.Jalvatra.Client.GUI.Interface.IContact;
using IContactManager = Solsaren.Jalvatra.Client.Interface.IContactManager;
using IModalityChat = Solsaren.Jalvatra.Client.Interface.Conversation.IModalityChat;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    /// <summary>
    ///     The agent view model.
    /// </summary>
    public class AgentViewModel : ObservableRecipient
    {
        /// <summary>
        /// The timer to reset the remote presence
        /// </summary>
        private readonly DispatcherTimer _remotePresenceTimer;

        /// <summary>
        ///     The contact.
        /// </summary>
        private IContact _contact;

        /// <summary>
        ///     The display name.
        /// </summary>
        private string _displayName;

        /// <summary>
        ///     The agent.
        /// </summary>
        private AgentBase _agent;

        /// <summary>
        /// Flag if the is selected.
        /// </summary>
        private bool _isSelected;

        /// <summary>
        ///     The custom title
        /// </summary>
        private string _customTitle;

        /// <summary>
        ///     The title options
        /// </summary>
        private List<ContactVisiblePropery> _titleOptions;

        /// <summary>
        /// Flag for the remote presence changes timer
        /// </summary>
        private bool _remotePresenceTimerStarted;

        /// <summary>
        ///     The reason code.
        /// </summary>
        private ReasonCode _reasonCode;

        /// <summary>
        ///     The last state change.
        /// </summary>
        private DateTime _lastStateChange;

        /// <summary>
        /// The presence before the remote updated the presence
        /// </summary>
        private ReasonCode _previousReasonCode;

        /// <summary>
        ///     Value to show UCC presence
        /// </summary>
        private bool _showAgentUccPresence;

        /// <summary>
        ///    Enum value of the "show timer" option
        /// </summary>
        private LastPresenceChangeTimerOption _showAgentLastPresenceChangeTimer;

        /// <summary>
        ///    Last presence Change Timer value
        /// </summary>
        private string _reasonCodeTime;

        /// <summary>
        ///    UCC Manager
        /// </summary>
        private IUccManager _uccManager;

        /// <summary>
        ///    Conversation Manager
        /// </summary>
        private IConversationManager _conversationManager;

        /// <summary>
        ///    Contact Manager
        /// </summary>
        private IContactManager _contactManager;

        /// <summary>
        /// Chat open flag
        /// </summary>
        private bool _chatOpen;

        /// <summary>
        /// Conversation
        /// </summary>
        private IConversation _conversation;

        /// <summary>
        /// Initializes a new instance of the <see cref="AgentViewModel"/> class.
        /// </summary>
        public AgentViewModel(AgentBase agent, ClientType clientType, bool showAgentUccPresence, IUccManager uccManager)
        {
            _agent = agent ?? throw new ArgumentNullException(nameof(agent));
            _showAgentUccPresence = showAgentUccPresence;

            ClientType = clientType; 
            _uccManager = uccManager;
            _displayName = _agent.SipUri.FriendlyUri;
            _isSelected = false;
            _titleOptions = new List<ContactVisiblePropery> { ContactVisiblePropery.Status, ContactVisiblePropery.CustomProperty };
            OpenAgentChatCommand = new RelayCommand(OpenAgentChatAgentAction);
            _reasonCode = ReasonCodeConverter.GetReasonCode(_agent.InnerObject, _showAgentUccPresence);

            _agent.PropertyChanged += OnAgentPropertyChanged;
            // The timer runs on the application dispatcher, so its tick handler runs on the UI
            // thread and can set bound properties directly.
            _remotePresenceTimer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher);
            // A remote presence change that is not confirmed by an agent property change within
            // five seconds is rolled back by the tick handler.
            _remotePresenceTimer.Interval = TimeSpan.FromSeconds(5);
            _remotePresenceTimer.Tick += OnRemotePresenceTimerTick;

            // LastStateChange only accepts later values, so the second assignment wins only when
            // the reason code change is more recent than the presence change.
            LastStateChange = _agent.LastPresenceChange;
            LastStateChange = _agent.LastReasonCodeChange;
        }

        public ICommand OpenAgentChatCommand { get; set; }

        /// <summary>
        ///     Gets or sets the display name.
        /// </summary>
        public string DisplayName
        {
            get => _displayName;
            set
            {
                _displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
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
        ///     Gets or sets the agent.
        /// </summary>
        public AgentBase Agent
        {
            get => _agent;
            set
            {
                _agent = value;
                OnPropertyChanged(nameof(Agent));
            }
        }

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
        ///     Gets or sets the custom title.
        /// </summary>
        /// <value>The custom title.</value>
        public string CustomTitle
        {
            get => _customTitle;
            set
            {
                _customTitle = value;
                OnPropertyChanged(nameof(CustomTitle));
            }
        }

        /// <summary>
        ///     Gets or sets the title options.
        /// </summary>
        /// <value>The title options.</value>
        public List<ContactVisiblePropery> TitleOptions
        {
            get => _titleOptions;
            set
            {
                _titleOptions = value;
                OnPropertyChanged(nameof(TitleOptions));
            }
        }

        /// <summary>
        ///     Gets or sets the reason code.
        /// </summary>
        public ReasonCode ReasonCode
        {
            get => _reasonCode;
            set
            {
                // While a remote change is pending, the reason code from before the request is
                // kept, so repeated updates during the wait cannot overwrite the value the timeout
                // restores.
                if (!_remotePresenceTimerStarted)
                {
                    _previousReasonCode = _reasonCode;
                }

                // The timer text is computed before the new value is stored, and from
                // _lastStateChange rather than from the reason code itself.
                if (_showAgentLastPresenceChangeTimer != LastPresenceChangeTimerOption.None)
                {
                    SetReasonCodeTimer(DateTime.Now);
                }
                else
                {
                    ReasonCodeTimer = string.Empty;
                }
                _reasonCode = value;
                OnPropertyChanged(nameof(ReasonCode));
            }
        }

        /// <summary>
        ///     Gets or sets the last state change.
        /// </summary>
        public DateTime LastStateChange
        {
            get => _lastStateChange;
            set
            {
                // Older or equal timestamps are ignored, so the value never moves backwards and
                // the default value is replaced by the first real timestamp.
                if (value > _lastStateChange)
                {
                    _lastStateChange = value;
                    OnPropertyChanged(nameof(LastStateChange));
                }
            }
        }
        
        /// <summary>
        ///     Gets or sets the reason code Tiemr.
        /// </summary>
        public string ReasonCodeTimer
        {
            get => _reasonCodeTime;
            set {
                _reasonCodeTime = value;
                OnPropertyChanged(nameof(ReasonCodeTimer));
            }
        }

        /// <summary>
        ///     Getter/setter for agent UCC pressence
        /// </summary>
        public bool ShowAgentUccPresence
        {
            get => _showAgentUccPresence;
            set
            {
                if (_showAgentUccPresence != value)
                {
                    _showAgentUccPresence = value;
                    // Going through the ReasonCode setter also refreshes the timer text and the
                    // saved previous reason code.
                    ReasonCode = ReasonCodeConverter.GetReasonCode(_agent.InnerObject, _showAgentUccPresence);
                    OnPropertyChanged(nameof(ShowAgentUccPresence));
                }
            }
        }
        
        /// <summary>
        ///     Getter/setter for agent presence timer
        /// </summary>
        public LastPresenceChangeTimerOption ShowAgentLastPresenceChangeTimer
        {
            get => _showAgentLastPresenceChangeTimer;
            set
            {
                if (_showAgentLastPresenceChangeTimer != value)
                {
                    _showAgentLastPresenceChangeTimer = value;

                    if (_showAgentLastPresenceChangeTimer == LastPresenceChangeTimerOption.None)
                    {
                        ReasonCodeTimer = string.Empty;
                    }
                    else
                    {
                        SetReasonCodeTimer(DateTime.Now);
                    }
                }
            }
        }
        
        /// <summary>
        ///     The admin agent view type
        /// </summary>
        public ClientType ClientType { get; set; }
        
        /// <summary>
        ///     Inititiates the agent view model.
        /// </summary>
        /// <param name="contact"></param>
        public async Task InitAsync(IContact contact)
        {
            Contact = contact;
            Contact.PropertyChanged += OnContactPropertyChanged;
            // This handler was already attached in the constructor, so after InitAsync each agent
            // property change runs OnAgentPropertyChanged twice.
            _agent.PropertyChanged += OnAgentPropertyChanged;

            // For testing, reinitialization of the Contact
            if (string.IsNullOrEmpty(_contact.SipUri.PhoneUri))
            {
                await _contact.InitAsync();
            }

            await _agent.InitAsync();
            DisplayName = _contact.DisplayName;
        }

        /// <summary>
        /// Init for teams
        /// </summary>
        public async Task InitAsyncTeams()
        {
            _agent.PropertyChanged += OnAgentPropertyChanged;
            await _agent.InitAsync();
            DisplayName = _agent.DisplayName;
        }

        /// <summary>
        ///     Uninitialization agent view model.
        /// </summary>
        public async Task UninitAsync()
        {
            // A view model that was never given a contact through InitAsync is not uninitialized,
            // which includes those set up with InitAsyncTeams.
            if (Contact == null || Agent == null)
            {
                return;
            }
            
            await Contact.UninitAsync();
            await _agent.UninitAsync();

            Contact.PropertyChanged -= OnContactPropertyChanged;
            _agent.PropertyChanged -= OnAgentPropertyChanged;
        }
        
        /// <summary>
        /// Remote presence change for agent
        /// </summary>
        internal void OnRemotePresenceChangeCommand(SelectionChangedEventArgs args)
        {
            if (ClientType == ClientType.Compact)
            {
                // Only the first three reason codes of the overview take part in choosing the last
                // message argument.
                var reasonCodes = Ioc.Default.GetRequiredService<MainViewModel>().AgentOverviewViewModel.ReasonCodes.Take(3);
                foreach (var reasonCode in args.AddedItems.OfType<ReasonCode>())
                {
                    // Code 0 never sends a request or starts the rollback timer.
                    if (reasonCode.Code != 0)
                    {
                        _log.Debug($"{nameof(OnRemotePresenceChangeCommand)} {_agent.SipUri} {reasonCode.Code}");
                        
                        // The final argument is true when the chosen code's title, compared
                        // case-insensitively, is not among those first three codes.
                        WeakReferenceMessenger.Default.Send(!reasonCodes.Any(x => x.Title.Equals(reasonCode.Title, StringComparison.OrdinalIgnoreCase))
                        ? new RemotePresenceUpdateMessage(this, _agent.SipUri.ToString()!, reasonCode.Code, true)
                        : new RemotePresenceUpdateMessage(this, _agent.SipUri.ToString()!, reasonCode.Code, false));

                        // StartTimer does nothing when the timer is already running, so several
                        // requests share one five-second window.
                        StartTimer();
                    }
                }
            }
            else
            {
                foreach (var reasonCode in args.AddedItems.OfType<ReasonCode>())
                {
                    if (reasonCode.Code != 0)
                    {
                        _log.Debug($"{nameof(OnRemotePresenceChangeCommand)} {_agent.SipUri} {reasonCode.Code}");
                        
                        WeakReferenceMessenger.Default.Send(new RemotePresenceUpdateMessage(this, _agent.SipUri.ToString()!, reasonCode.Code, true));

                        StartTimer();
                    }
                }
            }
        }

        internal void ReasonCodeTimerTick(DateTime currentTime)
        {
            SetReasonCodeTimer(currentTime);
        }

        /// <summary>
        /// Open a chat connection with the agent.
        /// </summary>
        private async void OpenAgentChatAgentAction()
        {
            if (_chatOpen)
            {
                return;
            }

            // Outside the compact client no conversation manager is resolved here, so the command
            // does nothing unless one was set already.
            if (_conversationManager == null)
            {
                if(ClientType == ClientType.Compact)
                {
                    _conversationManager = Ioc.Default.GetRequiredService<IConversationManager>();
                }
                else
                {
                    return;
                }
            }

            if(_contactManager == null)
            {
                _contactManager = Ioc.Default.GetRequiredService<IContactManager>();
            }
            // The handlers are attached before the participant is added so the added event is not
            // missed.
            _conversation = await _conversationManager.AddConversationAsync();
            _conversation.ParticipantAdded += ConversationOnParticipantAdded;
            _conversation.StateChanged += ConversationOnStateChanged;

            try
            {
                var contact = await _contactManager.GetContactBySipUriAsync(Agent.SipUri);
                await _conversation.AddParticipantAsync(contact);
            }
            catch (Exception e)
            {
                // A failed lookup or add is only logged; the conversation stays created and
                // _chatOpen stays false.
                _log.Error(nameof(OpenAgentChatAgentAction), e);
            }
        }

        /// <summary>
        ///     Event triggered when agent properties are changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The args.</param>
        private void OnAgentPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Only the presence property that matches the chosen presence source counts as a
            // change; the other one is ignored.
            string state = _showAgentUccPresence ? "PresenceState" : "CsPresenceState";

            if (!args.PropertyName.Equals(state)
                && !args.PropertyName.Equals("ActivityToken")
                && !args.PropertyName.Equals("ReasonCode")
                && !args.PropertyName.Equals("DeviceType")
                && !args.PropertyName.Equals("LastPresenceChange"))
            {
                return;
            }

            // A matching agent change counts as confirmation of a remote request, so the rollback
            // is cancelled before the new reason code is applied.
            StopTimer();

            ReasonCode = ReasonCodeConverter.GetReasonCode(_agent.InnerObject, _showAgentUccPresence);
        }

        /// <summary>
        ///     Event triggered when contact properties are changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The args.</param>
        private void OnContactPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName.Equals(nameof(DisplayName)))
            {
                DisplayName = _contact.DisplayName;
            }
        }

        /// <summary>
        /// Starts the timer for the remote presence
        /// </summary>
        private void StartTimer()
        {
            if (!_remotePresenceTimerStarted)
            {
                _remotePresenceTimerStarted = true;
                _remotePresenceTimer.Start();
            }
        }

        /// <summary>
        /// Stops the timer for the remote presence
        /// </summary>
        private void StopTimer()
        {
            if (_remotePresenceTimerStarted)
            {
                _remotePresenceTimer.Stop();
                _remotePresenceTimerStarted = false;
            }
        }

        /// <summary>
        /// Sets back the presence and shows an error message
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="eventArgs">The event args.</param>
        private void OnRemotePresenceTimerTick(object sender, System.EventArgs eventArgs)
        {
            // Restoring the reason code runs before StopTimer, while the flag still reports the
            // timer as started, so the ReasonCode setter does not overwrite _previousReasonCode
            // with the rejected value.
            ReasonCode = _previousReasonCode;
            StopTimer();

            WeakReferenceMessenger.Default.Send(new HeaderNotificationMessage(NotificationType.Error, $"{Resources.Properties.Resources.RemotePresenceUpdater_Error}: {_agent.SipUri}", ChangeActionType.None));
        }

        private void SetReasonCodeTimer(DateTime currentTime)
        {
            // When no change time is known, the span is measured from DateTime.MinValue.
            DateTime date = _lastStateChange;
            TimeSpan timeSpan = currentTime - date;

            if (date != default)
            {
                // The server offset is added and the result treated as local time before the
                // difference is taken in whole seconds; a change 1 h 5 min 30.7 s ago shows as
                // 01:05:30.
                date = date.Add(_uccManager.OffSet);
                date = DateTime.SpecifyKind(date, DateTimeKind.Local);
                timeSpan = TimeSpan.FromSeconds(new DateTimeOffset(currentTime).ToUnixTimeSeconds() - new DateTimeOffset(date).ToUnixTimeSeconds());
            }

            // The hh format wraps at 24 hours and drops days, so 26 hours shows as 02:00.
            ReasonCodeTimer = timeSpan.ToString(_showAgentLastPresenceChangeTimer == LastPresenceChangeTimerOption.HoursMinutes ? @"hh\:mm" : @"hh\:mm\:ss");
        }

         /// <summary>
        /// Handles conversation state change
        /// </summary>
        /// <param name="sender">Conversation object</param>
        /// <param name="args">Event arguments</param>
        private void ConversationOnStateChanged(object sender, ConversationStateChangedEventArgs args)
        {
            if (args.NewState == ConversationState.Closed)
            {
                _chatOpen = false;
            }
        }

        /// <summary>
        /// Event handler for adding a participant to a conversation.
        /// </summary>
        private async void ConversationOnParticipantAdded(object sender, ParticipantCollectionChangedEventArgs args)
        {
            try
            {
                // The agent's own entry as a participant does not open the chat modality.
                if (Agent.SipUri.FriendlyUri == args.Participant.Contact.SipUri.FriendlyUri)
                {
                    return;
                }

                var chat = (IModalityChat)_conversation.Modalities[Client.Core.Generic.ModalityTypes.Chat];
                // The flag is set before connecting, so a second command during the connect
                // returns early.
                _chatOpen = true;
                await chat.ConnectAsync();
            }
            catch (Exception)
            {
                // Only happen when contact is not found in contactmanager.
            }
        }

        ///////////////////////////////////////////////////////////////////////
        #region private members

        private static readonly Logger _log = new Logger(nameof(AgentViewModel));

        #endregion
    }
}
