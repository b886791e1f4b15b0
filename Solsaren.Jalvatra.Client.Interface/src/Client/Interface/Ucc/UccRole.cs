using System;

namespace Solsaren.Jalvatra.Client.Interface.Ucc
{
    /// <summary>
    /// The roles the agent has on a contact centre; one agent may have several.
    /// </summary>
    [Flags]
    public enum UccRole
    {
        Formal = 1,
        Informal = 2,
        CallCenterAgent = 4,
        Supervisor = 8
    }
}
