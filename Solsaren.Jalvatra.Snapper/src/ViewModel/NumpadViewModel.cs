/*
 * Drives a dial-pad panel that searches contacts as the user types, lists the matches and dials
 * either the typed text or a chosen contact endpoint. There are two input paths. Input, used while
 * IsNumpadOpen is set, runs a search after a 500 ms pause and caps it at 10 results. InputV8, used
 * while IsNumpadOpenV8 is set, searches on the dispatcher, loads the first _defaultLoadCount
 * contacts and keeps the full result so OnScrollChanged can page in more. Each search registers a
 * CancellationTokenSource in _tasks so newer input supersedes older searches. Initialize and
 * ConfigureUcc must run before searching or dialing can succeed. Dialing checks skill and address
 * format, posts notifications through WeakReferenceMessenger, then resets the panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Client.GUI.Interface;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Search;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Model;
using Solsaren.Jalvatra.Snapper.Resources.Properties;
using Solsaren.Jalvatra.Snapper.Service;
using Solsaren.Jalvatra.Snapper.Helpers;
using Solsaren.Jalvatra.Client.GUI.WPF.Helpers;

namespace Solsaren.Jalvatra.Snapper.ViewModel;

using Resources = Solsaren.Jalvatra.Snapper.Resources.Properties.Resources;
using Configuration = Solsaren.Jalvatra.Configuration;
using IContact = Solsaren.Jalvatra.Client.GUI.Interface.IContact;
using IAgent = Solsaren.Jalvatra.Client.Interface.Ucc.IAgent;
using IContactManager = Solsaren.Jalvatra.Client.GUI.Interface.IContactManager;
using IEndpoint = Solsaren.Jalvatra.Client.GUI.Interface.IEndpoint;

public class NumpadViewModel : ObservableRecipient
{
    #region Fields

    /// <summary>
    /// One logger shared by all instances, tagged with the class name.
    /// </summary>
    private static readonly Logger _log = new Logger(nameof(NumpadViewModel));

    /// <summary>
    /// Page size for the first V8 load and for each scroll fetch; the constructor fixes it at 10.
    /// </summary>
    private readonly int _defaultLoadCount;
    /// <summary>
    /// Cancellation sources of in-flight searches in start order, so the last entry is the newest.
    /// InputChanged cancels them all before starting, and CheckIsLastTask compares against the last
    /// entry.
    /// </summary>
    private readonly List<CancellationTokenSource> _tasks = new List<CancellationTokenSource>();

    private IDciManager _dciManager;
    private IUccManager _uccManager;
    private IAgentManager _agentManager;
    private IIdentityService _identityService;
    private UccService _uccService;

    private bool _isNumpadOpen;

    private bool _isNumpadOpenV8;

    private bool _isWrapupStarted;

    private string _input;

    private string _inputV8;

    private string _resultCountString;

    /// <summary>
    /// Full result of the last V8 search that was still the newest when it finished.
    /// OnScrollChanged pages further contacts out of it.
    /// </summary>
    private ISearchResult _searchResults;

    /// <summary>
    /// Holds the most recent notification sent to the header; every alert path overwrites it.
    /// </summary>
    private HeaderNotificationMessage _message;

    private ObservableCollection<NumpadResultViewModel> _results;

    private NumpadResultViewModel _selectedItem;

    /// <summary>
    /// Endpoint type of the first entry shown in the endpoints popup; it is cleared when the popup
    /// closes.
    /// </summary>
    private EndPointType? _openEndPointType;

    private bool _isNoResultShowing;

    private bool _isSearching;

    private bool _isTimedOut;

    /// <summary>
    /// Raw configured code without a leading "+"; the DialCountryCode getter adds the prefix.
    /// </summary>
    private string _dialCountryCode;

    #endregion

    #region Constructor

    /// <summary>
    /// GetRequiredService throws if the agent or DCI manager is not registered, so both must be in
    /// the container before this view model is built.
    /// </summary>
    public NumpadViewModel()
    {
        _log.Debug("ctor");
        _defaultLoadCount = 10;
        _agentManager = Ioc.Default.GetRequiredService<IAgentManager>();
        _dciManager = Ioc.Default.GetRequiredService<IDciManager>();

        NumpadEndpoints = new NumpadResultEndpointsViewModel();
        // Lets the view model clear OpenEndPointType when the endpoints popup reports that it
        // closed.
        NumpadEndpoints.PropertyChanged += NumpadEndpointsOnPropertyChanged;
        Results = new ObservableCollection<NumpadResultViewModel>();
        TitleOptions = new List<ContactVisiblePropery>
        {
            ContactVisiblePropery.Name,
            ContactVisiblePropery.Tags
        };

        OpenNumpadCommand = new RelayCommand(OpenNumpadAction);
        CloseNumpadCommand = new RelayCommand(CloseNumpadAction);
        OpenNumpadCommandV8 = new RelayCommand(OpenNumpadActionV8);
        CloseNumpadCommandV8 = new RelayCommand(CloseNumpadActionV8);
        DailNumberCommand = new RelayCommand<string>(DialNumberAction);
        MoreEndpointsCommand = new RelayCommand<IEnumerable<IEndpoint>>(MoreEndpointsAction);
        CallCommand = new RelayCommand<IEndpoint>(DialEndpointAction);
        MouseEnterHeadCommand = new RelayCommand<NumpadResultViewModel>(MouseEnterHeadAction);
        MouseLeaveContactCommand = new RelayCommand<NumpadResultViewModel>(MouseLeaveContactAction);
        UpCommand = new RelayCommand(UpAction);
        DownCommand = new RelayCommand(DownAction);
        RightCommand = new RelayCommand(RightAction);
        LeftCommand = new RelayCommand(LeftAction);

        var generalSettings = Ioc.Default.GetRequiredService<IConfigurationService>().GerneralModule;
        generalSettings.CommitUpdateEvent += OnCommitUpdateEvent;
        // Both inputs start as "+code", or empty when no code is configured. The setters run their
        // search guards here, but no numpad is open yet, so no search starts.
        DialCountryCode = generalSettings.Value("DialCountryCode").Value.ToString();
        Input = DialCountryCode;
        InputV8 = DialCountryCode;

        // IsLoggedOn is computed and has no setter, so client state messages are what refresh
        // bindings to it.
        WeakReferenceMessenger.Default.Register<ClientStateChangedMessage>(this,
                                                                            (r, e) =>
                                                                            {
                                                                                OnPropertyChanged(nameof(IsLoggedOn));
                                                                            });
    }

    #endregion

    #region Commands

    public ICommand OpenNumpadCommand { get; }

    public ICommand CloseNumpadCommand { get; }

    public ICommand OpenNumpadCommandV8 { get; }

    public ICommand CloseNumpadCommandV8 { get; }

    /// <summary>
    /// Passes the typed text to DialNumberAction; the command keeps its spelling as it stands.
    /// </summary>
    public ICommand DailNumberCommand { get; }

    public ICommand MoreEndpointsCommand { get; }

    public ICommand CallCommand { get; }

    public ICommand MouseEnterHeadCommand { get; }

    public ICommand MouseLeaveContactCommand { get; }

    public ICommand UpCommand { get; }

    public ICommand DownCommand { get; }

    public ICommand RightCommand { get; }

    public ICommand LeftCommand { get; }

    #endregion

    #region Properties

    public string ResultCountString
    {
        get => _resultCountString;
        set
        {
            _resultCountString = value;
            OnPropertyChanged();
        }
    }

    public string DialCountryCode
    {
        // For example, "49" gives "+49", and null or "" gives an empty string.
        get => string.IsNullOrEmpty(_dialCountryCode) ? string.Empty : "+" + _dialCountryCode;
        // Stores the value as given; no "+" is stripped or added on the way in.
        set => _dialCountryCode = value;
    }

    public string Input
    {
        get => _input;
        // Writes the V8 backing field directly rather than through its setter, so only the classic
        // search runs. It then raises change notifications for both properties so either view
        // stays in sync.
        set
        {
            _input = value;
            _inputV8 = _input;
            InputChanged();
            OnPropertyChanged(nameof(InputV8));
            OnPropertyChanged();
        }
    }

    public string InputV8
    {
        get => _inputV8;
        // Mirror of Input: it updates _input directly and runs only the V8 search.
        set
        {
            _inputV8 = value;
            _input = _inputV8;
            InputChangedV8();
            OnPropertyChanged(nameof(Input));
            OnPropertyChanged();
        }
    }

    public bool IsWrapupStarted
    {
        get => _isWrapupStarted;
        set
        {
            _isWrapupStarted = value;
            OnPropertyChanged();
        }
    }

    public bool IsNumpadOpen
    {
        get => _isNumpadOpen;
        set
        {
            _isNumpadOpen = value;
            OnPropertyChanged();
        }
    }

    public bool IsNumpadOpenV8
    {
        get => _isNumpadOpenV8;
        set
        {
            _isNumpadOpenV8 = value;
            OnPropertyChanged();
        }
    }

    public EndPointType? OpenEndPointType
    {
        get => _openEndPointType;
        set
        {
            _openEndPointType = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Reads false until Initialize has supplied the identity service.
    /// </summary>
    public bool IsLoggedOn => _identityService?.IsLoggedOn ?? false;

    public bool IsTimedOut
    {
        get => _isTimedOut;
        set
        {
            _isTimedOut = value;
            OnPropertyChanged();
        }
    }

    public bool IsNoResultShowing
    {
        get => _isNoResultShowing;
        set
        {
            _isNoResultShowing = value;
            OnPropertyChanged();
        }
    }

    public bool IsSearching
    {
        get => _isSearching;
        set
        {
            _isSearching = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<NumpadResultViewModel> Results
    {
        get => _results;
        set
        {
            _results = value;
            OnPropertyChanged();
        }
    }

    public NumpadResultViewModel SelectedItem
    {
        get => _selectedItem;
        set
        {
            _selectedItem = value;
            OnPropertyChanged();
        }
    }

    public NumpadResultEndpointsViewModel NumpadEndpoints { get; set; }

    public IEnumerable<ContactVisiblePropery> TitleOptions { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Both services are required; null throws ArgumentNullException, and nothing else here checks
    /// them again.
    /// </summary>
    public void Initialize(IIdentityService identityService, UccService uccService)
    {
        _identityService = identityService ?? throw new ArgumentNullException(nameof(identityService));
        _uccService = uccService ?? throw new ArgumentNullException(nameof(uccService));
    }

    public void ConfigureUcc(IUccManager uccManager)
    {
        _uccManager = uccManager;
    }

    /// <summary>
    /// Clears the manager only when the same instance is passed, so removing a stale manager leaves
    /// the current one in place.
    /// </summary>
    public void RemoveUcc(IUccManager uccManager)
    {
        if (uccManager == _uccManager) _uccManager = null;
    }

    public void OnHubConnectionTimedOut(HubConnectionTimedOutEventArgs args)
    {
        // Timeout states of either hub set IsTimedOut and reconnect states clear it; any other
        // state leaves it unchanged.
        switch (args.TimedOutState)
        {
            case HubConnectionTimedOutState.ClientSignalRHubConnectionTimedOut:
            case HubConnectionTimedOutState.AgentSignalRHubConnectionTimedOut:
                IsTimedOut = true;
                return;
            case HubConnectionTimedOutState.ClientSignalRConnectionBack:
            case HubConnectionTimedOutState.AgentSignalRConnectionBack:
                IsTimedOut = false;
                return;
        }
    }

    public void OnUccManagerStateChanged(object sender, StateChangedEventArgs args)
    {
        // Only state changes sent by an IAttendantService affect IsTimedOut; other senders and
        // other states are ignored.
        if (sender is IAttendantService)
        {
            if (args.NewState == State.Ready)
            {
                IsTimedOut = false;
            }
            else if (args.NewState == State.TemporarilyNotAvailable)
            {
                IsTimedOut = true;
            }
        }
    }

    #endregion

    #region Event Handler

    internal async Task OnScrollChanged(object sender, ScrollChangedEventArgs args)
    {
        // No V8 search has completed yet, so there is nothing to page.
        if (_searchResults == null) return;

        int totalContactsCount = _searchResults.Contacts.Count();

        // Fetches only when scrolled exactly to the bottom and fewer items are shown than the
        // search found. For example, with 10 of 25 shown, Skip(10).Take(10) adds contacts 11–20
        // and the count string becomes "20 / 25 …".
        if (args.VerticalOffset == (args.ExtentHeight - args.ViewportHeight)
            && Results.Count < totalContactsCount)
        {
            // fetch more
            await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    var guiContactManager = Ioc.Default.GetRequiredService<IContactManager>();
                    var searchManager = Ioc.Default.GetRequiredService<ISearchManager>();
                    List<NumpadResultViewModel> numpadResults = new List<NumpadResultViewModel>();

                    foreach (var result in _searchResults.Contacts.Skip(Results.Count).Take(_defaultLoadCount))
                    {
                        IContact contact = await guiContactManager.GetContactBySipUriAsync(result.SipUri);
                        numpadResults.Add(new NumpadResultViewModel(contact));
                    }

                    string title = Resources.ResourceManager.GetString("Numpad_ResultsV8", Thread.CurrentThread.CurrentUICulture);
                    Results.AddRange(numpadResults);
                    ResultCountString = $"{Results.Count} / {totalContactsCount} {title}";
                }
                catch (Exception ex)
                {
                    // Paging failures are logged only; the items already shown stay.
                    _log.Error(nameof(OnScrollChanged), ex, nameof(OnScrollChanged));
                }
            }, DispatcherPriority.SystemIdle);
        }
    }

    /// <summary>
    /// Resets the in-view and endpoint-expansion flags on items that are about to be replaced.
    /// Callers pass a ToList snapshot of Results.
    /// </summary>
    private static void CleanList(IEnumerable<NumpadResultViewModel> old)
    {
        foreach (NumpadResultViewModel o in old.Where(o => o.IsInView))
        {
            o.IsInView = false;
        }

        foreach (NumpadResultViewModel o in old.Where(o => o.ShowEndpoints))
        {
            o.ShowEndpoints = false;
        }
    }

    private async void InputChanged()
    {
        // Searches only while the classic numpad is open and an agent client is logged on;
        // otherwise typing just updates the text.
        if (IsNumpadOpen
            && IsLoggedOn
            && _identityService.ClientType == ClientType.Agent)
        {
            // Cancels every earlier search. Each one then removes its own source from _tasks when
            // it notices the cancellation.
            for (int i = 0; i < _tasks.Count; i++)
            {
                _tasks[i].Cancel();
            }

            CleanList(Results.ToList());
            Results = new ObservableCollection<NumpadResultViewModel>();
            IsNoResultShowing = false;
            IsSearching = false;

            var cts = new CancellationTokenSource();
            _tasks.Add(cts);

            IsSearching = true;

            try
            {
                // Debounce step. Typing "12" then "3" within 500 ms cancels the first delay, which
                // throws TaskCanceledException, and only the last keystroke reaches the search.
                await Task.Delay(500, cts.Token);
            }
            catch (TaskCanceledException)
            {
                _tasks.Remove(cts);
                return;
            }

            // Covers a cancellation that arrives after the delay completed but before this
            // continuation resumed.
            if (cts.IsCancellationRequested)
            {
                _tasks.Remove(cts);
                return;
            }

            var guiContactManager = Ioc.Default.GetRequiredService<IContactManager>();
            var searchManager = Ioc.Default.GetRequiredService<ISearchManager>();
            // Searches the current Input value at this moment, limited to 10 results.
            var properties = new SearchProperties(Input) { MaxResults = 10 };

            try
            {
                var searchResults = await searchManager.SearchAsync(properties, cts);
                List<NumpadResultViewModel> numpadResults = new List<NumpadResultViewModel>();

                foreach (var result in searchResults.Contacts)
                {
                    // Checked before each contact lookup. A superseded search returns early and
                    // leaves Results and IsSearching for the newer search to set.
                    if (cts.IsCancellationRequested)
                    {
                        _tasks.Remove(cts);
                        return;
                    }

                    IContact contact = await guiContactManager.GetContactBySipUriAsync(result.SipUri);
                    numpadResults.Add(new NumpadResultViewModel(contact));
                }

                CleanList(Results.ToList());
                // The "no result" state appears only for non-empty input, so clearing the field
                // shows an empty list without the message.
                IsNoResultShowing = !numpadResults.Any() && !string.IsNullOrEmpty(Input);
                Results = new ObservableCollection<NumpadResultViewModel>(numpadResults);
            }
            catch (Exception ex)
            {
                _log.Error(nameof(InputChanged), ex, nameof(InputChanged));
            }

            // These lines also run after a failed search, so the spinner stops and the source is
            // removed.
            IsSearching = false;
            // Preselects the first result, so Enter or dialing without navigation targets it.
            SelectedItem = Results.FirstOrDefault();

            _tasks.Remove(cts);
        }
    }

    private async void InputChangedV8()
    {
        // No debounce here and earlier searches are not cancelled. Instead, each search checks
        // whether it is still the newest before applying its results.
        if (IsNumpadOpenV8
            && IsLoggedOn
            && _identityService.ClientType == ClientType.Agent)
        {
            CleanList(Results.ToList());
            Results = new ObservableCollection<NumpadResultViewModel>();
            IsNoResultShowing = false;
            IsSearching = false;

            var guiContactManager = Ioc.Default.GetRequiredService<IContactManager>();
            var searchManager = Ioc.Default.GetRequiredService<ISearchManager>();
            var properties = new SearchProperties(InputV8);

            IsSearching = true;

            CancellationTokenSource cts = new CancellationTokenSource();
            // Appended last so that CheckIsLastTask treats it as the newest search.
            _tasks.Add(cts);

            // InvokeAsync with an async lambda yields a DispatcherOperation whose result is the
            // lambda's Task. The first await gets that Task and the second waits for the search
            // itself to finish.
            await await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    List<NumpadResultViewModel> numpadResults = new List<NumpadResultViewModel>();
                    var searchResults = await searchManager.SearchAsync(properties, cts);

                    // Stops loading contacts once a newer search has started or _defaultLoadCount
                    // items are loaded. For example, 25 matches load only the first 10.
                    foreach (var result in searchResults.Contacts.TakeWhile(result => CheckIsLastTask(cts) && numpadResults.Count < _defaultLoadCount))
                    {
                        IContact contact = await guiContactManager.GetContactBySipUriAsync(result.SipUri);
                        numpadResults.Add(new NumpadResultViewModel(contact));
                    }

                    // Only the newest search publishes its results. It stores the full result for
                    // paging and sets the count text, for example "10 / 25 …".
                    if (CheckIsLastTask(cts))
                    {
                        _searchResults = searchResults;
                        string title = Resources.ResourceManager.GetString("Numpad_ResultsV8", Thread.CurrentThread.CurrentUICulture);
                        CleanList(Results.ToList());
                        IsNoResultShowing = !numpadResults.Any() && !string.IsNullOrEmpty(InputV8);
                        Results = new ObservableCollection<NumpadResultViewModel>(numpadResults);
                        SelectedItem = Results.FirstOrDefault();
                        ResultCountString = $"{Results.Count} / {searchResults.Contacts.Count()} {title}";
                        // Empties _tasks, so any older search still running finds CheckIsLastTask
                        // false and discards its results.
                        _tasks.RemoveAll();
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(nameof(InputChangedV8), ex, nameof(InputChangedV8));
                }
            }, DispatcherPriority.SystemIdle);
            // Runs once the dispatched work ends, whether or not its results were applied.
            IsSearching = false;
        }
    }

    private bool CheckIsLastTask(CancellationTokenSource cts)
    {
        // True only when cts is the last source added; an empty list gives false.
        return _tasks.Any() && _tasks.Last() == cts;
    }

    private void OpenNumpadAction()
    {
        // Toggles the panel, so the same command opens and closes it.
        IsNumpadOpen = !_isNumpadOpen;
    }

    private void CloseNumpadAction()
    {
        IsNumpadOpen = false;
    }

    private void OpenNumpadActionV8()
    {
        IsNumpadOpenV8 = !_isNumpadOpenV8;
    }

    private void CloseNumpadActionV8()
    {
        IsNumpadOpenV8 = false;
    }

    private async void DialNumberAction(string input)
    {
        // Blank input is ignored. While a search is still running, an alert is shown and nothing
        // is dialed.
        if (string.IsNullOrWhiteSpace(input)) return;

        if (IsSearching)
        {
            _message = new HeaderNotificationMessage(NotificationType.Alert, Resources.ResourceManager.GetString("Service_SearchingContacts", Thread.CurrentThread.CurrentUICulture));
            WeakReferenceMessenger.Default.Send(_message);
            return;
        }

        // The typed text is the default target.
        SipUri sip = ContactHelper.StringToSip(input);
        // Prefers an endpoint of the selected contact whose URI contains the input without leading
        // zeros; for example, "0049301234" is matched as "49301234". If no endpoint matches, any
        // selected contact's main SIP URI is used instead of the typed text.
        var selected = SelectedItem?.Contact.EndPointList.FirstOrDefault(e => e.Sip.Uri.Contains(input.TrimStart('0')));
        if (selected != null) sip = selected.Sip;
        else if (SelectedItem != null) sip = SelectedItem.Contact.SipUri;

        await DialHandler(sip);
    }

    /// <summary>
    /// Dials the endpoint passed from the endpoint list without any matching step.
    /// </summary>
    private async void DialEndpointAction(IEndpoint endpoint)
    {
        await DialHandler(endpoint.Sip);
    }

    /// <summary>
    /// Steps run in a fixed order: the UCC manager must exist, the agent must hold the current
    /// UCC's skill, and the address format must pass. Only then is the dial announced and sent, and
    /// finally the panel is reset. Any failed check returns before dialing.
    /// </summary>
    private async Task DialHandler(SipUri customerSip)
    {
        if (_uccManager == null)
        {
            _message = new HeaderNotificationMessage(NotificationType.Alert, Resources.ResourceManager.GetString("Service_DialFailed", Thread.CurrentThread.CurrentUICulture) ?? "");
            WeakReferenceMessenger.Default.Send(_message);
            _log.Error("DialHandler - No ucc selected!", null, "DialHandler");
            return;
        }

        try
        {
            // Skill of the currently selected UCC; the null-conditional chain yields null when any
            // lookup is missing.
            string skill = _uccService?.FindUccManagerWrapper(_uccService.CurrentUccName)?.UccManager.DCISkill;
            IAgent agent = _agentManager.Agents.FirstOrDefault(x => x.SipAddress.Equals(_identityService.AgentSipUri, StringComparison.OrdinalIgnoreCase));

            // The skill check applies only when the logged-on agent is found in the agent list; an
            // unknown agent skips it.
            if (agent != null && !agent.Skills.ContainsKey(skill))
            {
                _message = new HeaderNotificationMessage(NotificationType.Alert, Resources.ResourceManager.GetString("Service_DialUnableWithSkill", Thread.CurrentThread.CurrentUICulture) + ": " + skill);
                WeakReferenceMessenger.Default.Send(_message);
                return;
            }
        }
        catch (Exception exception)
        {
            // Exceptions during the skill check are logged and abort the dial without a
            // notification.
            _log.Error(nameof(DialHandler), exception, nameof(DialHandler));
            return;
        }

        // Addresses starting with "sip:" must pass IsSipAddress, otherwise a warning is shown.
        if (customerSip.ToString().StartsWith("sip:", StringComparison.CurrentCultureIgnoreCase)
            && !ValidationHelper.IsSipAddress(customerSip.ToString()))
        {
            _message = new HeaderNotificationMessage(NotificationType.Warning, customerSip + " " + Resources.ResourceManager.GetString("Service_InvallidSipAddress", Thread.CurrentThread.CurrentUICulture));
            WeakReferenceMessenger.Default.Send(_message);
            return;
        }

        // Addresses starting with "tel:" must be E.164. Addresses with neither prefix skip
        // validation and are announced as phone numbers.
        if (customerSip.ToString().StartsWith("tel:", StringComparison.CurrentCultureIgnoreCase)
            && !ValidationHelper.IsE164(customerSip.ToString()))
        {
            _message = new HeaderNotificationMessage(NotificationType.Alert, customerSip + " " + Resources.ResourceManager.GetString("Service_InvalidPhoneNumber", Thread.CurrentThread.CurrentUICulture));
            WeakReferenceMessenger.Default.Send(_message);
            return;
        }
        else
        {
            string message = customerSip.ToString().StartsWith("sip:", StringComparison.CurrentCultureIgnoreCase) ? Resources.ResourceManager.GetString("Service_DialingSipAddress", Thread.CurrentThread.CurrentUICulture) : Resources.ResourceManager.GetString("Service_DialingPhoneNumber", Thread.CurrentThread.CurrentUICulture);
            _message = new HeaderNotificationMessage(NotificationType.Information, message + ":" + " " + customerSip);
            WeakReferenceMessenger.Default.Send(_message);
        }

        // DialAsync handles its own failures, so the reset below also runs after a failed dial.
        await DialAsync(customerSip.ToString());

        IsNumpadOpen = false;
        IsNumpadOpenV8 = false;
        // Numpads are closed first, so these setter calls reset the text without starting a new
        // search.
        Input = DialCountryCode;
        InputV8 = DialCountryCode;
        CleanList(Results.ToList());
        Results = new ObservableCollection<NumpadResultViewModel>();
        IsNoResultShowing = false;
        IsSearching = false;
    }

    /// <summary>
    /// Dials only when logged on; otherwise it logs a warning and returns without notifying the
    /// user.
    /// </summary>
    private async Task DialAsync(string endpoint)
    {
        _log.Debug("DialAsync " + endpoint);

        if (!IsLoggedOn)
        {
            _log.Warn("Unable to dial a nummer, because the client is not loggedon");
            return;
        }

        try
        {
            // use the actual agent sip address
            string agentSip = _identityService.AgentSipUri;
            // The call is placed from the agent's own SIP address to the given endpoint.
            await _dciManager.DialAsync(agentSip, endpoint);
        }
        catch (Exception e)
        {
            // Failures are logged and reported to the header as a warning; they are not rethrown.
            _log.Error(nameof(DialAsync), e, nameof(DialAsync));
            _message = new HeaderNotificationMessage(NotificationType.Warning, Resources.ResourceManager.GetString("Service_DialFailed", Thread.CurrentThread.CurrentUICulture));
            WeakReferenceMessenger.Default.Send(_message);
        }
    }

    private void MoreEndpointsAction(IEnumerable<IEndpoint> obj)
    {
        // Materialised once so that reading the first entry and passing the list to Show do not
        // enumerate twice. An empty list sets OpenEndPointType to null.
        var endpoints = obj.ToList();
        OpenEndPointType = endpoints.FirstOrDefault()?.Type;
        NumpadEndpoints.Show(endpoints);
    }

    private void NumpadEndpointsOnPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        // Reacts only to the popup closing; opening it leaves the type set by MoreEndpointsAction.
        if (args.PropertyName.Equals("IsOpen") && !NumpadEndpoints.IsOpen)
        {
            OpenEndPointType = null;
        }
    }

    private void MouseEnterHeadAction(NumpadResultViewModel obj)
    {
        obj.ShowEndpoints = true;
    }

    private void MouseLeaveContactAction(NumpadResultViewModel obj)
    {
        obj.ShowEndpoints = false;
    }

    /// <summary>
    /// With nothing selected, it selects the first result. Otherwise it moves down one and stays on
    /// the last item; for example, with 3 items the one at index 2 stays selected.
    /// </summary>
    private void DownAction()
    {
        if (SelectedItem == null)
        {
            SelectedItem = Results.FirstOrDefault();
        }
        else
        {
            var index = Results.IndexOf(SelectedItem);
            if (index >= 0 && Results.Count > index + 1) SelectedItem = Results[index + 1];
        }
    }

    /// <summary>
    /// Moves up one and stays on the first item; a selected item missing from Results gives index
    /// -1 and no change.
    /// </summary>
    private void UpAction()
    {
        if (SelectedItem == null)
        {
            SelectedItem = Results.FirstOrDefault();
        }
        else
        {
            var index = Results.IndexOf(SelectedItem);
            if (index > 0 && Results.Count >= index) SelectedItem = Results[index - 1];
        }
    }

    /// <summary>
    /// The first key press only selects the first result; later presses collapse the selected
    /// item's endpoints.
    /// </summary>
    private void LeftAction()
    {
        if (SelectedItem == null) SelectedItem = Results.FirstOrDefault();
        else SelectedItem.ShowEndpoints = false;
    }

    /// <summary>
    /// The first key press only selects the first result; later presses expand the selected item's
    /// endpoints.
    /// </summary>
    private void RightAction()
    {
        if (SelectedItem == null) SelectedItem = Results.FirstOrDefault();
        else SelectedItem.ShowEndpoints = true;
    }

    private void OnCommitUpdateEvent(object sender, Configuration.CommitUpdateEventArgs eventArgs)
    {
        if (eventArgs.CommitUpdates != null && eventArgs.CommitUpdates.Any())
        {
            // Only the first Change update for DialCountryCode is used; other updates in the batch
            // are ignored.
            Configuration.CommitUpdate changeCountryCode = eventArgs.CommitUpdates.FirstOrDefault(u => u.UpdateType == Configuration.UpdateType.Change
                && u.ConfigurableItem.Name.Equals("DialCountryCode", StringComparison.OrdinalIgnoreCase));
            if (changeCountryCode != null)
            {
                string input = (changeCountryCode.ConfigurableItem as Configuration.ConfigurableValue).Value;
                // Compares against the raw stored code, which has no "+".
                if (this._dialCountryCode != input)
                {
                    // Replaces the input only if the user has not typed beyond the old prefix. For
                    // example, with "+49" shown and a new code of "31", the field becomes "+31",
                    // but "+4930" is left as typed.
                    if (string.IsNullOrEmpty(Input) || Input.Equals(DialCountryCode, StringComparison.OrdinalIgnoreCase))
                    {
                        Input = "+" + input;
                        InputV8 = Input;
                        Results = new ObservableCollection<NumpadResultViewModel>();
                    }

                    // Stored after the check above so that DialCountryCode still returned the old
                    // prefix during the comparison.
                    _dialCountryCode = input;
                }
            }
        }
    }

    #endregion
}
