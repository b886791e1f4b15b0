using System;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Interface.Conversation;

namespace Solsaren.Jalvatra.Client.Interface
{
    /// <summary>
    /// The desktop communication client the program sits beside (Skype for Business or Teams):
    /// initialised, connected and started once, then giving the signed-in user, the contacts and
    /// the conversations.
    /// </summary>
    public interface IClient
    {
        event EventHandler<StateChangedEventArgs> StateChanged;

        State State { get; }

        ISelf Self { get; }

        IContactManager ContactManager { get; }

        IConversationManager ConversationManager { get; }

        Task InitAsync();

        Task ConnectAsync();

        /// <summary>
        /// True once the client is started.
        /// </summary>
        Task<bool> StartAsync();
    }
}
