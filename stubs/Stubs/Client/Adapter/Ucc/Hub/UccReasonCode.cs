// Stand-in for a reason code of the contact-centre (UCC) hub adapter: one reason code of a stand-in contact
// centre (ContactCentre).
using Solsaren.Jalvatra.Client.Interface.Ucc;

namespace Solsaren.Jalvatra.Client.Adapter.Ucc.Hub
{
    public class UccReasonCode : IReasonCode
    {
        internal UccReasonCode(string name, int code, long availabilityValue)
        {
            Name = name;
            Code = code;
            AvailabilityValue = availabilityValue;
        }

        public string Name { get; }

        public int Code { get; }

        public long AvailabilityValue { get; }
    }
}
