/*
 * Builds and drives a Windows Forms notification-area icon whose context menu offers reason codes,
 * UCC choices and a close entry. The constructor creates the icon hidden, reads the layout and
 * stays-open settings from the general config module, and subscribes to config commits and
 * security messages. InitAsync has to run next: it resolves the view models and, in tray layout
 * with the access-control toggle off, shows the icon and a start balloon. Menu entries are filled
 * on the WPF dispatcher from the UCC collection and from reason-code collection changes, and
 * choosing an entry is routed back to the view models by matching the item text. Visibility
 * follows the layout setting and application-access messages, and _hasShownStartMessage keeps the
 * start balloon to a single showing.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.Helpers;
using Solsaren.Jalvatra.Snapper.Messages;
using Solsaren.Jalvatra.Snapper.Model;
using Solsaren.Jalvatra.Snapper.Resources.Properties;
using Solsaren.Jalvatra.Snapper.Service.IconService;
using Solsaren.Jalvatra.Snapper.ViewModel;
using System.Windows.Forms;
using Solsaren.Jalvatra.Client.Generic;
using Color = System.Drawing.Color;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using UccViewModel = Solsaren.Jalvatra.Snapper.ViewModel.UccViewModel;

namespace Solsaren.Jalvatra.Snapper.Service
{
	public class TrayIconService
	{
		private readonly NotifyIcon _snapperNotifyIcon;
		private readonly System.Windows.Forms.ContextMenuStrip _snapperNotifyIconContextMenu = new();

		/// <summary>
		/// Both submenus start disabled and empty; their entries use the reason-code title or the
		/// UCC name as Name, so ContainsKey, IndexOfKey and RemoveByKey can find them.
		/// </summary>
		private ToolStripMenuItem _reasonCodeMenuItem;
		private ToolStripMenuItem _uccSelectionMenuItem;

		private string _agentUri;
		private bool _staysOpen;
		/// <summary>
		/// Set by a balloon click, which already toggles the popup, so the next left MouseClick
		/// skips its own toggle; any mouse click clears it.
		/// </summary>
		private bool _ignoreMouseClick;
		private bool _hasShownStartMessage;
		/// <summary>
		/// Dispose does not unregister from the messenger, so OnApplicationAccessMessage checks
		/// this flag before touching the icon.
		/// </summary>
		private bool _isSnapperNotifyIconDisposed;

		private SnapperLayoutType _snapperLayoutType;
		private ConfigModule _configModule;
		private MainViewModel _mainViewModel;
		private Client.Interface.Ucc.IUccManager _uccManager;
		private IIdentityService _identityService;
		private Image _checkMarkIcon;
		/// <summary>
		/// Snapshot taken by GetAndLoadUccCollection; OnUccChangedCommand searches this list, not
		/// the live collection.
		/// </summary>
		private List<UccViewModel> _uccViewModelList;

		private static readonly Generic.Logger _log = new("TrayIconService");

		public TrayIconService()
		{
			_log.Debug("ctor");

			var productName = Resources.Properties.Resources.ResourceManager.GetString("Title_ApplicationV8",
		   Thread.CurrentThread.CurrentUICulture);

			// The icon image comes from the entry assembly's executable, and the icon stays hidden
			// until InitAsync, an access message or a layout change shows it.
			_snapperNotifyIcon = new NotifyIcon
			{
				Icon = Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location),
				Visible = false,
				BalloonTipIcon = ToolTipIcon.None,
				BalloonTipTitle = productName,
				BalloonTipText = Resources.Properties.Resources.ResourceManager.GetString("Service_TrayIconStartMesage", Thread.CurrentThread.CurrentUICulture),
				Text = productName
			};

			// Click refreshes menu contents for any button, while MouseClick handles only the
			// left-button popup toggle.
			_snapperNotifyIcon.Click += OnClick;
			_snapperNotifyIcon.MouseClick += OnNotifyIconClick;
			_snapperNotifyIcon.BalloonTipClicked += OnNotifyIconMessageClicked;

			_snapperNotifyIconContextMenu = new ContextMenuStrip();
			_reasonCodeMenuItem = new ToolStripMenuItem((string)Resources.Properties.Resources.ResourceManager.
				GetString("Service_TrayIconOption_ReasonCodes", Thread.CurrentThread.CurrentUICulture))
			{
				Name = "Reason code",
				Checked = false,
				Enabled = false
			};

			_uccSelectionMenuItem = new ToolStripMenuItem((string)Resources.Properties.Resources.ResourceManager.
				GetString("Service_TrayIconOption_UCC", Thread.CurrentThread.CurrentUICulture))
			{
				Name = "UCC",
				Checked = false,
				Enabled = false
			};

			var menuItemClose = Resources.Properties.Resources.ResourceManager.
				GetString("Service_TrayIconOption_CloseSnapper", Thread.CurrentThread.CurrentUICulture);
			_snapperNotifyIconContextMenu.Items.Add(_reasonCodeMenuItem);
			_snapperNotifyIconContextMenu.Items.Add(_uccSelectionMenuItem);
			// The close entry is not kept in a field; clicking it only sends a close message.
			_snapperNotifyIconContextMenu.Items.Add(menuItemClose, null, OnCloseSnapper);
			_snapperNotifyIcon.ContextMenuStrip = _snapperNotifyIconContextMenu;

			var configService = Ioc.Default.GetRequiredService<IConfigurationService>();
			_configModule = configService.GerneralModule;
			_configModule.CommitUpdateEvent += OnCommitUpdateEvent;
			// A missing SnapperLayout setting becomes None, and if parsing fails TryParse leaves
			// the enum's default value.
			var value = _configModule.Value("SnapperLayout")?.Value ?? SnapperLayoutType.None.ToString();
			System.Enum.TryParse(value, out _snapperLayoutType);
			// Boolean.Parse throws for anything other than "true" or "false", so an invalid
			// StaysOpen value makes the constructor throw.
			_staysOpen = Boolean.Parse(_configModule.Value("StaysOpen").Value);

			WeakReferenceMessenger.Default.Register<SecurityMessage>(this, OnApplicationAccessMessage);
		}

		internal MainViewModelV8 MainViewModelV8 { get; set; }

		private bool IsLoggedOn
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

		/// <summary>
		/// Any exception is logged and swallowed, so a failure partway through skips every later
		/// step, including showing the icon.
		/// </summary>
		public async Task InitAsync()
		{
			try
			{
				_identityService = Ioc.Default.GetRequiredService<IIdentityService>();
				_mainViewModel = Ioc.Default.GetRequiredService<MainViewModel>();
				_agentUri = string.Empty;
				_checkMarkIcon = (Image)Resources.Properties.Resources.ResourceManager.GetObject("TrayIcon_Checkmark");

				MainViewModelV8 = Ioc.Default.GetRequiredService<MainViewModelV8>();
				await MainViewModelV8.InitAsync();
				// Called with the setting read in the constructor, and called again from
				// OnCommitUpdateEvent when StaysOpen changes.
				MainViewModelV8.AddOrRemoveDeactivatedEventHandler(_staysOpen);
				// Keeps the reason-code submenu in step with additions and removals.
				MainViewModelV8.DashboardViewModel.ReasonCodes.ReasonCodes.CollectionChanged += OnReasonCodesCollectionChanged;

				if (IsLoggedOn)
				{
					_agentUri = _identityService.AgentSipUri;
				}

				GetAndLoadUccCollection();

				var featureToggleAccessControl = Boolean.Parse(_configModule.Value("FeatureToggleAccessControl").Value);
				if (_snapperLayoutType == SnapperLayoutType.Tray && !featureToggleAccessControl)
				{
					// The balloon is shown with a 20000 ms timeout, and marking it shown stops
					// OnApplicationAccessMessage from showing it a second time.
					await Task.Delay(1000);
					_snapperNotifyIcon.Visible = true;
					_snapperNotifyIcon.ShowBalloonTip(20000);
					_hasShownStartMessage = true;
				}
			}
			catch (Exception exception)
			{
				_log.Error(exception.Message);
			}
		}

		/// <summary>
		/// Replacing a configured manager clears the reason-code items first, and null is accepted.
		/// The reset reason code is loaded only when a reason code is set and the submenu is empty.
		/// MainViewModelV8 must already be set by InitAsync.
		/// </summary>
		public void ConfigureUcc(Client.Interface.Ucc.IUccManager uccManager)
		{
			if (_uccManager != null)
			{
				RemoveReasonCodeMenuItems();
			}

			_uccManager = uccManager;
			if (uccManager != null && MainViewModelV8.DashboardViewModel.ReasonCodes.ReasonCode != null && _reasonCodeMenuItem.DropDownItems.Count == 0)
			{
				var resetReasonCode = MainViewModelV8.DashboardViewModel.ReasonCodes.GetResetReasonCode();
				LoadReasonCode(resetReasonCode);
			}
		}

		public void Dispose()
		{
			_isSnapperNotifyIconDisposed = true;
			_snapperNotifyIcon.Dispose();
		}

		/// <summary>
		/// Runs synchronously on the WPF dispatcher. New UCCs get an item and existing items have
		/// their image, text and tooltip updated; a UCC no longer in the collection keeps its item.
		/// </summary>
		private void GetAndLoadUccCollection()
		{
			System.Windows.Application.Current.Dispatcher.Invoke(delegate
			{
				// When no UCC is selected, currentUcc is null and no entry gets the checkmark.
				var currentUcc = _mainViewModel.UccSelection.SelectedUcc.GetConvertedValue<UccViewModel>();
				_uccViewModelList = _mainViewModel.UccSelection.UccCollection.ToList();
				foreach (var ucc in _uccViewModelList)
				{
					try
					{
						if (!_uccSelectionMenuItem.DropDownItems.ContainsKey(ucc.Name))
						{
							Image image = null;

							if (currentUcc != null && currentUcc.Name == ucc.Name)
							{
								image = _checkMarkIcon;
							}

							// Text is "Name - Role" while Name is the key; for a UCC "Alpha" with
							// role "Agent" the text is "Alpha - Agent" and the key is "Alpha".
							_uccSelectionMenuItem.DropDownItems.Add($"{ucc.Name} - {ucc.Role}", image, OnUccChangedCommand);
							// Add appends, so the new item is the last one.
							var index = _uccSelectionMenuItem.DropDownItems.Count - 1;
							_uccSelectionMenuItem.DropDownItems[index].Name = ucc.Name;
							_uccSelectionMenuItem.DropDownItems[index].ImageScaling = ToolStripItemImageScaling.None;
							_uccSelectionMenuItem.DropDownItems[index].ToolTipText = ucc.AgentState.ToString();
						}
						else
						{
							var index = _uccSelectionMenuItem.DropDownItems.IndexOfKey(ucc.Name);
							_uccSelectionMenuItem.DropDownItems[index].Image = currentUcc != null && currentUcc.Name == ucc.Name ? _checkMarkIcon : null;
							_uccSelectionMenuItem.DropDownItems[index].Text = $"{ucc.Name} - {ucc.Role}";
							_uccSelectionMenuItem.DropDownItems[index].ToolTipText = ucc.AgentState.ToString();
						}
					}
					catch (Exception exception)
					{
						// Errors are logged per UCC, so one failing entry does not stop the rest.
						_log.Error(exception.Message);
					}
				}
			});
		}

		/// <summary>
		/// Runs on the WPF dispatcher and skips titles already present. Online gets no image,
		/// Busy-type and Away-type statuses get a colored ellipse, and any other status keeps the
		/// default-constructed brush, which is not null, so an ellipse is still drawn from it.
		/// </summary>
		private void LoadReasonCode(ReasonCode reasonCode)
		{
			System.Windows.Application.Current.Dispatcher.Invoke(delegate
			{
				try
				{
					if (!_reasonCodeMenuItem.DropDownItems.ContainsKey(reasonCode.Title))
					{
						var statusColor = new SolidColorBrush();
						switch (reasonCode.Status)
						{
							case Status.Online:
								statusColor = null;
								break;
							case Status.Busy:
							case Status.BusyOnline:
								statusColor = Helpers.Colors.BusyFullColorV8;
								break;
							case Status.Away:
							case Status.Idle:
							case Status.DoNotDisturb:
								statusColor = Helpers.Colors.AwayFullColorV8;
								break;
						}
						var image = statusColor != null ? TrayIconBuilder.DrawStatusEllipse(statusColor) : null;

						_reasonCodeMenuItem.DropDownItems.Add(reasonCode.Title, image, OnReasonCodeChangedCommand);
						var index = _reasonCodeMenuItem.DropDownItems.Count - 1;
						_reasonCodeMenuItem.DropDownItems[index].Name = reasonCode.Title;
						_reasonCodeMenuItem.DropDownItems[index].ImageScaling = ToolStripItemImageScaling.None;
					}
				}
				catch (Exception exception)
				{
					_log.Error("LoadReasonCode", exception);
				}
			});
		}

		private void AddReasonCodeMenuItem()
		{
			if (_reasonCodeMenuItem.DropDownItems.Count == 0)
			{
				_reasonCodeMenuItem.Enabled = true;
				_reasonCodeMenuItem.DropDownItems.Add((string)Resources.Properties.Resources.ResourceManager.
					GetString("ReasonCodes_NoReasonCode", Thread.CurrentThread.CurrentUICulture), null, OnReasonCodeChangedCommand)
					.ImageScaling = ToolStripItemImageScaling.None;
			}
		}

		/// <summary>
		/// Disables the submenu and empties it.
		/// </summary>
		private void RemoveReasonCodeMenuItems()
		{
			_reasonCodeMenuItem.Enabled = false;
			_reasonCodeMenuItem.DropDownItems.Clear();
		}

		/// <summary>
		/// Remove reads OldItems and every other action reads NewItems. Reset gives null NewItems
		/// and returns early, and Replace or Move items fall through the switch with no effect.
		/// </summary>
		private void OnReasonCodesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			var list = args.Action == NotifyCollectionChangedAction.Remove ? args.OldItems : args.NewItems;
			if (list == null)
			{
				return;
			}

			foreach (ReasonCode reasonCode in list)
			{
				switch (args.Action)
				{
					case NotifyCollectionChangedAction.Add:
						LoadReasonCode(reasonCode);
						break;

					case NotifyCollectionChangedAction.Remove:
						if (_reasonCodeMenuItem.DropDownItems.ContainsKey(reasonCode.Title))
						{
							_reasonCodeMenuItem.DropDownItems.RemoveByKey(reasonCode.Title);
						}
						break;
				}
			}
		}

		/// <summary>
		/// The item text is the reason-code title, as LoadReasonCode sets it, so the match is done
		/// on the title, ignoring case; unknown text does nothing.
		/// </summary>
		private async void OnReasonCodeChangedCommand(object sender, System.EventArgs args)
		{
			var item = (ToolStripDropDownItem)sender;
			var reasonCode = MainViewModelV8.DashboardViewModel.ReasonCodes.ReasonCodes.FirstOrDefault(x => x.Title.Equals(item.Text, StringComparison.OrdinalIgnoreCase));
			if (reasonCode == null)
			{
				return;
			}

			await MainViewModelV8.DashboardViewModel.ReasonCodes.OnReasonCodeChangedCommand(reasonCode);
		}

		private void OnUccChangedCommand(object sender, System.EventArgs args)
		{
			var item = (ToolStripDropDownItem)sender;

			try
			{
				// The UCC name is the text before the first space; for "Alpha - Agent" it is
				// "Alpha".
				var ucc = _uccViewModelList.FirstOrDefault(x => item.Text.Split(' ')[0].Equals(x.Name, StringComparison.OrdinalIgnoreCase));
				if (ucc != null)
				{
					_mainViewModel.UccSelection.ChangeUcc(ucc, true);
				}
			}
			catch (Exception exception)
			{
				_log.Error(exception.Message);
			}
		}

		private void OnCloseSnapper(object sender, System.EventArgs args)
		{
			WeakReferenceMessenger.Default.Send(new TrayIconMessage("close"));
		}

		/// <summary>
		/// Only the left button toggles the popup, but any button clears the suppression flag.
		/// </summary>
		private void OnNotifyIconClick(object sender, MouseEventArgs args)
		{
			if (args.Button == MouseButtons.Left && !_ignoreMouseClick)
			{
				MainViewModelV8.CheckVisibilityOfPopupMenu();
			}

			_ignoreMouseClick = false;
		}

		private void OnNotifyIconMessageClicked(object sender, System.EventArgs e)
		{
			_ignoreMouseClick = true;
			// Unsubscribing means only the first balloon click opens the popup.
			_snapperNotifyIcon.BalloonTipClicked -= OnNotifyIconMessageClicked;
			MainViewModelV8.CheckVisibilityOfPopupMenu();
		}

		/// <summary>
		/// async void handler that swallows every exception. The refresh runs only once a UCC
		/// manager is configured, and each submenu is enabled only if it has entries.
		/// </summary>
		private async void OnClick(object sender, System.EventArgs e)
		{
			try
			{
				if (_uccManager != null)
				{
					GetAndLoadUccCollection();
					await MainViewModelV8.DashboardViewModel.ReasonCodes.GetReasonCodes();
				}
				_reasonCodeMenuItem.Enabled = _reasonCodeMenuItem.DropDownItems.Count == 0 ? false : true;
				_uccSelectionMenuItem.Enabled = _uccSelectionMenuItem.DropDownItems.Count == 0 ? false : true;
			}
			catch
			{ }
		}

		/// <summary>
		/// Handled only in tray layout. Losing access hides the snapper. Regaining access while the
		/// icon is hidden opens the snapper and shows the balloon once. In every case the icon's
		/// visibility ends up equal to the access flag.
		/// </summary>
		private void OnApplicationAccessMessage(object recipient, SecurityMessage message)
		{
			if (_snapperLayoutType != SnapperLayoutType.Tray)
			{
				return;
			}

			if (!message.UserHasApplicationAccess && MainViewModelV8 != null)
			{
				MainViewModelV8.HideSnapper();
			}

			if (_isSnapperNotifyIconDisposed)
			{
				return;
			}

			if (!_snapperNotifyIcon.Visible && message.UserHasApplicationAccess)
			{
				if (MainViewModelV8 != null)
				{
					MainViewModelV8.OpenSnapper();
				}

				if (!_hasShownStartMessage) // Balloon message only shows once
				{
					_hasShownStartMessage = true;
					_snapperNotifyIcon.Visible = true;
					_snapperNotifyIcon.ShowBalloonTip(20000);
				}
			}

			_snapperNotifyIcon.Visible = message.UserHasApplicationAccess;
		}

		/// <summary>
		/// A SnapperLayout change shows the icon only for Tray and hides or opens the snapper to
		/// match; opening it also marks the balloon as shown, so a later access message will not
		/// show it. A StaysOpen change re-registers the handler only when the value actually
		/// differs.
		/// </summary>
		private void OnCommitUpdateEvent(object sender, CommitUpdateEventArgs args)
		{
			if (args.CommitUpdates == null || !args.CommitUpdates.Any())
			{
				return;
			}

			var layoutUpdate = args.CommitUpdates.FirstOrDefault(u => u.UpdateType == UpdateType.Change && u.ConfigurableItem.Name.Equals("SnapperLayout", StringComparison.OrdinalIgnoreCase));
			if (layoutUpdate != null)
			{
				try
				{
					// If parsing fails the layout gets the enum's default value, and the icon is
					// hidden unless that value is Tray.
					System.Enum.TryParse((layoutUpdate.ConfigurableItem as ConfigurableValue).Value, out _snapperLayoutType);
					_snapperNotifyIcon.Visible = _snapperLayoutType == SnapperLayoutType.Tray;
					if (!_snapperNotifyIcon.Visible)
					{
						MainViewModelV8.HideSnapper();
					}
					else
					{
						MainViewModelV8.OpenSnapper();
						_hasShownStartMessage = true;
					}
				}
				catch (Exception exception)
				{
					_log.Error(exception.Message);
				}
			}

			var staysOpenUpdate = args.CommitUpdates.FirstOrDefault(u => u.UpdateType == UpdateType.Change && u.ConfigurableItem.Name.Equals("StaysOpen", StringComparison.OrdinalIgnoreCase));
			if (staysOpenUpdate != null)
			{
				var staysOpenConfig = Boolean.Parse((staysOpenUpdate.ConfigurableItem as ConfigurableValue).Value);
				if (_staysOpen != staysOpenConfig)
				{
					_staysOpen = staysOpenConfig;
					MainViewModelV8.AddOrRemoveDeactivatedEventHandler(_staysOpen);
				}
			}
		}
	}
}
