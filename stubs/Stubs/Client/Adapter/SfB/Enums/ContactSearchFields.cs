// Stand-in for the Skype for Business client (Solsaren.Jalvatra.Client.Adapter.SfB): the contact fields its search
// can look in.
using System;

namespace Solsaren.Jalvatra.Client.Adapter.SfB.Enums
{
    [Flags]
    public enum ContactSearchFields
    {
        None = 0,
        DisplayName = 1,
        FirstName = 2,
        LastName = 4,
        Email = 8,
        SipAddress = 16,
        Title = 32,
        Department = 64,
        Company = 128,
        Office = 256
    }
}
