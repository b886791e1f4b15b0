/*
 * Reports call properties to a call-property service in two ways. A lazily built WCF channel
 * factory hands out ICallProperty channels. A REST call posts a saved screen-recording link for
 * one dialogue, authorised with a bearer token. The WCF binding and endpoint are fixed at
 * construction. The HTTP handler and client are static, so they are shared by every instance, and
 * each new manager replaces them for all instances.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Solsaren.Jalvatra.Service.CallProperty;


namespace Solsaren.Jalvatra.Snapper.Service.ScreenRecordingService
{
    public class CallPropertyModel
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public sealed class CallPropertyServiceManager : ICallPropertyServiceManager
    {
        private readonly Binding _binding;
        private readonly EndpointAddress _endpointAddress;
        /// <summary>
        /// Built on the first channel request and reused for every later request from this
        /// instance.
        /// </summary>
        private IChannelFactory<ICallProperty> _channelFactory;

        private static HttpClientHandler _httpClientHandler;
        private static HttpClient _httpClient;

        public CallPropertyServiceManager(Binding binding, EndpointAddress endpointAddress)
        {
            _binding = binding ?? throw new ArgumentNullException(nameof(binding));
            _endpointAddress = endpointAddress ?? throw new ArgumentNullException(nameof(endpointAddress));

            // These static fields are overwritten on every construction, so the newest instance's
            // client serves every manager.
            _httpClientHandler = new HttpClientHandler();
            _httpClient = new HttpClient(_httpClientHandler);
        }

        public ICallProperty CreateCallPropertyServiceChannel()
        {
            if (_channelFactory == null)
            {
                _channelFactory = new ChannelFactory<ICallProperty>(_binding, _endpointAddress);
            }

            return _channelFactory.CreateChannel(_endpointAddress);
        }

        public async Task<HttpResponseMessage> CreateAndAddCallPropertyServiceChannelV2Async(string uccName,
            string dialogueId,
            string uccCallPropertyServiceUrl, string sharePointUploadUrl, string accessToken)
        {
            var url = uccCallPropertyServiceUrl;
            if (url.Contains(".svc", StringComparison.OrdinalIgnoreCase))
            {
                var lastIndex = url.LastIndexOf("/");
                lastIndex = lastIndex != -1 ? lastIndex : 0;
                url = url.Substring(0, lastIndex);
            }

            var postCallPropertyUrl = $"{url}/api/v2/ucc/{uccName}/session/{dialogueId}/callproperty";

            var callPropertyModel = new CallPropertyModel
            {
                Name = "ScreenRecordingSaved",
                Value = sharePointUploadUrl
            };

            // The single model is wrapped by hand in a one-element JSON array, giving
            // [{"Name":"ScreenRecordingSaved","Value":"<upload url>"}].
            var json = "[" + JsonConvert.SerializeObject(callPropertyModel) + "]";

            var content = new ByteArrayContent(Encoding.UTF8.GetBytes(json));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            // Sets the token on this request only, leaving the shared client's default headers untouched.
            var request = new HttpRequestMessage(HttpMethod.Post, postCallPropertyUrl) { Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            // The response is returned without a status check, so the caller must inspect it.
            return await _httpClient.SendAsync(request);
        }
    }
}
