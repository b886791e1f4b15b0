using System;
using System.Collections.Generic;
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Core.SDK.Interface
{
    /// <summary>
    /// What a plug-in gets from the program: the contact-centre managers as they come and go.
    /// </summary>
    public interface ISolsarenClientApi
    {
        event EventHandler<UccManagerEventArgs> UccManagerAdded;

        event EventHandler<UccManagerEventArgs> UccManagerRemoved;

        IEnumerable<IUccManager> UccManagers { get; }
    }
}
