/*
 * Wraps one IUccManager with agent registration, auto-discovery, call-on-behalf endpoint lookup
 * and removal of discovered managers from the core. Core and identity services come from the Ioc
 * container. Steps that need an agent return a completed task when nobody is logged on.
 * Registration and discovery failures are logged and reported as header notifications through
 * WeakReferenceMessenger instead of being thrown.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Core;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Resources.Properties;
using ICore = Solsaren.Jalvatra.Client.Interface.ICore;

namespace Solsaren.Jalvatra.Snapper.Service
{
	public class UccManagerWrapper : Interface.IUccManagerWrapper
	{
		private static readonly Generic.Logger _log = new("UccManagerWrapper");

		private readonly ICore _core;
		private readonly CoreService _coreService;
		private readonly IIdentityService _identityService;

		/// <summary>
		/// Both arguments are required, and GetRequiredService throws if CoreService or
		/// IIdentityService is not registered.
		/// </summary>
		public UccManagerWrapper(ICore core, IUccManager uccManager)
		{
			_log.Debug("ctor");

			_core = core ?? throw new ArgumentNullException("core");
			UccManager = uccManager ?? throw new ArgumentNullException("uccManager");
			_coreService = Ioc.Default.GetRequiredService<CoreService>();
			_identityService = Ioc.Default.GetRequiredService<IIdentityService>();
			DiscoveredUccManagers = new List<IUccManager>();
		}

		public IUccManager UccManager { get; }

		public List<IUccManager> DiscoveredUccManagers { get; set; }

		/// <summary>
		/// False when the identity service is null or nobody is logged on.
		/// </summary>
		private bool IsLoggedOn => _identityService?.IsLoggedOn ?? false;

		private string AgentSipAddress
		{
			get
			{
				if (!IsLoggedOn)
				{
					return string.Empty;
				}
				return _identityService.AgentSipUri;
			}
		}

		/// <summary>
		/// Task.FromResult(0) gives an already completed task, so callers can await it without a
		/// logged-on agent.
		/// </summary>
		public Task UccManagerRegister()
		{
			_log.Debug("UccManagerRegister " + UccManager.Name);

			if (!IsLoggedOn)
			{
				return Task.FromResult(0);
			}

			return UccManagerRegisterInternal();
		}

		/// <summary>
		/// Failures are not rethrown; the error header carries the localized text followed by the
		/// manager name.
		/// </summary>
		public async Task Discover(string agent)
		{
			try
			{
				await _coreService.DiscoverAsync(UccManager, agent);
			}
			catch (Exception exception)
			{
				_log.Error("Discover", exception);
				var headerMessage = new HeaderNotificationMessage(NotificationType.Error, Resources.Properties.Resources.ResourceManager.GetString("Service_AutoDiscoverFailed", System.Threading.Thread.CurrentThread.CurrentUICulture) + " " + UccManager.Name);
				WeakReferenceMessenger.Default.Send(headerMessage);
			}
		}

		public Task GetCallOnBehalfEndpoints()
		{
			if (!IsLoggedOn)
			{
				return Task.FromResult(0);
			}
			return _core.CallOnBehalfManager.GetEndpointsAsync(UccManager, AgentSipAddress);
		}
		/// <summary>
		/// Removes each manager from the core, then clears the list; if a removal throws, the loop
		/// stops, the list is not cleared and the error is logged.
		/// </summary>
		public void RemoveDiscoveredUccManagers()
		{
			try
			{
				foreach (var uccManager in DiscoveredUccManagers)
				{
					_core.RemoveUccManager(uccManager);
				}
				DiscoveredUccManagers.Clear();
			}
			catch (Exception exception)
			{
				_log.Error("RemoveDiscoveredUccManagers remove failed", exception);
			}
		}

		/// <summary>
		/// Each of the three steps has its own try block, so a failure does not stop the next step,
		/// and at most one notification is sent at the end. A NullReferenceException from
		/// AgentStateAsync is not logged and turns the notification into a warning, even when an
		/// earlier step failed: a connection error followed by that exception yields one warning.
		/// </summary>
		private async Task UccManagerRegisterInternal()
		{
			var name = UccManager.Name;
			var showMessage = false;
			var notificationType = NotificationType.Error;
			try
			{
				await UccManager.RegisterConnection();
			}
			catch (Exception exception)
			{
				_log.Error("UccManagerRegisterInternal RegisterConnection error", exception);
				showMessage = true;
			}

			try
			{
				await UccManager.RegisterAgent(AgentSipAddress);
			}
			catch (Exception exception)
			{
				_log.Error("UccManagerRegisterInternal RegisterAgent " + AgentSipAddress + " error", exception);
				showMessage = true;
			}

			try
			{
				await UccManager.AgentStateAsync(AgentSipAddress);
			}
			catch (NullReferenceException)
			{
				showMessage = true;
				notificationType = NotificationType.Warning;
			}
			catch (Exception exception)
			{
				_log.Error("UccManagerRegisterInternal AgentStateAsync " + AgentSipAddress + " error", exception);
				showMessage = true;
			}

			if (showMessage)
			{
				var headerMessage = new HeaderNotificationMessage(notificationType, Resources.Properties.Resources.ResourceManager.GetString("Service_RegisterUCCFailed", System.Threading.Thread.CurrentThread.CurrentUICulture) + " " + UccManager.Name);
				if (notificationType == NotificationType.Warning)
				{
					// The warning text puts the manager name into a format string instead of
					// appending it.
					headerMessage = new HeaderNotificationMessage(notificationType, string.Format(Resources.Properties.Resources.ResourceManager.GetString("Service_RegisterUCCFailedInfo", System.Threading.Thread.CurrentThread.CurrentUICulture), UccManager.Name));
				}
				WeakReferenceMessenger.Default.Send(headerMessage);
			}
		}
	}
}
