using System.ServiceModel;
using System.Threading.Tasks;

namespace Solsaren.Jalvatra.Service.CallProperty
{
    /// <summary>
    /// The contact centre's call-property service (the .svc endpoint): adds a named value to a
    /// call session, as the v2 REST call of CallPropertyServiceManager does.
    /// </summary>
    [ServiceContract]
    public interface ICallProperty
    {
        [OperationContract]
        Task AddCallPropertyAsync(string uccName, string dialogueId, string name, string value);
    }
}
