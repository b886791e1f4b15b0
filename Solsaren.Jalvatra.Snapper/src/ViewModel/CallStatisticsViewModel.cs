using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Solsaren.Jalvatra.Client.Adapter.Ucc.Hub;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Client.GUI.Interface;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.DashboardService.Common.Model.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.ActionCenter.Messages;
using Solsaren.Jalvatra.Snapper.Comparers;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Converter;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Helpers;
using Solsaren.Jalvatra.Client.GUI.WPF.Helpers;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Resources.Properties;
using Solsaren.Jalvatra.Snapper.Service;
using Solsaren.Jalvatra.Snapper.Service.SupervisorService;
using Solsaren.Jalvatra.Snapper.View;
using IAgent = Solsaren.Jalvatra.Client.Interface.Ucc.IAgent;
using IContact = Solsaren.Jalvatra.Client.GUI.Interface.IContact;
using IContactManager = Solsaren.Jalvatra.Client.GUI.Interface.IContactManager;
using UccRole = Solsaren.Jalvatra.Client.Interface.Ucc.UccRole;
namespace Solsaren.Jalvatra.Snapper.ViewModel;
public class CallStatisticsViewModel : ObservableRecipient
{
	private static readonly Logger _log = new Logger(typeof(CallStatisticsViewModel).Name, false);

	private readonly DispatcherTimer _timer;

	private readonly List<Action> _timerActions;

	private IUccManager? _uccManager;

	private ConfigModule _configModule;

	private IAgentManager _agentManager;

	private IStatisticsManager _statisticsManager;

	private IQueueManager _queueManager;

	private IEmailStateManager _emailStateManager;

	private IContactManager? _contactManager;

	private SupervisorService? _supervisorService;

	private ISessionManager _sessionManager;

	private HashSet<IQueue> _queues;

	private HashSet<IEmailState> _emailStates;

	private int[] _acceptedWaitTimes = new int[3];

	private int[] _notAcceptedWaitTimes = new int[3];

	private int[] _acceptedInboundWaitTimes = new int[3];

	private int[] _notAcceptedInboundWaitTimes = new int[3];

	private int[] _acceptedOutboundWaitTimes = new int[3];

	private int[] _notAcceptedOutboundWaitTimes = new int[3];

	private int[] _acceptedDirectWaitTimes = new int[3];

	private int[] _notAcceptedDirectWaitTimes = new int[3];

	private List<int> _emailWaitTimes = new List<int>();

	private int[] _emailHandledWaitTimes = new int[3];

	private int _settingSla1;

	private int _settingSla2;

	private int _settingQuickDropValue;

	private string _settingDialogueFilter;

	private bool _settingShowAgentUccPresence;

	private bool _isSupervisor;

	private DiagramViewModel? _accepted;

	private DiagramViewModel? _missed;

	private DiagramViewModel? _queueTime;

	private DiagramViewModel? _sla;

	private string? _inCall;

	private string? _callsWaiting;

	private string? _answer30s;

	private string? _quickDropped;

	private string? _quickDropped_Label;

	private string? _averageDecline;

	private string? _sla1;

	private string? _sla1Label;

	private string? _sla1LabelV8;

	private string? _sla2;

	private string? _sla2Label;

	private string? _sla2LabelV8;

	private string? _slaformulaLabel;

	private string? _longestWait;

	private string? _averageWait;

	private string? _queueTimeType;

	private DialogueFilter _dialogueFilter;

	private List<int> _answered;

	private List<int> _unAnswered;

	public DiagramViewModel? Accepted
	{
		get
		{
			return _accepted;
		}
		set
		{
			_accepted = value;
			OnPropertyChanged("Accepted");
		}
	}

	public DiagramViewModel? Missed
	{
		get
		{
			return _missed;
		}
		set
		{
			_missed = value;
			OnPropertyChanged("Missed");
		}
	}

	public DiagramViewModel? QueueTime
	{
		get
		{
			return _queueTime;
		}
		set
		{
			_queueTime = value;
			OnPropertyChanged("QueueTime");
		}
	}

	public DiagramViewModel? SLA
	{
		get
		{
			return _sla;
		}
		set
		{
			_sla = value;
			OnPropertyChanged("SLA");
		}
	}

	public string? InCall
	{
		get
		{
			return _inCall;
		}
		set
		{
			_inCall = value;
			OnPropertyChanged("InCall");
		}
	}

	public string? CallsWaiting
	{
		get
		{
			return _callsWaiting;
		}
		set
		{
			if (_callsWaiting != value)
			{
				_callsWaiting = value;
				WeakReferenceMessenger.Default.Send(new UpdateMenuNotificationMessage(OpenMenuOption.CallStatistics, _callsWaiting));
				OnPropertyChanged("CallsWaiting");
			}
		}
	}

	public string? Answer30s
	{
		get
		{
			return _answer30s;
		}
		set
		{
			_answer30s = value;
			OnPropertyChanged("Answer30s");
		}
	}

	public string? QuickDropped
	{
		get
		{
			return _quickDropped;
		}
		set
		{
			_quickDropped = value;
			OnPropertyChanged("QuickDropped");
		}
	}

	public string? QuickDropped_Label
	{
		get
		{
			return _quickDropped_Label;
		}
		set
		{
			_quickDropped_Label = value;
			OnPropertyChanged("QuickDropped_Label");
		}
	}

	public string? AverageDecline
	{
		get
		{
			return _averageDecline;
		}
		set
		{
			_averageDecline = value;
			OnPropertyChanged("AverageDecline");
		}
	}

	public string? SLA1
	{
		get
		{
			return _sla1;
		}
		set
		{
			_sla1 = value;
			OnPropertyChanged("SLA1");
		}
	}

	public string? SLA1_Label
	{
		get
		{
			return _sla1Label;
		}
		set
		{
			_sla1Label = value;
			OnPropertyChanged("SLA1_Label");
		}
	}

	public string? SLA1_LabelV8
	{
		get
		{
			return _sla1LabelV8;
		}
		set
		{
			_sla1LabelV8 = value;
			OnPropertyChanged("SLA1_LabelV8");
		}
	}

	public string? SLA2
	{
		get
		{
			return _sla2;
		}
		set
		{
			_sla2 = value;
			OnPropertyChanged("SLA2");
		}
	}

	public string? SLA2_Label
	{
		get
		{
			return _sla2Label;
		}
		set
		{
			_sla2Label = value;
			OnPropertyChanged("SLA2_Label");
		}
	}

	public string? SLA2_LabelV8
	{
		get
		{
			return _sla2LabelV8;
		}
		set
		{
			_sla2LabelV8 = value;
			OnPropertyChanged("SLA2_LabelV8");
		}
	}

	public string? SLAFormula_Label
	{
		get
		{
			return _slaformulaLabel;
		}
		set
		{
			_slaformulaLabel = value;
			OnPropertyChanged("SLAFormula_Label");
		}
	}

	public int SettingQuickDropValue
	{
		get
		{
			return _settingQuickDropValue;
		}
		set
		{
			_settingQuickDropValue = value;
			OnPropertyChanged("SettingQuickDropValue");
		}
	}

	public string? LongestWait
	{
		get
		{
			return _longestWait;
		}
		set
		{
			_longestWait = value;
			OnPropertyChanged("LongestWait");
		}
	}

	public string? AverageWait
	{
		get
		{
			return _averageWait;
		}
		set
		{
			_averageWait = value;
			OnPropertyChanged("AverageWait");
		}
	}

	public string? QueueTimeType
	{
		get
		{
			return _queueTimeType;
		}
		set
		{
			_queueTimeType = value;
			OnPropertyChanged("QueueTimeType");
		}
	}

	public IUccManager? UccManager
	{
		get
		{
			return _uccManager;
		}
		set
		{
			_uccManager = value;
		}
	}

	public List<CallTabViewModel> Tabs { get; private set; }

	internal HashSet<CallInfoViewModel> CallSessions { get; }

