using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading.Tasks;
using Solsaren.Jalvatra.Snapper.Service.ScreenRecordingService;
using Xunit;

namespace Snapper.Tests.ScreenRecording
{
    /// <summary>
    /// Runs alone: the manager's HTTP client, and with it the bearer token, is shared by every
    /// instance, so another test making a manager at the same time would swap it mid-call.
    /// </summary>
    [CollectionDefinition(nameof(CallPropertyUploadTests), DisableParallelization = true)]
    public class CallPropertyUploadCollection
    {
    }

    /// <summary>
    /// After the upload, the recording's URL is saved with the call: posted as the session's
    /// "ScreenRecordingSaved" call property to the contact centre's call-property service.
    /// </summary>
    [Collection(nameof(CallPropertyUploadTests))]
    public class CallPropertyUploadTests
    {
        private const string RecordingUrl = "http://127.0.0.1/sites/recordings/Recordings/call-1.mp4";

        [Theory]
        [InlineData("", "/api/v2/ucc/Centre/session/dlg-42/callproperty")]
        // The service address the settings keep names the old WCF service; its folder is the base.
        [InlineData("/CallPropertyService/CallPropertyManager.svc", "/CallPropertyService/api/v2/ucc/Centre/session/dlg-42/callproperty")]
        public async Task The_recording_url_is_posted_as_the_sessions_call_property(string servicePath, string expectedPath)
        {
            using var server = new CallPropertyServer(HttpStatusCode.OK);
            var manager = new CallPropertyServiceManager(new BasicHttpBinding(), new EndpointAddress(server.BaseUrl + "/CallPropertyService/CallPropertyManager.svc"));

            using var response = await manager.CreateAndAddCallPropertyServiceChannelV2Async("Centre", "dlg-42",
                server.BaseUrl + servicePath, RecordingUrl, "token-1");

            var request = await server.Request;
            Assert.True(response.IsSuccessStatusCode);
            Assert.Equal("POST", request.Method);
            Assert.Equal(expectedPath, request.Path);
            Assert.Equal("Bearer token-1", request.Authorization);
            Assert.StartsWith("application/json", request.ContentType);
            Assert.Equal($$"""[{"Name":"ScreenRecordingSaved","Value":"{{RecordingUrl}}"}]""", request.Body);
        }

        [Fact]
        public async Task A_failing_service_is_reported_in_the_answer_not_thrown()
        {
            using var server = new CallPropertyServer(HttpStatusCode.InternalServerError);
            var manager = new CallPropertyServiceManager(new BasicHttpBinding(), new EndpointAddress(server.BaseUrl + "/CallPropertyService/CallPropertyManager.svc"));

            using var response = await manager.CreateAndAddCallPropertyServiceChannelV2Async("Centre", "dlg-42",
                server.BaseUrl + "/CallPropertyService/CallPropertyManager.svc", RecordingUrl, "token-1");

            await server.Request;
            Assert.False(response.IsSuccessStatusCode);
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }

        /// <summary>
        /// The call-property service on a free port of 127.0.0.1: takes one request, keeps what
        /// came and answers with the given status.
        /// </summary>
        private sealed class CallPropertyServer : IDisposable
        {
            private readonly HttpListener _listener = new();

            public CallPropertyServer(HttpStatusCode status)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                BaseUrl = $"http://127.0.0.1:{port}";
                _listener.Prefixes.Add(BaseUrl + "/");
                _listener.Start();
                Request = Answer(status);
            }

            public string BaseUrl { get; }

            public Task<ReceivedRequest> Request { get; }

            public void Dispose()
            {
                _listener.Close();
            }

            private async Task<ReceivedRequest> Answer(HttpStatusCode status)
            {
                var context = await _listener.GetContextAsync();
                using var reader = new StreamReader(context.Request.InputStream);
                var received = new ReceivedRequest(context.Request.HttpMethod, context.Request.Url.AbsolutePath,
                    context.Request.Headers["Authorization"], context.Request.ContentType, await reader.ReadToEndAsync());

                context.Response.StatusCode = (int)status;
                context.Response.Close();

                return received;
            }
        }

        private sealed record ReceivedRequest(string Method, string Path, string Authorization, string ContentType, string Body);
    }
}
