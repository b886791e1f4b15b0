/*
 * Shows the logged-on agent's personal hunt counts and accept rate. The constructor builds the
 * accept-rate diagram and subscribes to statistics row changes from the statistics manager
 * resolved through Ioc. Each changed row for the agent's SIP URI stores that queue's handled and
 * missed counts, and the counts are then summed over all queues into AcceptedHunts, MissedHunts
 * and TotalHunts. The computed percentage is pushed into the diagram. ConfigureUcc clears the
 * counters and per-queue tables when a UCC is configured.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Solsaren.Jalvatra.Client.GUI.Components.Enum;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.Resources.Properties;
using Solsaren.Jalvatra.Snapper.Service;

namespace Solsaren.Jalvatra.Snapper.ViewModel
{
    public class DashboardPersonalViewModel : ObservableRecipient
    {
        private static readonly Logger _log = new Logger(nameof(DashboardPersonalViewModel), false);

        
        private int _acceptedHunts;
        private int _missedHunts;
        private int _totalHunts;
        private DiagramViewModel _acceptRate;

        private IStatisticsManager _statisticsManager;
        private IUccManager _uccManager;
        private IIdentityService _identityService;
        /// <summary>
        /// Keyed by queue name, each holds the latest count reported for that queue; a new row
        /// replaces the stored value rather than adding to it, so the totals are sums over queues.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, int> _acceptedQueueHunts = new System.Collections.Generic.Dictionary<string, int>();
        private System.Collections.Generic.Dictionary<string, int> _missedQueueHunts = new System.Collections.Generic.Dictionary<string, int>();

        /// <summary>
        /// InitData runs first because the handlers and ConfigureUcc index into AcceptRate.
        /// GetRequiredService throws if a service is not registered.
        /// </summary>
        public DashboardPersonalViewModel()
        {
            this.InitData();

            this._identityService = Ioc.Default.GetRequiredService<IIdentityService>();
            this._statisticsManager = Ioc.Default.GetRequiredService<IStatisticsManager>();
            this._statisticsManager.UccStatisticsRowChanged += OnUccStatisticsRowChanged;
        }

        public string AgentSipUri
        {
            get
            {
                // Returning an empty string when logged off means no statistics row matches,
                // because the row filter also rejects rows with an empty URI.
                if (!IsLoggedOn)
                {
                    return string.Empty;
                }

                return _identityService.AgentSipUri;
            }
        }
        private bool IsLoggedOn => this._identityService?.IsLoggedOn ?? false;

        public int AcceptedHunts
        {
            get { return _acceptedHunts; }
            set { _acceptedHunts = value; OnPropertyChanged(nameof(AcceptedHunts)); }
        }

        public int MissedHunts
        {
            get { return _missedHunts; }
            set { _missedHunts = value; OnPropertyChanged(nameof(MissedHunts)); }
        }

        public int TotalHunts
        {
            get { return _totalHunts; }
            set { _totalHunts = value; OnPropertyChanged(nameof(TotalHunts)); }
        }

        public DiagramViewModel AcceptRate
        {
            get { return _acceptRate; }
            set { _acceptRate = value; OnPropertyChanged(nameof(AcceptRate)); }
        }

        /// <summary>
        /// Resets all counters and per-queue totals for a new UCC.
        /// </summary>
        public void ConfigureUcc(IUccManager uccManager)
        {
            

            try
            {

                AcceptedHunts = 0;
                MissedHunts = 0;
                TotalHunts = 0;

                // New dictionaries are assigned rather than cleared, so queues from the previous
                // UCC no longer count toward the sums.
                _acceptedQueueHunts = new System.Collections.Generic.Dictionary<string, int>();
                _missedQueueHunts = new System.Collections.Generic.Dictionary<string, int>();
                // Only the shown value is reset; MaxValueSet keeps whatever the last statistics
                // update set.
                AcceptRate.ValueSet[ExtendedModalityType.ANY] = 0;
                AcceptRate.UpdateValues();
                                this._uccManager = uccManager;



            }
            catch (Exception ex)
            {
                _log.Error($"{nameof(ConfigureUcc)} error", ex, nameof(ConfigureUcc));
            }
        }

        private void InitData()
        {
            this.AcceptedHunts = 0;
            this.MissedHunts = 0;
            this.TotalHunts = 0;

            var brushConverter = new BrushConverter();

            // The diagram shows a percentage under a left-to-right two-colour gradient, with its
            // icon template looked up from application resources by key.
            var acceptRate = new DiagramViewModel
            {
                IconTemplate = (ControlTemplate)Application.Current.Resources["SlaDiagramIcon"],
                Brush = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 0),
                    GradientStops = new GradientStopCollection
                    {
                        new GradientStop(((SolidColorBrush) brushConverter.ConvertFromString("#37A5DD"))!.Color, 0.0),
                        new GradientStop(((SolidColorBrush) brushConverter.ConvertFromString("#2A7BA3"))!.Color, 1.0),
                    }
                },
                Title = Resources.Properties.Resources.CallStats_AcceptRate,
                InfoType = DiagramInfoType.Percentage
            };
            AcceptRate = acceptRate;
            // Seeds the ANY entry at 0 for both value and maximum; later code assigns that same
            // key.
            AcceptRate.ValueSet.Add(ExtendedModalityType.ANY, 0);
            AcceptRate.MaxValueSet.Add(ExtendedModalityType.ANY, 0);
        }

        /// <summary>
        /// Divides accepted by TotalHunts, scales to percent, clamps to 0–100 and rounds to two
        /// decimals; with no hunts it stays 0. Example: 2 accepted and 1 missed gives 2/3 = 0.6667,
        /// then 66.67. TotalHunts must already hold the new sum, which the caller sets just before.
        /// </summary>
        private double CalculateAcceptRate()
        {
            var percentage = 0.0;
            if ((AcceptedHunts != 0) || (MissedHunts != 0))
            {
                percentage = Convert.ToDouble(AcceptedHunts) / Convert.ToDouble(TotalHunts);
            }

            if (percentage != 0)
            {
                percentage *= 100;

                if (percentage > 100.0)
                    percentage = 100.0;
                else if (percentage < 0.0)
                    percentage = 0.0;
                else if (double.IsNaN(percentage))
                    percentage = 0;

                percentage = Math.Round(percentage, 2);
            }
            

            return percentage;
        }

        private void OnUccStatisticsRowChanged(object sender, StatisticsRowChangeEventArgs args)
        {
            // Only rows for the logged-on agent are used, compared ignoring case.
            foreach (StatisticsRowChange statisticsRowChange in args.StatisticsRowChanges.Where(x => !string.IsNullOrEmpty(x.Row.AgentSipUri) && x.Row.AgentSipUri.Equals(AgentSipUri, StringComparison.OrdinalIgnoreCase)))
            {
                StatisticsRow statisticsRow = statisticsRowChange.Row;

                if (!_acceptedQueueHunts.ContainsKey(statisticsRow.QueueName))
                {
                    _acceptedQueueHunts.Add(statisticsRow.QueueName, statisticsRow.DialoguesHandled);
                }
                else
                {
                    _acceptedQueueHunts[statisticsRow.QueueName] = statisticsRow.DialoguesHandled;
                }

                if (!_missedQueueHunts.ContainsKey(statisticsRow.QueueName))
                {
                    // A null missed count is stored as 0.
                    _missedQueueHunts.Add(statisticsRow.QueueName, statisticsRow.DialoguesMissed.GetValueOrDefault());
                }
                else
                {
                    _missedQueueHunts[statisticsRow.QueueName] = statisticsRow.DialoguesMissed.GetValueOrDefault();
                }

                // The sums are rebuilt from every stored queue after each matching row, so a
                // change to one queue still yields the full totals.
                var acceptedHunts = 0;
                var missedHunts = 0;
                foreach (var acceptedHunt in _acceptedQueueHunts.Values)
                {
                    acceptedHunts += acceptedHunt;
                }

                foreach (var missedHunt in _missedQueueHunts.Values)
                {
                    missedHunts += missedHunt;
                }

                AcceptedHunts = acceptedHunts;
                MissedHunts = missedHunts;

                TotalHunts = AcceptedHunts + MissedHunts;

                var percentage = CalculateAcceptRate();
                // When the rate comes out as 0, the diagram is not updated and keeps its previous
                // value.
                if (percentage > 0)
                {
                    AcceptRate.MaxValueSet[ExtendedModalityType.ANY] = 100;
                    AcceptRate.ValueSet[ExtendedModalityType.ANY] = percentage;
                    AcceptRate.UpdateValues();
                }
            }
        }
    }
}
