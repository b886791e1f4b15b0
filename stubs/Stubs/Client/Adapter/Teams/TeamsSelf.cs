// Stand-in for Microsoft Teams (Solsaren.Jalvatra.Client.Adapter.Teams): the signed-in Teams user as the adapter's
// Self.
using System;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface;

namespace Solsaren.Jalvatra.Client.Adapter.Teams
{
    internal sealed class TeamsSelf : ISelf
    {
        internal TeamsSelf(TeamsUser me)
        {
            Me = me;
        }

        public IContact Me { get; }

        /// <summary>
        /// The adapter only reads Teams presence (TeamsAdapter.GetPresence); it is changed in Teams.
        /// </summary>
        public Task ChangePresenceAsync(Status status)
        {
            throw new NotSupportedException("Teams presence is changed in Teams; the adapter only reads it.");
        }
    }
}
