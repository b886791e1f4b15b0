/*
 * Treats two call view models as equal when their CallId strings match ignoring case, and hashes
 * by CallId, with a null CallId hashing to zero.
 */
using System;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.ViewModel;

namespace Solsaren.Jalvatra.Snapper.Comparers;
public class CallInfoViewModelComparer : EqualityComparerBase<CallInfoViewModel>
{
    protected override bool PropertyEquals(CallInfoViewModel x, CallInfoViewModel y) => x.CallId.Equals(y.CallId, StringComparison.OrdinalIgnoreCase);
    protected override int GetPropertyHashCode(CallInfoViewModel callInfoViewModel) => callInfoViewModel.CallId?.GetHashCode() ?? 0;
}
