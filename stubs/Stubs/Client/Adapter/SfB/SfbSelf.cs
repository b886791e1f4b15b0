// Stand-in for the Skype for Business client (Solsaren.Jalvatra.Client.Adapter.SfB): the signed-in user, whose
// presence ChangePresenceAsync publishes to the address book.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Client.Interface;

namespace Solsaren.Jalvatra.Client.Adapter.SfB
{
    internal sealed class SfbSelf : ISelf
    {
        internal const int Available = 3500;
        private const int Busy = 6500;
        private const int DoNotDisturb = 9500;
        private const int BeRightBack = 12500;
        private const int Away = 15500;

        private readonly SfbContact _me;

        internal SfbSelf(SfbContact me)
        {
            _me = me;
        }

        public IContact Me => _me;

        /// <summary>
        /// Publishes the availability of <paramref name="status"/>; InACall is busy on the phone,
        /// and Reset clears the user's choice, so the signed-in client is available again. Statuses
        /// the user cannot choose throw.
        /// </summary>
        public Task ChangePresenceAsync(Status status)
        {
            int availability;
            string activity = null;
            switch (status)
            {
                case Status.Available:
                case Status.Reset:
                    availability = Available;
                    break;
                case Status.Busy:
                    availability = Busy;
                    break;
                case Status.InACall:
                    availability = Busy;
                    activity = "on-the-phone";
                    break;
                case Status.DoNotDisturb:
                    availability = DoNotDisturb;
                    break;
                case Status.BeRightBack:
                    availability = BeRightBack;
                    break;
                case Status.Away:
                    availability = Away;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, "Skype for Business does not let the user choose this status.");
            }

            _me.Publish(new Dictionary<ContactPropertyType, object>
            {
                [ContactPropertyType.Availability] = availability,
                [ContactPropertyType.Activity] = activity
            });

            return Task.CompletedTask;
        }
    }
}