	public CallStatisticsViewModel()
	{
		_log.Debug("ctor");
		IConfigurationService configurationService = Ioc.Default.GetRequiredService<IConfigurationService>();
		_configModule = configurationService.GerneralModule;
		_configModule.CommitUpdateEvent += OnCommitUpdateEvent;
		CallSessions = new HashSet<CallInfoViewModel>(new CallInfoViewModelComparer());
		_queues = new HashSet<IQueue>(new QueueComparer());
		_emailStates = new HashSet<IEmailState>(new EmailStateComparer());
		BindingOperations.EnableCollectionSynchronization(CallSessions, new object());
		BindingOperations.EnableCollectionSynchronization(_queues, new object());
		_timerActions = new List<Action>();
		_timer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher);
		_timer.Interval = TimeSpan.FromSeconds(1.0);
		_timer.Tick += OnTimerTick;
		_timer.Start();
		Tabs = new List<CallTabViewModel>();
		SetTabs();
		InitStatisticsData();
		_agentManager = Ioc.Default.GetRequiredService<IAgentManager>();
		_statisticsManager = Ioc.Default.GetRequiredService<IStatisticsManager>();
		_queueManager = Ioc.Default.GetRequiredService<IQueueManager>();
		_emailStateManager = Ioc.Default.GetRequiredService<IEmailStateManager>();
		_sessionManager = Ioc.Default.GetRequiredService<ISessionManager>();
		_statisticsManager.UccStatisticsAdded += OnUccStatisticsAdded;
		_statisticsManager.UccStatisticsRemoved += OnUccStatisticsRemoved;
		_queueManager.UccQueueAdded += OnUccQueueAdded;
		_queueManager.UccQueueRemoved += OnUccQueueRemoved;
		_emailStateManager.UccEmailStateAdded += OnUccEmailStateAdded;
		_emailStateManager.UccEmailStateRemoved += OnUccEmailStateRemoved;
		_sessionManager.UccSessionAdded += OnUccSessionAdded;
		_sessionManager.UccSessionRemoved += OnUccSessionRemoved;
	}

	public async void ConfigureUccAsync(IUccManager uccManager)
	{
		try
		{
			if (uccManager == null)
			{
				ResetStatistiscsData();
				await ResetCallSessionData();
				await ResetEmailStateData();
				ResetQueueData();
				return;
			}
			IContactManager contactManager = null;
			try
			{
				IIdentityService requiredService = Ioc.Default.GetRequiredService<IIdentityService>();
				if (requiredService != null && requiredService.IsLoggedOn && requiredService.ClientType == ClientType.Attendant)
				{
					contactManager = Ioc.Default.GetRequiredService<IContactManager>();
					await contactManager.InitializeAsync();
				}
			}
			catch
			{
			}
			_contactManager = contactManager;
			_supervisorService = Ioc.Default.GetRequiredService<SupervisorService>();
			SetSupervisorService();
			if (_uccManager != null)
			{
				_uccManager.HubConnectionTimedOutEvent -= OnHubConnectionTimedOut;
			}
			_uccManager = uccManager;
			if (_uccManager != null)
			{
				_uccManager.HubConnectionTimedOutEvent += OnHubConnectionTimedOut;
			}
			ResetStatistiscsData();
			await ResetCallSessionData();
			await ResetEmailStateData();
			ResetQueueData();
			await SetCallSessionData(_sessionManager.Sessions);
			SetStatisticsData(_statisticsManager.Statistics);
			await SetEmailStateData(_emailStateManager.EmailStates);
			SetQueueData(_queueManager.Queues);
			CheckIsSupervisor();
		}
		catch (Exception ex)
		{
			_log.Error("ConfigureUccAsync error", ex);
		}
	}

	public void OnAgentStateChanged(string uccName, AgentStateEventArgs args)
	{
		CheckIsSupervisor();
	}

	internal void Initialize(IContactManager contactManager, SupervisorService supervisorService)
	{
		_contactManager = contactManager;
		_supervisorService = supervisorService;
		SetSupervisorService();
	}

	private void SetTabs()
	{
		CreateTab(CallState.Incomming, "Calls_TabTitleIncoming");
		CreateTab(CallState.WaitingForAgents, "Calls_TabTitleWaiting");
		CreateTab(CallState.Connected, "Calls_TabTitleConnected");
		CreateTab(CallState.QualityMonitor, "Calls_TabTitleQualityMonitor");
	}

	private void CreateTab(CallState callState, string? headerResourceKey)
	{
		string? header = Resources.Properties.Resources.ResourceManager.GetString(headerResourceKey!, Thread.CurrentThread.CurrentUICulture);
		CallTabViewModel item = new CallTabViewModel(header, new IncomingV8(), new IncomingV8(), this, (object callInfoViewModel) => ((CallInfoViewModel)callInfoViewModel).State == callState);
		switch (callState)
		{
		case CallState.QualityMonitor:
			item = new CallTabViewModel(header, new WaitingV8(), new WaitingV8(), this, (object callInfoViewModel) => ((CallInfoViewModel)callInfoViewModel).State == callState)
			{
				IsTakeVisible = true
			};
			item.SetTabColors("#E8EEF0", "#C2D1DA");
			break;
		case CallState.WaitingForAgents:
			item = new CallTabViewModel(header, new WaitingV8(), new WaitingV8(), this, (object callInfoViewModel) => ((CallInfoViewModel)callInfoViewModel).State == callState)
			{
				IsTakeVisible = true
			};
			item.SetTabColors("#F7E7BF", "#F5B818");
			break;
		case CallState.Connected:
			item = new CallTabViewModel(header, new ConnectedV8(), new ConnectedV8(), this, (object callInfoViewModel) => ((CallInfoViewModel)callInfoViewModel).State == callState);
			item.SetTabColors("#B9EDDD", "#00D090");
			break;
		case CallState.Incomming:
		default:
			item = new CallTabViewModel(header, new IncomingV8(), new IncomingV8(), this, (object callInfoViewModel) => ((CallInfoViewModel)callInfoViewModel).State == callState);
			item.SetTabColors("#B9CFEC", "#0058CC");
			break;
		}
		Tabs.Add(item);
	}

	private void ParseWaitTimes(IStatistics statistics)
	{
		_acceptedWaitTimes[0] = statistics.WaitTimes.Count((int i) => i < _settingSla1);
		_acceptedWaitTimes[1] = statistics.WaitTimes.Count((int i) => i >= _settingSla1 && i < _settingSla2);
		_acceptedWaitTimes[2] = statistics.WaitTimes.Count((int i) => i >= _settingSla2);
		_notAcceptedWaitTimes[0] = statistics.WaitTimesUnAnswered.Count((int i) => i < _settingSla1);
		_notAcceptedWaitTimes[1] = statistics.WaitTimesUnAnswered.Count((int i) => i >= _settingSla1 && i < _settingSla2);
		_notAcceptedWaitTimes[2] = statistics.WaitTimesUnAnswered.Count((int i) => i >= _settingSla2);
		_acceptedInboundWaitTimes[0] = statistics.InboundWaitTimes.Count((int i) => i < _settingSla1);
		_acceptedInboundWaitTimes[1] = statistics.InboundWaitTimes.Count((int i) => i >= _settingSla1 && i < _settingSla2);
		_acceptedInboundWaitTimes[2] = statistics.InboundWaitTimes.Count((int i) => i >= _settingSla2);
		_notAcceptedInboundWaitTimes[0] = statistics.InboundWaitTimesUnAnswered.Count((int i) => i < _settingSla1);
		_notAcceptedInboundWaitTimes[1] = statistics.InboundWaitTimesUnAnswered.Count((int i) => i >= _settingSla1 && i < _settingSla2);
		_notAcceptedInboundWaitTimes[2] = statistics.InboundWaitTimesUnAnswered.Count((int i) => i >= _settingSla2);
		_acceptedOutboundWaitTimes[0] = statistics.OutboundWaitTimes.Count((int i) => i < _settingSla1);
		_acceptedOutboundWaitTimes[1] = statistics.OutboundWaitTimes.Count((int i) => i >= _settingSla1 && i < _settingSla2);
		_acceptedOutboundWaitTimes[2] = statistics.OutboundWaitTimes.Count((int i) => i >= _settingSla2);
		_notAcceptedOutboundWaitTimes[0] = statistics.OutboundWaitTimesUnAnswered.Count((int i) => i < _settingSla1);
		_notAcceptedOutboundWaitTimes[1] = statistics.OutboundWaitTimesUnAnswered.Count((int i) => i >= _settingSla1 && i < _settingSla2);
		_notAcceptedOutboundWaitTimes[2] = statistics.OutboundWaitTimesUnAnswered.Count((int i) => i >= _settingSla2);
		_acceptedDirectWaitTimes[0] = statistics.DirectWaitTimes.Count((int i) => i < _settingSla1);
		_acceptedDirectWaitTimes[1] = statistics.DirectWaitTimes.Count((int i) => i >= _settingSla1 && i < _settingSla2);
		_acceptedDirectWaitTimes[2] = statistics.DirectWaitTimes.Count((int i) => i >= _settingSla2);
		_notAcceptedDirectWaitTimes[0] = statistics.DirectWaitTimesUnAnswered.Count((int i) => i < _settingSla1);
		_notAcceptedDirectWaitTimes[1] = statistics.DirectWaitTimesUnAnswered.Count((int i) => i >= _settingSla1 && i < _settingSla2);
		_notAcceptedDirectWaitTimes[2] = statistics.DirectWaitTimesUnAnswered.Count((int i) => i >= _settingSla2);
		_emailWaitTimes.Clear();
		_emailHandledWaitTimes[0] = 0;
		_emailHandledWaitTimes[1] = 0;
		_emailHandledWaitTimes[2] = 0;
		foreach (IEmailState emailState in _emailStates)
		{
			if (!(emailState.Received == default(DateTime)) && !(emailState.InStateSince == default(DateTime)) && !string.IsNullOrEmpty(emailState.State) && emailState.State.Equals("handled", StringComparison.OrdinalIgnoreCase))
			{
				int waitSeconds = (int)(emailState.InStateSince - emailState.Received).TotalSeconds;
				_emailWaitTimes.Add(waitSeconds);
				if (waitSeconds < _settingSla1)
				{
					_emailHandledWaitTimes[0]++;
				}
				else if (waitSeconds >= _settingSla1 && waitSeconds < _settingSla2)
				{
					_emailHandledWaitTimes[1]++;
				}
				else if (waitSeconds > _settingSla2)
				{
					_emailHandledWaitTimes[2]++;
				}
			}
		}
		int sla1Count = 0;
		int sla2Count = 0;
		_answered = new List<int>();
		_unAnswered = new List<int>();
		switch (_dialogueFilter)
		{
		case DialogueFilter.InboundOutbound:
			sla1Count = _acceptedInboundWaitTimes[0] + _acceptedOutboundWaitTimes[0];
			sla2Count = _acceptedInboundWaitTimes[1] + _acceptedOutboundWaitTimes[1];
			_answered = statistics.InboundWaitTimes.Concat(statistics.OutboundWaitTimes).ToList();
			_unAnswered = statistics.InboundWaitTimesUnAnswered.Concat(statistics.OutboundWaitTimesUnAnswered).ToList();
			break;
		case DialogueFilter.InboundDirect:
			sla1Count = _acceptedInboundWaitTimes[0] + _acceptedDirectWaitTimes[0];
			sla2Count = _acceptedInboundWaitTimes[1] + _acceptedDirectWaitTimes[1];
			_answered = statistics.InboundWaitTimes.Concat(statistics.DirectWaitTimes).ToList();
			_unAnswered = statistics.InboundWaitTimesUnAnswered.Concat(statistics.DirectWaitTimesUnAnswered).ToList();
			break;
		case DialogueFilter.OutboundDirect:
			sla1Count = _acceptedOutboundWaitTimes[0] + _acceptedDirectWaitTimes[0];
			sla2Count = _acceptedOutboundWaitTimes[1] + _acceptedDirectWaitTimes[1];
			_answered = statistics.OutboundWaitTimes.Concat(statistics.DirectWaitTimes).ToList();
			_unAnswered = statistics.OutboundWaitTimesUnAnswered.Concat(statistics.DirectWaitTimesUnAnswered).ToList();
			break;
		case DialogueFilter.Inbound:
			sla1Count = _acceptedInboundWaitTimes[0];
			sla2Count = _acceptedInboundWaitTimes[1];
			_answered = statistics.InboundWaitTimes;
			_unAnswered = statistics.InboundWaitTimesUnAnswered;
			break;
		case DialogueFilter.Outbound:
			sla1Count = _acceptedOutboundWaitTimes[0];
			sla2Count = _acceptedOutboundWaitTimes[1];
			_answered = statistics.OutboundWaitTimes;
			_unAnswered = statistics.OutboundWaitTimesUnAnswered;
			break;
		case DialogueFilter.Direct:
			sla1Count = _acceptedDirectWaitTimes[0];
			sla2Count = _acceptedDirectWaitTimes[1];
			_answered = statistics.DirectWaitTimes;
			_unAnswered = statistics.DirectWaitTimesUnAnswered;
			break;
		case DialogueFilter.None:
		case DialogueFilter.All:
			sla1Count = _acceptedWaitTimes[0] + _emailHandledWaitTimes[0];
			sla2Count = _acceptedWaitTimes[1] + _emailHandledWaitTimes[1];
			_answered = statistics.WaitTimes.Concat(_emailWaitTimes).ToList();
			_unAnswered = statistics.WaitTimesUnAnswered;
			break;
		}
		SLA1 = sla1Count.ToString();
		SLA2 = sla2Count.ToString();
		int averageDecline = 0;
		if (_unAnswered.Count > 0)
		{
			int declineTotal = 0;
			foreach (int item in _unAnswered)
			{
				declineTotal += item;
			}
			averageDecline = ((declineTotal != 0) ? (declineTotal / _unAnswered.Count) : 0);
		}
		TimeSpan timeSpan = TimeSpan.FromSeconds(averageDecline);
		AverageDecline = timeSpan.ToString("hh\\:mm\\:ss");
	}

	private double CalculateSLA(IStatistics statistics, int acceptedCalls, int missedCalls)
	{
		double sla = 0.0;
		string formula = _configModule.Value("SlaFormula").Value;
		if (!string.IsNullOrEmpty(formula))
		{
			SLAFormula_Label = formula;
			formula = ConvertSLAFormula(formula, statistics);
			try
			{
				sla = (double)new DataTable().Compute(formula, null);
			}
			catch
			{
			}
		}
		else
		{
			sla = Convert.ToDouble(GetFilteredAcceptedSla1()) / (Convert.ToDouble(acceptedCalls) + Convert.ToDouble(missedCalls));
		}
		if (sla != 0.0)
		{
			sla *= 100.0;
			if (sla > 100.0)
			{
				sla = 100.0;
			}
			else if (sla < 0.0)
			{
				sla = 0.0;
			}
			else if (double.IsNaN(sla))
			{
				sla = 0.0;
			}
			sla = Math.Round(sla, 2);
		}
		return sla;
	}

	private int GetFilteredAcceptedSla1()
	{
		return _dialogueFilter switch
		{
			DialogueFilter.InboundOutbound => _acceptedInboundWaitTimes[0] + _acceptedOutboundWaitTimes[0],
			DialogueFilter.InboundDirect => _acceptedInboundWaitTimes[0] + _acceptedDirectWaitTimes[0],
			DialogueFilter.OutboundDirect => _acceptedOutboundWaitTimes[0] + _acceptedDirectWaitTimes[0],
			DialogueFilter.Inbound => _acceptedInboundWaitTimes[0],
			DialogueFilter.Outbound => _acceptedOutboundWaitTimes[0],
			DialogueFilter.Direct => _acceptedDirectWaitTimes[0],
			_ => _acceptedWaitTimes[0],
		};
	}

	private double CalculateEmailSLA()
	{
		double sla = Convert.ToDouble(_emailHandledWaitTimes[0]) / Convert.ToDouble(_emailWaitTimes.Count);
		if (sla != 0.0)
		{
			sla *= 100.0;
			if (sla > 100.0)
			{
				sla = 100.0;
			}
			else if (sla < 0.0)
			{
				sla = 0.0;
			}
			else if (double.IsNaN(sla))
			{
				sla = 0.0;
			}
			sla = Math.Round(sla, 2);
		}
		return sla;
	}

	private string? ConvertSLAFormula(string? slaFormula, IStatistics statistics)
	{
		string pattern = "\\baccepted\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, statistics.AcceptedCalls.ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\binboundaccepted\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, statistics.InboundAcceptedCalls.ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\boutboundaccepted\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, statistics.OutboundAcceptedCalls.ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\bdirectaccepted\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, statistics.DirectAcceptedCalls.ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\bmissed\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, statistics.NotAcceptedCalls.ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\binboundmissed\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, statistics.InboundNotAcceptedCalls.ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\boutboundmissed\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, statistics.OutboundNotAcceptedCalls.ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\bdirectmissed\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, statistics.DirectNotAcceptedCalls.ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\bacceptedsla1\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, _acceptedWaitTimes[0].ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\bacceptedsla2\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, _acceptedWaitTimes[1].ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\bacceptedsla3\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, _acceptedWaitTimes[2].ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\bquickdropped\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, _quickDropped.ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\binboundacceptedsla1\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, _acceptedInboundWaitTimes[0].ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\binboundacceptedsla2\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, _acceptedInboundWaitTimes[1].ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\binboundacceptedsla3\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, _acceptedInboundWaitTimes[2].ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\binboundquickdropped\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, _notAcceptedInboundWaitTimes[0].ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\boutboundacceptedsla1\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, _acceptedOutboundWaitTimes[0].ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\boutboundacceptedsla2\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, _acceptedOutboundWaitTimes[1].ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\boutboundacceptedsla3\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, _acceptedOutboundWaitTimes[2].ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\boutboundquickdropped\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, _notAcceptedOutboundWaitTimes[0].ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\bdirectacceptedsla1\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, _acceptedDirectWaitTimes[0].ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\bdirectacceptedsla2\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, _acceptedDirectWaitTimes[1].ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\bdirectacceptedsla3\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, _acceptedDirectWaitTimes[2].ToString(), RegexOptions.IgnoreCase);
		}
		pattern = "\\bdirectquickdropped\\b";
		if (Regex.IsMatch(slaFormula, pattern, RegexOptions.IgnoreCase))
		{
			slaFormula = Regex.Replace(slaFormula, pattern, _notAcceptedDirectWaitTimes[0].ToString(), RegexOptions.IgnoreCase);
		}
		return slaFormula;
	}

	private async void OnCommitUpdateEvent(object? sender, CommitUpdateEventArgs eventArgs)
	{
		try
		{
			if (eventArgs.CommitUpdates == null || !eventArgs.CommitUpdates.Any())
			{
				return;
			}
			CommitUpdate sla1Update = eventArgs.CommitUpdates.FirstOrDefault((CommitUpdate u) => u.UpdateType == UpdateType.Insert && u.ConfigurableItem.Name.Equals("SLA1", StringComparison.OrdinalIgnoreCase));
			if (sla1Update != null)
			{
				int sla1 = int.Parse(((ConfigurableValue)sla1Update.ConfigurableItem).Value);
				if (_settingSla1 != sla1)
				{
					_settingSla1 = sla1;
					SLA1_Label = $"< {_settingSla1} sec";
					SLA1_LabelV8 = $"{_settingSla1}s";
				}
			}
			CommitUpdate sla2Update = eventArgs.CommitUpdates.FirstOrDefault((CommitUpdate u) => u.UpdateType == UpdateType.Insert && u.ConfigurableItem.Name.Equals("SLA2", StringComparison.OrdinalIgnoreCase));
			if (sla2Update != null)
			{
				int sla2 = int.Parse(((ConfigurableValue)sla2Update.ConfigurableItem).Value);
				if (_settingSla2 != sla2)
				{
					_settingSla2 = sla2;
					SLA2_Label = $"< {_settingSla2} sec";
					SLA2_LabelV8 = $"{_settingSla2}s";
				}
			}
			CommitUpdate quickDropUpdate = eventArgs.CommitUpdates.FirstOrDefault((CommitUpdate u) => u.UpdateType == UpdateType.Insert && u.ConfigurableItem.Name.Equals("QuickDropValue", StringComparison.OrdinalIgnoreCase));
			if (quickDropUpdate != null)
			{
				int quickDropValue = int.Parse(((ConfigurableValue)quickDropUpdate.ConfigurableItem).Value);
				if (SettingQuickDropValue != quickDropValue)
				{
					SettingQuickDropValue = quickDropValue;
					QuickDropped_Label = $"{(global::Solsaren.Jalvatra.Snapper.Resources.Properties.Resources.ResourceManager.GetString("CallStats_QuickDropped", Thread.CurrentThread.CurrentUICulture))} {SettingQuickDropValue}s";
				}
			}
			CommitUpdate dialogueFilterUpdate = eventArgs.CommitUpdates.FirstOrDefault((CommitUpdate u) => u.UpdateType == UpdateType.Insert && u.ConfigurableItem.Name.Equals("DialogueFilter", StringComparison.OrdinalIgnoreCase));
			if (dialogueFilterUpdate != null)
			{
				string dialogueFilter = ((ConfigurableValue)dialogueFilterUpdate.ConfigurableItem).Value;
				if (_settingDialogueFilter != dialogueFilter)
				{
					_settingDialogueFilter = dialogueFilter;
					_dialogueFilter = DetermineDialogueFilter();
				}
			}
			CommitUpdate showAgentUccPresenceUpdate = eventArgs.CommitUpdates.FirstOrDefault((CommitUpdate u) => u.UpdateType == UpdateType.Insert && u.ConfigurableItem.Name.Equals("ShowAgentUccPresence", StringComparison.OrdinalIgnoreCase));
			if (showAgentUccPresenceUpdate != null)
			{
				bool showAgentUccPresence = bool.Parse(((ConfigurableValue)showAgentUccPresenceUpdate.ConfigurableItem).Value);
				if (_settingShowAgentUccPresence != showAgentUccPresence)
				{
					_settingShowAgentUccPresence = showAgentUccPresence;
					UpdateShowAgentPresenceType();
				}
			}
			CommitUpdate queueTimeTypeUpdate = eventArgs.CommitUpdates.FirstOrDefault((CommitUpdate u) => u.UpdateType == UpdateType.Insert && u.ConfigurableItem.Name.Equals("StatisticsWaitTime", StringComparison.OrdinalIgnoreCase));
			if (queueTimeTypeUpdate != null)
			{
				string queueTimeType = ((ConfigurableValue)queueTimeTypeUpdate.ConfigurableItem).Value.ToString();
				if (QueueTimeType != queueTimeType)
				{
					QueueTimeType = queueTimeType;
				}
			}
			SetStatisticsData(_statisticsManager.Statistics);
			SetQueueData(_queueManager.Queues);
			await SetEmailStateData(_emailStateManager.EmailStates);
		}
		catch (Exception ex)
		{
			_log.Error("OnCommitUpdateEvent error", ex);
		}
	}

	private DialogueFilter DetermineDialogueFilter()
	{
		if (!string.IsNullOrEmpty(_settingDialogueFilter))
		{
			string dialogueFilter = _settingDialogueFilter.ToLower();
			if (dialogueFilter.Contains("inbound") && dialogueFilter.Contains("outbound") && dialogueFilter.Contains("direct"))
			{
				return DialogueFilter.All;
			}
			if (dialogueFilter.Contains("inbound") && dialogueFilter.Contains("outbound"))
			{
				return DialogueFilter.InboundOutbound;
			}
			if (dialogueFilter.Contains("inbound") && dialogueFilter.Contains("direct"))
			{
				return DialogueFilter.InboundDirect;
			}
			if (dialogueFilter.Contains("outbound") && dialogueFilter.Contains("direct"))
			{
				return DialogueFilter.OutboundDirect;
			}
			if (dialogueFilter.Contains("inbound"))
			{
				return DialogueFilter.Inbound;
			}
			if (dialogueFilter.Contains("outbound"))
			{
				return DialogueFilter.Outbound;
			}
			if (dialogueFilter.Contains("direct"))
			{
				return DialogueFilter.Direct;
			}
		}
		return DialogueFilter.None;
	}

	private void UpdateShowAgentPresenceType()
	{
		try
		{
			if (!CallSessions.Any())
			{
				return;
			}
			foreach (CallInfoViewModel callSession in CallSessions)
			{
				callSession.ShowAgentUccPresence = _settingShowAgentUccPresence;
			}
		}
		catch (Exception ex)
		{
			_log.Error("UpdateShowAgentPresenceType error", ex);
		}
	}

	private void CheckIsSupervisor()
	{
		try
		{
			_isSupervisor = false;
			if (_uccManager != null)
			{
				IIdentityService requiredService = Ioc.Default.GetRequiredService<IIdentityService>();
				if (_uccManager.Role.HasFlag(UccRole.Supervisor) && requiredService != null && requiredService.IsLoggedOn)
				{
					_isSupervisor = true;
				}
			}
			if (!CallSessions.Any())
			{
				return;
			}
			foreach (CallInfoViewModel callSession in CallSessions)
			{
				if (callSession != null)
				{
					callSession.IsSupervisor = ((callSession.Type != ExtendedModalityType.EmailPush) ? _isSupervisor : false);
				}
			}
		}
		catch (Exception ex)
		{
			_log.Error("CheckIsSupervisor error", ex);
		}
	}

	private void SetSupervisorService()
	{
		foreach (CallTabViewModel tab in Tabs)
		{
			tab.SetSupervisorService(_supervisorService);
		}
	}

	private async Task RefreshCallSessionTabs()
	{
		try
		{
			foreach (CallTabViewModel tab in Tabs)
			{
				await Application.Current.Dispatcher.InvokeAsync(delegate
				{
					tab.Refresh();
				}, DispatcherPriority.Send);
			}
			CallsWaiting = CallSessions.Count((CallInfoViewModel c) => c.State == CallState.WaitingForAgents).ToString();
			InCall = CallSessions.Count((CallInfoViewModel c) => c.State == CallState.Connected).ToString();
		}
		catch (Exception ex)
		{
			_log.Error("RefreshCallSessionTabs error", ex);
		}
	}

	private async void OnHubConnectionTimedOut(object? sender, HubConnectionTimedOutEventArgs args)
	{
		try
		{
			string uccUrl = args.Url;
			if (args.Url.Contains("signalr"))
			{
				uccUrl = uccUrl.Replace("/signalr/", string.Empty);
			}
			if (_uccManager == null || (!_uccManager.DashboardServiceUrl.Equals(uccUrl, StringComparison.OrdinalIgnoreCase) && !_uccManager.AttendantServiceUrl.Equals(uccUrl, StringComparison.OrdinalIgnoreCase)))
			{
				return;
			}
			switch (args.TimedOutState)
			{
			case HubConnectionTimedOutState.CallHub:
			case HubConnectionTimedOutState.StatisticsHub:
				ResetStatistiscsData();
				await ResetCallSessionData();
				await ResetEmailStateData();
				ResetQueueData();
				return;
			case HubConnectionTimedOutState.SpecializedCallHub:
			case HubConnectionTimedOutState.SpecializedStatisticsHub:
				break;
			default:
				return;
			}
			await SetCallSessionData(_sessionManager.Sessions);
		}
		catch (Exception ex)
		{
			_log.Error("OnHubConnectionTimedOut error", ex);
		}
	}

	private void RegisterOnTimerTick(Action action)
	{
		lock (_timerActions)
		{
			_timerActions.Add(action);
		}
	}

	private void UnRegisterOnTimerTick(Action action)
	{
		lock (_timerActions)
		{
			if (_timerActions.Contains(action))
			{
				_timerActions.Remove(action);
			}
		}
	}

	private void OnTimerTick(object? sender, System.EventArgs eventArgs)
	{
		List<Action> actions;
		lock (_timerActions)
		{
			actions = _timerActions.ToList();
		}
		foreach (Action item in actions)
		{
			item();
		}
	}

	private async void OnUccEmailStateAdded(object? sender, EmailStateEventArgs args)
	{
		try
		{
			_log.Debug("OnUccEmailStateAdded " + args.UccName);
			await SetEmailStateData(args.EmailStates).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			_log.Error("OnUccEmailStateAdded error", ex);
		}
	}

	private async void OnUccEmailStateRemoved(object? sender, EmailStateEventArgs args)
	{
		try
		{
			_log.Debug("OnUccEmailStateAdded " + args.UccName);
			await SetEmailStateData(args.EmailStates, remove: true).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			_log.Error("OnUccEmailStateRemoved error", ex);
		}
	}

	private async void OnEmailStatePropertyChanged(object? sender, EmailStatePropertyEventArgs args)
	{
		try
		{
			IEmailState emailState = (IEmailState)sender;
			_log.Debug($"{"OnQueuePropertyChanged"} {emailState.Id}");
			CallInfoViewModel callInfoViewModel = CallSessions.FirstOrDefault((CallInfoViewModel s) => s.CallId.Equals(emailState.Id.ToString(), StringComparison.OrdinalIgnoreCase));
			if (callInfoViewModel != null)
			{
				ISession session = ConvertEmailStateToSession(emailState);
				await UpdateExistingCallSession(callInfoViewModel, session, emailState.State).ConfigureAwait(false);
				await SetEmailStateData(null).ConfigureAwait(false);
			}
		}
		catch (Exception ex)
		{
			_log.Error("OnEmailStatePropertyChanged error", ex);
		}
	}

	private async Task SetEmailStateData(IEnumerable<IEmailState> emailStates, bool remove = false)
	{
		try
		{
			if (emailStates != null && emailStates.Any())
			{
				foreach (IEmailState emailState in emailStates)
				{
					try
					{
						IEmailState knownEmailState = _emailStates.FirstOrDefault((IEmailState s) => s.Id.Equals(emailState.Id));
						CallInfoViewModel callInfoViewModel = CallSessions.FirstOrDefault((CallInfoViewModel s) => s.CallId.Equals(emailState.Id.ToString(), StringComparison.OrdinalIgnoreCase));
						if (!remove && knownEmailState == null)
						{
							_emailStates.Add(emailState);
							emailState.EmailStatePropertyChanged += OnEmailStatePropertyChanged;
							if (!(emailState.State.ToLower() != "handled") || callInfoViewModel != null)
							{
								continue;
							}
							ISession session = ConvertEmailStateToSession(emailState);
							CallInfoViewModel emailCallInfoViewModel = CreateCallSession(session, null, SessionConverter.GetEmailState(emailState.State), ExtendedModalityType.EmailPush);
							CallSessions.Add(emailCallInfoViewModel);
							await UpdateExistingCallSession(emailCallInfoViewModel, session, "disconnected").ConfigureAwait(false);
							continue;
						}
						if (!remove || knownEmailState == null)
						{
							continue;
						}
						knownEmailState.EmailStatePropertyChanged -= OnEmailStatePropertyChanged;
						_emailStates.Remove(knownEmailState);
						if (callInfoViewModel != null)
						{
							UnRegisterOnTimerTick(callInfoViewModel.TimerOnTick);
							CallSessions.Remove(callInfoViewModel);
						}
					}
					catch (Exception ex)
					{
						_log.Error("SetEmailStateData emailstates modification error", ex);
					}
				}
			}
			if (_emailStates == null || !_emailStates.Any())
			{
				return;
			}
			ParseWaitTimes(_statisticsManager.Statistics);
			Accepted.MaxValueSet[ExtendedModalityType.EmailPush] = _emailStates.Count();
			Accepted.ValueSet[ExtendedModalityType.EmailPush] = _emailStates.Count((IEmailState e) => e.State.Equals("handled", StringComparison.OrdinalIgnoreCase));
			Accepted.UpdateValues();
			Answer30s = _answered.Count((int i) => i < 30).ToString();
			double longestWait = ((_answered.Count > 0) ? ((double)_answered.Max()) : 0.0);
			TimeSpan timeSpan = TimeSpan.FromSeconds(longestWait);
			if (longestWait >= 86400.0)
			{
				double hours = Math.Floor(longestWait / 60.0 / 60.0);
				string minutesAndSeconds = timeSpan.ToString("hh\\:mm\\:ss");
				minutesAndSeconds = minutesAndSeconds.Substring(minutesAndSeconds.IndexOf(':'));
				LongestWait = $"{hours}{minutesAndSeconds}";
			}
			else
			{
				LongestWait = timeSpan.ToString("hh\\:mm\\:ss");
			}
			int averageWait = (_answered.Any() ? ((int)_answered.Average()) : 0);
			TimeSpan averageWaitTime = TimeSpan.FromSeconds(averageWait);
			AverageWait = averageWaitTime.ToString("hh\\:mm\\:ss");
			double queueTime = longestWait;
			if (!string.IsNullOrEmpty(QueueTimeType) && QueueTimeType.ToLower() == "average")
			{
				queueTime = averageWait;
				timeSpan = TimeSpan.FromSeconds(queueTime);
			}
			if (queueTime > 0.0)
			{
				QueueTime.MaxValueSet[ExtendedModalityType.Call] = ((_answered.Count > 0) ? ((double)_answered.Max()) : 0.0);
				QueueTime.ValueSet[ExtendedModalityType.Call] = queueTime;
				QueueTime.UpdateValues();
			}
			double emailSla = CalculateEmailSLA();
			if (emailSla > 0.0)
			{
				SLA.MaxValueSet[ExtendedModalityType.EmailPush] = 100.0;
				SLA.ValueSet[ExtendedModalityType.EmailPush] = emailSla;
				SLA.UpdateValues();
			}
			WeakReferenceMessenger.Default.Send(new UpdateMenuNotificationMessage(OpenMenuOption.Dashboard, string.Empty, Math.Round(SLA.Value).ToString(Thread.CurrentThread.CurrentUICulture)));
			await RefreshCallSessionTabs().ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			_log.Error("SetEmailStateData error", ex);
		}
	}

	private ISession ConvertEmailStateToSession(IEmailState emailState)
	{
		Solsaren.Jalvatra.DashboardService.Common.Model.ContextChannel.CallStateV14 callStateV14 = new Solsaren.Jalvatra.DashboardService.Common.Model.ContextChannel.CallStateV14
		{
			CallId = emailState.Id.ToString(),
			Skill = emailState.Skill,
			CustomerSipAddress = "sip:" + emailState.From,
			CustomerDisplayName = emailState.From,
			ConnectedSince = emailState.Received,
			InQueueSince = emailState.InQueueSince,
			AcceptedSince = ((!string.IsNullOrEmpty(emailState.State) && emailState.State.ToLower() == "accepted") ? emailState.InStateSince : default(DateTime)),
			AgentSipAddress = emailState.AgentSipUri
		};
		if (callStateV14.InQueueSince != default(DateTime))
		{
			callStateV14.InQueueSince = DateTime.SpecifyKind(callStateV14.InQueueSince, DateTimeKind.Utc).ToLocalTime();
		}
		if (callStateV14.AcceptedSince != default(DateTime))
		{
			callStateV14.AcceptedSince = DateTime.SpecifyKind(callStateV14.AcceptedSince, DateTimeKind.Utc).ToLocalTime();
		}
		return new Session(callStateV14);
	}

	private async Task ResetEmailStateData()
	{
		try
		{
			foreach (IEmailState emailState in _emailStates)
			{
				IEmailState knownEmailState = _emailStates.FirstOrDefault((IEmailState e) => e.Id.Equals(emailState.Id));
				if (knownEmailState != null)
				{
					knownEmailState.EmailStatePropertyChanged -= OnEmailStatePropertyChanged;
				}
			}
			_emailStates.Clear();
			await RefreshCallSessionTabs().ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			_log.Error("ResetEmailStateData error", ex);
		}
	}

	private void OnUccQueueAdded(object? sender, QueueEventArgs args)
	{
		_log.Debug("OnUccQueueAdded " + args.UccName);
		SetQueueData(args.Queues);
	}

	private void OnUccQueueRemoved(object? sender, QueueEventArgs args)
	{
		_log.Debug("OnUccQueueRemoved " + args.UccName);
		SetQueueData(args.Queues, remove: true);
	}

	private void OnQueuePropertyChanged(object? sender, QueuePropertyEventArgs args)
	{
		IQueue queue = (IQueue)sender;
		_log.Debug("OnQueuePropertyChanged " + queue.Name);
		SetQueueData(null);
	}

	private void SetQueueData(IEnumerable<IQueue>? inputQueues, bool remove = false)
	{
		if (inputQueues != null && inputQueues.Any())
		{
			foreach (IQueue inputQueue in inputQueues)
			{
				try
				{
					IQueue queue = _queues.FirstOrDefault((IQueue s) => s.Name.Equals(inputQueue.Name, StringComparison.OrdinalIgnoreCase));
					if (!remove && queue == null)
					{
						_queues.Add(inputQueue);
						inputQueue.QueuePropertyChanged += OnQueuePropertyChanged;
					}
					else if (remove && queue != null)
					{
						queue.QueuePropertyChanged -= OnQueuePropertyChanged;
						_queues.Remove(queue);
					}
				}
				catch (Exception ex)
				{
					_log.Error("SetQueueData queue modification error", ex);
				}
			}
		}
	}

	private void ResetQueueData()
	{
		try
		{
			foreach (IQueue queue in _queues)
			{
				queue.QueuePropertyChanged -= OnQueuePropertyChanged;
			}
			_queues.Clear();
		}
		catch (Exception ex)
		{
			_log.Error("ResetQueueData error", ex);
		}
	}

	internal async void OnUccSessionAdded(object? sender, SessionEventArgs args)
	{
		try
		{
			_log.Debug("OnUccSessionAdded " + args.UccName);
			await SetCallSessionData(args.Sessions);
		}
		catch (Exception ex)
		{
			_log.Error("OnUccSessionAdded error", ex);
		}
	}

	internal async void OnUccSessionRemoved(object? sender, SessionEventArgs args)
	{
		try
		{
			_log.Debug("OnUccSessionRemoved " + args.UccName);
			await SetCallSessionData(args.Sessions, remove: true);
		}
		catch (Exception ex)
		{
			_log.Error("OnUccSessionRemoved error", ex);
		}
	}

	private async void OnSessionStateChanged(object? sender, SessionStateChanged args)
	{
		try
		{
			_log.Debug($"{"OnSessionStateChanged"} {args.OldState} => {args.NewState}");
			ISession session = (ISession)sender;
			CallInfoViewModel callInfoViewModel = CallSessions.FirstOrDefault((CallInfoViewModel s) => s.CallId.Equals(session.CallId, StringComparison.OrdinalIgnoreCase));
			if (callInfoViewModel != null)
			{
				await UpdateExistingCallSession(callInfoViewModel, session, args.NewState.ToString());
				await RefreshCallSessionTabs().ConfigureAwait(false);
			}
		}
		catch (Exception ex)
		{
			_log.Error("OnSessionStateChanged error", ex);
		}
	}

	private async Task SetCallSessionData(IEnumerable<ISession> sessions, bool remove = false)
	{
		try
		{
			_log.Debug($"{"SetCallSessionData"} - SessionCount: {sessions.Count()}");
			using List<ISession>.Enumerator enumerator = sessions.ToList().GetEnumerator();
			while (enumerator.MoveNext())
			{
				ISession session = enumerator.Current;
				try
				{
					_log.Debug("SetCallSessionData - " + session.CallId);
					CallInfoViewModel refSession = CallSessions.FirstOrDefault((CallInfoViewModel s) => s.CallId.Equals(session.CallId, StringComparison.OrdinalIgnoreCase));
					if (!remove && refSession == null)
					{
						CallInfoViewModel callInfoViewModel = CreateCallSession(session, null, SessionConverter.GetCallState(session.SessionState, session.Skill), ExtendedModalityType.Audio);
						CallSessions.Add(callInfoViewModel);
						session.SessionStateChanged += OnSessionStateChanged;
						_log.Debug("SetCallSessionData - " + session.CallId + " added");
						await UpdateExistingCallSession(callInfoViewModel, session, "disconnected").ConfigureAwait(false);
						continue;
					}
					if (!remove || refSession == null)
					{
						continue;
					}
					string callId = session.CallId;
					session.SessionStateChanged -= OnSessionStateChanged;
					if (refSession.Contact != null)
					{
						await refSession.Contact.UninitAsync().ConfigureAwait(false);
					}
					if (refSession.Agent != null)
					{
						await refSession.Agent.UninitAsync().ConfigureAwait(false);
					}
					UnRegisterOnTimerTick(refSession.TimerOnTick);
					CallSessions.Remove(refSession);
					_log.Debug("SetCallSessionData - " + callId + " removed");
				}
				catch (Exception ex)
				{
					_log.Error("SetCallSessionData error for session: " + session?.CallId, ex);
				}
			}
			await RefreshCallSessionTabs().ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			_log.Error("SetCallSessionData error", ex);
		}
	}

	private CallInfoViewModel CreateCallSession(ISession session, IContact? contact, CallState state, ExtendedModalityType type)
	{
		string contactDisplayName = ((contact != null) ? contact.DisplayName : session.CustomerSipAddress);
		CallInfoViewModel result = new CallInfoViewModel
		{
			CallId = session.CallId,
			Contact = contact,
			Session = session,
			State = state,
			Type = type,
			ContactDisplayName = contactDisplayName,
			ShowAgentUccPresence = _settingShowAgentUccPresence,
			IsSupervisor = _isSupervisor,
			Skill = ((session.Skill != null) ? session.Skill : string.Empty)
		};
		RegisterOnTimerTick(result.TimerOnTick);
		return result;
	}

	private async Task UpdateExistingCallSession(CallInfoViewModel callSessionToUpdate, ISession session, string? newState = "disconnected")
	{
		try
		{
			SessionState sessionState = SessionConverter.GetSessionState(newState);
			if (sessionState != SessionState.UnInitialized && callSessionToUpdate.Type != ExtendedModalityType.EmailPush)
			{
				callSessionToUpdate.State = SessionConverter.GetCallState(sessionState, session.Skill);
			}
			else if (sessionState != SessionState.UnInitialized && callSessionToUpdate.Type == ExtendedModalityType.EmailPush)
			{
				callSessionToUpdate.State = SessionConverter.GetEmailState(newState);
			}
			if (_contactManager != null && callSessionToUpdate.Type != ExtendedModalityType.EmailPush)
			{
				string customerSipAddress = session.CustomerSipAddress;
				if (callSessionToUpdate.Contact == null || (callSessionToUpdate.Contact != null && !callSessionToUpdate.Contact.SipUri.Uri.Equals(customerSipAddress, StringComparison.OrdinalIgnoreCase)))
				{
					try
					{
						callSessionToUpdate.Contact = await _contactManager.GetContactBySipUriAsync(new SipUri(ContactHelper.ParseSipAddress(customerSipAddress)));
						if (!customerSipAddress.Contains("user=phone") && ValidationHelper.IsSipAddress(customerSipAddress))
						{
							await callSessionToUpdate.Contact.InitAsync(false).ConfigureAwait(false);
						}
					}
					catch (Exception ex)
					{
						_log.Error(ex.Message ?? "");
					}
				}
				if (callSessionToUpdate.Contact != null)
				{
					callSessionToUpdate.ContactDisplayName = (string.IsNullOrEmpty(callSessionToUpdate.Contact.DisplayName) ? customerSipAddress : callSessionToUpdate.Contact.DisplayName);
				}
			}
			switch (callSessionToUpdate.State)
			{
			case CallState.Incomming:
				if (session.ConnectedSince != default(DateTime))
				{
					callSessionToUpdate.InQueueSince = DateTime.SpecifyKind(session.ConnectedSince.Add(_uccManager.OffSet), DateTimeKind.Local);
				}
				break;
			case CallState.WaitingForAgents:
			{
				callSessionToUpdate.Skill = session.Skill;
				if (!callSessionToUpdate.WaitingQueueNotificationSend)
				{
					callSessionToUpdate.WaitingQueueNotificationSend = true;
					string customer = session.CustomerSipAddress;
					if (session.CustomerSipAddress.Contains("user=phone"))
					{
						customer = customer.Replace("sip:", string.Empty);
						customer = customer.Substring(0, customer.IndexOf('@'));
					}
					string notification = $"{(global::Solsaren.Jalvatra.Snapper.Resources.Properties.Resources.ResourceManager.GetString("Notification_NewCallInQueue", Thread.CurrentThread.CurrentUICulture))}: {customer} - {session.Skill}";
					WeakReferenceMessenger.Default.Send(new ToastNotificationActivationMessage("DefaultNotification", "Jalvatra Snapper", notification));
				}
				if (session.InQueueSince != default(DateTime))
				{
					DateTime dateTime = ((callSessionToUpdate.Type == ExtendedModalityType.EmailPush) ? session.InQueueSince : session.InQueueSince.Add(_uccManager.OffSet));
					callSessionToUpdate.InQueueSince = DateTime.SpecifyKind(dateTime, DateTimeKind.Local);
				}
				break;
			}
			case CallState.Connected:
			{
				callSessionToUpdate.Skill = session.Skill;
				if (_contactManager != null && !string.IsNullOrEmpty(session.AgentSipAddress))
				{
					string agentSipAddress = session.AgentSipAddress;
					string agentName = string.Empty;
					Status status = Status.Offline;
					bool hasException = false;
					if (callSessionToUpdate.Agent == null || (callSessionToUpdate.Agent != null && !callSessionToUpdate.Agent.SipUri.Uri.Equals(agentSipAddress, StringComparison.OrdinalIgnoreCase)))
					{
						try
						{
							callSessionToUpdate.Agent = await _contactManager.GetContactBySipUriAsync(new SipUri(ContactHelper.ParseSipAddress(agentSipAddress)));
							if (!agentSipAddress.Contains("user=phone") && ValidationHelper.IsSipAddress(agentSipAddress))
							{
								await callSessionToUpdate.Agent.InitAsync(false).ConfigureAwait(false);
							}
						}
						catch (Exception ex)
						{
							_log.Error(ex.Message ?? "");
							hasException = true;
						}
					}
					IAgent agent = (callSessionToUpdate.IAgent = _agentManager.Agents.FirstOrDefault((IAgent a) => a.SipAddress.Equals(agentSipAddress, StringComparison.OrdinalIgnoreCase)));
					if (agent != null & hasException)
					{
						agentName = agent.SipAddress;
						status = StatusConverter.GetStatus(agent, _settingShowAgentUccPresence);
					}
					else if (callSessionToUpdate.Agent != null)
					{
						agentName = callSessionToUpdate.Agent.DisplayName;
						status = callSessionToUpdate.Agent.Status;
					}
					callSessionToUpdate.AgentDisplayName = (string.IsNullOrEmpty(agentName) ? agentSipAddress : agentName);
					callSessionToUpdate.AgentStatus = status;
				}
				else if (!string.IsNullOrEmpty(session.AgentSipAddress))
				{
					callSessionToUpdate.AgentDisplayName = (string.IsNullOrEmpty(session.AgentDisplayName) ? session.AgentSipAddress : session.AgentDisplayName);
				}
				if (session.AcceptedSince != default(DateTime))
				{
					DateTime acceptedSince = ((callSessionToUpdate.Type == ExtendedModalityType.EmailPush) ? session.AcceptedSince : session.AcceptedSince.Add(_uccManager.OffSet));
					callSessionToUpdate.InConversationSince = DateTime.SpecifyKind(acceptedSince, DateTimeKind.Local);
				}
				break;
			}
			}
			if (!string.IsNullOrEmpty(session.SessionType))
			{
				if (session.SessionType.ToLower() == "campaigndialer")
				{
					callSessionToUpdate.Type = ExtendedModalityType.CampaignDialer;
				}
				else if (session.SessionType.ToLower() == "autonomousdialer")
				{
					callSessionToUpdate.Type = ExtendedModalityType.AutonomousDialer;
				}
				else if (session.SessionType.ToLower() == "chat")
				{
					callSessionToUpdate.Type = ExtendedModalityType.Chat;
				}
			}
			if (!string.IsNullOrEmpty(session.Skill))
			{
				if (session.Skill.ToLower() == "inbound")
				{
					callSessionToUpdate.Type = ExtendedModalityType.Inbound;
				}
				else if (session.Skill.ToLower() == "outbound")
				{
					callSessionToUpdate.Type = ExtendedModalityType.Outbound;
				}
				else if (session.Skill.ToLower() == "voicemail")
				{
					callSessionToUpdate.Type = ExtendedModalityType.VoiceMail;
				}
			}
			CheckIsSupervisor();
		}
		catch (Exception ex)
		{
			_log.Error("UpdateExistingCallSession error", ex);
		}
	}

	private async Task ResetCallSessionData()
	{
		try
		{
			foreach (CallInfoViewModel item in CallSessions)
			{
				CallInfoViewModel callInfoViewModel = CallSessions.FirstOrDefault((CallInfoViewModel s) => s.CallId.Equals(item.CallId, StringComparison.OrdinalIgnoreCase));
				callInfoViewModel.Session.SessionStateChanged -= OnSessionStateChanged;
				UnRegisterOnTimerTick(callInfoViewModel.TimerOnTick);
			}
			CallSessions.Clear();
			await RefreshCallSessionTabs().ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			_log.Error("ResetCallSessionData error", ex);
		}
	}

	private void OnUccStatisticsAdded(object? sender, StatisticsEventArgs args)
	{
		_log.Debug("OnUccStatisticsAdded " + args.UccName);
		SetStatisticsData(args.Statistics);
	}

	private void OnUccStatisticsRemoved(object? sender, StatisticsEventArgs args)
	{
		_log.Debug("OnUccStatisticsRemoved " + args.UccName);
		ResetStatistiscsData();
	}

	private void InitStatisticsData()
	{
		BrushConverter brushConverter = new BrushConverter();
		Accepted = new DiagramViewModel
		{
			Brush = new LinearGradientBrush
			{
				StartPoint = new Point(0.0, 0.0),
				EndPoint = new Point(1.0, 0.0),
				GradientStops = new GradientStopCollection
				{
					new GradientStop(((SolidColorBrush)brushConverter.ConvertFromString("#41AD4F")).Color, 0.0),
					new GradientStop(((SolidColorBrush)brushConverter.ConvertFromString("#8EC046")).Color, 1.0)
				}
			},
			BrushV8 = (SolidColorBrush)brushConverter.ConvertFromString("#00D090"),
			IconTemplate = (ControlTemplate)Application.Current.Resources["CallDiagramIcon"],
			Title = global::Solsaren.Jalvatra.Snapper.Resources.Properties.Resources.ResourceManager.GetString("CallStats_Accepted", Thread.CurrentThread.CurrentUICulture),
			InfoType = DiagramInfoType.Number
		};
		Accepted.ValueSet.Add(ExtendedModalityType.Call, 0.0);
		Accepted.ValueSet.Add(ExtendedModalityType.EmailPush, 0.0);
		Accepted.MaxValueSet.Add(ExtendedModalityType.Call, 0.0);
		Accepted.MaxValueSet.Add(ExtendedModalityType.EmailPush, 0.0);
		Missed = new DiagramViewModel
		{
			Brush = new LinearGradientBrush
			{
				StartPoint = new Point(0.0, 0.0),
				EndPoint = new Point(1.0, 0.0),
				GradientStops = new GradientStopCollection
				{
					new GradientStop(((SolidColorBrush)brushConverter.ConvertFromString("#E9592C")).Color, 0.0),
					new GradientStop(((SolidColorBrush)brushConverter.ConvertFromString("#CD5026")).Color, 1.0)
				}
			},
			BrushV8 = (SolidColorBrush)brushConverter.ConvertFromString("#F73738"),
			IconTemplate = (ControlTemplate)Application.Current.Resources["MissedDiagramIcon"],
			Title = global::Solsaren.Jalvatra.Snapper.Resources.Properties.Resources.ResourceManager.GetString("CallStats_Missed", Thread.CurrentThread.CurrentUICulture),
			InfoType = DiagramInfoType.Number
		};
		Missed.ValueSet.Add(ExtendedModalityType.Call, 0.0);
		Missed.ValueSet.Add(ExtendedModalityType.EmailPush, 0.0);
		Missed.MaxValueSet.Add(ExtendedModalityType.Call, 0.0);
		Missed.MaxValueSet.Add(ExtendedModalityType.EmailPush, 0.0);
		QueueTime = new DiagramViewModel
		{
			Brush = new LinearGradientBrush
			{
				StartPoint = new Point(0.0, 0.0),
				EndPoint = new Point(1.0, 0.0),
				GradientStops = new GradientStopCollection
				{
					new GradientStop(((SolidColorBrush)brushConverter.ConvertFromString("#249BAA")).Color, 0.0),
					new GradientStop(((SolidColorBrush)brushConverter.ConvertFromString("#1F7A85")).Color, 1.0)
				}
			},
			BrushV8 = (SolidColorBrush)brushConverter.ConvertFromString("#0058CC"),
			IconTemplate = (ControlTemplate)Application.Current.Resources["QueueTimeDiagramIcon"],
			Title = global::Solsaren.Jalvatra.Snapper.Resources.Properties.Resources.ResourceManager.GetString("CallStats_QueueTime", Thread.CurrentThread.CurrentUICulture),
			InfoType = DiagramInfoType.Time
		};
		QueueTime.ValueSet.Add(ExtendedModalityType.Call, 0.0);
		QueueTime.ValueSet.Add(ExtendedModalityType.EmailPush, 0.0);
		QueueTime.MaxValueSet.Add(ExtendedModalityType.Call, 0.0);
		QueueTime.MaxValueSet.Add(ExtendedModalityType.EmailPush, 0.0);
		SLA = new DiagramViewModel
		{
			Brush = new LinearGradientBrush
			{
				StartPoint = new Point(0.0, 0.0),
				EndPoint = new Point(1.0, 0.0),
				GradientStops = new GradientStopCollection
				{
					new GradientStop(((SolidColorBrush)brushConverter.ConvertFromString("#37A5DD")).Color, 0.0),
					new GradientStop(((SolidColorBrush)brushConverter.ConvertFromString("#2A7BA3")).Color, 1.0)
				}
			},
			BrushV8 = (SolidColorBrush)brushConverter.ConvertFromString("#0058CC"),
			IconTemplate = (ControlTemplate)Application.Current.Resources["SlaDiagramIcon"],
			Title = global::Solsaren.Jalvatra.Snapper.Resources.Properties.Resources.ResourceManager.GetString("CallStats_Sla", Thread.CurrentThread.CurrentUICulture),
			InfoType = DiagramInfoType.Percentage
		};
		SLA.ValueSet.Add(ExtendedModalityType.Call, 0.0);
		SLA.ValueSet.Add(ExtendedModalityType.EmailPush, 0.0);
		SLA.MaxValueSet.Add(ExtendedModalityType.Call, 0.0);
		SLA.MaxValueSet.Add(ExtendedModalityType.EmailPush, 0.0);
		_settingSla1 = int.Parse(_configModule.Value("SLA1").Value);
		_settingSla2 = int.Parse(_configModule.Value("SLA2").Value);
		SLA1_Label = $"< {_settingSla1} sec";
		SLA1_LabelV8 = $"{_settingSla1}s";
		SLA2_Label = $"< {_settingSla2} sec";
		SLA2_LabelV8 = $"{_settingSla2}s";
		SettingQuickDropValue = int.Parse(_configModule.Value("QuickDropValue").Value);
		QuickDropped_Label = $"{(global::Solsaren.Jalvatra.Snapper.Resources.Properties.Resources.ResourceManager.GetString("CallStats_QuickDropped", Thread.CurrentThread.CurrentUICulture))} {SettingQuickDropValue}s";
		QueueTimeType = _configModule.Value("StatisticsWaitTime").Value;
		_settingDialogueFilter = _configModule.Value("DialogueFilter").Value.ToString();
		_dialogueFilter = DetermineDialogueFilter();
		_settingShowAgentUccPresence = ((_configModule.Value("ShowAgentUccPresence")?.Value != null) ? bool.Parse(_configModule.Value("ShowAgentUccPresence").Value) : false);
		ResetStatistiscsData();
	}

	private void SetStatisticsData(IStatistics? statistics)
	{
		if (statistics == null)
		{
			return;
		}
		int accepted = 0;
		int missed = 0;
		int averageWait = 0;
		switch (_dialogueFilter)
		{
		case DialogueFilter.InboundOutbound:
			accepted = statistics.InboundAcceptedCalls + statistics.OutboundAcceptedCalls;
			missed = statistics.InboundNotAcceptedCalls + statistics.OutboundNotAcceptedCalls;
			averageWait = Convert.ToInt32(((double)statistics.InboundAvarageWaitTime + (double)statistics.OutboundAvarageWaitTime) / 2.0);
			break;
		case DialogueFilter.InboundDirect:
			accepted = statistics.InboundAcceptedCalls + statistics.DirectAcceptedCalls;
			missed = statistics.InboundNotAcceptedCalls + statistics.DirectNotAcceptedCalls;
			averageWait = Convert.ToInt32(((double)statistics.InboundAvarageWaitTime + (double)statistics.DirectAvarageWaitTime) / 2.0);
			break;
		case DialogueFilter.OutboundDirect:
			accepted = statistics.OutboundAcceptedCalls + statistics.DirectAcceptedCalls;
			missed = statistics.OutboundNotAcceptedCalls + statistics.DirectNotAcceptedCalls;
			averageWait = Convert.ToInt32(((double)statistics.OutboundAvarageWaitTime + (double)statistics.DirectAvarageWaitTime) / 2.0);
			break;
		case DialogueFilter.Inbound:
			accepted = statistics.InboundAcceptedCalls;
			missed = statistics.InboundNotAcceptedCalls;
			averageWait = statistics.InboundAvarageWaitTime;
			break;
		case DialogueFilter.Outbound:
			accepted = statistics.OutboundAcceptedCalls;
			missed = statistics.OutboundNotAcceptedCalls;
			averageWait = statistics.OutboundAvarageWaitTime;
			break;
		case DialogueFilter.Direct:
			accepted = statistics.DirectAcceptedCalls;
			missed = statistics.DirectNotAcceptedCalls;
			averageWait = statistics.DirectAvarageWaitTime;
			break;
		case DialogueFilter.None:
		case DialogueFilter.All:
			accepted = statistics.AcceptedCalls;
			missed = statistics.NotAcceptedCalls;
			averageWait = statistics.AvarageWaitTime;
			break;
		}
		ParseWaitTimes(statistics);
		if (accepted > 0)
		{
			Accepted.MaxValueSet[ExtendedModalityType.Call] = accepted + missed;
		}
		else
		{
			Accepted.MaxValueSet[ExtendedModalityType.Call] = 0.0;
		}
		Accepted.ValueSet[ExtendedModalityType.Call] = accepted;
		Accepted.UpdateValues();
		if (missed > 0)
		{
			Missed.MaxValueSet[ExtendedModalityType.Call] = accepted + missed;
		}
		else
		{
			Missed.MaxValueSet[ExtendedModalityType.Call] = 0.0;
		}
		Missed.ValueSet[ExtendedModalityType.Call] = missed;
		Missed.UpdateValues();
		int longestWait = ((_answered.Count > 0) ? _answered.Max() : 0);
		TimeSpan timeSpan = TimeSpan.FromSeconds(longestWait);
		LongestWait = timeSpan.ToString("hh\\:mm\\:ss");
		TimeSpan averageWaitTime = TimeSpan.FromSeconds(averageWait);
		AverageWait = averageWaitTime.ToString("hh\\:mm\\:ss");
		int queueTime = longestWait;
		if (!string.IsNullOrEmpty(QueueTimeType) && QueueTimeType.ToLower() == "average")
		{
			queueTime = averageWait;
			timeSpan = TimeSpan.FromSeconds(queueTime);
		}
		if (queueTime > 0)
		{
			QueueTime.MaxValueSet[ExtendedModalityType.Call] = ((_answered.Count > 0) ? _answered.Max() : 0);
		}
		else
		{
			QueueTime.MaxValueSet[ExtendedModalityType.Call] = 0.0;
		}
		QueueTime.ValueSet[ExtendedModalityType.Call] = queueTime;
		QueueTime.UpdateValues();
		Answer30s = _answered.Count((int i) => i < 30).ToString();
		QuickDropped = _unAnswered.Count((int i) => i < _settingQuickDropValue).ToString();
		double sla = CalculateSLA(statistics, accepted, missed);
		if (sla > 0.0)
		{
			SLA.MaxValueSet[ExtendedModalityType.Call] = 100.0;
		}
		else
		{
			SLA.MaxValueSet[ExtendedModalityType.Call] = 0.0;
		}
		SLA.ValueSet[ExtendedModalityType.Call] = sla;
		SLA.UpdateValues();
		WeakReferenceMessenger.Default.Send(new UpdateMenuNotificationMessage(OpenMenuOption.Dashboard, string.Empty, Math.Round(SLA.Value).ToString(Thread.CurrentThread.CurrentUICulture)));
	}

	private void ResetStatistiscsData()
	{
		Accepted.MaxValueSet[ExtendedModalityType.Call] = 0.0;
		Accepted.ValueSet[ExtendedModalityType.Call] = 0.0;
		Accepted.MaxValueSet[ExtendedModalityType.EmailPush] = 0.0;
		Accepted.ValueSet[ExtendedModalityType.EmailPush] = 0.0;
		Accepted.UpdateValues();
		Missed.MaxValueSet[ExtendedModalityType.Call] = 0.0;
		Missed.ValueSet[ExtendedModalityType.Call] = 0.0;
		Missed.MaxValueSet[ExtendedModalityType.EmailPush] = 0.0;
		Missed.ValueSet[ExtendedModalityType.EmailPush] = 0.0;
		Missed.UpdateValues();
		QueueTime.MaxValueSet[ExtendedModalityType.Call] = 0.0;
		QueueTime.ValueSet[ExtendedModalityType.Call] = 0.0;
		QueueTime.MaxValueSet[ExtendedModalityType.EmailPush] = 0.0;
		QueueTime.ValueSet[ExtendedModalityType.EmailPush] = 0.0;
		QueueTime.UpdateValues();
		SLA.MaxValueSet[ExtendedModalityType.Call] = 0.0;
		SLA.ValueSet[ExtendedModalityType.Call] = 0.0;
		SLA.MaxValueSet[ExtendedModalityType.EmailPush] = 0.0;
		SLA.ValueSet[ExtendedModalityType.EmailPush] = 0.0;
		SLA.UpdateValues();
		WeakReferenceMessenger.Default.Send(new UpdateMenuNotificationMessage(OpenMenuOption.Dashboard, string.Empty, "0"));
		Answer30s = "0";
		LongestWait = "00:00:00";
		AverageDecline = "00:00:00";
		SLA1 = "0";
		SLA2 = "0";
		QuickDropped = "0";
	}
}
