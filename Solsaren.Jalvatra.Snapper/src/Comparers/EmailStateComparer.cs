/*
 * Treats two email states as equal when their Id values are equal by ==, and hashes each state by
 * its Id.
 */
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Snapper.Comparers;

public class EmailStateComparer : EqualityComparerBase<IEmailState>
{
    protected override bool PropertyEquals(IEmailState x, IEmailState y) => x.Id == y.Id;
    protected override int GetPropertyHashCode(IEmailState emailState)
    {
        var id = emailState.Id;
        return id.GetHashCode();
    }
}
