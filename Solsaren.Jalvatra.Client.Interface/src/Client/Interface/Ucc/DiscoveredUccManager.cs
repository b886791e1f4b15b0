/*
 * Event data holding the contact centres a discovery found; the constructor stores them and
 * UccManagers gives them back.
 */
using System;
using System.Collections.Generic;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The contact centres found by ICore.DiscoverAsync.
    /// </summary>
    public class DiscoveredUccManager : EventArgs
    {
        public DiscoveredUccManager(IEnumerable<IUccManager> uccManagers)
        {
            // The sequence is stored as given, unchecked and uncopied, so null stays null.
            UccManagers = uccManagers;
        }

        public IEnumerable<IUccManager> UccManagers { get; }
    }
}
