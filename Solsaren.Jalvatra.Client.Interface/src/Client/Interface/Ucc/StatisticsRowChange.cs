/*
 * Pairs one StatisticsRow with whether it was added, updated or removed. A sequence of these
 * travels in StatisticsRowChangeEventArgs.
 */
using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public class StatisticsRowChange
    {
        public StatisticsRowChange(StatisticsRowChangeType changeType, StatisticsRow row)
        {
            ChangeType = changeType;
            Row = row;
        }

        public StatisticsRowChangeType ChangeType { get; }

        public StatisticsRow Row { get; }
    }
}
