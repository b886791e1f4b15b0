using System;
using System.Collections.Generic;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Configuration;

namespace Solsaren.Jalvatra.Client.Core.SDK.Interface
{
    /// <summary>
    /// What a plug-in gets from the program: its own configuration module, and the contact-centre
    /// managers as they come and go.
    /// </summary>
    public interface ISolsarenClientApi
    {
        /// <summary>
        /// The plug-in's own module of the program's configuration; what the plug-in commits in it
        /// is saved with the configuration.
        /// </summary>
        ConfigModule ConfigModule { get; }

        event EventHandler<UccManagerEventArgs> UccManagerAdded;

        event EventHandler<UccManagerEventArgs> UccManagerRemoved;

        IEnumerable<IUccManager> UccManagers { get; }
    }
}
