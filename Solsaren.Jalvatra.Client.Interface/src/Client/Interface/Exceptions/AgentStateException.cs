using System;

namespace Solsaren.Jalvatra.Client.Interface.Exceptions
{
    /// <summary>
    /// Thrown by a contact centre that could not change or report the agent's state.
    /// </summary>
    public class AgentStateException : Exception
    {
        public AgentStateException(string message) : base(message)
        {
        }
    }
}
