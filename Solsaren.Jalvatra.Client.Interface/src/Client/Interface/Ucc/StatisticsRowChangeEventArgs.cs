/*
 * Event data carrying a batch of StatisticsRowChange items, so that one event can report several
 * added, updated and removed rows together.
 */
using System;
using System.Collections.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public class StatisticsRowChangeEventArgs : EventArgs
    {
        public StatisticsRowChangeEventArgs(IEnumerable<StatisticsRowChange> statisticsRowChanges)
        {
            StatisticsRowChanges = statisticsRowChanges;
        }

        public IEnumerable<StatisticsRowChange> StatisticsRowChanges { get; }
    }
}
