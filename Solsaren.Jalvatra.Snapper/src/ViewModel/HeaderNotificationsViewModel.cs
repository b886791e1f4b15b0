/*
 * Keeps the in-app header notification list: HeaderNotificationMessage adds, removes and clears
 * edit an observable collection whose last item is exposed as Current. It receives those messages
 * only while desktop toasts are off or the action center service is disabled, the inverse of
 * DesktopNotificationsViewModel, and it switches along with the setting through the configuration
 * commit event. Each add or remove spaces the display times three seconds apart, and a one-second
 * dispatcher timer drops expired items one at a time. Confirm items stay until they are closed or
 * confirmed, and confirming sends the matching feedback message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Service;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Snapper.Model;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
	public class HeaderNotificationsViewModel : ObservableRecipient
	{
		#region Fields

		/// <summary>
		/// Started in the constructor and never stopped, so ticks run for the lifetime of the
		/// instance.
		/// </summary>
		private readonly DispatcherTimer _timer;
		private ObservableCollection<NotificationViewModel> _notifications;
		private bool _enableDesktopNotifications;

		#endregion Fields
		public HeaderNotificationsViewModel()
		{
			_notifications = new ObservableCollection<NotificationViewModel>();
			// Every collection change raises Current, because Current is computed from the
			// collection and has no field of its own.
			_notifications.CollectionChanged += (sender, args) => OnPropertyChanged("Current");

			CloseItemCommand = new RelayCommand<NotificationViewModel>(CloseItemAction);
			ConfirmItemCommand = new RelayCommand<NotificationViewModel>(ConfirmItemAction);

			var actionCenterService = Ioc.Default.GetRequiredService<ActionCenterService>();
			if (actionCenterService.IsServiceEnabled)
			{
				var generalConfigurateModule = Ioc.Default.GetRequiredService<IConfigurationService>().GerneralModule;
				generalConfigurateModule.CommitUpdateEvent += OnCommitUpdateEvent;
				_enableDesktopNotifications = generalConfigurateModule.GetBool("EnableDesktopNotifications");
			}

			// With the service disabled the setting is never read, so the flag stays false and the
			// list always receives messages.
			if (!_enableDesktopNotifications || !actionCenterService.IsServiceEnabled)
			{
				WeakReferenceMessenger.Default.Register<HeaderNotificationMessage>(
					this, (r, message) => HeaderNotificationAction(r, message));
			}

			_timer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher);
			_timer.Interval = TimeSpan.FromSeconds(1);
			_timer.Tick += TimerOnTick;

			_timer.Start();
		}

		#region Properties

		/// <summary>
		/// The newest entry, because adds always append; null when the list is empty.
		/// </summary>
		public NotificationViewModel Current => _notifications.LastOrDefault();

		#endregion Properties

		#region Commands
		public ICommand CloseItemCommand { get; }

		public ICommand ConfirmItemCommand { get; }
		#endregion Commands

		private void HeaderNotificationAction(object recipient, HeaderNotificationMessage message)
		{
			if (message == null)
			{
				return;
			}

			switch (message.Action)
			{
				case ChangeActionType.Add:
					AddOrUpdateNotification(message);
					break;

				case ChangeActionType.Remove:
					RemoveNotification(message);
					break;

				case ChangeActionType.ClearAll:
					_notifications.RemoveAll();
					break;

				default:
					break;
			}
		}
		private void AddOrUpdateNotification(HeaderNotificationMessage message)
		{
			var counter = 1;
			// Identity is type plus raw text, without the counter suffix. A repeat of a non-unique
			// message is removed and appended again with its count raised, so the third "Disk
			// full" shows as "Disk full (3)" and becomes Current. A repeat of a unique message is
			// dropped.
			var notification = _notifications.FirstOrDefault(n => n.Type == message.Type && n.RealText == message.Text);
			if (notification != null && !message.Unique)
			{
				counter = notification.Counter + 1;
				_notifications.Remove(notification);
			}
			else if (notification != null && message.Unique)
			{
				return;
			}

			var source = (NotificationSource)message.NotificationSource;
			var isConfirmNotification = source?.Name.Contains("Confirm", StringComparison.OrdinalIgnoreCase) == true;
			var confirmNotificationName = isConfirmNotification ? source.Name : string.Empty;

			NotificationViewModel notificationViewModel = new NotificationViewModel(message.Type, message.Text, confirmNotificationName, isConfirmNotification, source);
			notificationViewModel.Counter = counter;

			_notifications.Add(notificationViewModel);
			SetNotificationRemoveTimes(notificationViewModel);
		}
		private void RemoveNotification(HeaderNotificationMessage message)
		{
			var vm = _notifications.FirstOrDefault(n => n.Type == message.Type && n.RealText == message.Text);
			if (vm == null)
			{
				return;
			}

			// Anchoring on now spaces the remaining items from the moment of removal, before this
			// item leaves the list.
			vm.Time = DateTime.Now;
			SetNotificationRemoveTimes(vm);
			_notifications.Remove(vm);
		}

		private void SetNotificationRemoveTimes(NotificationViewModel ignoreNotification)
		{
			var counter = 3;
			// Items are taken oldest first by Time. The anchor is left out only when it is a
			// confirm notification; otherwise it gets a later time as well. After an add at T with
			// one older item A, A gets T+3 and the new item T+6, so A expires from T+8 and the new
			// item from T+11.
			var notifications = _notifications.Where(n => n != ignoreNotification || !n.IsConfirmNotification).OrderBy(n => n.Time).Select(n => n).ToList().ToList();
			foreach (var notification in notifications)
			{
				var notificationViewModel = _notifications.FirstOrDefault(n => n == notification);
				if (notificationViewModel != null)
				{
					// Offsets are added to the anchor's current Time, so if the anchor sorts ahead
					// of other items its own shift carries into theirs. For example, the anchor at
					// T becomes T+3, and an item after it becomes T+3+6 = T+9.
					notificationViewModel.Time = ignoreNotification.Time.AddSeconds(counter);
					counter = counter + 3;
				}
			}
		}

		private void TimerOnTick(object sender, System.EventArgs eventArgs)
		{
			try
			{
				if (!_notifications.Any())
				{
					return;
				}

				// Removes at most one item per tick: the first in collection order that is null or
				// whose Time is at least five seconds past. Confirm items never expire here.
				var toRemove = _notifications.FirstOrDefault(n => n == null || (n.Time <= DateTime.Now.AddSeconds(-5) && !n.IsConfirmNotification));
				if (toRemove != null)
				{
					_notifications.Remove(toRemove);
				}
			}
			catch { }
		}

		private void CloseItemAction(NotificationViewModel item)
		{
			if (item != null)
			{
				_notifications.Remove(item);
			}
		}

		private void ConfirmItemAction(NotificationViewModel item)
		{
			if (item != null)
			{
				_notifications.Remove(item);
			}

			// Items built from non-confirm messages carry an empty name and send nothing.
			if (item.ConfirmNotificationName != string.Empty)
			{
				var confirmNotificationName = item.ConfirmNotificationName;
				switch (confirmNotificationName)
				{
					case "ConfirmAgentLogout":
						// Passes the source's UCCName, or empty when it has none, in the same
						// second argument that DesktopNotificationsViewModel fills from the toast
						// argument.
						WeakReferenceMessenger.Default.Send(new HeaderNotificationFeedbackMessage(new NotificationSource("ConfirmAgentLogout", !string.IsNullOrEmpty(item.Source.UCCName) ? item.Source.UCCName : string.Empty)));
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
		}
		private void OnCommitUpdateEvent(object sender, CommitUpdateEventArgs eventArgs)
		{
			if (eventArgs.CommitUpdates != null && eventArgs.CommitUpdates.Any())
			{
				var desktopNotificationCommitUpdate = eventArgs.CommitUpdates?.FirstOrDefault(u => u.UpdateType == Solsaren.Jalvatra.Configuration.UpdateType.ValueUpdate && u.ConfigurableItem.Name.Equals("EnableDesktopNotifications", StringComparison.OrdinalIgnoreCase));
				if (desktopNotificationCommitUpdate != null)
				{
					var newValue = bool.Parse((desktopNotificationCommitUpdate.ConfigurableItem as ConfigurableValue).Value);

					// This is the reverse of the desktop view model: turning desktop notifications
					// on drops this list's subscription, and turning them off restores it. An
					// unchanged value does nothing, so the list is never registered twice.
					if (!_enableDesktopNotifications && newValue)
					{
						// Disable the HeaderNotification
						_enableDesktopNotifications = newValue;

						WeakReferenceMessenger.Default.Unregister<HeaderNotificationMessage>(this);
					}
					else if (_enableDesktopNotifications && !newValue)
					{
						// Enable the HeaderNotification
						_enableDesktopNotifications = newValue;

						WeakReferenceMessenger.Default.Register<HeaderNotificationMessage>(
							this, (r, message) => HeaderNotificationAction(r, message));
					}
				}
			}
		}
	}
}
