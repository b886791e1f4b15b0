using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Conversation;
using Solsaren.Jalvatra.Client.Interface.Ucc;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.Interface
{
    /// <summary>
    /// The Core as the services see it: the client's user, contacts and conversations once set
    /// up, and the contact-centre managers it keeps.
    /// </summary>
    public interface ICore
    {
        event EventHandler<UccManagerEventArgs> UccManagerAdded;

        event EventHandler<UccManagerEventArgs> UccManagerRemoved;

        event EventHandler<DiscoveredUccManager> DiscoveredUccManager;

        ISelf Self { get; }

        IEnumerable<IUccManager> UccManagers { get; }

        ICallOnBehalfManager CallOnBehalfManager { get; }

        void Setup(ISelf self, IContactManager contactManager, IConversationManager conversationManager);

        Task UpdateAdaptersConnectionAsync(SecurityMessage securityMessage, string agentSipUri);

        /// <summary>
        /// Looks for the contact centres the given one knows of for the agent; the result is raised
        /// as DiscoveredUccManager.
        /// </summary>
        Task DiscoverAsync(IUccManager uccManager, string agentSipUri);

        void RemoveUccManager(IUccManager uccManager);
    }
}
