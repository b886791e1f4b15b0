/*
 * Represents one UCC entry. It holds its IUccManager and bindable display properties, each of
 * which raises PropertyChanged when set. Locking the agent-state button starts a DispatcherTimer,
 * and its tick stops the timer and clears the lock, so an uncleared lock ends after about 10
 * seconds. ConnectionState also drives ConnectionStateDisconnected, so the two always agree.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using UccRole = Solsaren.Jalvatra.Client.GUI.Components.Enum.UccRole;
using AgentState = Solsaren.Jalvatra.Client.GUI.Components.Enum.AgentState;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class UccViewModel : ObservableRecipient
    {
        private readonly DispatcherTimer _agentStateButtonLockedTimer;
        private string _name;
        private string _displayName;
        private string _attendantHub;
        private string _dashboardHub;
        private UccRole _role;
        private AgentState _agentState;
        private bool _isSelected;
        private bool _isAgentStateButtonLocked;
        private string _connectionState;
        private bool _connectionStateDisconnected;

        public UccViewModel(
            IUccManager uccManager)
        {
            UccManager = uccManager;

            // Reads Application.Current.Dispatcher, so the entry must be created while a WPF
            // application exists. Ticks then run on that dispatcher at Background priority.
            _agentStateButtonLockedTimer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher);
            _agentStateButtonLockedTimer.Interval = TimeSpan.FromSeconds(10);
            _agentStateButtonLockedTimer.Tick += (s, e) =>
            {
                _agentStateButtonLockedTimer.Stop();
                IsAgentStateButtonLocked = false;
            };
        }

        #region members

        public string Name
        {
            get => _name;

            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string DisplayName
        {
            get => _displayName;

            set
            {
                _displayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        public string AttendantHub
        {
            get => _attendantHub;

            set
            {
                _attendantHub = value;
                OnPropertyChanged("AttendantHub");
            }
        }

        public string DashboardHub
        {
            get => _dashboardHub;

            set
            {
                _dashboardHub = value;
                OnPropertyChanged("DashboardHub");
            }
        }

        public UccRole Role
        {
            get => _role;

            set
            {
                _role = value;
                OnPropertyChanged("Role");
            }
        }

        public AgentState AgentState
        {
            get => _agentState;

            set
            {
                _agentState = value;
                OnPropertyChanged("AgentState");
            }
        }

        public bool IsSelected
        {
            get => _isSelected;

            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Setting true starts the timer. Setting false does not stop it, so a pending tick still
        /// fires later and sets false again.
        /// </summary>
        public bool IsAgentStateButtonLocked
        {
            get => _isAgentStateButtonLocked;

            set
            {
                _isAgentStateButtonLocked = value;

                if (_isAgentStateButtonLocked)
                {
                    _agentStateButtonLockedTimer.Start();
                }

                OnPropertyChanged("IsAgentStateButtonLocked");
            }
        }

        /// <summary>
        /// Non-empty text is stored wrapped in parentheses and sets ConnectionStateDisconnected to
        /// true. Null or empty text is stored as given and sets it to false. Example: "X" becomes
        /// "(X)". Reading the value and assigning it back wraps it again, giving "((X))".
        /// </summary>
        public string ConnectionState
        {
            get => _connectionState;

            set
            {
                var tmp = value;
                if ((!string.IsNullOrEmpty(tmp)))
                {
                    tmp = $"({tmp})";
                    ConnectionStateDisconnected = true;
                }
                else
                {
                    ConnectionStateDisconnected = false;
                }

                _connectionState = tmp;
                OnPropertyChanged("ConnectionState");
            }
        }

        public bool ConnectionStateDisconnected
        {
            get => _connectionStateDisconnected;

            set
            {
                _connectionStateDisconnected = value;
                OnPropertyChanged("ConnectionStateDisconnected");
            }
        }

        /// <summary>
        /// Assigned once in the constructor. UccSelectionViewModel matches entries by this
        /// manager's Equals, Name and service URLs.
        /// </summary>
        public IUccManager UccManager { get; private set; } 
        #endregion
    }
}
