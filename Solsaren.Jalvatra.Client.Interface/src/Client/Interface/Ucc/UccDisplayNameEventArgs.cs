/*
 * Event data giving the display name of the Ucc named by UccName. Both strings are set once and
 * are read-only.
 */
using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public class UccDisplayNameEventArgs : EventArgs
    {
        public UccDisplayNameEventArgs(string uccName, string uccDisplayName)
        {
            UccName = uccName;
            UccDisplayName = uccDisplayName;
        }

        public string UccName { get; }

        public string UccDisplayName { get; }
    }
}
