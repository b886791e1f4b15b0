using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Conversation;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;

namespace Snapper.Tests.Identity
{
    /// <summary>
    /// The part of the Core the identity service reads: the client's user as App hands it to
    /// Core.Setup. Nothing else of the Core is used here.
    /// </summary>
    internal sealed class SetUpCore : ICore
    {
        event EventHandler<UccManagerEventArgs> ICore.UccManagerAdded { add { } remove { } }

        event EventHandler<UccManagerEventArgs> ICore.UccManagerRemoved { add { } remove { } }

        event EventHandler<DiscoveredUccManager> ICore.DiscoveredUccManager { add { } remove { } }

        public ISelf Self { get; private set; }

        IEnumerable<IUccManager> ICore.UccManagers => throw new NotSupportedException();

        ICallOnBehalfManager ICore.CallOnBehalfManager => throw new NotSupportedException();

        public void Setup(ISelf self, IContactManager contactManager, IConversationManager conversationManager)
        {
            Self = self;
        }

        Task ICore.UpdateAdaptersConnectionAsync(SecurityMessage securityMessage, string agentSipUri) => throw new NotSupportedException();

        Task ICore.DiscoverAsync(IUccManager uccManager, string agentSipUri) => throw new NotSupportedException();

        void ICore.RemoveUccManager(IUccManager uccManager) => throw new NotSupportedException();
    }
}
