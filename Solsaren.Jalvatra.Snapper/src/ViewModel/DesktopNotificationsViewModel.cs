/*
 * Turns in-app notification messages into desktop toast messages, but only when the action center
 * service is enabled and the EnableDesktopNotifications setting is on. An added
 * HeaderNotificationMessage becomes a ToastNotificationActivationMessage, either a default toast
 * or a confirm toast with button texts, and ClearAll becomes a "DeleteAll" activation. Toast
 * feedback that carries a confirm argument is sent back as a HeaderNotificationFeedbackMessage.
 * The messenger registrations follow the setting at run time through the configuration commit
 * event, and HeaderNotificationsViewModel registers for the same header messages when the setting
 * has the opposite value.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;

using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Snapper.ActionCenter.Messages;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using CommunityToolkit.Mvvm.ComponentModel;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Service;
using Solsaren.Jalvatra.Snapper.Messages;
using System.Windows;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Snapper.Model;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
	public class DesktopNotificationsViewModel : ObservableRecipient
	{
		#region Fields

		/// <summary>
		/// Mirrors the last known EnableDesktopNotifications value, and so tells whether the two
		/// messenger registrations currently exist.
		/// </summary>
		private bool _enableDesktopNotifications;

		#endregion Fields

		/// <summary>
		/// Initializes a new instance of the DesktopNotificationsViewModel class.
		/// </summary>
		public DesktopNotificationsViewModel()
		{
			// When the service is disabled nothing is subscribed, so later setting changes never
			// register this instance either.
			if (Ioc.Default.GetRequiredService<ActionCenterService>().IsServiceEnabled)
			{
				var generalConfigurateModule = Ioc.Default.GetRequiredService<IConfigurationService>().GerneralModule;
				generalConfigurateModule.CommitUpdateEvent += OnCommitUpdateEvent;
				_enableDesktopNotifications = generalConfigurateModule.GetBool("EnableDesktopNotifications");

				if (_enableDesktopNotifications)
				{
					WeakReferenceMessenger.Default.Register<HeaderNotificationMessage>(
						this, (r, message) => DesktopNotificationAction(r, message));
					WeakReferenceMessenger.Default.Register<ToastNotificationFeedbackMessage>(
						this, (r, m) => ToastNotificationMessageAction(r, m));
				}
			}
		}
		private void DesktopNotificationAction(object recipient, HeaderNotificationMessage message)
		{
			if (message == null)
			{
				return;
			}

			// Remove and any other action are ignored here; only add and clear-all reach the toast
			// side.
			switch (message.Action)
			{
				case ChangeActionType.Add:
					AddNotification(message);
					break;

				case ChangeActionType.ClearAll:
					WeakReferenceMessenger.Default.Send(new ToastNotificationActivationMessage("DeleteAll", null));
					break;

				default:
					break;
			}
		}
		private void AddNotification(HeaderNotificationMessage message)
		{
			var source = (NotificationSource)message.NotificationSource;
			// A null source, or a name without "Confirm" in any case, falls through to a plain
			// toast. This test is case-insensitive but the switch below matches exactly, so an
			// unlisted confirm name still sends a confirm toast with empty confirm text and the
			// default cancel text.
			if (source?.Name.Contains("Confirm", StringComparison.OrdinalIgnoreCase) == true)
			{
				string confirmText = string.Empty;
				string cancelText = Resources.Properties.Resources.Notification_Cancel;
				switch (source.Name)
				{
					case "ConfirmAgentLogout":
						confirmText = Resources.Properties.Resources.Notification_ConfirmAgentLogout;
						break;
					case "ConfirmCallCommand":
						confirmText = Resources.Properties.Resources.Notification_ConfirmCallCommand;
						break;
					case "ConfirmRetrySharePointConnection":
						confirmText = Resources.Properties.Resources.Notification_ConfirmRetrySharePointConnection;
						break;
					case "ConfirmCloseSnapperCommand":
						// This confirm uses Yes/No wording in place of the named confirm text and
						// Cancel.
						confirmText = Resources.Properties.Resources.Notification_ConfirmYes;
						cancelText = Resources.Properties.Resources.Notification_ConfirmNo;
						break;
				}
				var uccName = !string.IsNullOrEmpty(source.UCCName) ? source.UCCName : string.Empty;

				WeakReferenceMessenger.Default.Send(new ToastNotificationActivationMessage("ConfirmNotification", message.Type.ToString(), message.Text, uccName, source.Name, confirmText, cancelText));
			}
			else
			{
				WeakReferenceMessenger.Default.Send(new ToastNotificationActivationMessage("DefaultNotification", message.Type.ToString(), message.Text));
			}
		}
		private void ToastNotificationMessageAction(object recipient, ToastNotificationFeedbackMessage obj)
		{
			string arg = obj.Argument;
			if (string.IsNullOrEmpty(arg))
			{
				return;
			}
			if (arg.Contains("Notification_Confirm"))
			{
				// Splitting on both '_' and ';' takes the second piece as the name. For the
				// argument "Notification_ConfirmAgentLogout;Agent7" the pieces are "Notification",
				// "ConfirmAgentLogout" and "Agent7", which gives "ConfirmAgentLogout".
				var confirmNotificationName = arg.Split('_', ';')[1];
				switch (confirmNotificationName)
				{
					case "ConfirmAgentLogout":
						// Splitting on ';' alone yields the text after the first semicolon,
						// "Agent7" in the example above, which is passed as the second
						// NotificationSource argument.
						WeakReferenceMessenger.Default.Send(new HeaderNotificationFeedbackMessage(new NotificationSource("ConfirmAgentLogout", arg.Split(';')[1])));
						break;
					case "ConfirmCallCommand":
						WeakReferenceMessenger.Default.Send(new HeaderNotificationFeedbackMessage(new NotificationSource("ConfirmCallCommand", "")));
						break;
					case "ConfirmRetrySharePointConnection":
						WeakReferenceMessenger.Default.Send(new HeaderNotificationFeedbackMessage(new NotificationSource("ConfirmRetrySharePointConnection", "")));
						break;
					case "ConfirmCloseSnapperCommand":
						WeakReferenceMessenger.Default.Send(new HeaderNotificationFeedbackMessage(new NotificationSource("ConfirmCloseSnapperCommand", "")));
						break;
					default:
						break;
				}
			}
			return;
		}
		private void OnCommitUpdateEvent(object sender, CommitUpdateEventArgs eventArgs)
		{
			if (eventArgs.CommitUpdates != null && eventArgs.CommitUpdates.Any())
			{
				var desktopNotificationCommitUpdate = eventArgs.CommitUpdates?.FirstOrDefault(u => u.UpdateType == Solsaren.Jalvatra.Configuration.UpdateType.ValueUpdate && u.ConfigurableItem.Name.Equals("EnableDesktopNotifications", StringComparison.OrdinalIgnoreCase));
				if (desktopNotificationCommitUpdate != null)
				{
					// bool.Parse accepts only "true" or "false", in any case, and throws on any
					// other text.
					var newValue = bool.Parse((desktopNotificationCommitUpdate.ConfigurableItem as ConfigurableValue).Value);

					// Only a real change acts, so committing the same value again never registers
					// twice, which WeakReferenceMessenger rejects for a recipient already
					// registered for a message type.
					if (!_enableDesktopNotifications && newValue)
					{
						_enableDesktopNotifications = newValue;

						WeakReferenceMessenger.Default.Register<HeaderNotificationMessage>(
							this, (r, message) => DesktopNotificationAction(r, message));
						WeakReferenceMessenger.Default.Register<ToastNotificationFeedbackMessage>(
							this, (r, m) => ToastNotificationMessageAction(r, m));
					}
					else if (_enableDesktopNotifications && !newValue)
					{
						_enableDesktopNotifications = newValue;

						WeakReferenceMessenger.Default.Unregister<HeaderNotificationMessage>(this);
						WeakReferenceMessenger.Default.Unregister<ToastNotificationFeedbackMessage>(this);
					}
				}
			}
		}
	}
}
