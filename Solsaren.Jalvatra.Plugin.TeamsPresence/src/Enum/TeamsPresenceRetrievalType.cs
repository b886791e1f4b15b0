/*
 * Retrieval choices offered in the settings view and stored by name in configuration.
 */
using System;

namespace Solsaren.Jalvatra.Plugin.TeamsPresence.Enum
{
    public enum TeamsPresenceRetrievalType
    {
        Auto,
        Sdk,
        Graph
    }
}
