/*
 * Keeps the signed-in user's name, title, activity, photo, presence status and idle start time up
 * to date for a WPF view. The values come from three sources: the user's own contact properties,
 * the UCC agent whose SIP address matches the user, and Teams presence messages. Once a Teams
 * message arrives, it sets _isAgentPresenceOverruledByTeamsAdapter, and agent data no longer
 * changes the presence. The expected order is: the constructor reads configuration, Initialize
 * supplies the identity service, ConfigureUcc links the agent, and OnLoaded/OnUnloaded attach and
 * detach the contact change handler. Agent added/removed events and configuration commits keep the
 * agent link and the ShowAgentUccPresence flag current.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Solsaren.Jalvatra.Client.Adapter.Teams;
using Solsaren.Jalvatra.Client.Adapter.Ucc.Hub;
using Solsaren.Jalvatra.Client.GUI.Components;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Converter;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Service;

namespace Solsaren.Jalvatra.Snapper.ViewModel;

public class UserInfoViewModel : ObservableRecipient
{
    private static readonly Logger _log = new Logger(nameof(UserInfoViewModel), false);

    /// <summary>
    /// Parsed once in the constructor. When it is Teams, ConfigureUcc, OnAgentAdded and
    /// OnAgentRemoved return immediately.
    /// </summary>
    private readonly ClientType _clientType;
    
    /// <summary>
    /// Set by ContactInformationAction and never cleared in this class. After that,
    /// UpdateAgentInformation returns without changes and ConfigureUcc skips its presence reset, so
    /// the Teams-derived values stay.
    /// </summary>
    private bool _isAgentPresenceOverruledByTeamsAdapter;

    /// <summary>
    /// Passed to StatusConverter.GetStatus for agent presence. It starts from configuration and
    /// changes through OnCommitUpdateEvent.
    /// </summary>
    private bool _showAgentUccPresence;

    private string _displayName;

    private string _title;

    private string _activity;

    private Stream _photo;

    private Client.Generic.Status _status;

    private DateTime? _dateTime;

    /// <summary>
    /// OnLoaded reads these properties in list order. SipPresentStart comes last because its case
    /// reads Status and Activity, which the earlier entries have just set.
    /// </summary>
    private List<ContactPropertyType> _contactPropertyTypes = new List<ContactPropertyType>()
    {
        ContactPropertyType.SipDisplayName,
        ContactPropertyType.SipActivityToken,
        ContactPropertyType.SipPresence,
        ContactPropertyType.SipPhotoStream,
        ContactPropertyType.SipPresentStart
    };

    private IIdentityService _identityService;

    private TeamsAdapter _teamsAdapter;

    private IUccManager _uccManager;

    private IAgentManager _agentManager;

    #region Properties

    public string DisplayName
    {
        get
        {
            return _displayName;
        }
        set
        {
            _displayName = value;
            OnPropertyChanged(nameof(DisplayName));
        }
    }

    public string Title
    {
        get { return _title; }
        set
        {
            _title = value;
            OnPropertyChanged(nameof(Title));
        }
    }

    public string Activity
    {
        get
        {
            return _activity;
        }
        set
        {
            _activity = value;
            OnPropertyChanged(nameof(Activity));
        }
    }

    public Stream Photo
    {
        get { return _photo; }
        set
        {
            _photo = value;
            OnPropertyChanged(nameof(Photo));
        }
    }

    public Client.Generic.Status Status
    {
        get { return _status; }
        set
        {
            _status = value;
            OnPropertyChanged(nameof(Status));
        }
    }

    public DateTime? IdleStartTime
    {
        get { return _dateTime; }
        set
        {
            _dateTime = value;
            OnPropertyChanged(nameof(IdleStartTime));
        }
    }

    /// <summary>
    /// Stays false until Initialize has supplied an identity service.
    /// </summary>
    public bool IsLoggedOn
    {
        get
        {
            if (_identityService == null)
            {
                return false;
            }

            return _identityService.IsLoggedOn;
        }
    }
    #endregion

    /// <summary>
    /// Null when not logged on, so callers check IsLoggedOn before dereferencing it.
    /// </summary>
    private IContact User
    {
        get
        {
            if (IsLoggedOn == false)
            {
                return null;
            }

            return _identityService.Self.Me;
        }
    }

    private IAgent Agent { get; set; }

    /// <summary>
    /// A missing ClientType setting defaults to Teams. A missing ShowAgentUccPresence setting gives
    /// false, while a present one goes through bool.Parse, which throws on text that is not a
    /// boolean.
    /// </summary>
    public UserInfoViewModel()
    {
        IConfigurationService configurationService = Ioc.Default.GetRequiredService<IConfigurationService>();

        var clientTypeValue = configurationService.GerneralModule.Value("ClientType")?.Value;
        if (clientTypeValue == null)
        {
            clientTypeValue = ClientType.Teams.ToString();
        }

        // If parsing fails, _clientType keeps the enum's default value.
        System.Enum.TryParse(clientTypeValue, out _clientType);

        var generalModule = configurationService.GerneralModule;
        // Subscribed so that later configuration commits can change _showAgentUccPresence.
        generalModule.CommitUpdateEvent += OnCommitUpdateEvent;

        _showAgentUccPresence = generalModule.Value("ShowAgentUccPresence")?.Value != null && bool.Parse(generalModule.Value("ShowAgentUccPresence").Value);
        _agentManager = Ioc.Default.GetRequiredService<IAgentManager>();

        // The view starts as Offline with an empty title and activity.
        ResetPresence();
    }


    /// <summary>
    /// Throws on a null service. DisplayName first gets the friendly SIP URI; OnLoaded later
    /// replaces it with SipDisplayName. Teams presence messages are registered only when the
    /// resolved IClient is a TeamsAdapter in the Enabled state.
    /// </summary>
    public void Initialize(IIdentityService identityService)
    {
        _identityService = identityService ?? throw new ArgumentNullException(nameof(identityService));
        OnPropertyChanged(nameof(IsLoggedOn));

        DisplayName = IsLoggedOn ? _identityService.Self.Me.SipUri.FriendlyUri : string.Empty;
        IClient baseAdapter = Ioc.Default.GetRequiredService<IClient>();

        if (baseAdapter != null && (baseAdapter is TeamsAdapter teamsAdapter))
        {
            _teamsAdapter = teamsAdapter;

            if (_teamsAdapter.State == State.Enabled)
            {
                WeakReferenceMessenger.Default.Register<UserPresenceMessage>(this, ContactInformationAction);
            }
        }
    }

    /// <summary>
    /// Replaces the linked agent with the one whose SipAddress equals the user's SIP URI, ignoring
    /// case. It copies that agent's presence and subscribes to its changes. Passing null, or being
    /// logged off, leaves no agent linked. Errors are logged rather than rethrown.
    /// </summary>
    public void ConfigureUcc(IUccManager uccManager)
    {
        try
        {
            if (_clientType == ClientType.Teams)
            {
                return;
            }

            if (!_isAgentPresenceOverruledByTeamsAdapter)
            {
                ResetPresence();
            }

            // Unsubscribing before replacing stops updates from the previous agent reaching this
            // view.
            if (Agent != null)
            {
                Agent.AgentInformationChanged -= OnAgentInformationChanged;
            }

            Agent = null;

            _uccManager = uccManager;

            if (IsLoggedOn && _uccManager != null)
            {
                Agent = _agentManager.Agents.FirstOrDefault(x => x.SipAddress.Equals(User.SipUri.Uri, StringComparison.OrdinalIgnoreCase));

                if (Agent != null)
                {
                    UpdateAgentInformation(Agent);
                    Agent.AgentInformationChanged += OnAgentInformationChanged;
                }
            }
        }
        catch (Exception ex)
        {
            _log.Error("ConfigureUcc error", ex);
        }
    }

    /// <summary>
    /// Reacts only when the event's UccName matches the current manager's name, ignoring case. It
    /// then links the added agent that matches the user's SIP address.
    /// </summary>
    public void OnAgentAdded(AgentEventArgs args)
    {
        try
        {
            if (_clientType == ClientType.Teams)
            {
                return;
            }

            if (IsLoggedOn && _uccManager != null && _uccManager.Name.Equals(args.UccName, StringComparison.OrdinalIgnoreCase))
            {
                Agent = args.Agents.FirstOrDefault(x => x.SipAddress.Equals(User.SipUri.Uri, StringComparison.OrdinalIgnoreCase));

                if (Agent != null)
                {
                    UpdateAgentInformation(Agent);
                    Agent.AgentInformationChanged += OnAgentInformationChanged;
                }
            }
        }
        catch (Exception ex)
        {
            _log.Error("OnAgentAdded error", ex);
        }
    }

    /// <summary>
    /// Unlinks the agent only when the removal comes from the current UCC manager and the removed
    /// list contains the user's SIP address.
    /// </summary>
    public void OnAgentRemoved(AgentEventArgs args)
    {
        try
        {
            if (_clientType == ClientType.Teams || Agent == null)
            {
                return;
            }

            if (IsLoggedOn && _uccManager != null && _uccManager.Name.Equals(args.UccName, StringComparison.OrdinalIgnoreCase) && args.Agents.Any(x => x.SipAddress.Equals(User.SipUri.Uri, StringComparison.OrdinalIgnoreCase)))
            {
                Agent.AgentInformationChanged -= OnAgentInformationChanged;
                Agent = null;
            }
        }
        catch (Exception ex)
        {
            _log.Error("OnAgentRemoved error", ex);
        }
    }

    /// <summary>
    /// Each property is awaited in turn so that SipPresentStart sees the updated Status and
    /// Activity. The change handler is attached only after this first read.
    /// </summary>
    internal async void OnLoaded(object sender, RoutedEventArgs args)
    {
        if (IsLoggedOn == true)
        {
            foreach (ContactPropertyType contactPropertyType in _contactPropertyTypes)
            {
                await UpdateProperty(contactPropertyType);
            }

            User.ContactInformationChanged += OnContactInformationChanged;
        }
    }

    /// <summary>
    /// Uses the identity service directly, so Initialize must already have run.
    /// </summary>
    internal void OnUnloaded(object sender, RoutedEventArgs args)
    {
        _identityService.Self.Me.ContactInformationChanged -= OnContactInformationChanged;
    }

    private void ResetPresence()
    {
        Status = Client.Generic.Status.Offline;
        Title = string.Empty;
        Activity = string.Empty;
    }

    /// <summary>
    /// Maps Status to a localized resource string. Any status not listed, including Offline and
    /// Other, gets the offline text; for example, Busy selects "LyncBusy".
    /// </summary>
    private void SetAgentTitle()
    {
        switch (Status)
        {
            case Client.Generic.Status.Available:
                Title = ResourceService.GetResource("LyncAvailable", CultureInfo.CurrentUICulture);
                break;
            case Client.Generic.Status.Away:
                Title = ResourceService.GetResource("LyncAway", CultureInfo.CurrentUICulture);
                break;
            case Client.Generic.Status.BeRightBack:
                Title = ResourceService.GetResource("LyncBeRightBack", CultureInfo.CurrentUICulture);
                break;
            case Client.Generic.Status.Busy:
                Title = ResourceService.GetResource("LyncBusy", CultureInfo.CurrentUICulture);
                break;
            case Client.Generic.Status.DoNotDisturb:
                Title = ResourceService.GetResource("LyncDoNotDisturb", CultureInfo.CurrentUICulture);
                break;
            default:
                Title = ResourceService.GetResource("LyncOffline", CultureInfo.CurrentUICulture);
                break;
        }
    }

    /// <summary>
    /// Presence comes from the agent only while Teams has not overruled it.
    /// </summary>
    private void UpdateAgentInformation(IAgent agent)
    {
        if (_isAgentPresenceOverruledByTeamsAdapter)
        {
            return;
        }
        Status = StatusConverter.GetStatus(agent, _showAgentUccPresence);
        Activity = agent.ActivityToken;
        SetAgentTitle();
    }

    /// <summary>
    /// The message code is cast to long for StatusConverter, and the override flag is set before
    /// any value changes.
    /// </summary>
    private void ContactInformationAction(object recipient, UserPresenceMessage message)
    {
        _isAgentPresenceOverruledByTeamsAdapter = true;
        Status = StatusConverter.GetStatus((long)message.Code);
        Activity = message.ActivityToken;
        SetAgentTitle();
    }

    /// <summary>
    /// Reads one contact property and applies it to the matching view property. Every exception is
    /// swallowed, so one failing property does not stop the loops in OnLoaded or
    /// OnContactInformationChanged.
    /// </summary>
    private async Task UpdateProperty(ContactPropertyType type)
    {
        try
        {
            switch (type)
            {
                case ContactPropertyType.SipDisplayName:
                    var disPayName = await User.GetContactPropertyAsync(ContactPropertyType.SipDisplayName);
                    DisplayName = (string)disPayName;
                    break;
                case ContactPropertyType.SipPresence:
                    var presence = await User.GetContactPropertyAsync(ContactPropertyType.SipPresence);

                    // Presence is applied only when the value is a boxed int. Any other type
                    // leaves Status and Title unchanged.
                    if (presence.GetType() != typeof(int))
                    {
                        break;
                    }

                    SfbPresence sfbPresence = (SfbPresence)presence;
                    // The SfbPresence member name is parsed as a Status name. For example, a
                    // member named Busy gives Status.Busy, while a name with no Status counterpart
                    // gives Status's default value.
                    System.Enum.TryParse(sfbPresence.ToString(), out Client.Generic.Status status);
                    Status = status;
                    SetAgentTitle();

                    break;
                case ContactPropertyType.SipActivityToken:
                    var activityToken = await User.GetContactPropertyAsync(ContactPropertyType.SipActivityToken);
                    // A plain object instance means the property has no value, so the result is an
                    // empty activity, or a null photo in the next case.
                    Activity = activityToken.GetType() == typeof(object) ? string.Empty : activityToken.ToString();
                    break;
                case ContactPropertyType.SipPhotoStream:
                    var photo = await User.GetContactPropertyAsync(ContactPropertyType.SipPhotoStream);
                    Photo = photo.GetType() == typeof(object) ? null : (Stream)photo;
                    break;
                case ContactPropertyType.SipPresentStart:
                    // An idle time is read only when the user is Away or Other and the activity is
                    // not "Off work". Every other case falls through to the default DateTime
                    // value.
                    if (Status == Client.Generic.Status.Away || Status == Client.Generic.Status.Other)
                    {
                        if (Activity != "Off work")
                        {
                            // The returned time is converted to local time before display.
                            var idle = (DateTime)await User.GetContactPropertyAsync(ContactPropertyType.SipPresentStart);
                            IdleStartTime = idle.ToLocalTime();
                            break;
                        }

                    }

                    IdleStartTime = new DateTime();
                    break;
                case ContactPropertyType.SipPhotoLastUpdateTime:
                default:
                    break;
            }

        }
        catch
        {

        }
    }

    /// <summary>
    /// Updates each changed property in the order the event lists them.
    /// </summary>
    private async void OnContactInformationChanged(object sender, ContactPropertiesChangedEvengArgs args)
    {
        foreach (ContactPropertyType contactPropertyType in args.ChangedContactProperties)
        {
            await UpdateProperty(contactPropertyType);
        }
    }

    /// <summary>
    /// Only ActivityToken or State changes refresh presence. The sender is cast to the concrete
    /// Agent type.
    /// </summary>
    private void OnAgentInformationChanged(object sender, AgentPropertyEventArgs e)
    {
        var agentProperties = e.AgentProperties;
        if (agentProperties.Contains(AgentProperty.ActivityToken) || agentProperties.Contains(AgentProperty.State))
        {
            var agent = (Agent)sender;

            UpdateAgentInformation(agent);
        }
    }

    private void OnCommitUpdateEvent(object sender, CommitUpdateEventArgs args)
    {
        // Only the first UPDATE of ShowAgentUccPresence in the commit is used; other updates are
        // ignored.
        var commitUpdate = args.CommitUpdates.FirstOrDefault(u => u.UpdateType == UpdateType.UPDATE && u.ConfigurableItem.Name.Equals("ShowAgentUccPresence", StringComparison.OrdinalIgnoreCase));

        if (commitUpdate != null)
        {
            // The new flag takes effect at the next agent update; the current Status is not
            // recomputed here. bool.Parse throws on text that is not a boolean.
            var boolValue = bool.Parse(((commitUpdate.ConfigurableItem as ConfigurableValue).Value));

            if (_showAgentUccPresence != boolValue)
            {
                _showAgentUccPresence = boolValue;
            }
        }
    }
}
