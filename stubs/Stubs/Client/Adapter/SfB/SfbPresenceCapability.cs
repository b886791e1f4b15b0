// Stand-in for the Skype for Business client (Solsaren.Jalvatra.Client.Adapter.SfB): one capability of the signed-in
// user's presence.
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Adapter.SfB
{
    internal sealed class SfbPresenceCapability : IPresenceCapability
    {
        internal SfbPresenceCapability(PresenceCapabilityType type)
        {
            Type = type;
        }

        public PresenceCapabilityType Type { get; }
    }
}
