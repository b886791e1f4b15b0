/*
 * Runs the after-call wrap-up countdown. A discharge event sets the remaining time and starts a
 * one-second timer that counts it down and pushes toast updates. A discharge-ended event stops it
 * and removes the toast, and a hub disconnect also stops it. The increase and finish commands go
 * to WrapUpService and can only execute while the timer runs. When configured for a logged-on
 * Frontline client, presence is set to Busy during wrap-up and turned back afterwards. This is
 * skipped when the agent was already Busy when the dialogue was notified. Services come from
 * Initialize, or else are fetched from the Ioc container as handlers need them.
 */
using System;
using System.Collections.ObjectModel;
using System.Timers;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.ActionCenter.Messages;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Service;
using Solsaren.Jalvatra.Snapper.View;
using Application = System.Windows.Application;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class WrapupViewModel : ObservableRecipient
    {
        private const string _WRAP_UP_INCREASE_INTERVAL = "WrapupIncreaseInterval";
        /// <summary>
        /// Besides naming the config item, this string equals the EnablePresenceToBusy property
        /// name, which that property's setter relies on when raising PropertyChanged.
        /// </summary>
        private const string _WRAP_UP_PRESENCE_TO_BUSY = "EnablePresenceToBusy";
        private static readonly Logger _log = new Logger(typeof(WrapupViewModel).Name);

        private readonly ConfigModule _configModule;
        private readonly Timer _timer;
        private IIdentityService _identityService;

        private WrapUpService _wrapUpService;
        private IUccManager _uccManager;

        /// <summary>
        /// _wrapup is the remaining time. _wrapupTotal is the reference total sent with each tick's
        /// toast. It is set on dialogue connect and raised when an increase leaves the remaining
        /// time above it.
        /// </summary>
        private TimeSpan _wrapup, _wrapupTotal;
        /// <summary>
        /// Guards StartWrapUp and StopWrapUp so each runs once per wrap-up, and is what InWrapUp
        /// reports to both commands.
        /// </summary>
        private bool _timerIsStarted;
        private int _wrapupIncrement;
        private bool _enablePresenceToBusy;

        /// <summary>
        /// A one-shot gate: hub recovery arms it, and the first OnWrapUpReceived after that
        /// consumes it. Wrap-up time replies at other times are ignored.
        /// </summary>
        private bool _unlockWrapUpReceivedEvent = false;

        /// <summary>
        /// True when presence was already Busy at dialogue notification. Wrap-up then neither sets
        /// Busy nor restores presence afterwards.
        /// </summary>
        private bool _alreadyBusy;

        public WrapupViewModel()
        {
            _log.Debug("ctor", null, ".ctor");

            // Both commands can only execute during wrap-up. RaiseCanExecute re-queries them
            // whenever the timer starts or stops.
            IncreaseCommand = new RelayCommand(IncreaseWrapUpAction, InWrapUp);
            CancelCommand = new RelayCommand(FinishAction, InWrapUp);

            var configurationService = Ioc.Default.GetRequiredService<IConfigurationService>();

            _configModule = configurationService.GerneralModule;

            WrapupArrowCollection = new ObservableCollection<WrapupArrow>();

            for (var i = 0; i < 31; i++)
            {
                WrapupArrowCollection.Add(new WrapupArrow());
            }

            // A System.Timers.Timer fires Elapsed on a thread-pool thread. Wrapup changes are
            // therefore raised off the UI thread, and command updates are marshalled explicitly in
            // RaiseCanExecute.
            _timer = new Timer(TimeSpan.FromSeconds(1).TotalMilliseconds) { AutoReset = true };

            _configModule.CommitUpdateEvent += OnCommitUpdateEvent;

            _wrapupIncrement = _configModule.GetInt(_WRAP_UP_INCREASE_INTERVAL);
            _enablePresenceToBusy = _configModule.GetBool(_WRAP_UP_PRESENCE_TO_BUSY);

            _timer.Elapsed += TimerOnElapsed;

            // Registered weakly, so the messenger does not keep this view model alive. Client
            // state changes only refresh the IsLoggedOn binding.
            WeakReferenceMessenger.Default.Register<ClientStateChangedMessage>(this, (r, e) =>
            {
                OnPropertyChanged(nameof(IsLoggedOn));
            });

            WeakReferenceMessenger.Default.Register<ToastNotificationFeedbackMessage>(this,
                ToastNotificationMessageAction);
        }

        public event EventHandler Start;
        public event EventHandler Stop;
        public event EventHandler AgentDischarge;

        public RelayCommand IncreaseCommand { get; }
        public RelayCommand CancelCommand { get; }

        public ObservableCollection<WrapupArrow> WrapupArrowCollection { get; }

        public TimeSpan Wrapup
        {
            get => _wrapup;
            set
            {
                _wrapup = value;
                OnPropertyChanged(nameof(Wrapup));
            }
        }

        public TimeSpan WrapupTotal
        {
            get => _wrapupTotal;
            set
            {
                _wrapupTotal = value;
                OnPropertyChanged(nameof(WrapupTotal));
            }
        }

        public int WrapupIncrement
        {
            get => _wrapupIncrement;
            set
            {
                _wrapupIncrement = value;
                OnPropertyChanged(nameof(WrapupIncrement));
            }
        }

        public bool EnablePresenceToBusy
        {
            get => _enablePresenceToBusy;
            set
            {
                _enablePresenceToBusy = value;
                OnPropertyChanged(_WRAP_UP_PRESENCE_TO_BUSY);
            }
        }

        /// <summary>
        /// Stays false until an identity service has been supplied by Initialize or fetched by a
        /// handler.
        /// </summary>
        public bool IsLoggedOn => _identityService?.IsLoggedOn ?? false;

        private string AgentSipUri => !IsLoggedOn ? string.Empty : _identityService.AgentSipUri;

        /// <summary>
        /// Both arguments are required and throw when null. IsLoggedOn is raised because it depends
        /// on the identity service just set.
        /// </summary>
        public void Initialize(WrapUpService wrapUpService, IIdentityService identityService)
        {
            _wrapUpService = wrapUpService ?? throw new ArgumentNullException(nameof(wrapUpService));
            _identityService = identityService ?? throw new ArgumentNullException(nameof(identityService));

            OnPropertyChanged(nameof(IsLoggedOn));
        }

        /// <summary>
        /// Only stores the manager. Its Name is needed for recovery requests and for cancelling.
        /// While it is null, recovery returns early and FinishAction only logs an error.
        /// </summary>
        public void ConfigureUccAsync(IUccManager uccManager)
        {
            _uccManager = uccManager;
        }

        /// <summary>
        /// Disconnecting or disconnected stops the wrap-up without turning presence back. On
        /// recovery, the gate is armed before the request, so the reply handled by OnWrapUpReceived
        /// is accepted.
        /// </summary>
        public async void OnHubConnectionTimedOut(HubConnectionTimedOutEventArgs args)
        {
            var timedOutState = args.TimedOutState;

            if ((timedOutState == HubConnectionTimedOutState.Disconnecting)
                || (timedOutState == HubConnectionTimedOutState.Disconnected))
            {
                await StopWrapUp(false);
            }
            else if (timedOutState == HubConnectionTimedOutState.Recovering
                || timedOutState == HubConnectionTimedOutState.Recovered)
            {
                if (_uccManager == null || _wrapUpService == null || !IsLoggedOn)
                    return;

                _unlockWrapUpReceivedEvent = true;

                await _wrapUpService.GetWrapUpTimeAsync(_uccManager.Name, AgentSipUri);
            }
        }

        /// <summary>
        /// Samples the agent's availability before wrap-up can change it. If the feature is off, or
        /// the client is not logged on or not Frontline, _alreadyBusy keeps its previous value.
        /// </summary>
        internal async void OnDialogueNotified()
        {
            if (EnablePresenceToBusy)
            {
                if (_identityService == null)
                {
                    _identityService = Ioc.Default.GetRequiredService<IIdentityService>();
                }

                if (!IsLoggedOn || (_identityService.ClientType != ClientType.Frontline))
                    return;

                if (((SfbPresence)await _identityService.Self.Me.GetContactPropertyAsync(ContactPropertyType.Availability)) ==
                     SfbPresence.Busy)
                {
                    _alreadyBusy = true;
                }
                else
                {
                    _alreadyBusy = false;
                }
            }
        }

        internal void OnDialogueConnected(DialogueConnectedEventArgs args)
        {
            if (_wrapUpService == null)
            {
                _wrapUpService = Ioc.Default.GetRequiredService<WrapUpService>();
            }

            // A running countdown is not reset by a new dialogue. Otherwise the default discharge
            // time, in seconds, seeds both values. Example: 30 gives 00:00:30.
            if (!_timerIsStarted)
            {
                Wrapup = TimeSpan.FromSeconds(args.DefaultDischargeTime);
                WrapupTotal = Wrapup;
            }
        }

        internal async void OnAgentDischarge(AgentDischargeEventArgs args)
        {
            _log.Debug(
                $"{nameof(OnAgentDischarge)} {args.AgentSipUri} {args.DurationMs}",
                null,
                nameof(OnAgentDischarge));

            // The duration arrives in milliseconds. Example: 45000 gives 45 seconds. It is applied
            // even when wrap-up is already running, and StartWrapUp then does nothing more.
            Wrapup = TimeSpan.FromMilliseconds(args.DurationMs);

            // Raised before StartWrapUp, so listeners see the new Wrapup before Start fires.
            AgentDischarge.Invoke(this, System.EventArgs.Empty);

            await StartWrapUp();
        }

        internal async void OnAgentDischargeEnded(AgentDischargeEndedEventArgs args)
        {
            _log.Debug($"OnAgentDischargeEnded " + args.AgentSipUri, null, nameof(OnAgentDischargeEnded));

            await StopWrapUp();
        }

        /// <summary>
        /// Accepts one reply per recovery, and applies its seconds only while the countdown runs.
        /// </summary>
        internal void OnWrapUpReceived(WrapUpEventArgs args)
        {
            if (!_unlockWrapUpReceivedEvent)
                return;

            _unlockWrapUpReceivedEvent = false;

            _log.Debug($"{nameof(OnWrapUpReceived)} {args.UccName} {args.AgentUri} {args.Time}",
                null,
                nameof(OnWrapUpReceived));


            if (_timerIsStarted)
            {
                Wrapup = TimeSpan.FromSeconds(args.Time);
            }
        }

        internal bool InWrapUp()
        {
            return _timerIsStarted;
        }

        /// <summary>
        /// Each tick removes one second and sends the remaining and total time. A tick never checks
        /// for zero, so only StopWrapUp ends the countdown.
        /// </summary>
        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            Wrapup = Wrapup.Subtract(TimeSpan.FromSeconds(1));

            WeakReferenceMessenger.Default.Send(new ToastNotificationActivationMessage("Wrapup", Wrapup, true, WrapupTotal));
        }

        /// <summary>
        /// Asks the service to extend wrap-up by the configured increment. The total is compared
        /// after the await, so a remaining time that has grown past it by then becomes the new
        /// total. As async void, it logs failures instead of throwing them.
        /// </summary>
        private async void IncreaseWrapUpAction()
        {
            _log.Debug(nameof(IncreaseWrapUpAction), null, nameof(IncreaseWrapUpAction));
            try
            {
                await _wrapUpService.IncreaseWrapUpTimeAsync(AgentSipUri, WrapupIncrement);
                if (Wrapup > WrapupTotal)
                {
                    WrapupTotal = Wrapup;
                }
            }
            catch (Exception exception)
            {
                _log.Error($"{nameof(IncreaseWrapUpAction)} error", exception, nameof(IncreaseWrapUpAction));
            }
        }

        /// <summary>
        /// Only asks the service to cancel. The timer and state here are left as they are, and only
        /// StopWrapUp resets them.
        /// </summary>
        private async void FinishAction()
        {
            _log.Debug(nameof(FinishAction), null, nameof(FinishAction));
            try
            {
                await _wrapUpService.CancelWrapUpAsync(_uccManager.Name, AgentSipUri);
            }
            catch (Exception exception)
            {
                _log.Error($"{nameof(FinishAction)} error", exception, nameof(FinishAction));
            }
        }

        /// <summary>
        /// The order matters: the flag is set first so repeated discharges do nothing, then the
        /// timer, command states, the Start event and the initial toast. The presence change is
        /// last, and its early return leaves the countdown running.
        /// </summary>
        private async System.Threading.Tasks.Task StartWrapUp()
        {
            if (!_timerIsStarted)
            {
                _timerIsStarted = true;
                _timer.Start();
                RaiseCanExecute();
                Start.Invoke(this, System.EventArgs.Empty);

                WeakReferenceMessenger.Default.Send(new ToastNotificationActivationMessage("Wrapup", Wrapup, false));

                if (EnablePresenceToBusy && !_alreadyBusy)
                {
                    if (_identityService == null)
                    {
                        _identityService = Ioc.Default.GetRequiredService<IIdentityService>();
                    }

                    if (!IsLoggedOn || (_identityService.ClientType != ClientType.Frontline))
                        return;

                    try
                    {
                        await _identityService.Self.ChangePresenceAsync(Status.Busy);
                    }
                    catch (Exception exception)
                    {
                        _log.Error($"{nameof(OnAgentDischarge)} ChangePresenceAsync error", exception,
                            nameof(StartWrapUp));
                    }
                }
            }
        }

        /// <summary>
        /// Stops the timer, zeroes the time, and sends DeleteWrapup to remove the toast. Presence
        /// is turned back only if the feature is on, the caller allows it, the agent was not
        /// already Busy, and presence still reads Busy. It is then set to InACall.
        /// </summary>
        private async System.Threading.Tasks.Task StopWrapUp(bool resetPresenceToBusy = true)
        {
            if (_timerIsStarted)
            {
                _timerIsStarted = false;
                _timer.Stop();
                Wrapup = new TimeSpan(0);
                RaiseCanExecute();
                Stop.Invoke(this, System.EventArgs.Empty);

                WeakReferenceMessenger.Default.Send(
                    new ToastNotificationActivationMessage("DeleteWrapup", null));

                if (EnablePresenceToBusy & resetPresenceToBusy && !_alreadyBusy)
                {
                    if (_identityService == null)
                    {
                        _identityService = Ioc.Default.GetRequiredService<IIdentityService>();
                    }

                    // This return also skips resetting _alreadyBusy below.
                    if (!IsLoggedOn || (_identityService.ClientType != ClientType.Frontline))
                        return;

                    var isBusy = ((SfbPresence)await _identityService.Self.Me.GetContactPropertyAsync(
                                      ContactPropertyType
                                          .Availability)) ==
                                 SfbPresence.Busy;

                    if (isBusy)
                    {
                        try
                        {
                            await _identityService.Self.ChangePresenceAsync(Status.InACall);
                        }
                        catch (Exception exception)
                        {
                            _log.Error($"{nameof(TimerOnElapsed)} ChangePresenceAsync error", exception,
                                nameof(StopWrapUp));
                        }
                    }

                    _alreadyBusy = false;
                }
            }
        }

        /// <summary>
        /// Toast buttons can arrive before Initialize, so both services are fetched from the
        /// container then. Arguments are matched by substring, with increase checked first.
        /// </summary>
        private void ToastNotificationMessageAction(object recipient, ToastNotificationFeedbackMessage obj)
        {
            if (string.IsNullOrEmpty(obj.Argument))
                return;

            if (_wrapUpService == null || _identityService == null)
            {
                var wrapUpService = Ioc.Default.GetRequiredService<WrapUpService>();
                var identityService = Ioc.Default.GetRequiredService<IIdentityService>();

                Initialize(wrapUpService, identityService);
            }

            if (obj.Argument.Contains("Wrapup_Increase"))
            {
                // Not awaited (async void). The toast sent next carries Wrapup as it stands before
                // the increase completes.
                IncreaseWrapUpAction();

                WeakReferenceMessenger.Default.Send(new ToastNotificationActivationMessage("Wrapup", Wrapup, false));
            }
            else if (obj.Argument.Contains("Wrapup_Finish"))
            {
                FinishAction();
            }
        }

        /// <summary>
        /// When either watched item is in the commit, both values are reloaded together. A commit
        /// that touches both just reloads twice.
        /// </summary>
        private void OnCommitUpdateEvent(object sender, CommitUpdateEventArgs eventArgs)
        {
            foreach (var commitItem in eventArgs.CommitUpdates)
            {
                if (commitItem.ConfigurableItem.Name.Equals(_WRAP_UP_INCREASE_INTERVAL) ||
                    commitItem.ConfigurableItem.Name.Equals(_WRAP_UP_PRESENCE_TO_BUSY))
                {
                    WrapupIncrement = _configModule.GetInt(_WRAP_UP_INCREASE_INTERVAL);
                    EnablePresenceToBusy = _configModule.GetBool(_WRAP_UP_PRESENCE_TO_BUSY);
                }
            }
        }

        private void RaiseCanExecute()
        {
            // Dispatcher.Invoke runs the re-query synchronously on the UI thread, because callers
            // may be on timer or continuation threads.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                CancelCommand.NotifyCanExecuteChanged();
                IncreaseCommand.NotifyCanExecuteChanged();
            }));
        }
    }
}
