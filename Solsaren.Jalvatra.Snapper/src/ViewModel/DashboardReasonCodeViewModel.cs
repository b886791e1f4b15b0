using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Client.GUI.Components;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Converter;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Model;
using Solsaren.Jalvatra.Snapper.Service;
using Status = Solsaren.Jalvatra.Client.Generic.Status;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    /// <summary>
    /// My presence by reason code: the fixed presences, the reset and the reason codes of the
    /// selected contact centre, the one that is active, and the change the agent chooses, which
    /// sets the reason code at the contact centre and my presence through the client.
    /// </summary>
    public class DashboardReasonCodeViewModel : ObservableRecipient
    {
        private static readonly Logger _log = new Logger(nameof(DashboardReasonCodeViewModel), false);

        private readonly IReasonCodeManager _reasonCodeManager;
        private readonly IAgentManager _agentManager;

        /// <summary>
        /// The plain presences and the reset are no reason codes of a contact centre: they stay in
        /// the list when the contact centre changes (listed anew). Code 0 takes my reason code away
        /// there.
        /// </summary>
        private readonly List<ReasonCode> _presences;
        private readonly ReasonCode _resetReasonCode;

        private IIdentityService _identityService;
        private IUccManager _uccManager;
        private ReasonCode _reasonCode;

        public DashboardReasonCodeViewModel()
        {
            ReasonCodes = new ObservableCollection<ReasonCode>();

            _presences = new List<ReasonCode>
            {
                new ReasonCode(ResourceService.GetResource("LyncAvailable", CultureInfo.CurrentUICulture), Status.Available, 0),
                new ReasonCode(ResourceService.GetResource("LyncAway", CultureInfo.CurrentUICulture), Status.Away, 0),
                new ReasonCode(ResourceService.GetResource("LyncBeRightBack", CultureInfo.CurrentUICulture), Status.BeRightBack, 0),
                new ReasonCode(ResourceService.GetResource("LyncBusy", CultureInfo.CurrentUICulture), Status.Busy, 0),
                new ReasonCode(ResourceService.GetResource("LyncDoNotDisturb", CultureInfo.CurrentUICulture), Status.DoNotDisturb, 0)
            };
            _resetReasonCode = new ReasonCode(ResourceService.GetResource("LyncReset", CultureInfo.CurrentUICulture), Status.Reset, 0);

            _reasonCodeManager = Ioc.Default.GetRequiredService<IReasonCodeManager>();
            _agentManager = Ioc.Default.GetRequiredService<IAgentManager>();

            // The reason code manager tells only of the selected contact centre's codes.
            _reasonCodeManager.UccReasonCodesAdded += OnReasonCodesAdded;
            _reasonCodeManager.UccReasonCodesRemoved += OnReasonCodesRemoved;
        }

        /// <summary>
        /// The fixed presences and the reset first, then the contact centre's reason codes as they
        /// come; one entry a title, ignoring case.
        /// </summary>
        public ObservableCollection<ReasonCode> ReasonCodes { get; }

        /// <summary>
        /// The active one: the reason code the contact centre has for me, or the reset while I have
        /// none.
        /// </summary>
        public ReasonCode ReasonCode
        {
            get => _reasonCode;
            set
            {
                _reasonCode = value;
                OnPropertyChanged(nameof(ReasonCode));
            }
        }

        private bool IsLoggedOn => _identityService?.IsLoggedOn ?? false;

        /// <summary>
        /// The classic dashboard and the V8 window both call this; entries already listed stay, so
        /// a second call adds none. A logged-on agent of the Skype for Business client gets the
        /// fixed presences, which the client sets.
        /// </summary>
        public async Task InitializeAsync(IIdentityService identityService)
        {
            _identityService = identityService ?? throw new ArgumentNullException(nameof(identityService));

            OnUiThread(() =>
            {
                if (IsLoggedOn && _identityService.ClientType == ClientType.Agent)
                {
                    foreach (var presence in _presences)
                    {
                        AddReasonCode(presence);
                    }
                }

                AddReasonCode(_resetReasonCode);
            });

            ReasonCode ??= _resetReasonCode;

            await GetReasonCodes();
        }

        /// <summary>
        /// The reason codes of the contact centre left go and the new one's are asked for. The
        /// active one is the reset until the contact centre tells mine. The fixed entries are
        /// listed again, so a listener that came after they were first listed (the tray's menu)
        /// hears of them too.
        /// </summary>
        public async void ConfigureUccAsync(IUccManager uccManager)
        {
            try
            {
                OnUiThread(() =>
                {
                    var listed = ReasonCodes.ToList();
                    foreach (var reasonCode in listed)
                    {
                        ReasonCodes.Remove(reasonCode);
                    }

                    foreach (var reasonCode in listed.Where(IsFixed))
                    {
                        ReasonCodes.Add(reasonCode);
                    }
                });

                _uccManager = uccManager;
                ReasonCode = _resetReasonCode;

                if (_uccManager == null)
                {
                    return;
                }

                await GetReasonCodes();
                await GetActiveReasonCode();
            }
            catch (Exception exception)
            {
                _log.Error("ConfigureUccAsync error", exception, nameof(ConfigureUccAsync));
            }
        }

        /// <summary>
        /// Asks the selected contact centre for its reason codes and lists those not listed yet.
        /// </summary>
        public async Task GetReasonCodes()
        {
            try
            {
                if (_uccManager == null)
                {
                    return;
                }

                await _reasonCodeManager.GetReasonCodesAsync();

                LoadReasonCodes(_reasonCodeManager.UCCReasonCodes);
            }
            catch (Exception exception)
            {
                _log.Error("GetReasonCodes error", exception, nameof(GetReasonCodes));
            }
        }

        /// <summary>
        /// Takes the active one from the contact centre's record of me: my reason code, or the
        /// reset when I have none ("reset" in any case is none). A reason code not listed leaves
        /// the active one as it is.
        /// </summary>
        public async Task GetActiveReasonCode()
        {
            try
            {
                if (_uccManager == null || !IsLoggedOn)
                {
                    return;
                }

                var agents = await _agentManager.GetAgentsAsync(_identityService.AgentSipUri, true);
                var agent = agents?.FirstOrDefault();
                if (agent == null)
                {
                    return;
                }

                var reasonCode = string.IsNullOrEmpty(agent.ReasonCode) || agent.ReasonCode.Equals("reset", StringComparison.OrdinalIgnoreCase)
                    ? _resetReasonCode
                    : ReasonCodes.FirstOrDefault(r => r.Title.Equals(agent.ReasonCode, StringComparison.OrdinalIgnoreCase));

                if (reasonCode != null)
                {
                    ReasonCode = reasonCode;
                }
            }
            catch (Exception exception)
            {
                _log.Error("GetActiveReasonCode error", exception, nameof(GetActiveReasonCode));
            }
        }

        public ReasonCode GetResetReasonCode()
        {
            return _resetReasonCode;
        }

        /// <summary>
        /// A selection in the reason-code box: only one the agent makes in the open drop-down is a
        /// change; a selection the list or the active one makes passes by.
        /// </summary>
        public async Task OnReasonCodeChangedCommand(SelectionChangedEventArgs args, bool isDropDownOpen)
        {
            if (!isDropDownOpen)
            {
                return;
            }

            var reasonCode = args.AddedItems.OfType<ReasonCode>().FirstOrDefault();
            if (reasonCode == null)
            {
                return;
            }

            await OnReasonCodeChangedCommand(reasonCode);
        }

        /// <summary>
        /// Sets the reason code at the selected contact centre (code 0 for a plain presence and the
        /// reset), then my presence through the client for a logged-on agent of the Skype for
        /// Business client: the reset gives the client back its own presence, and a reason code
        /// whose presence has no status leaves the client's as it is.
        /// </summary>
        public async Task OnReasonCodeChangedCommand(ReasonCode reasonCode)
        {
            if (reasonCode == null || !IsLoggedOn)
            {
                return;
            }

            try
            {
                _log.Debug($"{reasonCode.Title} {reasonCode.Code}", null, nameof(OnReasonCodeChangedCommand));

                if (_uccManager != null)
                {
                    await _reasonCodeManager.SetAgentReasonCodeAsync(_identityService.AgentSipUri, reasonCode.Code);
                }

                if (_identityService.ClientType == ClientType.Agent && reasonCode.Status != Status.Unknown)
                {
                    await _identityService.Self.ChangePresenceAsync(reasonCode.Status);
                }

                ReasonCode = reasonCode;
            }
            catch (Exception exception)
            {
                _log.Error("OnReasonCodeChangedCommand error", exception, nameof(OnReasonCodeChangedCommand));
            }
        }

        private void OnReasonCodesAdded(object sender, ReasonCodesEventArgs args)
        {
            LoadReasonCodes(args.ReasonCodes);
        }

        private void OnReasonCodesRemoved(object sender, ReasonCodesEventArgs args)
        {
            OnUiThread(() =>
            {
                foreach (var removed in args.ReasonCodes)
                {
                    var reasonCode = ReasonCodes.FirstOrDefault(r => !IsFixed(r) && r.Title.Equals(removed.Name, StringComparison.OrdinalIgnoreCase));
                    if (reasonCode != null)
                    {
                        ReasonCodes.Remove(reasonCode);
                    }
                }
            });
        }

        private void LoadReasonCodes(IEnumerable<IReasonCode> reasonCodes)
        {
            OnUiThread(() =>
            {
                foreach (var reasonCode in reasonCodes)
                {
                    AddReasonCode(new ReasonCode(reasonCode.Name, StatusConverter.GetStatus(reasonCode.AvailabilityValue), reasonCode.Code));
                }
            });
        }

        private bool IsFixed(ReasonCode reasonCode)
        {
            return ReferenceEquals(reasonCode, _resetReasonCode) || _presences.Any(p => ReferenceEquals(p, reasonCode));
        }

        private void AddReasonCode(ReasonCode reasonCode)
        {
            if (!ReasonCodes.Any(r => r.Title.Equals(reasonCode.Title, StringComparison.OrdinalIgnoreCase)))
            {
                ReasonCodes.Add(reasonCode);
            }
        }

        /// <summary>
        /// The list is bound to the view, and the contact centre's events come on its own threads.
        /// </summary>
        private static void OnUiThread(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }
    }
}
