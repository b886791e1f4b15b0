/*
 * Backs one discovered UCC entry in the settings. Four SettingItemViewModels (name, visibility,
 * remote presence, DCI skill) are loaded from a ConfigurableGroup, and their setter delegates save
 * on change. The constructor loads the values. Initialize must then supply the UCC manager, the
 * service and the parent group, subscribe to the manager's events, and register or remove the
 * manager according to IsVisible. Toggling visibility saves and reruns that registration. Hub
 * timeouts that match this manager's URLs lead to a delayed re-register or state refresh, and
 * failures are shown as header warnings.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Interface;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Resources.Properties;
using Solsaren.Jalvatra.Snapper.Service;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace Solsaren.Jalvatra.Snapper.ViewModel;

public class DiscoveredSettingsItemViewModel : ObservableRecipient, ISettingPage, IUccSetting
{
	#region Private fields

	/// <summary>
	/// Keys of SettingInformation, also passed to ConfigurationModuleHelper.Save to choose which
	/// setting is written.
	/// </summary>
	private const string NAME = "Name";
	private const string ISVISIBLE = "IsVisible";
	private const string ISREMOTEPRESENCE = "IsRemotePresence";
	private const string DCISKILL = "DCISkill";

	private IUccManager _uccManager;
	private IUccService _uccService;
	private ConfigurableGroup _parent;
	private IIdentityService _identityService;
	private ICallOnBehalfManager _callOnBehalfManager;

	private static readonly Logger _log = new Logger(nameof(DiscoveredSettingsItemViewModel), false);

	private string _uccDisplayName;
	private string _uccHost;

	/// <summary>
	/// Set only when the value changes through the setter delegates; until then Save skips
	/// IsVisible and IsRemotePresence, while DCISkill is saved every time.
	/// </summary>
	private bool _isVisibleInit;
	private bool _isRemotePresenceInit;
	#endregion

	#region Public Getter/Setter

	public Dictionary<string, SettingItemViewModel> SettingInformation { get; }

	public ConfigurableGroup Config { get; private set; }
	public ClientType SelectedClientType { get; set; }
	/// <summary>
	/// Never null after loading, because RetreiveDataFromConfig replaces a null name with an empty
	/// string.
	/// </summary>
	public string UccName => SettingInformation[NAME].GetConvertedValue<string>();
	
	public string UccDisplayName
	{
		get => _uccDisplayName;
		set
		{
			_uccDisplayName = value;
			OnPropertyChanged("UccDisplayName");
		}
	}
	public string UccHost
	{
		get => _uccHost;
		set
		{
			_uccHost = value;
			OnPropertyChanged("UccHost");
		}
	}

	public bool IsAdvanced { get { return false; } }

	#endregion

	#region Constructor

	public DiscoveredSettingsItemViewModel(ConfigurableGroup config, string host, bool clearErrors = true, ClientType selectedClientType = ClientType.PC)
	{
		_log.Debug("ctor");
		UccHost = host;
		SettingInformation = new Dictionary<string, SettingItemViewModel>
		{
			{NAME, new SettingItemViewModel(typeof (string), false)},
			{ISVISIBLE, new SettingItemViewModel(typeof (bool), false)},
			{ISREMOTEPRESENCE, new SettingItemViewModel(typeof(bool), false)},
			{DCISKILL, new SettingItemViewModel(typeof (string), false)},
		};

		// Delegates are installed before loading. Until Initialize runs, _uccService and
		// _uccManager are null, which ChangeVisibleAsync and the DCI delegate check for.
		SetupModelDelegates();

		RetreiveDataFromConfig(config);
		SelectedClientType = selectedClientType;
		// Runs after loading, so for non-PC clients any stored remote-presence value is overridden
		// to false and the option is hidden.
		if (SelectedClientType != ClientType.PC)
		{
			SettingInformation[ISREMOTEPRESENCE].Value = false;
			SettingInformation[ISREMOTEPRESENCE].IsVisible = false;
		}
	}

	#endregion

	#region Public methods

	public void Initialize(IUccManager uccManager, IUccService uccService, ConfigurableGroup configurableGroup)
	{
		_identityService = Ioc.Default.GetRequiredService<IIdentityService>();
		_callOnBehalfManager = Ioc.Default.GetRequiredService<ICallOnBehalfManager>();
		_uccManager = uccManager ?? throw new ArgumentNullException(nameof(uccManager));
		// The manager gets the DCI skill already loaded from configuration before any events are
		// subscribed.
		_uccManager.SetDCISkill(SettingInformation[DCISKILL].GetConvertedValue<string>());
		_uccService = uccService ?? throw new ArgumentNullException(nameof(uccService));
		_uccManager.HubConnectionTimedOutEvent += OnHubConnectionTimedOut;
		_uccManager.UccDisplayNameChangedEvent += OnUccDisplayNameChangedEvent;
		_parent = configurableGroup;
		// A blank display name from the manager keeps the value already held here.
		UccDisplayName = !string.IsNullOrWhiteSpace(_uccManager.DisplayName) ? _uccManager.DisplayName : UccDisplayName;

		// Invoke does not wait for the asynchronous registration to finish; it runs on the UI
		// dispatcher, and Initialize returns once the lambda first yields.
		Application.Current.Dispatcher.Invoke(async () => await ChangeVisibleAsync());
	}

	/// <summary>
	/// Returns false, after logging, if any of the writes throws.
	/// </summary>
	public bool Save()
	{
		try
		{
			if (_isVisibleInit)
			{
				ConfigurationModuleHelper.Save(this, ISVISIBLE);
			}
			if (_isRemotePresenceInit)
			{
				ConfigurationModuleHelper.Save(this, ISREMOTEPRESENCE);
			}
			ConfigurationModuleHelper.Save(this, DCISKILL);

			return true;
		}
		catch (Exception ex)
		{
			_log.Error("Error in saving", ex);
			return false;
		}
	}

	public void Cancel()
	{
		// Rollback comes first so that reloading copies the committed values back into
		// SettingInformation.
		Config.Rollback();
		RetreiveDataFromConfig(Config);
	}
	#endregion
	#region Private Methods

	private async Task ChangeVisibleAsync()
	{
		// Does nothing before Initialize, since _uccService is still null then.
		if (_uccService != null)
		{
			if (SettingInformation[ISVISIBLE].GetConvertedValue<bool>())
			{
				// When visible but not logged on, it returns before registration and also skips
				// the Commit below.
				if (_identityService == null || !_identityService.IsLoggedOn)
				{
					return;
				}
				try
				{
					string agent = _identityService.AgentSipUri;

					// The steps run in order; if any step throws, the rest are skipped and the
					// error is only logged, then the parent is still committed.
					_uccService.AddUccManager(_uccManager);
					await _uccManager.UccState();
					await _uccManager.RegisterConnection();
					await _uccManager.RegisterAgent(agent);
					await _uccManager.AgentStateAsync(agent);
					await _callOnBehalfManager.GetEndpointsAsync(_uccManager, agent);
				}
				catch (Exception ex)
				{
					_log.Error(nameof(ChangeVisibleAsync), ex);
				}
			}
			else
			{
				_uccService.RemoveUccManager(_uccManager, true);
			}

			_parent.Commit();
		}
	}

	private void RetreiveDataFromConfig(ConfigurableGroup config)
	{
		Config = config;
		ConfigurationModuleHelper.LoadSettingsFromConfig(this);

		// A missing name is normalized to an empty string so UccName never returns null.
		if (SettingInformation[NAME].GetConvertedValue<string>() == null)
		{
			SettingInformation[NAME].Value = string.Empty;
		}
	}

	private void SetupModelDelegates()
	{
		if (SettingInformation.ContainsKey(ISVISIBLE))
		{
			var isVisibleSetting = SettingInformation[ISVISIBLE];
			isVisibleSetting.SetValueDelegate = (value) =>
			{
				// Only a value different from the stored one marks the flag, stores it, saves, and
				// reruns registration on the UI dispatcher.
				if (isVisibleSetting.Value != value)
				{
					_isVisibleInit = true;
					isVisibleSetting.SetValue(value);
					Save();
					Application.Current.Dispatcher.Invoke(async () => await ChangeVisibleAsync());
				}
			};
		}

		if (SettingInformation.ContainsKey(ISREMOTEPRESENCE))
		{
			var isRemotePresenceSetting = SettingInformation[ISREMOTEPRESENCE];
			isRemotePresenceSetting.SetValueDelegate = (value) =>
			{
				if (isRemotePresenceSetting != value)
				{
					_isRemotePresenceInit = true;
					isRemotePresenceSetting.SetValue(value);
					Save();
				}
			};
		}

		if (SettingInformation.ContainsKey(DCISKILL))
		{
			var dciSkillSetting = SettingInformation[DCISKILL];
			dciSkillSetting.SetValueDelegate = (value) =>
			{
				var dciString = (string)value;
				if (string.IsNullOrEmpty(dciSkillSetting.GetConvertedValue<string>()) && string.IsNullOrEmpty(dciString))
				{
					// Copy the DCIS skill if no skill has been configured in the configuration.
					dciSkillSetting.SetValue(DCISKILL);
					Save();
				}
				else if (!string.IsNullOrEmpty(dciString) && dciSkillSetting.GetConvertedValue<string>() != dciString)
				{
					// Change the DCIS skill if the given string is not empty and different from the one stored in the configuration settings.
					dciSkillSetting.SetValue(value);
					Save();
				}
				// And change the skill name in the UCC manager.
				_uccManager?.SetDCISkill(dciString);
			};
		}
	}

	#endregion

	#region EventHandlers

	/// <summary>
	/// Async void event handler: Register and UccState catch their own exceptions, so their
	/// failures do not escape here.
	/// </summary>
	private async void OnHubConnectionTimedOut(object sender, HubConnectionTimedOutEventArgs args)
	{
		string compareUri = args.Url;

		if (args.Url.Contains("signalr"))
		{
			compareUri = compareUri.Replace("/signalr/", string.Empty);
		}

		// A timeout from a hub of another manager is ignored; the comparison ignores case.
		if (!_uccManager.DashboardServiceUrl.Equals(compareUri, StringComparison.OrdinalIgnoreCase) &&
			!_uccManager.AttendantServiceUrl.Equals(compareUri, StringComparison.OrdinalIgnoreCase))
		{
			return;
		}

		// Only these two states trigger recovery; other timeout states are ignored.
		if (args.TimedOutState == HubConnectionTimedOutState.Error ||
			args.TimedOutState == HubConnectionTimedOutState.NotReceivedConnectionState)
		{
			// Waits five seconds before retrying.
			await Task.Delay(5000);

			// AttendantHub re-registers and refetches endpoints, DashboardHub only refreshes
			// state, and other hub names do nothing.
			if (args.Name.Equals("AttendantHub", StringComparison.OrdinalIgnoreCase))
			{
				await Register();
			}
			else if (args.Name.Equals("DashboardHub", StringComparison.OrdinalIgnoreCase))
			{
				await UccState();
			}
		}
	}

	private void OnUccDisplayNameChangedEvent(object sender, UccDisplayNameEventArgs args)
	{
		UccDisplayName = args.UccDisplayName;
	}

	private async Task Register()
	{
		try
		{
			await _uccService.Register(_uccManager);
			await _uccService.GetCallOnBehalfEndpoints(_uccManager);
		}
		catch (Exception ex)
		{
			_log.Error(nameof(Register), ex);
			// The failure is logged and reported to the user as a header warning through the
			// messenger instead of being rethrown.
			var headerNotificationMessage = new HeaderNotificationMessage(NotificationType.Warning, Solsaren.Jalvatra.Snapper.Resources.Properties.Resources.ResourceManager.GetString("Service_RegisterUCCFailed"), ChangeActionType.None);
			WeakReferenceMessenger.Default.Send(headerNotificationMessage);
		}
	}

	private async Task UccState()
	{
		try
		{
			await _uccManager.UccState();
		}
		catch (Exception ex)
		{
			_log.Error(nameof(UccState), ex);
			// The same warning pattern as Register, with the state-failure resource text.
			var headerNotificationMessage = new HeaderNotificationMessage(NotificationType.Warning, Solsaren.Jalvatra.Snapper.Resources.Properties.Resources.ResourceManager.GetString("Service_GetUCCStateFailed"), ChangeActionType.None);
			WeakReferenceMessenger.Default.Send(headerNotificationMessage);
		}
	}

	#endregion
}
