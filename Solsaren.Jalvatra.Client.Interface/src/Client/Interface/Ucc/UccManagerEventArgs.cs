/*
 * Event data that hands subscribers one IUccManager instance, fixed at construction.
 */
using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    public class UccManagerEventArgs : EventArgs
    {
        public UccManagerEventArgs(IUccManager uccManager)
        {
            UccManager = uccManager;
        }

        public IUccManager UccManager { get; }
    }
}
