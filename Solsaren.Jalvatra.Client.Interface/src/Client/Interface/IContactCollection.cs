/*
 * Enumerable client contacts; GetOrganizationInformationAsync returns three such lists.
 */
using System.Collections.Generic;

namespace Solsaren.Jalvatra.Client.Interface
{
    public interface IContactCollection : IEnumerable<IContact>
    {
    }
}
