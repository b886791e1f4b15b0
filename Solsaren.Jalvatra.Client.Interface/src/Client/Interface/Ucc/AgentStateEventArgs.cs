using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The agent's state on a contact centre: formal (in a formal role) or not, active (started) or
    /// not, and its roles.
    /// </summary>
    public class AgentStateEventArgs : EventArgs
    {
        public AgentStateEventArgs(bool formal, bool active, UccRole uccRole)
        {
            Formal = formal;
            Active = active;
            UccRole = uccRole;
        }

        public bool Formal { get; }

        public bool Active { get; }

        public UccRole UccRole { get; }
    }
}
