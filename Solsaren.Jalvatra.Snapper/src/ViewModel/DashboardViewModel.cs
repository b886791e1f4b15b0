using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Configuration;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Configuration;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    /// <summary>
    /// The dashboard: its parts (call-on-behalf line, wrap-up, call statistics, agent counters,
    /// reason codes, personal statistics) and whether the recording control shows. The parts are
    /// made once with the dashboard; the views initialize them and the ViewModelLocator wires the
    /// services to them.
    /// </summary>
    public class DashboardViewModel : ObservableRecipient
    {
        private static readonly Logger _log = new Logger(nameof(DashboardViewModel), false);

        private const string ENABLERECORDINGCONTROL = "EnableRecordingControl";

        private readonly ConfigModule _configModule;
        private bool _enableRecordingControl;

        public DashboardViewModel()
        {
            _log.Debug("ctor", null, ".ctor");

            // The call overview and the wrap-up are menu pages as well; taken from the container,
            // so the page and the dashboard show the same calls and the same countdown.
            CallStatistics = Ioc.Default.GetRequiredService<CallStatisticsViewModel>();
            Wrapup = Ioc.Default.GetRequiredService<WrapupViewModel>();

            CallOnBehalf = new DashboardCallOnBehalfViewModel();
            AgentStatistics = new DashboardAgentStatisticsViewModel();
            ReasonCodes = new DashboardReasonCodeViewModel();
            PersonalStatistics = new DashboardPersonalViewModel();

            _configModule = Ioc.Default.GetRequiredService<IConfigurationService>().GerneralModule;

            // The V8 dashboard never calls Initialize, so the settings are taken here as well.
            Initialize();
        }

        public DashboardCallOnBehalfViewModel CallOnBehalf { get; }

        public WrapupViewModel Wrapup { get; }

        public CallStatisticsViewModel CallStatistics { get; }

        public DashboardAgentStatisticsViewModel AgentStatistics { get; }

        public DashboardReasonCodeViewModel ReasonCodes { get; }

        public DashboardPersonalViewModel PersonalStatistics { get; }

        /// <summary>
        /// Whether the recording control shows on the dashboard; the general settings set it when
        /// the agent changes the setting.
        /// </summary>
        public bool EnableRecordingControl
        {
            get => _enableRecordingControl;
            set
            {
                _enableRecordingControl = value;
                OnPropertyChanged(nameof(EnableRecordingControl));
            }
        }

        /// <summary>
        /// Takes the dashboard's settings from the configuration: whether the recording control
        /// shows.
        /// </summary>
        public void Initialize()
        {
            EnableRecordingControl = _configModule.GetBool(ENABLERECORDINGCONTROL);
        }
    }
}
