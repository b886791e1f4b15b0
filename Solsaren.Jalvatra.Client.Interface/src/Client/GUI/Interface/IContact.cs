using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Generic;

namespace Solsaren.Jalvatra.Client.GUI.Interface
{
    /// <summary>
    /// A contact as the views bind it. InitAsync starts following the client's contact (with
    /// setAvailability, until its availability is known); UninitAsync stops.
    /// </summary>
    public interface IContact : INotifyPropertyChanged
    {
        SipUri SipUri { get; }

        string DisplayName { get; }

        Status Status { get; }

        IEnumerable<IEndpoint> EndPointList { get; }

        Task InitAsync(bool setAvailability = false);

        Task UninitAsync();
    }
}
