using System.Net.Http;
using System.Threading.Tasks;

namespace Solsaren.Jalvatra.Service.CallProperty
{
    /// <summary>
    /// Reaches the contact centre's call-property service: as a WCF channel, or by the v2 REST
    /// call that adds the saved screen recording's address to a call session.
    /// </summary>
    public interface ICallPropertyServiceManager
    {
        ICallProperty CreateCallPropertyServiceChannel();

        Task<HttpResponseMessage> CreateAndAddCallPropertyServiceChannelV2Async(string uccName, string dialogueId, string uccCallPropertyServiceUrl, string sharePointUploadUrl, string accessToken);
    }
}
