using System;
using System.Collections.Generic;

namespace Solsaren.Jalvatra.Client.Generic
{
    /// <summary>
    /// Names the properties of a contact that changed; the listeners read the new values from the
    /// contact.
    /// </summary>
    public class ContactPropertiesChangedEvengArgs : EventArgs
    {
        public ContactPropertiesChangedEvengArgs(IEnumerable<ContactPropertyType> changedContactProperties)
        {
            ChangedContactProperties = changedContactProperties;
        }

        public IEnumerable<ContactPropertyType> ChangedContactProperties { get; }
    }
}
