/*
 * Treats two queues as equal when their Name strings match ignoring case; a null Name hashes to
 * zero.
 */
using System;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Snapper.Comparers;

public class QueueComparer : EqualityComparerBase<IQueue>
{
    protected override bool PropertyEquals(IQueue x, IQueue y) => x.Name.Equals(y.Name, StringComparison.OrdinalIgnoreCase);
    protected override int GetPropertyHashCode(IQueue queue) => queue.Name?.GetHashCode() ?? 0;
}
