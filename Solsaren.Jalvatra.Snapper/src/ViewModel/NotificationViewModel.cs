/*
 * Holds one header notification for display and raises change notifications so bindings refresh.
 * Text is computed from RealText and Counter, and their setters both assign Text only to raise its
 * change; the value given to Text is ignored.
 */
using System;
using System.Runtime.CompilerServices;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Snapper.Model;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
	public class NotificationViewModel : ObservableRecipient
	{
		private NotificationType _type;
		private string _realText;
		private int _counter;
		private string _confirmNotificationName;
		private bool _isConfirmNotification;

		public NotificationViewModel(NotificationType type, string text, string confirmNotificationName, bool isConfirmNotification = false, NotificationSource source = null)
		{
			Type = type;
			RealText = text;
			Counter = 1;
			// The construction time is the first expiry anchor; the header list overwrites it when
			// it spaces items.
			Time = DateTime.Now;
			Source = source;
			ConfirmNotificationName = confirmNotificationName;
			IsConfirmNotification = isConfirmNotification;
		}

		/// <summary>
		/// Time and Source raise no change; Time is the clock that the header list's timer checks
		/// for expiry.
		/// </summary>
		public DateTime Time { get; set; }

		public NotificationSource Source { get; set; }

		public NotificationType Type
		{
			get => _type;
			set
			{
				_type = value;
				OnPropertyChanged(nameof(Type));
			}
		}

		public string Text
		{
			// With RealText "Disk full", a Counter of 1 shows "Disk full" and a Counter of 2 shows
			// "Disk full (2)".
			get => _counter > 1 ? $"{RealText} ({Counter})" : RealText;
			set
			{
				OnPropertyChanged(nameof(Text));
			}
		}

		public string RealText
		{
			get => _realText;
			private set
			{
				_realText = value;
				Text = _realText;
			}
		}

		public int Counter
		{
			get => _counter;
			set
			{
				_counter = value;
				Text = _realText;
			}
		}

		public string ConfirmNotificationName
		{
			get => _confirmNotificationName;
			set
			{
				_confirmNotificationName = value;
				OnPropertyChanged(nameof(ConfirmNotificationName));
			}
		}

		public bool IsConfirmNotification
		{
			get => _isConfirmNotification;
			set
			{
				_isConfirmNotification = value;
				OnPropertyChanged(nameof(IsConfirmNotification));
			}
		}
	}
}
