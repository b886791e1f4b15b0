using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// Raised when a property of an e-mail changed; the listeners read the e-mail again.
    /// </summary>
    public class EmailStatePropertyEventArgs : EventArgs
    {
    }
}
