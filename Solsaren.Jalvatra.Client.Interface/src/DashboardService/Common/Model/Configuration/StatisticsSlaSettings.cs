using System;

namespace Solsaren.Jalvatra.DashboardService.Common.Model.Configuration
{
    /// <summary>
    /// The service-level settings of a contact centre's statistics: below which wait a dropped call
    /// counts as a quick drop, the two service-level thresholds, and the formula of the
    /// service-level percentage.
    /// </summary>
    public class StatisticsSlaSettings
    {
        public StatisticsSlaSettings(TimeSpan quickDropThreshold, TimeSpan serviceLevelThreshold1, TimeSpan serviceLevelThreshold2, string serviceLevelFormula)
        {
            QuickDropThreshold = quickDropThreshold;
            ServiceLevelThreshold1 = serviceLevelThreshold1;
            ServiceLevelThreshold2 = serviceLevelThreshold2;
            ServiceLevelFormula = serviceLevelFormula;
        }

        public TimeSpan QuickDropThreshold { get; }

        public TimeSpan ServiceLevelThreshold1 { get; }

        public TimeSpan ServiceLevelThreshold2 { get; }

        public string ServiceLevelFormula { get; }
    }
}
